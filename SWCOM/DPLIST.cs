/*
 * Holds, for one device type, the measuring point list and the data point list, both keyed by
 * ushort id and kept sorted, plus the path of the device's template or description file. The
 * constructor only creates the two empty lists and resolves that path; it neither fills the lists
 * nor reads the file. DPMP_ReadException is the exception type for errors while reading these
 * points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Globalization;
using FRAKONET_Tools;

namespace SWCOM
{
    public class DPLIST
    {
        /// <summary>
        /// die Gerätetypnummer (=TypeID)
        /// </summary>

        public ushort TypNr
        {
            get;
            set;
        }

        /// <summary>
        /// die Messpunktliste
        /// </summary>
        public SortedList<ushort, MP_Base> MPList
        {
            get;
            set;
        }

        /// <summary>
        /// die Datenpunktliste
        /// </summary>
        public SortedList<ushort, DP_Base> DPList
        {
            get;
            set;
        }

        /// <summary>
        /// Zugriff auf die Datenpunktliste
        /// </summary>
        public DP_Base this[ushort i]
        {
            // Uses SortedList's indexer, so reading an id that is not in DPList throws
            // KeyNotFoundException, while setting adds the entry or replaces an existing one.
            get
            {
                return DPList[i];
            }
            set
            {
                DPList[i] = value;
            }
        }

        /// <summary>
        /// Enthält den Dateinamen der Geräte-Template-Datei
        /// </summary>
        public string GeräteTemplateDateiname
        {
            get;
            set;
        }


        public DPLIST(ushort TypNr, Gerät GR, DeviceTreeSource DTS)
        {
            this.TypNr = TypNr;
            MPList = new SortedList<ushort, MP_Base>();
            DPList = new SortedList<ushort, DP_Base>();

            // Takes the first two letters of the current culture name, for example "de-DE" gives
            // "de", as the language suffix of template names.
            string Sprache = CultureInfo.CurrentCulture.Name.Substring(0, 2);
            string Dateiname;
            if (DTS!= DeviceTreeSource.FRAKONET_OPC_SYSTEM)
            {
                string Systempfad = FTools.GetSystempfad();
                // Real devices with a type number below 1000 share one template per type, for
                // example TypNr 42 under de-DE resolves to TEMPLATES\42_de.TCF. Virtual devices
                // and higher type numbers use a per-device DCF file under the DS folder of
                // GR.BK.DS.
                if (TypNr < 1000 && !(GR is Gerät_Virtual))
                    Dateiname = Path.Combine(Systempfad, @"TEMPLATES\" + TypNr.ToString() + "_" + Sprache + ".TCF");
                else
                    Dateiname = Path.Combine(Systempfad, @"DS\DS" + GR.BK.DS.ID.ToString() + @"\LASTREADWRITE\GR" + GR.ID.ToString() + ".DCF");
            }
            else
            {
                string Systempfad = FTools.GetOPCSystempfad();
                Dateiname = Path.Combine(Systempfad, @"BK\GR" + GR.ID.ToString() + ".DCF");
            }

            // A missing file leaves GeräteTemplateDateiname as an empty string instead of
            // throwing, so callers must test for empty before opening it.
            if (File.Exists(Dateiname))
                GeräteTemplateDateiname = Dateiname;
            else
                GeräteTemplateDateiname = string.Empty;
        }

    }

    /// <summary>
    /// Typ für Exceptions beim Lesen von Daten- und Messpunkten
    /// </summary>
    public class DPMP_ReadException : Exception
    {
        public DPMP_ReadException() 
        {
        }

        public DPMP_ReadException(string Message)
            : base(Message)
        {
        }

    }


}
