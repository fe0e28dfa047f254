/*
 * Opens a TCP connection to a bus coupler on a background thread and then carries out jobs one at
 * a time, each as one text line answered by one reply line. Open parses the connection string and
 * starts Run. Run connects, raises OnConnectWithObj, then takes queued jobs from Liste under its
 * monitor, sends each and raises OnAuftragReady. DoAuftrag sends on the caller's thread instead,
 * and both paths meet in Send, whose lock on io keeps each request paired with its reply. A
 * failing Send clears connected and wakes Run, which marks the jobs left in the queue
 * ErrNotConnected, sets Ended and raises OnDisconnectWithObj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FRAKOCOM
{
    public delegate void ConnectEventHandlerWithObj(object obj);
    public delegate void DisconnectEventHandlerWithObj(object obj);
    public delegate void ErrorEventHandlerWithObj(object obj, eStatus Status);
    public delegate void AuftragReadyEventHandler(Auftrag A);

    /// <summary>
    /// The connection to a bus coupler. Its connection string is "TCP=&lt;host&gt;:&lt;port&gt;",
    /// optionally followed by "; BkId=&lt;n&gt;", the coupler's number behind a collector. A job
    /// goes as one text line, e.g. "PNET 1 12 3 @10 R 2" (bus, coupler, address, ..., @offset,
    /// R and the byte count, or W and the bytes in hex); the coupler answers "OK [hex]" or
    /// "ERR &lt;eStatus&gt;".
    /// </summary>
    public class Verbindung
    {
        public object obj;
        public int MaxAufträgeInAuftragsListe = 10;

        public event ConnectEventHandlerWithObj OnConnectWithObj;
        public event DisconnectEventHandlerWithObj OnDisconnectWithObj;
        public event ErrorEventHandlerWithObj OnErrorWithObj;
        public event AuftragReadyEventHandler OnAuftragReady;

        const int ConnectTimeout = 5000;
        readonly object io = new object();
        readonly Queue<Auftrag> Liste = new Queue<Auftrag>();
        /// <summary>
        /// Set while no worker thread is running: Open resets it before starting Run, and Run sets
        /// it on both of its exits.
        /// </summary>
        readonly ManualResetEvent Ended = new ManualResetEvent(true);
        TcpClient Client;
        StreamReader Reader;
        StreamWriter Writer;
        string BkId;
        /// <summary>
        /// Written by the worker thread and read by callers on other threads.
        /// </summary>
        volatile bool connected, disconnecting;

        public bool IsConnected { get { return connected; } }
        public bool IsDisconnecting { get { return disconnecting; } }

        /// <summary>
        /// Starts connecting, unless the connection is open or opening; false when the connection
        /// string is not valid. The events tell when it is connected or has failed.
        /// </summary>
        public bool Open(string VerbindungsStr)
        {
            string Host = null, Bk = "0";
            int Port = 0;
            // Keys are case-insensitive, and parts without exactly one '=' are skipped; e.g.
            // "TCP=plc:4000; BkId=3" gives Host "plc", Port 4000 and Bk "3".
            foreach (string Part in VerbindungsStr.Split(';'))
            {
                string[] kv = Part.Split('=');
                if (kv.Length != 2) continue;
                string Key = kv[0].Trim().ToUpper(), Value = kv[1].Trim();
                if (Key == "BKID") Bk = Value;
                else if (Key == "TCP" && Value.Contains(":"))
                {
                    // Splitting at the last colon lets the host hold colons itself; a port that is
                    // not a number drops the host, so Open returns false.
                    Host = Value.Substring(0, Value.LastIndexOf(':'));
                    if (!int.TryParse(Value.Substring(Value.LastIndexOf(':') + 1), out Port)) Host = null;
                }
            }
            if (Host == null) return false;
            // Ended not set means a worker is still connecting or running, so no second thread
            // starts and BkId keeps its earlier value.
            if (connected || !Ended.WaitOne(0)) return true;
            BkId = Bk;
            Ended.Reset();
            Thread T = new Thread(() => Run(Host, Port));
            T.IsBackground = true;
            T.Name = "Verbindung " + VerbindungsStr;
            T.Start();
            return true;
        }

        /// <summary>
        /// Waits until the connection is open or has failed; true when it is open.
        /// </summary>
        public bool WaitForConnection()
        {
            // Waits one second past the connect timeout so that a failed connect has set Ended by
            // then.
            SpinWait.SpinUntil(() => connected || Ended.WaitOne(0), ConnectTimeout + 1000);
            return connected;
        }

        public void Close()
        {
            // The flag and the pulse end Run's wait, and closing the client breaks a read blocked
            // in Send; Close then waits up to ConnectTimeout for Run to finish.
            disconnecting = true;
            lock (Liste) Monitor.PulseAll(Liste);
            if (Client != null) Client.Close();
            Ended.WaitOne(ConnectTimeout);
            disconnecting = false;
        }

        public eStatus AddAuftrag(Auftrag A)
        {
            return AddAuftrag(A, MaxAufträgeInAuftragsListe);
        }

        /// <summary>
        /// Queues the job; OnAuftragReady tells its end.
        /// </summary>
        public eStatus AddAuftrag(Auftrag A, int MaxAufträge)
        {
            if (A == null) return eStatus.ErrKeinAuftrag;
            lock (Liste)
            {
                // Checked under the same lock in which Run clears connected and empties the queue,
                // so no job is enqueued after the queue has been emptied.
                if (!connected) return eStatus.ErrNotConnected;
                // Only waiting jobs count, not the one being sent; with the default of 10, an 11th
                // waiting job is refused.
                if (Liste.Count >= MaxAufträge) return eStatus.ErrAuftragListeVoll;
                A.Status = eStatus.InArbeit;
                Liste.Enqueue(A);
                Monitor.PulseAll(Liste);
            }
            return eStatus.OK;
        }

        /// <summary>
        /// Does the job at once and returns its state.
        /// </summary>
        public eStatus DoAuftrag(Auftrag A)
        {
            // Runs on the caller's thread and raises no OnAuftragReady.
            if (!connected) return eStatus.ErrNotConnected;
            Send(A);
            return A.Status;
        }

        void Run(string Host, int Port)
        {
            try
            {
                Client = new TcpClient();
                // A refused connection also throws from Wait, so every connect failure is reported
                // as ErrConnectTimeout.
                if (!Client.ConnectAsync(Host, Port).Wait(ConnectTimeout)) throw new TimeoutException();
                Reader = new StreamReader(Client.GetStream(), Encoding.ASCII);
                Writer = new StreamWriter(Client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
            }
            catch (Exception)
            {
                Client.Close();
                Ended.Set();
                if (OnErrorWithObj != null) OnErrorWithObj(obj, eStatus.ErrConnectTimeout);
                return;
            }
            connected = true;
            if (OnConnectWithObj != null) OnConnectWithObj(obj);
            while (true)
            {
                Auftrag A;
                lock (Liste)
                {
                    while (Liste.Count == 0 && !disconnecting && connected) Monitor.Wait(Liste);
                    // Jobs still queued at this point are handled after the loop.
                    if (disconnecting || !connected) break;
                    A = Liste.Dequeue();
                }
                Send(A);
                if (OnAuftragReady != null) OnAuftragReady(A);
            }
            lock (Liste)
            {
                connected = false;
                // These jobs get no OnAuftragReady, only the new status.
                foreach (Auftrag A in Liste) A.Status = eStatus.ErrNotConnected;
                Liste.Clear();
            }
            Client.Close();
            Ended.Set();
            if (OnDisconnectWithObj != null) OnDisconnectWithObj(obj);
        }

        void Send(Auftrag A)
        {
            string Line;
            // Modbus sends Adr times two, e.g. Adr 5 gives "@10".
            if (A is Auftrag_PNET) { Auftrag_PNET P = (Auftrag_PNET)A; Line = string.Format("PNET {0} {1} {2} @{3}", BkId, P.BusAdr, P.SWNr, P.Offset); }
            else if (A is Auftrag_MODBUS) { Auftrag_MODBUS M = (Auftrag_MODBUS)A; Line = string.Format("MODBUS {0} {1} {2} @{3}", BkId, M.BusAdr, M.FuncCode, M.Adr * 2); }
            else if (A is Auftrag_MBUS) Line = string.Format("MBUS {0} {1}", BkId, ((Auftrag_MBUS)A).BusAdr);
            else if (A is Auftrag_EIBNK1) Line = string.Format("EIB {0} {1}", BkId, ((Auftrag_EIBNK1)A).NK1Kanal);
            else Line = "EMIS " + ((Auftrag_EMIS)A).Befehl;
            // A read sends the length of Daten as the byte count, e.g. 2 bytes give " R 2"; a
            // write of {0x0A, 0xFF} gives " W 0AFF", and a null Daten gives " W " with no data.
            Line += A.RW == eRW.Read ? " R " + A.Daten.Length : " W " + BitConverter.ToString(A.Daten ?? new byte[0]).Replace("-", "");
            lock (io)
            {
                try
                {
                    // A job Timeout of zero or less falls back to 5000 ms.
                    Client.ReceiveTimeout = A.Timeout.TotalMilliseconds > 0 ? (int)A.Timeout.TotalMilliseconds : ConnectTimeout;
                    Writer.WriteLine(Line);
                    // A closed stream returns null, which becomes the error reply "ERR -100".
                    string[] Reply = (Reader.ReadLine() ?? "ERR -100").Split(' ');
                    if (Reply[0] != "OK")
                    {
                        // The error number is cast to eStatus as it stands; a reply that is not a
                        // number throws and ends up in the catch.
                        A.Status = (eStatus)int.Parse(Reply[1]);
                        return;
                    }
                    if (Reply.Length > 1)
                    {
                        // Reads the data as hex pairs, e.g. "OK 0AFF" gives {0x0A, 0xFF}; a
                        // trailing odd character is ignored, and an "OK" without data leaves Daten
                        // as it was.
                        byte[] d = new byte[Reply[1].Length / 2];
                        for (int i = 0; i < d.Length; i++) d[i] = Convert.ToByte(Reply[1].Substring(2 * i, 2), 16);
                        A.Daten = d;
                    }
                    A.Status = eStatus.OK;
                }
                catch (Exception)
                {
                    // Any failure ends the connection, because Run leaves its loop once connected
                    // is false. The lock on Liste is taken inside the lock on io.
                    A.Status = eStatus.ErrReadWriteTimeout;
                    connected = false;
                    lock (Liste) Monitor.PulseAll(Liste);
                }
            }
        }
    }
}
