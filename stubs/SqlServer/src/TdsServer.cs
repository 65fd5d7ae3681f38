// Stands in for SQL Server: listens on 127.0.0.1 for TDS clients and answers SQL Browser look-ups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// A TDS server on 127.0.0.1 that keeps each database in one SQLite file of <see cref="DataFolder"/>.
    /// With <c>browser</c> it also answers the SQL Browser (UDP 1434), so <c>localhost\INSTANCE</c> finds the port.
    /// </summary>
    public sealed class TdsServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly UdpClient _browser;
        private readonly List<TdsSession> _sessions = new List<TdsSession>();
        private volatile bool _stopped;

        public int Port { get; }
        public string DataFolder { get; }
        internal Catalog Catalog { get; }

        static TdsServer()
        {
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
        }

        private TdsServer(int port, string dataFolder, bool browser)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Catalog = new Catalog(DataFolder);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" }.Start();
            if (browser)
            {
                try
                {
                    _browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
                    new Thread(BrowserLoop) { IsBackground = true, Name = "SQL Browser" }.Start();
                }
                catch (SocketException) { _browser = null; } // another stand-in answers already
            }
        }

        /// <summary>Starts the server; port 0 picks a free port (see <see cref="Port"/>).</summary>
        public static TdsServer Start(int port = 14330, string dataFolder = "SqlServerData", bool browser = true)
        {
            return new TdsServer(port, dataFolder, browser);
        }

        public void Stop()
        {
            if (_stopped) return;
            _stopped = true;
            _listener.Stop();
            if (_browser != null) _browser.Close();
            lock (_sessions)
                foreach (var s in _sessions.ToArray()) s.Close();
        }

        public void Dispose() { Stop(); }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { if (_stopped) return; continue; }
                client.NoDelay = true;
                var session = new TdsSession(this, client);
                lock (_sessions) _sessions.Add(session);
                new Thread(() =>
                {
                    try { session.Run(); }
                    finally { lock (_sessions) _sessions.Remove(session); }
                }) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }

        // SSRP: CLNT_UCAST_INST (0x04, instance name) and CLNT_(B|U)CAST_EX (0x02/0x03) get SVR_RESP (0x05).
        private void BrowserLoop()
        {
            while (!_stopped)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] req = _browser.Receive(ref from);
                    if (req.Length == 0 || req[0] < 0x02 || req[0] > 0x04) continue;
                    // Every instance name gets an answer pointing at this port, and a broadcast
                    // query gets a single MSSQLSERVER entry, whereas the SQL Browser service
                    // answers only for instances installed on the machine.
                    string instance = req[0] == 0x04 ? Encoding.ASCII.GetString(req, 1, req.Length - 1).TrimEnd('\0') : "MSSQLSERVER";
                    string text = "ServerName;" + Environment.MachineName + ";InstanceName;" + instance.ToUpperInvariant() +
                                  ";IsClustered;No;Version;" + TdsSession.ProductVersion + ";tcp;" + Port + ";;";
                    byte[] body = Encoding.ASCII.GetBytes(text);
                    var resp = new byte[body.Length + 3];
                    resp[0] = 0x05;
                    resp[1] = (byte)body.Length;
                    resp[2] = (byte)(body.Length >> 8);
                    Buffer.BlockCopy(body, 0, resp, 3, body.Length);
                    _browser.Send(resp, resp.Length, from);
                }
                catch (Exception) { if (_stopped) return; }
            }
        }
    }
}
