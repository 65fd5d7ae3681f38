/*
 * Event data with no members; handlers learn only that the event was raised.
 */
using System;

namespace EvdeNo.HRSoftControl.Events
{
    public class PridanexUserChangedEventArgs : EventArgs
    {
    }
}
