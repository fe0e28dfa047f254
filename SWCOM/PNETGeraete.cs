using System;
using System.Collections.Generic;
using FRAKOCOM;
using FRAKONET_Tools;

namespace SWCOM
{
    /// <summary>
    /// The P-NET devices of a bus coupler, found over its open connection.
    /// </summary>
    public class PNETGeraete
    {
        Buskoppler BK;

        public event NewBusAdrEventHandler NewBusAdr;
        public event GerätFoundEventHandler GerätFound;

        public PNETGeraete(Buskoppler BK)
        {
            this.BK = BK;
        }

        /// <summary>
        /// True for the couplers that reach their P-NET devices over TCP/IP (EPX_TCP, EMX_TCP).
        /// </summary>
        public static bool IsTCPIP_Device(BuskopplerTyp Typ)
        {
            return Typ == BuskopplerTyp.EPX_TCP || Typ == BuskopplerTyp.EMX_TCP;
        }

        /// <summary>
        /// Asks bus addresses 9 to 124 for their identification string (software number 4,
        /// offset 3, "&lt;IdentName&gt; V &lt;version&gt; SN &lt;serial number&gt;") and reports
        /// each device of a type from TypNrMin to TypNrMax (known by the IdentName of its template)
        /// with at least MinVersion. An address that does not answer is passed; a lost connection
        /// or Abbruch from an event stops the search.
        /// </summary>
        public void Find(UInt16 TypNrMin, UInt16 TypNrMax, UInt16 MinVersion, out eStatus E)
        {
            Dictionary<string, UInt16> Typen = new Dictionary<string, UInt16>();
            for (int Typ = TypNrMin; Typ <= TypNrMax; Typ++)
            {
                TCFInfoEntry Entry = TCFInfoEntry.Read((UInt16)Typ);
                if (Entry != null) Typen[Entry.IdentName] = (UInt16)Typ;
            }
            Verbindung V = (Verbindung)BK.Verbindung;
            bool Abbruch = false;
            for (byte BusAdr = 9; BusAdr <= 124; BusAdr++)
            {
                if (NewBusAdr != null) NewBusAdr(BusAdr, out Abbruch);
                if (Abbruch) break;
                Auftrag_PNET A = new Auftrag_PNET(BusAdr, 4, 3, 0x13, eRW.Read);
                E = V.DoAuftrag(A);
                if (E == eStatus.ErrNotConnected) return;
                if (E != eStatus.Success) continue;

                string IdenStr = A.rString();
                string[] Parts = IdenStr.Split(new[] { " V ", " SN " }, StringSplitOptions.None);
                UInt16 Typ, Version;
                if (Parts.Length != 3 || !Typen.TryGetValue(Parts[0], out Typ) || !UInt16.TryParse(Parts[1], out Version) || Version < MinVersion)
                    continue;
                GeräteInfo GI = new GeräteInfo { Gerätename = Parts[0], Version = Version, SerNr = FTools.GetSerNrFromIdenStr(IdenStr), Gerätetyp = Typ };
                if (GerätFound != null) GerätFound(GI, out Abbruch);
                if (Abbruch) break;
            }
            E = Abbruch ? eStatus.ErrAuftragAbgebrochen : eStatus.Success;
        }
    }
}
