/*
 * Read-only event payload holding the byte array of a transmission; the array is stored as passed,
 * not copied.
 */
using System;

namespace EvdeNo.Common.Events
{
    public class DataTransmissionEventArgs : EventArgs
    {
        private readonly byte[] _data;

        public DataTransmissionEventArgs(byte[] data)
        {
            _data = data;
        }

        public byte[] Data
        {
            get { return _data; }
        }
    }
}
