using System;

namespace EvdeNo.Common.Events
{
    /// <summary>
    /// Check condition event args
    /// </summary>
    public class CheckConditionEventArgs : EventArgs
    {
        /// <summary>
        /// Checked by the event handler to set the condition state.
        /// </summary>
        public bool IsTrue { get; set; }
    }
}
