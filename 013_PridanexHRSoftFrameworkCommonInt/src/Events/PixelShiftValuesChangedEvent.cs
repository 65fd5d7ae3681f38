/*
 * An IPridanexEvent carrying tele and wide X and Y pixel shift values as read-only floats. The
 * constructor takes the tele values first and the wide values second.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events
{
    public class PixelShiftValuesChangedEvent : IPridanexEvent
    {
        public PixelShiftValuesChangedEvent(float teleX, float teleY, float wideX, float wideY)
        {
            WideX = wideX;
            WideY = wideY;
            TeleX = teleX;
            TeleY = teleY;
        }

        #region Properties

        public float WideX { get; }

        public float WideY { get; }

        public float TeleX { get; }
        public float TeleY { get; }

        #endregion
    }
}
