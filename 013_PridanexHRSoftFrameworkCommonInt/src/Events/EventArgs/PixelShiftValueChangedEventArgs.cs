/*
 * Carries tele and wide X and Y shift values as doubles. Unlike PixelShiftValuesChangedEvent,
 * whose float properties are read-only, these can be reset after construction.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs
{
    public class PixelShiftValueChangedEventArgs
    {
        public PixelShiftValueChangedEventArgs(double teleX, double teleY, double wideX, double wideY)
        {
            TeleX = teleX;
            TeleY = teleY;
            WideX = wideX;
            WideY = wideY;
        }

        #region Properties

        public double TeleX { get; set; }

        public double TeleY { get; set; }

        public double WideX { get; set; }

        public double WideY { get; set; }

        #endregion
    }
}
