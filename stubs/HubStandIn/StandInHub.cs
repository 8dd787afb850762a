// Stand-in for a FocusLynx-family hub, the device this program drives and that no machine here
// has. It speaks the hub protocol as the program's library reads and sends it (see
// shared/DESIGN.md): TCP links on ports 9760 (wired) and 9761 (WiFi) at one address, the discovery
// answer on UDP port 30303, and through a pty bridged with socat, a serial link. It keeps the state
// of one classic hub with two focusers and a WiFi module.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HubStandIn
{
    public class StandInHub : IDisposable
    {
        public const int WiredPort = 9760;
        public const int WiFiPort = 9761;
        public const int DiscoveryPort = 30303;

        private static readonly string[] DeviceTypes =
            { "OA", "OB", "OC", "OD", "OI", "OJ", "OK", "FA", "FB", "FC", "FD", "FE", "FF", "SO", "SP", "SQ", "RA", "RS", "RT", "TA", "ZZ" };

        /// <summary>
        /// The networks a WiFi scan finds; none when empty.
        /// </summary>
        public (string Ssid, int Security, int Strength)[] NearbyNetworks { get; set; } =
            { ("Observatory", 5, 62), ("Dome Camera", 0, 40), ("Old Router", 1, 18) };

        private readonly IPAddress address;
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private UdpClient discoveryClient;
        private readonly object stateLock = new object();
        private volatile bool running;

        private readonly FocuserState[] focusers = { new FocuserState(1), new FocuserState(2) };
        private int ledBrightness = 50;
        private NetworkSettings wired = NetworkSettings.WiredDefaults();
        private NetworkSettings wiredStaged = NetworkSettings.WiredDefaults();
        private NetworkSettings wifiNet = NetworkSettings.WiFiDefaults();
        private NetworkSettings wifiNetStaged = NetworkSettings.WiFiDefaults();
        private WiFiSettings wifi = new WiFiSettings { Ssid = "Observatory", Mode = 'B', Key = "stargazer1", WepIndex = 0 };
        private WiFiSettings wifiStaged = new WiFiSettings();
        private int scanId;
        private int scanBuffer = -1;

        public StandInHub(IPAddress address)
        {
            this.address = address;
        }

        /// <summary>
        /// While true the hub reads what it is sent and answers nothing, as a hub whose link is
        /// lost.
        /// </summary>
        public bool Silent { get; set; }

        public void Start()
        {
            running = true;
            foreach (var port in new[] { WiredPort, WiFiPort })
            {
                var listener = new TcpListener(address, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                listeners.Add(listener);
                new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
            }

            // Every stand-in on this machine shares the discovery port, so each one hears the
            // broadcast and answers from its own address.
            discoveryClient = new UdpClient();
            discoveryClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            discoveryClient.Client.Bind(new IPEndPoint(IPAddress.Any, DiscoveryPort));
            new Thread(DiscoveryLoop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            running = false;
            listeners.ForEach(l => l.Stop());
            lock (clients) clients.ForEach(c => c.Close());
            discoveryClient?.Close();
        }

        private void DiscoveryLoop()
        {
            using var sender = new UdpClient(new IPEndPoint(address, 0));
            while (running)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = Encoding.ASCII.GetString(discoveryClient.Receive(ref from));
                    if (!request.Contains("Discovery: Who is out there?")) continue;
                    foreach (var answer in new[] { "FOCUSLYNX " + address, "WIFIFOCUSLYNX " + address })
                    {
                        var bytes = Encoding.ASCII.GetBytes(answer);
                        sender.Send(bytes, bytes.Length, from);
                    }
                }
                catch (Exception) when (!running)
                {
                }
                catch (SocketException)
                {
                }
            }
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (running)
            {
                try
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reads frames such as &lt;F1GETSTATUS&gt; from one link and writes each reply, lines
        /// ended by \n.
        /// </summary>
        private void Serve(TcpClient client)
        {
            var frame = new StringBuilder();
            var inFrame = false;
            try
            {
                var stream = client.GetStream();
                var buffer = new byte[1024];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (var i = 0; i < read; i++)
                    {
                        var ch = (char)buffer[i];
                        if (ch == '<') { inFrame = true; frame.Clear(); }
                        else if (ch == '>' && inFrame)
                        {
                            inFrame = false;
                            var reply = Answer(frame.ToString());
                            if (!Silent && reply.Length > 0)
                            {
                                var bytes = Encoding.ASCII.GetBytes(reply);
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                        else if (inFrame) frame.Append(ch);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (clients) clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Carries out one frame, "F1", "F2" or "FH" then the command, and gives the reply.
        /// </summary>
        internal string Answer(string frame)
        {
            if (Silent) return "";
            if (frame.Length < 3 || frame[0] != 'F' || "12H".IndexOf(frame[1]) < 0) return "ER=1\n";
            lock (stateLock)
            {
                try
                {
                    return frame[1] == 'H' ? HubCommand(frame.Substring(2)) ?? "ER=1\n"
                        : HubCommand(frame.Substring(2)) ?? FocuserCommand(focusers[frame[1] - '1'], frame.Substring(2));
                }
                catch (FormatException)
                {
                    return "ER=2\n";
                }
            }
        }

        /// <summary>
        /// The hub's own commands, which the program sends with any focuser prefix; null when the
        /// command is a focuser's.
        /// </summary>
        private string HubCommand(string command)
        {
            string arg;
            if (command == "GETHUBINFO") return Block("HUB INFO", HubInfo());
            if (command == "GETHIP") return Block("HUB IP INFO", wired.Lines(address, false));
            if (command == "GETWIP") return Block("WIFI IP INFO", wifiNet.Lines(address, true));
            if (command == "GETVER")
                return Block("VERSIONS", "Board ID = FocusLynx", "Main FWV = 2.7.0", "OneLynx  = 1.0.0", "WiFi FWV = 2.2.0",
                    "Hand FWV = 1.0.0", "Web FWV  = 1.0.0", "Alpaca V = 1.0.0");
            if (command == "GETDEV")
                return Block("PROFILES", "Devices = {\"devs\":[" + string.Join(",", DeviceTypes.Select(d => "\"" + d + "\"")) + "]}");
            if ((arg = Argument(command, "SCLB")) != null) { ledBrightness = Range(Number(arg, 3), 0, 100); return "SET\n"; }

            if (command == "WIFISCAN") { scanId++; scanBuffer = -1; return "SET\n"; }
            if (command == "LOADNET") { scanBuffer = (scanBuffer + 1) % Math.Max(NearbyNetworks.Length, 1); return "SET\n"; }
            if (command == "GETNET")
            {
                var index = Math.Max(scanBuffer, 0);
                var network = index < NearbyNetworks.Length ? NearbyNetworks[index] : (Ssid: "", Security: 0, Strength: 0);
                return Block("SCAN INFO", "SC Index = " + index, "Scan  ID = " + scanId, "NetCount = " + NearbyNetworks.Length,
                    "ScanSSID = " + network.Ssid, "Sec Mode = " + network.Security, "Net Type = 1", "Sig  Str = " + network.Strength);
            }

            if ((arg = Argument(command, "SWSS0")) != null) { wifiStaged.Ssid = Text(arg, 16); return "SET\n"; }
            if ((arg = Argument(command, "SWSS1")) != null) { wifiStaged.Ssid += Text(arg, 16); return "SET\n"; }
            if ((arg = Argument(command, "SWSK0")) != null) { wifiStaged.Key = Text(arg, 16); return "SET\n"; }
            for (var part = 1; part < 4; part++)
            {
                if ((arg = Argument(command, "SWSK" + part)) != null) { wifiStaged.Key += Text(arg, 16); return "SET\n"; }
            }
            if ((arg = Argument(command, "SWSM")) != null) { wifiStaged.Mode = Letter(arg, 'A', 'E'); return "SET\n"; }
            if ((arg = Argument(command, "SWWI")) != null) { wifiStaged.WepIndex = Range(Number(arg, 1), 0, 3); return "SET\n"; }
            if (command == "SWPS") { wifi = wifiStaged.Merge(wifi); wifiStaged = new WiFiSettings(); return "SET\n"; }
            if (command == "WIFIDEFAULTS")
            {
                wifi = new WiFiSettings { Ssid = "", Mode = 'A', Key = "", WepIndex = 0 };
                wifiNet = wifiNetStaged = NetworkSettings.WiFiDefaults();
                return "SET\n";
            }

            if ((arg = Argument(command, "SETSIP")) != null) { wiredStaged.StaticIP = Address(arg); return "SET\n"; }
            if ((arg = Argument(command, "SETHSM")) != null) { wiredStaged.StaticMask = Address(arg); return "SET\n"; }
            if ((arg = Argument(command, "SETHSG")) != null) { wiredStaged.Gateway = Address(arg); return "SET\n"; }
            if ((arg = Argument(command, "SETHSD")) != null) { wiredStaged.Dhcp = Flag(arg); return "SET\n"; }
            if (command == "SAVEIP" || command == "SIPS") { wired = wiredStaged.Copy(); return command == "SIPS" ? "SET\n" : ""; }
            if (command == "SIPRST") { wired = wiredStaged = NetworkSettings.WiredDefaults(); return ""; }
            if ((arg = Argument(command, "SETWIP")) != null) { wifiNetStaged.StaticIP = Address(arg); return "SET\n"; }
            if ((arg = Argument(command, "SETWSM")) != null) { wifiNetStaged.StaticMask = Address(arg); return "SET\n"; }
            if ((arg = Argument(command, "SETWSG")) != null) { wifiNetStaged.Gateway = Address(arg); return "SET\n"; }
            if ((arg = Argument(command, "SETWSD")) != null) { wifiNetStaged.Dhcp = Flag(arg); return "SET\n"; }
            if (command == "SAVEWF") { wifiNet = wifiNetStaged.Copy(); return ""; }
            return null;
        }

        private string FocuserCommand(FocuserState f, string command)
        {
            string arg;
            f.Update();
            if (command == "GETCONFIG") return Block("CONFIG" + f.Number, f.ConfigLines(ledBrightness));
            if (command == "GETSTATUS") return Block("STATUS" + f.Number, f.StatusLines());
            if (command == "GETTCI") return Block("TEMP COMP" + f.Number, f.TempCompLines());

            if ((arg = Argument(command, "MA")) != null) { f.MoveTo(Range(Number(arg, 6), 0, f.MaxPosition)); return "M\n"; }
            if (command == "CENTER") { f.MoveTo(f.MaxPosition / 2); return "M\n"; }
            if (command == "HOME") { f.MoveTo(0); f.Homing = true; f.Homed = false; return "H\n"; }
            if (command == "HALT") { f.Halt(); return "HALTED\n"; }
            if ((arg = Argument(command, "SCCP")) != null) { f.Halt(); f.Position = Range(Number(arg, 6), 0, f.MaxPosition); return "SET\n"; }
            if ((arg = Argument(command, "SETMAX")) != null) { f.MaxPosition = Number(arg, 6); return "SET\n"; }
            if ((arg = Argument(command, "SCNN")) != null) { f.Nickname = Text(arg, 16); return "SET\n"; }
            if ((arg = Argument(command, "SCDT")) != null)
            {
                if (!DeviceTypes.Contains(arg)) throw new FormatException();
                f.DeviceType = arg;
                return "SET\n";
            }
            if ((arg = Argument(command, "SCBE")) != null) { f.BacklashEnabled = Flag(arg); return "SET\n"; }
            if ((arg = Argument(command, "SCBS")) != null) { f.BacklashSteps = Range(Number(arg, 3), 0, 255); return "SET\n"; }
            if ((arg = Argument(command, "SCTE")) != null) { f.TempCompOn = Flag(arg); return "SET\n"; }
            if ((arg = Argument(command, "SCTS")) != null) { f.TempCompAtStart = Flag(arg); return "SET\n"; }
            if ((arg = Argument(command, "SCTM")) != null) { f.TempCompMode = Letter(arg, 'A', 'E'); return "SET\n"; }
            if ((arg = Argument(command, "SCTC")) != null) { f.Coefficients[Letter(arg, 'A', 'E') - 'A'] = Signed(arg.Substring(1), 4); return "SET\n"; }
            if ((arg = Argument(command, "SETINT")) != null) { f.Intercepts[Letter(arg, 'A', 'E') - 'A'] = Signed(arg.Substring(1), 6); return "SET\n"; }
            if ((arg = Argument(command, "SETFSS")) != null) { f.StepSize = Number(arg, 5); return "SET\n"; }
            if ((arg = Argument(command, "REVERSE")) != null) { f.Reverse = Flag(arg); return "SET\n"; }
            if (command == "RESET") { focusers[f.Number - 1] = new FocuserState(f.Number) { Position = f.Position }; return "SET\n"; }
            return "ER=1\n";
        }

        private string[] HubInfo()
        {
            return new[]
            {
                "Hub FVer = 2.7.0", "Sleeping = 0", "Wired IP = " + wired.Current(address), "DHCPisOn = " + (wired.Dhcp ? "0" : "1"),
                "WF Atchd = 1", "WF Conn  = 1", "WF FVer  = 2.2.0", "WF FV OK = 1", "WF SSID  = " + wifi.Ssid,
                "WF IP    = " + wifiNet.Current(address), "WF SecMd = " + wifi.Mode, "WF SecKy = " + wifi.Key,
                "WF WepKI = " + wifi.WepIndex
            };
        }

        private static string Block(string header, params string[] lines)
        {
            return header + "\n" + string.Concat(lines.Select(l => l + "\n")) + "END\n";
        }

        /// <summary>
        /// The text after the command word, or null when the frame is another command.
        /// </summary>
        private static string Argument(string command, string word)
        {
            return command.StartsWith(word, StringComparison.Ordinal) ? command.Substring(word.Length) : null;
        }

        private static int Number(string arg, int maxDigits)
        {
            if (arg.Length == 0 || arg.Length > maxDigits || !arg.All(char.IsDigit)) throw new FormatException();
            return int.Parse(arg);
        }

        private static int Signed(string arg, int digits)
        {
            if (arg.Length != digits + 1 || (arg[0] != '+' && arg[0] != '-')) throw new FormatException();
            var value = Number(arg.Substring(1), digits);
            return arg[0] == '-' ? -value : value;
        }

        private static int Range(int value, int min, int max)
        {
            if (value < min || value > max) throw new FormatException();
            return value;
        }

        private static bool Flag(string arg)
        {
            if (arg != "0" && arg != "1") throw new FormatException();
            return arg == "1";
        }

        private static char Letter(string arg, char first, char last)
        {
            if (arg.Length == 0 || arg[0] < first || arg[0] > last) throw new FormatException();
            return arg[0];
        }

        private static string Text(string arg, int maxLength)
        {
            if (arg.Length == 0 || arg.Length > maxLength) throw new FormatException();
            return arg;
        }

        private static IPAddress Address(string arg)
        {
            return IPAddress.Parse(arg);
        }

        /// <summary>
        /// One focuser's settings and motion. A move runs at a fixed speed, so a status asked
        /// for during it reports the focuser moving and on its way. The focuser starts homed, as
        /// after the hub's power-up.
        /// </summary>
        private class FocuserState
        {
            private const double StepsPerSecond = 5000;
            private readonly Stopwatch moveClock = new Stopwatch();
            private int moveStart;
            private int target;

            internal FocuserState(int number)
            {
                Number = number;
                Nickname = "Focuser " + number;
                DeviceType = number == 1 ? "OA" : "FA";
            }

            internal int Number { get; }
            internal string Nickname { get; set; }
            internal string DeviceType { get; set; }
            internal int MaxPosition { get; set; } = 125000;
            internal int Position { get; set; }
            internal bool Moving { get; private set; }
            internal bool Homing { get; set; }
            internal bool Homed { get; set; } = true;
            internal bool TempCompOn { get; set; }
            internal char TempCompMode { get; set; } = 'A';
            internal int[] Coefficients { get; } = { 86, 86, 86, 86, 86 };
            internal int[] Intercepts { get; } = new int[5];
            internal bool TempCompAtStart { get; set; }
            internal bool BacklashEnabled { get; set; } = true;
            internal int BacklashSteps { get; set; } = 40;
            internal bool Reverse { get; set; }
            internal int StepSize { get; set; } = 2159;

            internal void MoveTo(int newTarget)
            {
                Update();
                moveStart = Position;
                target = newTarget;
                Moving = true;
                Homing = false;
                moveClock.Restart();
            }

            internal void Halt()
            {
                Update();
                Moving = Homing = false;
            }

            internal void Update()
            {
                if (!Moving) return;
                var travelled = (int)(moveClock.Elapsed.TotalSeconds * StepsPerSecond);
                if (travelled < Math.Abs(target - moveStart))
                {
                    Position = moveStart + Math.Sign(target - moveStart) * travelled;
                    return;
                }
                Position = target;
                Moving = false;
                if (Homing) Homed = true;
                Homing = false;
            }

            internal string[] ConfigLines(int ledBrightness)
            {
                return new[]
                {
                    "Nickname = " + Nickname, "Max Pos  = " + MaxPosition, "Dev Typ  = " + DeviceType,
                    "TComp ON = " + Bit(TempCompOn), "TempCo A = " + Sign(Coefficients[0], 4), "TempCo B = " + Sign(Coefficients[1], 4),
                    "TempCo C = " + Sign(Coefficients[2], 4), "TempCo D = " + Sign(Coefficients[3], 4),
                    "TempCo E = " + Sign(Coefficients[4], 4), "TC Mode  = " + TempCompMode, "BLC En   = " + Bit(BacklashEnabled),
                    "BLC Stps = " + BacklashSteps, "LED Brt  = " + ledBrightness, "TC@Start = " + Bit(TempCompAtStart)
                };
            }

            /// <summary>
            /// The temperature is fixed at +20.5 with the probe reported present, whereas a real
            /// hub reports the reading of its probe.
            /// </summary>
            internal string[] StatusLines()
            {
                return new[]
                {
                    "Temp(C)  = +20.5", "TmpProbe = 1", "Curr Pos = " + Position, "Targ Pos = " + (Moving ? target : Position),
                    "IsMoving = " + Bit(Moving), "IsHoming = " + Bit(Homing), "IsHomed  = " + Bit(Homed), "FFDetect = 0",
                    "RemoteIO = 0", "Hnd Ctlr = 0", "Reverse  = " + Bit(Reverse)
                };
            }

            internal string[] TempCompLines()
            {
                return Enumerable.Range(0, 5).Select(i => "TempIn " + (char)('A' + i) + " = " + Sign(Intercepts[i], 6))
                    .Append("StepSize = " + StepSize).ToArray();
            }

            private static string Bit(bool value) => value ? "1" : "0";

            private static string Sign(int value, int digits) => (value < 0 ? "-" : "+") + Math.Abs(value).ToString(new string('0', digits));
        }

        /// <summary>
        /// The address settings of the wired port or of the WiFi module. With DHCP off the hub
        /// reports its static address as its current one.
        /// </summary>
        private class NetworkSettings
        {
            internal IPAddress StaticIP { get; set; }
            internal IPAddress StaticMask { get; set; }
            internal IPAddress Gateway { get; set; }
            internal bool Dhcp { get; set; } = true;

            internal static NetworkSettings WiredDefaults() => new NetworkSettings
            { StaticIP = IPAddress.Parse("169.254.1.1"), StaticMask = IPAddress.Parse("255.255.0.0"), Gateway = IPAddress.Parse("0.0.0.0") };

            internal static NetworkSettings WiFiDefaults() => new NetworkSettings
            { StaticIP = IPAddress.Parse("169.254.1.2"), StaticMask = IPAddress.Parse("255.255.0.0"), Gateway = IPAddress.Parse("0.0.0.0") };

            internal NetworkSettings Copy() => (NetworkSettings)MemberwiseClone();

            internal IPAddress Current(IPAddress own) => Dhcp ? own : StaticIP;

            internal string[] Lines(IPAddress own, bool wifi)
            {
                var lines = new List<string>
                {
                    "Curr. IP = " + Current(own), "Cur Mask = " + (Dhcp ? "255.0.0.0" : "" + StaticMask),
                    "Gateway  = " + Gateway, "Pri. DNS = 0.0.0.0", "Sec. DNS = 0.0.0.0", "Def. IP  = " + StaticIP,
                    "Def.Mask = " + StaticMask, "DHCP  On = " + (Dhcp ? "1" : "0"), "NetBIOS  = " + (wifi ? "WIFILYNX" : "FOCUSLYNX"),
                    "MAC Addr = 00:04:A3:00:00:0" + (wifi ? "2" : "1")
                };
                if (wifi) lines.Add("Config M = 0");
                return lines.ToArray();
            }
        }

        /// <summary>
        /// The WiFi network the module joins; staged values (null until sent) replace the
        /// current ones on SWPS.
        /// </summary>
        private class WiFiSettings
        {
            internal string Ssid { get; set; }
            internal char? Mode { get; set; }
            internal string Key { get; set; }
            internal int? WepIndex { get; set; }

            internal WiFiSettings Merge(WiFiSettings current) => new WiFiSettings
            {
                Ssid = Ssid ?? current.Ssid, Mode = Mode ?? current.Mode, Key = Key ?? current.Key, WepIndex = WepIndex ?? current.WepIndex
            };
        }
    }
}
