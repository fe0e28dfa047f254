using System;
using System.Collections.Generic;
using FRAKOCOM;

namespace SWCOM
{
    /// <summary>
    /// The requests in work, each with the coupler its job goes to.
    /// </summary>
    public class SysAuftragsPool : Pool
    {
        internal readonly Dictionary<SysAuftrag, Buskoppler> Aufträge = new Dictionary<SysAuftrag, Buskoppler>();

        public int AnzahlAufträgeUseThisBuskoppler(BKID ID)
        {
            int n = 0;
            foreach (Buskoppler BK in Aufträge.Values)
                if (BK.ID.CompareTo(ID) == 0) n++;
            return n;
        }
    }

    /// <summary>
    /// The job manager: it turns a request into its bus job (Controller_GR), sends it over the
    /// coupler's connection (Verbindungsverwaltung), opening it first, and decodes the reply into
    /// the request; P-NET data goes block by block. All of it runs under Sync.
    /// </summary>
    internal class SysAuftragsVerwaltung
    {
        internal static readonly object Sync = new object();
        internal SysAuftragsPool SAP = new SysAuftragsPool();
        internal Verbindungsverwaltung VW;
        internal DEVICETREE DT;

        /// <summary>
        /// Starts a request that has not been sent: it ends at once with an error when its
        /// collector, coupler, device or data point is unknown or the bus cannot do it.
        /// </summary>
        internal void Start(SysAuftrag SA)
        {
            Datensammler DS = DT.getDS(SA.ID.DS);
            Buskoppler BK = DS == null ? null : SA is SysAuftrag_EMIS ? (DS.BKList.Count > 0 ? DS.BKList[0] : null) : Buskoppler.Find(new BKID(SA.ID.DS, SA.ID.BK), DS.BKList);
            Gerät GR = BK == null ? null : BK.getGR(SA.ID.GR);
            if (BK == null || (GR == null && !(SA is SysAuftrag_EMIS)))
            {
                SA.Status = AuftragsStatus.ErrSysIDKannNichtAufgelöstWerden;
                return;
            }
            SA.Status = AuftragsStatus.InArbeit;
            if (Controller_GR.CreateAuftrag(SA, GR) == null)
            {
                if (SA.Status >= 0) SA.Status = AuftragsStatus.ErrDatenpunktNichtGefunden;
                return;
            }
            if (SA.Status < 0) return;
            SAP.Aufträge.Add(SA, BK);
            Verbindung V = VW.CreateVerbindung(BK);
            if (V.IsConnected)
                Send(SA, BK);
            else
            {
                SA.Status = AuftragsStatus.WarteAufVerbindung;
                if (!VW.Open(BK)) Ende(SA, AuftragsStatus.ErrFehlerBeimVerbindungsAufbau);
            }
        }

        void Send(SysAuftrag SA, Buskoppler BK)
        {
            SA.Status = AuftragsStatus.InArbeit;
            eStatus E = VW.AddAuftrag(BK, SA.Auftrag);
            if (E != eStatus.OK) Ende(SA, E == eStatus.ErrAuftragListeVoll ? AuftragsStatus.ErrBuskopplerAuftragslisteVoll : Controller_GR.GetSysAuftragsStatusFrom_Status(E));
        }

        void Ende(SysAuftrag SA, AuftragsStatus Status)
        {
            SA.Status = Status;
            SAP.Aufträge.Remove(SA);
        }

        List<SysAuftrag> Waiting(object BKid)
        {
            List<SysAuftrag> L = new List<SysAuftrag>();
            foreach (KeyValuePair<SysAuftrag, Buskoppler> KV in SAP.Aufträge)
                if (KV.Key.Status == AuftragsStatus.WarteAufVerbindung && KV.Value.ID.CompareTo((BKID)BKid) == 0) L.Add(KV.Key);
            return L;
        }

        internal void V_OnConnectWithObj(object obj)
        {
            lock (Sync)
                foreach (SysAuftrag SA in Waiting(obj)) Send(SA, SAP.Aufträge[SA]);
        }

        internal void V_OnDisconnectWithObj(object obj)
        {
            lock (Sync)
                foreach (SysAuftrag SA in Waiting(obj)) Ende(SA, AuftragsStatus.ErrNotConnected);
        }

        internal void V_OnErrorWithObj(object obj, eStatus Status)
        {
            lock (Sync)
                foreach (SysAuftrag SA in Waiting(obj)) Ende(SA, Controller_GR.GetSysAuftragsStatusFrom_Status(Status));
        }

        /// <summary>
        /// A job is back: its error ends the request; a P-NET data block moves on to the next
        /// block until all of Data is done; else the reply is decoded and the request is Fertig.
        /// </summary>
        internal void V_OnAuftragReady(Auftrag A)
        {
            lock (Sync)
            {
                SysAuftrag SA = A.Obj as SysAuftrag;
                if (SA == null || !SAP.Aufträge.ContainsKey(SA)) return;
                AuftragsStatus S = Controller_GR.GetSysAuftragsStatusFrom_Status(A.Status);
                if (S < 0)
                {
                    Ende(SA, S);
                    return;
                }
                SysAuftrag_Data SAD = SA as SysAuftrag_Data;
                if (SAD != null)
                {
                    Gerät GR = SAP.Aufträge[SA].getGR(SA.ID.GR);
                    if (SA.Typ != AuftragsTyp.WriteOnce) Controller_GR.GetDataFromAuftrag(SAD);
                    Controller_GR.GetNextDataOffestAndSetAnzahl(SAD, GR);
                    if (SAD.PosNext < SAD.Data.Length)
                    {
                        if (SA.Typ == AuftragsTyp.WriteOnce) Controller_GR.SetDataFromAuftrag(SAD);
                        Send(SA, SAP.Aufträge[SA]);
                        return;
                    }
                }
                else if (SA.Typ != AuftragsTyp.WriteOnce || SA is SysAuftrag_EMIS)
                {
                    S = Controller_GR.GetValueFromAuftrag(SA);
                    if (S < 0 || SA.Status < 0)
                    {
                        Ende(SA, S < 0 ? S : SA.Status);
                        return;
                    }
                }
                Ende(SA, AuftragsStatus.Fertig);
            }
        }

        /// <summary>
        /// Starts a request on its first call (state Nochnichtgesendet); then tells its progress
        /// and whether it has ended (Fertig or an error).
        /// </summary>
        internal AuftragsStatus DoAuftrag(SysAuftrag SA, out float Fortschritt, out bool Abgeschlossen)
        {
            lock (Sync)
            {
                if (SA.Status == AuftragsStatus.Nochnichtgesendet) Start(SA);
                Abgeschlossen = SA.Status == AuftragsStatus.Fertig || SA.Status < 0;
                SysAuftrag_Data SAD = SA as SysAuftrag_Data;
                Fortschritt = Abgeschlossen ? 100 : SAD != null && SAD.Data != null && SAD.Data.Length > 0 ? 100f * SAD.PosNext / SAD.Data.Length : 0;
                return SA.Status;
            }
        }
    }

    /// <summary>
    /// File transfers over P-NET. They are not called here, so no coupler is ever in use by one.
    /// </summary>
    internal class FTPoverPNET
    {
        internal int AnzahlAufträgeUseThisBuskoppler(BKID ID)
        {
            return 0;
        }
    }
}
