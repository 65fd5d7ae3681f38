/*
 * Reuses every heater config column and query for the T_PRO_HeaterConfigTemplate table.
 */
namespace Pridanex.WCF.Lib.Ado.Tabels
{
    public class HeaterConfigTemplateTable : HeaterConfigTable
    {
        public HeaterConfigTemplateTable()
            : base("T_PRO_HeaterConfigTemplate")
        {   }
    }
}
