/*
 * Describes one bus coupler of a data collector: its identity, type and connection settings, the
 * devices (Gerät objects) registered on it, and runtime links that are kept out of XML. The
 * XmlElement and XmlAttribute members are what XmlSerializer writes and reads, while XmlIgnore
 * members such as DS, Verbindung and TimeToDisconnect exist only at run time. Static helpers
 * classify a coupler type and map it to a display string, and Find, getGR and BusAddrInUse search
 * their lists linearly. CopyFrom and Clone implement ICopyableObject, and CompareTo orders
 * couplers by Name.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using SWTOOLS;
using FRAKONET_Tools;


namespace SWCOM
{
    [Serializable]
    public class Buskoppler : ICopyableObject, IComparable
    {
        /* Busknoten ID */
        [XmlElement]
        public BKID ID { get; set; }

        /* Buskopplungsname */
        [XmlAttribute]
        public string Name { get; set; }

        /* Buskopplungsbeschreibung */
        [XmlAttribute]
        public string Description { get; set; }

        /* Buskopplungstyp */
        [XmlAttribute]
        public BuskopplerTyp Typ { get; set; }
        /* Connectionstring and/or optional vpn name*/
        [XmlAttribute]
        public string EMIS_BK_ConnectionStr { get; set; }
        [XmlAttribute]
        public bool ConnectedViaVPN { get; set; }

        /// <summary>
        /// Numeric value of the Typ enum, which TypStr passes to FTools.
        /// </summary>
        [XmlIgnore]
        public UInt16 TypNr
        {
            get { return (UInt16)Typ; }
        }

        [XmlIgnore]
        public string TypStr
        {
            // Text comes from FTools by type number, whereas the static GetTypStr below maps the
            // enum to SWCOM strings directly.
            get { return FTools.GetBuskopplerTypStrFromTypNr(TypNr); }
        }

        /* Kennung der Verbindung - COM-Port, IP-Adresse, USB-Port */
        [XmlAttribute]
        public string VerbindungsStr { get; set; }

        /* Liste der am Busknoten angemeldeten Geräte */
        [XmlArray("GR_SETTINGS")]
        [XmlArrayItem("GR")]
        public List<Gerät> GRList { get; set; }

        /* Link zum Datensammler */
        [XmlIgnore]
        public object Verbindung { get; set; }

        /// <summary>
        /// Set by the constructors but not serialized, so a coupler read from XML has DS null until
        /// it is assigned.
        /// </summary>
        [XmlIgnore]
        public Datensammler DS { get; set; }

        [XmlIgnore]
        internal DateTime TimeToDisconnect { get; set; }

        [XmlIgnore]
        public bool IsTCPIP_Device
        {
            // Decided by PNETGeraete from the enum type alone, not from VerbindungsStr.
            get { return PNETGeraete.IsTCPIP_Device(Typ); }
        }
        
        [XmlIgnore]
        public Object ConfigControl
        {
            get;
            set;
        }

        /// <summary>
        /// Not serialized and not carried over by CopyFrom.
        /// </summary>
        [XmlIgnore]
        internal bool SysAuftragsVerwaltungsEventsAssigned = false;

        /// <summary>
        /// XmlSerializer and Clone both need this parameterless constructor; every other
        /// constructor chains to it, so GRList is non-null right after any construction.
        /// </summary>
        public Buskoppler()
        {
            GRList = new List<Gerät>();
            ConnectedViaVPN = false;
        }

        public Buskoppler(Datensammler DS, BKID ID) : this()
        {
            this.DS = DS;
            this.ID = ID;
        }

        /* Initialisierung mit Parametern */
        public Buskoppler(Datensammler DS, BKID ID, BuskopplerTyp Typ, string VerbindungsStr)
            : this(DS, ID)
        {
            this.Typ = Typ;
            this.VerbindungsStr = VerbindungsStr;
        }

        /* Initialisierung mit Parametern */
        public Buskoppler(Datensammler DS, BKID ID, BuskopplerTyp Typ, string VerbindungsStr, string Name, string Description) : this (DS, ID, Typ, VerbindungsStr)
        {
            this.Name = Name;
            this.Description = Description;
        }

        /* Gerät für ID finden */
        public Gerät getGR(UInt16 ID)
        {
            // Returns the first device whose ID matches, or null when none does or the list is
            // empty.
            foreach (Gerät GR in GRList)
            {
                if (GR.ID == ID) return GR;
            }
            return null;
        }

        public bool BusAddrInUse(UInt16 BusAdr)
        {
            // Only Gerät_PNET entries carry a bus address; other device types in GRList are
            // skipped and never report an address as used.
            foreach (Gerät GR in GRList)
            {
                if (GR is Gerät_PNET)
                {
                    Gerät_PNET GRP = GR as Gerät_PNET;
                    if (GRP.BusAdr == BusAdr) return true;                   
                }
            }
            return false;
        }

        public override string ToString()
        {
            return Name;
        }
        
        /* Prüfe ob P-NET-Buskoppler */
        public static bool isPNETBusKoppler(BuskopplerTyp Typ)
        {
            // Only EMIS_BK, EMPEMT_SER, EMG and EPX_TCP count as P-NET couplers; every other value
            // falls to default and returns false.
            switch (Typ)
            {

                case BuskopplerTyp.EMIS_BK:
                    return true;
                case BuskopplerTyp.EMPEMT_SER:
                    return true;
                case BuskopplerTyp.EMG:
                    return true;
                case BuskopplerTyp.EPX_TCP:
                    return true;
                default:
                    return false;
            }
        }

        public static string GetTypStr(BuskopplerTyp Typ)
        {
            // Each listed type maps to its SWCOM string; any value without a case, such as a
            // number cast to the enum, gets BKTyp_Unknown.
            switch (Typ)
            {
                case BuskopplerTyp.EMIS_BK:
                    return SWCOM.BKTyp_EMIS_BK;
                case BuskopplerTyp.PQM_BK:
                    return SWCOM.BKTyp_PQM_BK;
                case BuskopplerTyp.EMPEMT_SER:
                    return SWCOM.BKTyp_EMPEMT_SER;
                case BuskopplerTyp.EMG:
                    return SWCOM.BKTyp_EMG;
                case BuskopplerTyp.EM_SER:
                    return SWCOM.BKTyp_EM_SER;
                case BuskopplerTyp.EML_SER:
                    return SWCOM.BKTyp_EML_SER;
                case BuskopplerTyp.EPX_TCP:
                    return SWCOM.BKTyp_EPX_TCP;
                case BuskopplerTyp.EMX_TCP:
                    return SWCOM.BKTyp_EMX_TCP;
                case BuskopplerTyp.MBUS:
                    return SWCOM.BKTyp_MBUS;
                case BuskopplerTyp.MODBUS:
                    return SWCOM.BKTyp_MODBUS;
                case BuskopplerTyp.MODBUS_TCP:
                    return SWCOM.BKTyp_MODBUS_TCP;
                case BuskopplerTyp.EIB:
                    return SWCOM.BKTyp_EIB;
                case BuskopplerTyp.VIRTUAL:
                    return SWCOM.BKTyp_VIRTUAL;
                default:
                    return SWCOM.BKTyp_Unknown;
            }
        }

        public static Buskoppler Find(BKID BKid, IEnumerable<Buskoppler> BKList)
        {
            foreach (Buskoppler BK in BKList)
            {
                // A match is BKID.CompareTo returning 0; the first match in enumeration order is
                // returned, null if there is none.
                if (BK.ID.CompareTo(BKid) == 0) return BK;
            }
            return null;
        }

        #region ICopyableObject Members

        
        public void CopyFrom(ICopyableObject obj)
        {
            // The cast throws InvalidCastException when obj is not a Buskoppler.
            Buskoppler BK = (Buskoppler)obj;
            if (ID == null) ID = new BKID();
            // ID is the only member cloned; GRList, Verbindung and DS are assigned by reference,
            // so copy and source share one device list and one connection object. ConfigControl
            // and SysAuftragsVerwaltungsEventsAssigned are not copied.
            ID = BK.ID.Clone();
            Name = BK.Name;
            Description = BK.Description;
            Typ = BK.Typ;
            GRList = BK.GRList;
            Verbindung = BK.Verbindung;
            VerbindungsStr = BK.VerbindungsStr;
            DS = BK.DS;
            TimeToDisconnect = BK.TimeToDisconnect;
            EMIS_BK_ConnectionStr = BK.EMIS_BK_ConnectionStr;
            ConnectedViaVPN = BK.ConnectedViaVPN;
        }

        public ICopyableObject Clone()
        {
            // Creating the runtime type gives a subclass instance when this is a subclass; the
            // type needs a public parameterless constructor.
            Type t = this.GetType();
            ICopyableObject KopieObj = (ICopyableObject)Activator.CreateInstance(t);

            KopieObj.CopyFrom(this);
            return KopieObj;
        }
        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Orders couplers by Name with culture-sensitive string comparison; a null Name here
            // throws NullReferenceException, and obj must be a Buskoppler.
            return this.Name.CompareTo(((Buskoppler)obj).Name);
        }

        #endregion
    }
}
