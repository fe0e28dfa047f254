/*
 * Manages one FRAKOCOM.Verbindung per Buskoppler taken from the device tree's Datensammler lists:
 * it creates the connection on demand, opens it, queues jobs on it and closes it once it has been
 * idle. A successful open or a successfully added job moves the coupler's TimeToDisconnect to at
 * least now plus waitTimeUntilDisconnect seconds. A timer started in the constructor fires every
 * 2.5 seconds. Under SysAuftragsVerwaltung.Sync it either extends that deadline while jobs in
 * SAV.SAP or FoP still use the coupler, or closes a connected Verbindung whose deadline has
 * passed. CreateVerbindung must run before Open, AddAuftrag or DoAuftrag, because those return
 * early or fail when BK.Verbindung is null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using FRAKONET_Tools;
using FRAKOCOM;
using GR_MWS_Info;
using System.Diagnostics;



namespace SWCOM
{
    internal class Verbindungsverwaltung
    {
        internal FTPoverPNET FoP;
        internal SysAuftragsVerwaltung SAV;
        internal DEVICETREE DT;

        public int WaitTimeUntilDisconnect
        {
            get
            {
                return this.waitTimeUntilDisconnect;
            }
            set
            {
                this.waitTimeUntilDisconnect = value;
            }
        }

        /// <summary>
        /// Idle time in seconds. With 15, a job added at 10:00:00 keeps the connection open until
        /// at least 10:00:15.
        /// </summary>
        private int waitTimeUntilDisconnect = 15;



        /// <summary>
        /// Fires every 2500 ms; System.Timers.Timer raises Elapsed on a thread pool thread, which
        /// is why the idle check takes a lock.
        /// </summary>
        private System.Timers.Timer CheckTimer = new System.Timers.Timer(2500);
        

        public Verbindungsverwaltung(SysAuftragsVerwaltung SAV, FTPoverPNET FoP, DEVICETREE DT)
        {
            this.SAV = SAV;
            this.FoP = FoP;
            this.DT = DT;
            this.CheckTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckTimer_Elapsed);
            this.CheckTimer.AutoReset = true;

            // Checks start right away, so DT.DSList must already be usable when this object is
            // built.
            this.CheckTimer.Start();
        }

        void CheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            CheckAndCloseConnectionsNotUsed();
        }

        /// <summary>
        /// Collects the couplers into a new list, so callers loop over that list rather than over
        /// the Datensammler lists themselves.
        /// </summary>
        internal List<Buskoppler> GetAllBKs()
        {
            List<Buskoppler> allBKs = new List<Buskoppler>();
           
            foreach (Datensammler DS in this.DT.DSList)
            {
                allBKs.AddRange(DS.BKList);
            }

            return allBKs;
        }

        /// <summary>
        /// Returns true only if no existing Verbindung still reports IsConnected after its wait;
        /// couplers without a Verbindung are skipped and do not make the result false.
        /// </summary>
        internal bool CloseAllConnections()
        {
            List<Buskoppler> allBKs = GetAllBKs();
            bool OkAll = true;

            foreach (Buskoppler BK in allBKs)
            {
                FRAKOCOM.Verbindung V = (FRAKOCOM.Verbindung)BK.Verbindung;
                if(V == null)
                    continue;
                V.Close();
                //Bis maximal 5 Sekunden warten bis die Verbindung geschlossen wird
                Stopwatch CloseWatch = new Stopwatch();
                CloseWatch.Start();
                // Polls every millisecond while the connection is disconnecting; after 5000 ms it
                // stops waiting and the IsConnected check decides the result.
                while(V.IsDisconnecting && CloseWatch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(1);
                if(V.IsConnected)
                    OkAll = false;
            }

            return OkAll;
        }

        private void CheckAndCloseConnectionsNotUsed()
        {
            lock (SysAuftragsVerwaltung.Sync)
            {
                List<Buskoppler> allBKs = GetAllBKs();

                foreach (Buskoppler BK in allBKs)
                {
                    // Adds up the pending jobs for this coupler from both job managers; any
                    // nonzero total counts as in use.
                    int Count = SAV.SAP.AnzahlAufträgeUseThisBuskoppler(BK.ID);
                    Count += FoP.AnzahlAufträgeUseThisBuskoppler(BK.ID);
                    if (Count > 0)
                    {
                        // Only ever moves the deadline later, so a later deadline that is already
                        // set is not shortened.
                        if (BK.TimeToDisconnect < DateTime.Now.AddSeconds(waitTimeUntilDisconnect))
                            BK.TimeToDisconnect = DateTime.Now.AddSeconds(waitTimeUntilDisconnect);
                    }
                    else
                    {
                        // Closes only an idle, connected Verbindung whose deadline has passed; a
                        // coupler in use is never closed here.
                        if (DateTime.Now > BK.TimeToDisconnect && BK.Verbindung != null && ((FRAKOCOM.Verbindung)BK.Verbindung).IsConnected)
                            ((FRAKOCOM.Verbindung)BK.Verbindung).Close();
                    }
                }
            }
        }

        internal FRAKOCOM.Verbindung CreateVerbindung(Buskoppler BK)
        {
            // Returns the existing Verbindung unchanged, so the SAV handlers are attached only
            // once per coupler.
            if(BK.Verbindung != null)
                return (FRAKOCOM.Verbindung)BK.Verbindung;

            FRAKOCOM.Verbindung V = new FRAKOCOM.Verbindung();
            V.OnConnectWithObj += new ConnectEventHandlerWithObj(SAV.V_OnConnectWithObj);
            V.OnDisconnectWithObj += new DisconnectEventHandlerWithObj(SAV.V_OnDisconnectWithObj);
            V.OnErrorWithObj += new ErrorEventHandlerWithObj(SAV.V_OnErrorWithObj);
            V.OnAuftragReady += new FRAKOCOM.AuftragReadyEventHandler(SAV.V_OnAuftragReady);
            BK.SysAuftragsVerwaltungsEventsAssigned = true;
            // Tags the connection with the coupler ID, so the shared SAV handlers can tell which
            // coupler raised an event.
            V.obj = BK.ID;
            V.MaxAufträgeInAuftragsListe = 10;
            BK.Verbindung = V;

            return V;
        }

        internal bool Open(Buskoppler BK)
        {
            FRAKOCOM.Verbindung V = (FRAKOCOM.Verbindung)BK.Verbindung;
            if(V == null)
                return false;
            // The deadline is extended only when the open succeeds.
            if (V.Open(BK.VerbindungsStr))
            {
                if (BK.TimeToDisconnect < DateTime.Now.AddSeconds(waitTimeUntilDisconnect))
                    BK.TimeToDisconnect = DateTime.Now.AddSeconds(waitTimeUntilDisconnect);
                return true;
            }
            else
                return false;
        }

        internal void Close(Buskoppler BK)
        {
            FRAKOCOM.Verbindung V = (FRAKOCOM.Verbindung)BK.Verbindung;
            if (V == null)
                return;
            V.Close();
        }

        internal FRAKOCOM.eStatus AddAuftrag(Buskoppler BK, Auftrag A)
        {
            FRAKOCOM.Verbindung V = (FRAKOCOM.Verbindung)BK.Verbindung;
            if(V == null)
                return eStatus.ErrObjectDisposed;
            eStatus Ret = V.AddAuftrag(A);
            if (Ret == eStatus.OK)
            {
                if (BK.TimeToDisconnect < DateTime.Now.AddSeconds(waitTimeUntilDisconnect))
                    BK.TimeToDisconnect = DateTime.Now.AddSeconds(waitTimeUntilDisconnect);
            }
            return Ret;
        }

        internal FRAKOCOM.eStatus AddAuftrag(Buskoppler BK, Auftrag A, int MaxAufträge)
        {
            FRAKOCOM.Verbindung V = (FRAKOCOM.Verbindung)BK.Verbindung;
            if(V == null)
                return eStatus.ErrObjectDisposed;
            // Unlike the first overload, this one rejects a null job before passing it on.
            if (A == null)
                return eStatus.ErrKeinAuftrag;
            eStatus Ret = V.AddAuftrag(A, MaxAufträge);
            if (Ret == eStatus.OK)
            {
                if (BK.TimeToDisconnect < DateTime.Now.AddSeconds(waitTimeUntilDisconnect))
                    BK.TimeToDisconnect = DateTime.Now.AddSeconds(waitTimeUntilDisconnect);
            }
            return Ret;
        }

        /// <summary>
        /// Runs the job without touching TimeToDisconnect, so it does not keep the connection
        /// alive.
        /// </summary>
        internal FRAKOCOM.eStatus DoAuftrag(Buskoppler BK, Auftrag A)
        {
            FRAKOCOM.Verbindung V = (FRAKOCOM.Verbindung)BK.Verbindung;
            if(V == null)
                return eStatus.ErrObjectDisposed;
            return V.DoAuftrag(A);
        }
    }
}
