// Stands in for the HR550's devices: starts the system-board and the motion-controller stand-ins together.
using System;

namespace HR550DevicesStandIn
{
    /// <summary>The system board on 127.0.0.1 (TCP) and the motion controller on 127.0.0.1 (UDP).</summary>
    public sealed class HR550Devices : IDisposable
    {
        private readonly SystemBoard _systemBoard;
        private readonly MotionController _motionController;

        private HR550Devices(int systemBoardPort, int motionControlPort)
        {
            _systemBoard = new SystemBoard(systemBoardPort);
            _motionController = new MotionController(motionControlPort);
        }

        public int SystemBoardPort => _systemBoard.Port;

        public int MotionControlPort => _motionController.Port;

        /// <summary>Starts both devices; port 0 picks a free port (see the Port properties).</summary>
        public static HR550Devices Start(int systemBoardPort = 4660, int motionControlPort = 4711)
        {
            return new HR550Devices(systemBoardPort, motionControlPort);
        }

        public void Stop()
        {
            _systemBoard.Stop();
            _motionController.Stop();
        }

        public void Dispose() { Stop(); }
    }
}
