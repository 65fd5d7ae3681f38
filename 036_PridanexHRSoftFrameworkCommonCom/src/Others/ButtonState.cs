/*
 * Holds two flags passed to the constructor; all three properties are private, so nothing outside
 * the class can read them.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others
{
    public class ButtonState
    {
        public ButtonState(bool oldValue, bool isActive)
        {
            OldValue = oldValue;
            IsActive = isActive;
        }

        #region Public Properties

        private bool HasChanged { get; }
        private bool IsActive { get; }
        private bool OldValue { get; }

        #endregion Public Properties
    }
}
