using System;
using System.Xml.Serialization;

namespace ConfigFile
{
    /// <summary>
    /// An event that triggers reads or the CSV import. Its ID must stay below 100: the client adds
    /// the server ID times 100 to it.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(TIMEEVENT_INTERVAL))]
    public abstract class TIMEEVENT : OPCCLIENTSETTINGS_MEMBER
    {
        [XmlAttribute]
        public ushort ID { get; set; }

        public static TIMEEVENT Find(ushort ID)
        {
            if (OpcClientSettings == null) return null;
            return OpcClientSettings.TimeEvents.Find(te => te.ID == ID);
        }

        public override void Remove()
        {
            if (OpcClientSettings != null) OpcClientSettings.TimeEvents.Remove(this);
        }
    }

    /// <summary>
    /// Falls due every Interval seconds, counted from Start (seconds since 1980, UTC).
    /// </summary>
    [Serializable()]
    public class TIMEEVENT_INTERVAL : TIMEEVENT
    {
        [XmlAttribute]
        public uint Interval { get; set; }

        [XmlAttribute]
        public uint Start { get; set; }

        public override string ToString()
        {
            if (Interval % 3600 == 0) return string.Format("{0} Std.", Interval / 3600);
            if (Interval % 60 == 0) return string.Format("{0} Min.", Interval / 60);
            return string.Format("{0} Sek.", Interval);
        }
    }
}
