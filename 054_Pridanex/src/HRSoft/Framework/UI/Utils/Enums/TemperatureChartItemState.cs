/*
 * Gives a temperature chart item a None, Up or Down state.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Enums
{
    public enum TemperatureChartItemState
    {
        None,
        Up,
        Down
    }
}
