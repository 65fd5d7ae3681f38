/*
 * Event arguments that carry one read-only flag telling whether an operation succeeded.
 */
using System;

namespace GarneVo.Basic
{
    public class SuccessEventArgs : EventArgs
    {
        public readonly bool Success;
        public SuccessEventArgs(bool success)
        {
            Success = success;
        }
    }
}
