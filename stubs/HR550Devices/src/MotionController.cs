// Stands in for the HR550's motion controller: the heating-head (1) and pipette (2) axes behind one UDP port (001's frames).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Pridanex.HRSoft.Framework.Common.Utils;

namespace HR550DevicesStandIn
{
    /// <summary>
    /// Answers each command "%ticket%#axis content[0xCRC]\r" with a confirm (the command echoed) and a done
    /// "%ticket%$value[0xCRC]\r". Settings ("x=v", ":name=v") are kept and read back ("Zx", ":name"); a start ("E")
    /// first references an unreferenced axis (position 0), later moves it to its target (absolute, or by it in
    /// relative mode "P=1") at once. The axes report ready.
    /// </summary>
    internal sealed class MotionController
    {
        private static readonly Regex Command = new Regex(@"^%(\d+)%#(\d*)(.*)\[0x[0-9A-Fa-f]{4}\]\r$");

        private readonly UdpClient _udp;
        private readonly Dictionary<string, Axis> _axes = new Dictionary<string, Axis>();
        private volatile bool _stopped;

        public MotionController(int port)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
            new Thread(Loop) { IsBackground = true, Name = "HR550 motion controller" }.Start();
        }

        public int Port { get; }

        public void Stop()
        {
            _stopped = true;
            _udp.Close();
        }

        private void Loop()
        {
            while (!_stopped)
            {
                try
                {
                    var host = new IPEndPoint(IPAddress.Any, 0);
                    var match = Command.Match(Encoding.ASCII.GetString(_udp.Receive(ref host)));
                    if (!match.Success)
                    {
                        continue;
                    }

                    var ticket = match.Groups[1].Value;
                    var address = match.Groups[2].Value;
                    var content = match.Groups[3].Value;
                    Send(host, $"%{ticket}%{address}{content}");
                    Send(host, $"%{ticket}%${Execute(address, content)}");
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        private string Execute(string address, string content)
        {
            if (!_axes.TryGetValue(address, out var axis))
            {
                _axes[address] = axis = new Axis();
            }

            var assignment = content.IndexOf('=');
            var name = assignment < 0 ? content : content.Substring(0, assignment);
            switch (name)
            {
                case "ZC":
                    return axis.Position.ToString();
                case ":is_referenced":
                    return axis.Referenced ? "1" : "0";
                case ":fw_version":
                    return "HR550_v1.0r0x0";
                case ":state":
                    // ready, no limit switch, no error
                    return "0";
                case "E":
                    if (!axis.Referenced)
                    {
                        axis.Referenced = true;
                        axis.Position = 0;
                    }
                    else
                    {
                        var target = long.Parse(axis.Value("T"));
                        axis.Position = axis.Value("P") == "1" ? axis.Position + target : target;
                    }

                    return string.Empty;
                case "S":
                    return string.Empty;
            }

            if (assignment >= 0)
            {
                axis.Values[name] = content.Substring(assignment + 1);
                return string.Empty;
            }

            return axis.Value(name.StartsWith("Z") ? name.Substring(1) : name);
        }

        private void Send(IPEndPoint host, string body)
        {
            var frame = Encoding.ASCII.GetBytes(body + $"[0x{(ushort)Crc16.CreateCrc16(Encoding.ASCII.GetBytes(body)):X4}]\r");
            _udp.Send(frame, frame.Length, host);
        }

        private sealed class Axis
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public long Position;
            public bool Referenced;

            public string Value(string name) => Values.TryGetValue(name, out var value) ? value : "0";
        }
    }
}
