namespace Pridanex.HRSoft.Framework.Device.SystemControl.Enums {
    /// <summary>
    /// Controls the state event behavior
    /// </summary>
    public enum StateEventMode {
        /// <summary>
        /// Stateevent is disabled
        /// </summary>
        Disabled,

        /// <summary>
        /// Stateevent will send periodically
        /// </summary>
        Interval,

        /// <summary>
        /// Stateevent sends only on submitted changes
        /// </summary>
        OnChange,
    }
}
