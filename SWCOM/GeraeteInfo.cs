using System;

namespace SWCOM
{
    /// <summary>
    /// A device found on a bus: its identification name, serial number, version and type.
    /// </summary>
    public class GeräteInfo
    {
        public string Gerätename { get; set; }
        public UInt32 SerNr { get; set; }
        public UInt16 Version { get; set; }
        public UInt16 Gerätetyp { get; set; }

        public GeräteInfo Clone()
        {
            return (GeräteInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// What the template of a device type (TEMPLATES\&lt;Typ&gt;_&lt;language&gt;.TCF) says of it
    /// in its line "INFO;&lt;IdentName&gt;": the name its P-NET identification string starts with.
    /// </summary>
    public class TCFInfoEntry
    {
        public string IdentName { get; set; }

        /// <summary>
        /// The entry of a P-NET type (below 1000); null when it has no template or no INFO line.
        /// </summary>
        public static TCFInfoEntry Read(UInt16 TypNr)
        {
            if (TypNr >= 1000) return null;
            string FileName = new DPLIST(TypNr, null, DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir).GeräteTemplateDateiname;
            if (FileName == string.Empty) return null;
            foreach (string Line in System.IO.File.ReadAllLines(FileName))
            {
                string[] Columns = Line.Split(';');
                if (Columns[0].Trim() == "INFO" && Columns.Length > 1) return new TCFInfoEntry { IdentName = Columns[1].Trim() };
            }
            return null;
        }
    }

    /// <summary>
    /// A pool of jobs, handed on when it has been cleared (OnPoolClearedEventHandler).
    /// </summary>
    public class Pool
    {
    }
}
