/*
 * Holds a button's previous and current active flags and records, once at construction, whether
 * they differ.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others
{
    public class ButtonState
    {
        public ButtonState(bool oldValue, bool isActive)
        {
            OldValue = oldValue;
            IsActive = isActive;
            // Computed only here, since all properties are get-only; for example, false then true
            // gives true, while equal flags give false.
            HasChanged = oldValue != isActive;
        }

        #region Public Properties

        public bool HasChanged { get; }
        public bool IsActive { get; }
        public bool OldValue { get; }

        #endregion Public Properties
    }
}
