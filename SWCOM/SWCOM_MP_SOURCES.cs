/*
 * Loads and describes metering sources (MPSOURCE) for a device type. LoadMPSources reads a
 * per-type, per-language XML template into a list of MPSOURCE, whose properties map to XML
 * attributes; Find looks one up by ID and CompareTo sorts them by Text.
 */
using System;
using System.Collections.Generic;
using FRAKONET_Tools;
using SWTOOLS;

using System.Xml;
using System.Xml.Serialization;

namespace SWCOM
{
    internal class MP_Sources
    {
        /// <summary>
        /// Builds the path as system path plus TEMPLATES\MP_SOURCES\ and
        /// "{type}_MPSOURCES_{language}.XML", so type 123 with "DE" reads 123_MPSOURCES_DE.XML.
        /// </summary>
        public static Exception LoadMPSources(ushort GrTypNr, string Language, out List<MPSOURCE> MPSources)
        {
            Geräteklasse GrKlasse = FTools.GetGeräteKlasseFromTypNr(GrTypNr);
            string TemplatePath = swtools.ibksl(FTools.GetSystempfad()) + @"TEMPLATES\MP_SOURCES\";

            string Filename;
            Filename = TemplatePath + string.Format("{0}_MPSOURCES_{1}.XML", GrTypNr, Language);
            object Settings;
            Exception ee;
            ee = GeräteKonfiguration.Konfiguration.LoadFromFile(Filename, typeof(List<MPSOURCE>), out Settings);
            if (ee == null)
            {
                // The as-cast gives null if the loaded object is not a List<MPSOURCE>.
                MPSources = Settings as List<MPSOURCE>;
                return null;
            }
            else
            {
                // On failure callers still get an empty list, and the returned exception wraps the
                // load error as its inner exception.
                MPSources = new List<MPSOURCE>();
                return new Exception(Alarm_Analog_Sources_Res.ErrLoadingMeteringsources, ee);
            }

        }
    }

    [Serializable]
    public class MPSOURCE : IComparable
    {
        [XmlAttribute]
        public UInt16 ID { get; set; }
        [XmlAttribute]
        public ValueType Type { get; set; }
        [XmlAttribute]
        public string Text { get; set; }
        [XmlAttribute]
        public string TextInvertiert { get; set; }
        [XmlAttribute]
        public string Einheit { get; set; }
        [XmlAttribute]
        public string Group { get; set; }
        [XmlAttribute]
        public string GroupName { get; set; }
        [XmlAttribute]
        public bool isMeter { get; set; }
        [XmlAttribute]
        public bool isAlarm { get; set; }
        [XmlAttribute]
        public bool isAnalog { get; set; }
        [XmlAttribute]
        public double Analog_Min { get; set; }
        [XmlAttribute]
        public double Analog_Max { get; set; }

        /* Messwertquelle mit ID finden und zurückliefern
         */
        public static MPSOURCE Find(UInt16 ID, List<MPSOURCE> MeteringSources)
        {
            // Returns the first source with this ID, or null when none matches.
            foreach (MPSOURCE TS in MeteringSources)
            {
                if (TS.ID == ID) return TS;
            }
            return null;
        }

        public override string ToString()
        {
            return Text;
        }

        
        /// <summary>
        /// Sorts by Text with culture-sensitive comparison; obj that is not an MPSOURCE becomes
        /// null and throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return Text.CompareTo((obj as MPSOURCE).Text);
        }
    }
}
