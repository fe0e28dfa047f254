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
    /// A pool of jobs, handed on when it has been cleared (OnPoolClearedEventHandler).
    /// </summary>
    public class Pool
    {
    }
}
