/*
 * Points every inherited PlacerPositionTable instance method at T_PRO_PlacerPositionTemplate,
 * which has the same columns, and supplies that table's own migration statements. Its static
 * builders hide the base ones, so callers must name this class to target the template table.
 */
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class PlacerPositionTemplateTable : PlacerPositionTable
    {
        #region Private Member

        private const string _tableName = "T_PRO_PlacerPositionTemplate";

        #endregion

        #region C-Tor / D-Tor

        public PlacerPositionTemplateTable()
            : base(_tableName)
        {
        }
        #endregion

        /// <summary>
        /// Only version 7 is handled, adding C010; unlike the base table there is no version 1
        /// step.
        /// </summary>
        public static string GetTableAlterString(int version)
        {
            string statement = string.Empty;

            switch (version)
            {
                case 7:
                    statement = "C010 bigint";
                    break;
            }

            if (string.IsNullOrEmpty(statement))
            {
                return string.Empty;
            }
            return string.Format("ALTER table {0} add {1}", _tableName, statement);
        }

        /// <summary>
        /// Version 7 sets C010 to 0 in every row and must follow the matching alter.
        /// </summary>
        public static string GetTableUpdateString(int version)
        {
            string statement = string.Empty;

            switch (version)
            {
                case 7:
                    statement = "C010 = 0";
                    break;
            }

            if (string.IsNullOrEmpty(statement))
            {
                return string.Empty;
            }
            return string.Format("UPDATE {0} Set {1}", _tableName, statement);
        }

    }
}
