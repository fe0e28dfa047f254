// Stand-in for the plant's bus couplers and devices (P-NET, Modbus, M-Bus, EIB) and the EMIS
// collector, as FRAKOCOM.Verbindung talks to them: a TCP server on 127.0.0.1 that answers each job
// line from the device memory in a text file. Not the maker's code.
using System;
using System.Collections.Generic;
using System.IO;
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
