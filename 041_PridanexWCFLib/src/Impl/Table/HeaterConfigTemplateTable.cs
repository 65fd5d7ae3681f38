/*
 * Gives the heater config layout and all of HeaterConfigTable's methods a separate template table
 * by passing its own table name to the base constructor.
 */
using GarneVo.Basic;
using Pridanex.WCF.Lib.Impl.Table.TableBase;
using Pridanex.WCF.Lib.Services;

namespace Pridanex.WCF.Lib.Impl.Table
{
    public class HeaterConfigTemplateTable : HeaterConfigTable
    {
        #region Private Member

        private const string _tableName = "T_PRO_HeaterConfigTemplate";

        #endregion

        #region C-Tor / D-Tor

        public HeaterConfigTemplateTable()
            : base(_tableName)
        {
        }

        #endregion
    }
}
