// Stands in for a USB device behind LibUsbDotNet: bytes written to any OUT endpoint are delivered, in order, to reads on any IN endpoint.
using System;
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    internal sealed class LoopbackUsbDevice : UsbDevice, IUsbDevice
    {
        private readonly Queue<byte> _written = new Queue<byte>();
        private readonly Queue<UsbTransfer> _pendingReads = new Queue<UsbTransfer>();
        private readonly HashSet<int> _claimedInterfaces = new HashSet<int>();
        private bool _isOpen = true;
        private byte _configuration;

        internal LoopbackUsbDevice(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        internal int Vid { get; private set; }

        internal int Pid { get; private set; }

        public override bool IsOpen
        {
            get { lock (_written) { return _isOpen; } }
        }

        /// <summary>
        /// The configuration is stored but has no effect on any transfer; the call succeeds
        /// whenever the device is open.
        /// </summary>
        public bool SetConfiguration(byte config)
        {
            lock (_written)
            {
                _configuration = config;
                return _isOpen;
            }
        }

        public bool ClaimInterface(int interfaceID)
        {
            lock (_written)
            {
                return _isOpen && _claimedInterfaces.Add(interfaceID);
            }
        }

        public bool ReleaseInterface(int interfaceID)
        {
            lock (_written)
            {
                return _claimedInterfaces.Remove(interfaceID);
            }
        }

        /// <summary>
        /// Pending reads end as cancelled and unread bytes are dropped.
        /// </summary>
        public override bool Close()
        {
            UsbTransfer[] pending;
            lock (_written)
            {
                _isOpen = false;
                _written.Clear();
                _claimedInterfaces.Clear();
                pending = _pendingReads.ToArray();
                _pendingReads.Clear();
            }

            foreach (var transfer in pending)
            {
                transfer.Complete(ErrorCode.IoCancelled, 0);
            }

            return base.Close();
        }

        /// <summary>
        /// The endpoint ID is ignored: every reader of this device takes from the one queue that
        /// all writers fill, where the library opens the named endpoint.
        /// </summary>
        public override UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID)
        {
            return new UsbEndpointReader(this);
        }

        public override UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID)
        {
            return new UsbEndpointWriter(this);
        }

        internal UsbTransfer SubmitRead(byte[] buffer, int offset, int length, int timeout)
        {
            var transfer = new UsbTransfer(buffer, offset, length, RemovePendingRead);
            lock (_written)
            {
                _pendingReads.Enqueue(transfer);
            }

            transfer.StartTimeout(timeout);
            DeliverWritten();
            return transfer;
        }

        internal UsbTransfer SubmitWrite(byte[] buffer, int offset, int length)
        {
            // Writes never wait for a reader and never time out: they complete at once with their
            // full length, and only reads use a timeout.
            var transfer = new UsbTransfer(buffer, offset, length, null);
            lock (_written)
            {
                for (int i = offset; i < offset + length; i++)
                {
                    _written.Enqueue(buffer[i]);
                }
            }

            transfer.Complete(ErrorCode.Success, length);
            DeliverWritten();
            return transfer;
        }

        /// <summary>
        /// Hands the written bytes to the oldest pending read; each read takes what is there, up
        /// to its length, and completes.
        /// </summary>
        private void DeliverWritten()
        {
            while (true)
            {
                UsbTransfer transfer;
                byte[] data;
                lock (_written)
                {
                    if (_written.Count == 0 || _pendingReads.Count == 0)
                    {
                        return;
                    }

                    transfer = _pendingReads.Dequeue();
                    if (transfer.IsCompleted)
                    {
                        continue;
                    }

                    data = new byte[Math.Min(transfer.Length, _written.Count)];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = _written.Dequeue();
                    }
                }

                Array.Copy(data, 0, transfer.Buffer, transfer.Offset, data.Length);
                transfer.Complete(ErrorCode.Success, data.Length);
            }
        }

        private void RemovePendingRead(UsbTransfer transfer)
        {
            lock (_written)
            {
                var remaining = new Queue<UsbTransfer>();
                foreach (var pending in _pendingReads)
                {
                    if (pending != transfer)
                    {
                        remaining.Enqueue(pending);
                    }
                }

                _pendingReads.Clear();
                foreach (var pending in remaining)
                {
                    _pendingReads.Enqueue(pending);
                }
            }
        }
    }
}
