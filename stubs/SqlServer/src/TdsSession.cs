// Stands in for SQL Server: one client connection speaking TDS 7.3 (PRELOGIN, LOGIN7, SQL batch, RPC, transactions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        // SQL Server 2008 R2: the project's code takes the 2008 paths (no sequences), EF6 uses its "2008" manifest.
        public const string ProductVersion = "10.50.1600.1";
        private const uint TdsVersion = 0x730B0003;

        private readonly TdsServer _server;
        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly SqlBatchRunner _runner;
        private int _packetSize = 4096;
        private byte _packetId;

        public TdsSession(TdsServer server, TcpClient client)
        {
            _server = server;
            _client = client;
            _stream = client.GetStream();
            _runner = new SqlBatchRunner(server.Catalog);
        }

        public void Close()
        {
            try { _client.Close(); } catch (Exception) { }
        }

        public void Run()
        {
            try
            {
                byte status;
                byte[] msg;
                byte type;
                while ((type = ReadMessage(out msg, out status)) != 0)
                {
                    if ((status & 0x18) != 0 && type != 0x06) _runner.ResetConnection((status & 0x10) != 0);
                    var w = new TdsWriter();
                    try
                    {
                        switch (type)
                        {
                            case 0x12: PreLogin(w); break;
                            case 0x10: if (!Login(msg, w)) { Send(w); return; } break;
                            case 0x01: _runner.RunBatch(Ucs2(msg, SkipHeaders(msg), msg.Length - SkipHeaders(msg)), null, w, false); break;
                            case 0x03: Rpc(msg, w); break;
                            case 0x0E: TransactionRequest(msg, w); break;
                            // An attention message is read only after the previous request has
                            // finished, so nothing is cancelled and it just gets the DONE with the
                            // attention bit (0x20) that SqlClient waits for, whereas SQL Server
                            // stops the running request.
                            case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                            default: throw new SqlError(4002, "The incoming tabular data stream (TDS) protocol stream is incorrect.");
                        }
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        Console.Error.WriteLine("SQL Server stand-in: " + e);
                        w.Take();
                        var err = e as SqlError;
                        w.Message(true, err != null ? err.Number : 50000, 16, e.Message);
                        w.Done(0xFD, 0x02, 0, 0);
                    }
                    Send(w);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            finally
            {
                _runner.Dispose();
                Close();
            }
        }

        // ---- packets ----

        private void ReadExactly(byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = _stream.Read(buf, got, count - got);
                if (n <= 0) throw new IOException("closed");
                got += n;
            }
        }

        /// <summary>Reads packets up to the end-of-message bit; returns the packet type, 0 when the client has gone.</summary>
        private byte ReadMessage(out byte[] message, out byte firstStatus)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            byte type = 0;
            firstStatus = 0;
            bool first = true;
            while (true)
            {
                try { ReadExactly(header, 8); }
                catch (IOException) { message = null; return 0; }
                if (first) { type = header[0]; firstStatus = header[1]; first = false; }
                int len = (header[2] << 8) | header[3];
                var data = new byte[len - 8];
                ReadExactly(data, data.Length);
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) break;
            }
            message = body.ToArray();
            return type;
        }

        // The whole response goes out in one write: Mono's SqlClient fails (SNI error 35, "would block") when
        // the next packet of a message is not there yet while it reads.
        private void Send(TdsWriter w)
        {
            byte[] data = w.Take();
            int max = _packetSize - 8, offset = 0;
            var all = new MemoryStream();
            do
            {
                int n = Math.Min(max, data.Length - offset);
                all.WriteByte(0x04);
                all.WriteByte((byte)(offset + n >= data.Length ? 0x01 : 0x00));
                all.WriteByte((byte)((n + 8) >> 8));
                all.WriteByte((byte)(n + 8));
                all.Write(new byte[] { 0, 0, ++_packetId, 0 }, 0, 4);
                all.Write(data, offset, n);
                offset += n;
            } while (offset < data.Length);
            _stream.Write(all.GetBuffer(), 0, (int)all.Length);
            _stream.Flush();
        }

        // ---- login ----

        private void PreLogin(TdsWriter w)
        {
            // VERSION, ENCRYPTION = NOT_SUP, INSTOPT = OK, THREADID, MARS = off; then the option data.
            var options = new[] { new byte[] { 10, 50, 0x06, 0x40, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            // Because encryption is refused, a client that requires encryption cannot connect
            // here, whereas SQL Server would set up TLS for it.
            var ms = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                ms.WriteByte((byte)i);
                ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
                ms.WriteByte(0); ms.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (var o in options) ms.Write(o, 0, o.Length);
            w.Raw(ms.ToArray());
        }

        private bool Login(byte[] m, TdsWriter w)
        {
            int requested = BitConverter.ToInt32(m, 8);
            if (requested >= 512 && requested <= 32767) _packetSize = requested;
            // Offsets/lengths (in characters) of the variable part; the database is the 9th field.
            string database = Ucs2(m, BitConverter.ToUInt16(m, 36 + 8 * 4), BitConverter.ToUInt16(m, 38 + 8 * 4) * 2);
            if (string.IsNullOrEmpty(database)) database = "master";
            try
            {
                _runner.Login(database);
            }
            catch (SqlError e)
            {
                w.Message(true, e.Number, 11, e.Message);
                w.Message(true, 18456, 14, "Login failed for user ''.");
                w.Done(0xFD, 0x02, 0, 0);
                return false;
            }
            w.EnvChange(1, _runner.Database, "master");
            w.Message(false, 5701, 0, "Changed database context to '" + _runner.Database + "'.");
            w.EnvChangeBytes(7, TdsWriter.Collation, new byte[0]);
            w.EnvChange(2, "us_english", "");
            w.LoginAck(TdsVersion, 10, 50, 1600);
            w.EnvChange(4, _packetSize.ToString(), "4096");
            w.Done(0xFD, 0, 0, 0);
            return true;
        }

        // ---- requests ----

        private static string Ucs2(byte[] m, int offset, int byteCount)
        {
            return Encoding.Unicode.GetString(m, offset, byteCount);
        }

        // ALL_HEADERS (TDS 7.2+): a DWORD total length in front of the request.
        private static int SkipHeaders(byte[] m)
        {
            return m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
        }

        private void TransactionRequest(byte[] m, TdsWriter w)
        {
            int p = SkipHeaders(m);
            ushort request = BitConverter.ToUInt16(m, p);
            try
            {
                switch (request)
                {
                    case 5: // TM_BEGIN_XACT
                        w.EnvChangeBytes(8, _runner.BeginTransaction(), new byte[0]);
                        break;
                    case 7: // TM_COMMIT_XACT (fBeginXact flag 0x01 starts a new one)
                    case 8: // TM_ROLLBACK_XACT
                        byte[] old = _runner.EndTransaction(request == 7);
                        w.EnvChangeBytes(request == 7 ? (byte)9 : (byte)10, new byte[0], old);
                        int nameLen = m[p + 2];
                        if (p + 3 + nameLen * 2 < m.Length && (m[p + 3 + nameLen * 2] & 0x01) != 0)
                            w.EnvChangeBytes(8, _runner.BeginTransaction(), new byte[0]);
                        break;
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (SqlError e)
            {
                w.Message(true, e.Number, e.Class, e.Message);
                w.Done(0xFD, 0x02, 0, 0);
            }
        }

        private void Rpc(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m, SkipHeaders(m));
            ushort nameLen = r.UShort();
            // Only sp_executesql, by name or by procedure id 10, is run; other procedure ids
            // become "?", and they and every named stored procedure end in error 2812 below,
            // whereas SQL Server runs them.
            string proc = nameLen == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Chars(nameLen);
            r.UShort(); // option flags
            var args = new List<KeyValuePair<string, object>>();
            while (!r.End && r.Peek() != 0xFF && r.Peek() != 0x80)
            {
                string name = r.BVarChar();
                r.Byte(); // status flags (by-ref output values are not sent back)
                args.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
            }
            if (proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) && args.Count > 0)
            {
                var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 2; i < args.Count; i++) parameters[args[i].Key] = args[i].Value;
                bool ok = _runner.RunBatch(Convert.ToString(args[0].Value), parameters, w, true);
                w.ReturnStatus(ok ? 0 : 1);
                w.Done(0xFE, ok ? (ushort)0 : (ushort)0x02, 0xE0, 0);
            }
            else
            {
                w.Message(true, 2812, 16, "Could not find stored procedure '" + proc + "'.");
                w.Done(0xFE, 0x02, 0xE0, 0);
            }
        }
    }
}
