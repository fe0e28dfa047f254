/*
 * Describes one configured OPC server by ID and URL, and finds or removes it in the shared client
 * configuration. Its setters call no Changed, unlike DATAPOINT's. While OpcClientSettings is null,
 * Find gives null and Remove changes nothing.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace ConfigFile
{
    /// <summary>
    /// An OPC DA server, reached by its URL.
    /// </summary>
    [Serializable()]
    public class OPCSERVER : OPCCLIENTSETTINGS_MEMBER
    {
        [XmlAttribute]
        public ushort ID { get; set; }

        [XmlAttribute]
        public string URL { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create servers when loading.
        /// </summary>
        public OPCSERVER()
        {
        }

        public OPCSERVER(string URL)
        {
            this.URL = URL;
        }

        public override string ToString()
        {
            return URL;
        }

        public static OPCSERVER Find(ushort ID)
        {
            if (OpcClientSettings == null) return null;
            return OpcClientSettings.OpcServers.FirstOrDefault(os => os.ID == ID);
        }

        /// <summary>
        /// Compares URLs with exact, case-sensitive equality and returns the first match.
        /// </summary>
        public static OPCSERVER Find(string URL)
        {
            if (OpcClientSettings == null) return null;
            return OpcClientSettings.OpcServers.FirstOrDefault(os => os.URL == URL);
        }

        public override void Remove()
        {
            if (OpcClientSettings != null) OpcClientSettings.OpcServers.Remove(this);
        }
    }
}
