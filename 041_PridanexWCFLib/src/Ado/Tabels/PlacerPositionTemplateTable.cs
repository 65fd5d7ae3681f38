/*
 * Stores placer position templates in T_PRO_PlacerPositionTemplate, using the same layout and data
 * methods as PlacerPositionTable and adding only its own schema upgrade strings.
 */
namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class PlacerPositionTemplateTable : PlacerPositionTable
    {
        public PlacerPositionTemplateTable()
            : base("T_PRO_PlacerPositionTemplate")
        { }

        /// <summary>
        /// Hides the static base method for this table. Only version 7, which adds C010, has a case
        /// here; there is no version 1 case, and every other version returns an empty string.
        /// </summary>
        public static string GetTableAlterString(int version)
        {
            string sAlter = string.Empty;
            switch (version)
            {
                case 7:
                    sAlter = "C010 bigint"; //Filter value
                    break;
            }

            if (string.IsNullOrEmpty(sAlter))
            {
                return string.Empty;
            }

            return string.Format("ALTER table T_PRO_PlacerPositionTemplate add {0}", sAlter);
        }

        public static string GetTableUpdateString(int version)
        {
            string sUpdate = string.Empty;
            switch (version)
            {
                case 7:
                    sUpdate = "C010 = 0"; //Filter value
                    break;
            }

            if (string.IsNullOrEmpty(sUpdate))
            {
                return string.Empty;
            }

            return string.Format("UPDATE T_PRO_PlacerPositionTemplate Set {0}", sUpdate);
        }
    }
}
