// Stand-in for the plant's bus couplers and devices (P-NET, Modbus, M-Bus, EIB) and the EMIS
// collector, as FRAKOCOM.Verbindung talks to them: a TCP server on 127.0.0.1 that answers each job
// line from the device memory in a text file; P-NET devices take a new bus address, and the
// collector packs its alarm log for its FTP server. Not the maker's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceServer
{
    /// <summary>
    /// The memory file has one line a memory area, "&lt;key&gt; = &lt;bytes in hex&gt;", e.g.
    ///   PNET 1 12 3 = 0000D204    P-NET: coupler (BkId), bus address, software number; from offset 0
    ///   MODBUS 2 3 3 = F6FF       Modbus: coupler, bus address, function code; from register 0
    ///   MBUS 4 5 = ...            M-Bus: coupler, bus address; the whole reply
    ///   EIB 5 7 = 04              EIB: coupler, NK1 channel; its state
    ///   EMIS 336 = 0300           EMIS command: its reply
    /// It is read anew for every job, so it can be edited while the server runs; writes go back to
    /// it. An area that is missing gives the error of a device that does not answer.
    /// </summary>
    public class Server
    {
        readonly string MemoryFile;
        readonly TcpListener Listener;
        static readonly object Sync = new object();

        public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Serves the memory file on 127.0.0.1 (port 0: a free port) until the process ends.
        /// </summary>
        public Server(string MemoryFile, int Port)
        {
            this.MemoryFile = Path.GetFullPath(MemoryFile);
            Listener = new TcpListener(IPAddress.Loopback, Port);
            Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("DeviceServer <memory file> <port>");
                return 1;
            }
            Server S = new Server(args[0], int.Parse(args[1]));
            Console.WriteLine("DeviceServer on 127.0.0.1:{0}, memory {1}", S.Port, S.MemoryFile);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        void Accept()
        {
            while (true)
            {
                TcpClient C = Listener.AcceptTcpClient();
                new Thread(() => Serve(C)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient C)
        {
            using (C)
            {
                StreamReader R = new StreamReader(C.GetStream(), Encoding.ASCII);
                StreamWriter W = new StreamWriter(C.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
                try
                {
                    string Line;
                    while ((Line = R.ReadLine()) != null)
                        lock (Sync) W.WriteLine(Answer(Line));
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// "&lt;key&gt; [@offset] R &lt;count&gt;" reads (count 0 or no offset: the whole area),
        /// "&lt;key&gt; @offset W &lt;hex&gt;" writes; a command without offset gets its reply.
        /// </summary>
        string Answer(string Line)
        {
            string[] t = Line.Split(' ');
            int rw = Array.FindIndex(t, x => x == "R" || x == "W");
            int At = Array.FindIndex(t, x => x.StartsWith("@"));
            if (rw < 2 || rw + 1 >= t.Length) return "ERR -32";
            string Key = string.Join(" ", t, 0, At < 0 ? rw : At);
            int Offset = At < 0 ? -1 : int.Parse(t[At].Substring(1));
            SortedDictionary<string, byte[]> Memory = Read();
            if (Key == "EMIS 337" && t[rw] == "W") return AlarmLog(Hex(t[rw + 1]));
            if (t[0] == "PNET" && t[2] == "126" && t[3] == "4" && t[rw] == "W") return NewBusAdr(Memory, t[1], Hex(t[rw + 1]));
            byte[] Area;
            if (!Memory.TryGetValue(Key, out Area)) return "ERR -1";
            if (t[rw] == "W" && Offset >= 0)
            {
                byte[] Data = Hex(t[rw + 1]);
                if (Area.Length < Offset + Data.Length) Array.Resize(ref Area, Offset + Data.Length);
                Data.CopyTo(Area, Offset);
                Write(Key, Area);
                return "OK";
            }
            int Count = t[rw] == "R" ? int.Parse(t[rw + 1]) : 0;
            if (Offset < 0 || Count == 0) return "OK " + Hex(Area);
            byte[] Part = new byte[Count];
            if (Offset < Area.Length) Array.Copy(Area, Offset, Part, 0, Math.Min(Count, Area.Length - Offset));
            return "OK " + Hex(Part);
        }

        /// <summary>
        /// EMIS command 337: packs ALARMS.TXT (beside the memory file) with gzip into
        /// FTP\home\garneno\up\&lt;file name of the request&gt;.gz, the folder the collector's FTP
        /// server serves, and answers with that file name.
        /// </summary>
        string AlarmLog(byte[] Request)
        {
            string Dir = Path.GetDirectoryName(MemoryFile);
            string Name = Encoding.ASCII.GetString(Request, 11, Math.Min(40, Request.Length - 11)).TrimEnd('\0') + ".gz";
            string Up = Path.Combine(Dir, "FTP", "home", "garneno", "up");
            Directory.CreateDirectory(Up);
            using (FileStream FS = File.Create(Path.Combine(Up, Name)))
            using (GZipStream GZ = new GZipStream(FS, CompressionMode.Compress))
            {
                byte[] Log = File.ReadAllBytes(Path.Combine(Dir, "ALARMS.TXT"));
                GZ.Write(Log, 0, Log.Length);
            }
            byte[] Reply = new byte[28];
            Encoding.ASCII.GetBytes(Name).CopyTo(Reply, 0);
            return "OK " + Hex(Reply);
        }

        /// <summary>
        /// P-NET address 126 (0x7E), software number 4: the device of coupler Bk whose name (from
        /// offset 3) is the one written takes the bus address written at offset 0; all its areas
        /// move to that address.
        /// </summary>
        string NewBusAdr(SortedDictionary<string, byte[]> Memory, string Bk, byte[] Data)
        {
            string Name = Encoding.ASCII.GetString(Data, 3, Data.Length - 3).TrimEnd('\0');
            foreach (KeyValuePair<string, byte[]> KV in Memory)
            {
                string[] k = KV.Key.Split(' ');
                if (k[0] != "PNET" || k[1] != Bk || k[3] != "4" || KV.Value.Length < 4) continue;
                if (Encoding.ASCII.GetString(KV.Value, 3, KV.Value.Length - 3).TrimEnd('\0') != Name) continue;
                string Old = "PNET " + Bk + " " + k[2] + " ", New = "PNET " + Bk + " " + Data[0] + " ";
                KV.Value[0] = Data[0];
                Write(KV.Key, KV.Value);
                string[] Lines = File.ReadAllLines(MemoryFile);
                for (int i = 0; i < Lines.Length; i++)
                {
                    string Key = KeyOf(Lines[i]);
                    if (Key != null && Key.StartsWith(Old)) Lines[i] = New + Key.Substring(Old.Length) + " =" + Lines[i].Substring(Lines[i].IndexOf('=') + 1);
                }
                File.WriteAllLines(MemoryFile, Lines);
                return "OK";
            }
            return "ERR -1";
        }

        static string KeyOf(string Line)
        {
            int eq = Line.IndexOf('=');
            if (eq <= 0 || Line.StartsWith("#")) return null;
            return string.Join(" ", Line.Substring(0, eq).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        SortedDictionary<string, byte[]> Read()
        {
            SortedDictionary<string, byte[]> M = new SortedDictionary<string, byte[]>();
            foreach (string L in File.ReadAllLines(MemoryFile))
                if (KeyOf(L) != null) M[KeyOf(L)] = Hex(L.Substring(L.IndexOf('=') + 1).Trim());
            return M;
        }

        /// <summary>
        /// Replaces the line of the area Key; the other lines stay as they are.
        /// </summary>
        void Write(string Key, byte[] Area)
        {
            string[] Lines = File.ReadAllLines(MemoryFile);
            for (int i = 0; i < Lines.Length; i++)
                if (KeyOf(Lines[i]) == Key) Lines[i] = Key + " = " + Hex(Area);
            File.WriteAllLines(MemoryFile, Lines);
        }

        static byte[] Hex(string s)
        {
            byte[] b = new byte[s.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(s.Substring(2 * i, 2), 16);
            return b;
        }

        static string Hex(byte[] b)
        {
            return BitConverter.ToString(b).Replace("-", "");
        }
    }
}
