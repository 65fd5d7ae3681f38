// Stands in for SQL Server: the console start of the stand-in (runs under Mono).
using System;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        /// <summary>SqlServerStandIn.exe [--port 14330] [--data SqlServerData] [--no-browser]</summary>
        private static int Main(string[] args)
        {
            // Defaults to port 14330, unlike SQL Server, whose default instance listens on 1433.
            int port = 14330;
            string data = "SqlServerData";
            bool browser = true;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--no-browser") browser = false;
                else { Console.Error.WriteLine("usage: SqlServerStandIn.exe [--port N] [--data FOLDER] [--no-browser]"); return 2; }
            }
            var server = TdsServer.Start(port, data, browser);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + ", data in " + server.DataFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
