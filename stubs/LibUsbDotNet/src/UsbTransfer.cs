// Stands in for LibUsbDotNet's UsbTransfer: one submitted transfer of the loopback device, completed by data, timeout or cancel.
using System;
using System.Threading;

namespace LibUsbDotNet.Main
{
    public class UsbTransfer : IDisposable
    {
        private readonly ManualResetEvent _completed = new ManualResetEvent(false);
        private readonly object _syncRoot = new object();
        private readonly Action<UsbTransfer> _onCancel;
        private ErrorCode _result;
        private int _transferred;
        private bool _isCompleted;
        private Timer _timeoutTimer;

        internal UsbTransfer(byte[] buffer, int offset, int length, Action<UsbTransfer> onCancel)
        {
            Buffer = buffer;
            Offset = offset;
            Length = length;
            _onCancel = onCancel;
        }

        internal byte[] Buffer { get; private set; }

        internal int Offset { get; private set; }

        internal int Length { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return _completed; }
        }

        public bool IsCompleted
        {
            get { lock (_syncRoot) { return _isCompleted; } }
        }

        /// <summary>
        /// Ends a pending transfer with IoCancelled and nothing transferred.
        /// </summary>
        public ErrorCode Cancel()
        {
            if (Complete(ErrorCode.IoCancelled, 0) && _onCancel != null)
            {
                _onCancel(this);
            }

            return ErrorCode.Success;
        }

        /// <summary>
        /// Blocks until the transfer has completed and returns its result.
        /// </summary>
        public ErrorCode Wait(out int transferredCount)
        {
            _completed.WaitOne();
            lock (_syncRoot)
            {
                transferredCount = _transferred;
                return _result;
            }
        }

        public void Dispose()
        {
            Cancel();
            _completed.Close();
        }

        /// <summary>
        /// A positive timeout ends the transfer with IoTimedOut unless it completes first.
        /// </summary>
        internal void StartTimeout(int timeout)
        {
            if (timeout > 0)
            {
                _timeoutTimer = new Timer(state => { if (Complete(ErrorCode.IoTimedOut, 0) && _onCancel != null) _onCancel(this); },
                                          null, timeout, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Returns false when the transfer had already completed.
        /// </summary>
        internal bool Complete(ErrorCode result, int transferred)
        {
            lock (_syncRoot)
            {
                if (_isCompleted)
                {
                    return false;
                }

                _isCompleted = true;
                _result = result;
                _transferred = transferred;
                if (_timeoutTimer != null)
                {
                    _timeoutTimer.Dispose();
                }

                _completed.Set();
                return true;
            }
        }
    }
}
