using System;
using System.Collections.Generic;

namespace SWCOM
{
    /// <summary>
    /// The plant: its data collectors, each with its bus couplers and their devices.
    /// </summary>
    public class DEVICETREE
    {
        public List<Datensammler> DSList { get; set; }

        public DEVICETREE()
        {
            DSList = new List<Datensammler>();
        }

        /// <summary>
        /// The collector with this ID; null when there is none.
        /// </summary>
        public Datensammler getDS(UInt16 ID)
        {
            foreach (Datensammler DS in DSList)
                if (DS.ID == ID) return DS;
            return null;
        }
    }

    /// <summary>
    /// A data collector (DS) and its bus couplers. VerbindungsStr is the content of its connection
    /// file.
    /// </summary>
    public class Datensammler
    {
        public DEVICETREE DT { get; set; }
        public UInt16 ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public UInt16 TypNr { get; set; }
        public UInt16 Konfig_Version { get; set; }
        public string VerbindungsStr { get; set; }
        public List<Buskoppler> BKList { get; set; }
        public UInt16 Alarmcounter { get; set; }

        public Datensammler(DEVICETREE DT, UInt16 ID, string VerbindungsStr)
        {
            this.DT = DT;
            this.ID = ID;
            this.VerbindungsStr = VerbindungsStr;
            BKList = new List<Buskoppler>();
        }

        public Datensammler(DEVICETREE DT, UInt16 ID, string VerbindungsStr, string Name, string Description)
            : this(DT, ID, VerbindungsStr)
        {
            this.Name = Name;
            this.Description = Description;
        }

        /// <summary>
        /// The host of the collector, from "TCP=&lt;host&gt;:&lt;port&gt;" of its connection
        /// string; "" when there is none.
        /// </summary>
        public string GetIPAddr()
        {
            foreach (string Part in VerbindungsStr.Split(';'))
            {
                string[] kv = Part.Split('=');
                if (kv.Length == 2 && kv[0].Trim().ToUpper() == "TCP")
                    return kv[1].Trim().Split(':')[0];
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// The key of a bus coupler: the collector's ID and the coupler's number in it.
    /// </summary>
    [Serializable]
    public class BKID
    {
        public UInt16 DS { get; set; }
        public UInt16 BK { get; set; }

        public BKID()
        {
        }

        public BKID(UInt16 DS, UInt16 BK)
        {
            this.DS = DS;
            this.BK = BK;
        }

        public BKID Clone()
        {
            return new BKID(DS, BK);
        }

        /// <summary>
        /// 0 when both numbers are equal; else the order by collector, then coupler.
        /// </summary>
        public int CompareTo(BKID ID)
        {
            if (DS != ID.DS) return DS.CompareTo(ID.DS);
            return BK.CompareTo(ID.BK);
        }
    }
}
