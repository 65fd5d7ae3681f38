// Stands in for the HR550's devices: the console start of the stand-in (runs under Mono).
using System;
using System.Threading;

namespace HR550DevicesStandIn
{
    internal static class Program
    {
        /// <summary>HR550DevicesStandIn.exe [--system-board-port 4660] [--motion-control-port 4711]</summary>
        private static int Main(string[] args)
        {
            int systemBoardPort = 4660;
            int motionControlPort = 4711;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--system-board-port" && i + 1 < args.Length) systemBoardPort = int.Parse(args[++i]);
                else if (args[i] == "--motion-control-port" && i + 1 < args.Length) motionControlPort = int.Parse(args[++i]);
                else { Console.Error.WriteLine("usage: HR550DevicesStandIn.exe [--system-board-port N] [--motion-control-port N]"); return 2; }
            }
            var devices = HR550Devices.Start(systemBoardPort, motionControlPort);
            Console.WriteLine("HR550 stand-in: system board on 127.0.0.1:" + devices.SystemBoardPort + " (TCP), motion controller on 127.0.0.1:" + devices.MotionControlPort + " (UDP)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
