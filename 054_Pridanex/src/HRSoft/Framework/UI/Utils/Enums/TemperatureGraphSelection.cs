/*
 * Chooses whether the solder graph, desolder graph, or both are selected.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Enums
{
    public enum TemperatureGraphSelection
    {
        SolderGraph,
        DesolderGraph,
        Both
    }
}
