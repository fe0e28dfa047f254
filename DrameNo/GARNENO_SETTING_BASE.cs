using System;
using System.Xml.Serialization;
using FRAKONET_Tools;


namespace DrameNo
{
    //----------------------------------------------
    #region Ablageversionen
    /// <summary>
    /// Standard Configurationen
    /// </summary>
    [Serializable]
    public abstract class DRAMENO_BASE
    {
        private uint config_Version; 

        /// <summary>
        /// Each device class supplies its own check, which receives the sources as a plain object.
        /// </summary>
        public abstract void CheckAndCompleteConfig(object MPSOURCEs);


        /// <summary>
        /// Device Class for this Configuration
        /// </summary>
        [XmlAttribute]
        public Geräteklasse Config_DeviceClass { get; set; }

        /// <summary>
        /// Description for this Configuration
        /// </summary>
        [XmlAttribute]
        public string Config_Description { get; set; }

        /// <summary>
        /// Version for this Configuration
        /// </summary>
        [XmlAttribute]
        public uint Config_Version
        {
            get { return config_Version; }
            set { config_Version = value; }
        }

        /// <summary>
        /// The date is stored as an unsigned number attribute, not as a DateTime.
        /// </summary>
        [XmlAttribute]
        public uint Config_Date { get; set; }
        /// <summary>
        /// What type of Config this is
        /// </summary>
        [XmlAttribute]
        public ConfigType Config_Type { get; set; }


        /// <summary>
        /// Default Constructor
        /// </summary>
        public DRAMENO_BASE()
        {
            // Every new configuration starts as Complete, which is also the enum default, so an
            // instance is only Partial if Config_Type is set explicitly.
            Config_Type = ConfigType.Complete;

        }

        /// <summary>
        /// Mark changed to rerequest on communiation
        /// </summary>
        public void MarkChanged()
        {
            // Zero is the changed marker, so any version value other than zero counts as unchanged
            // and the configuration is then not requested again.
            Config_Version = 0;
        }
    }
    #endregion





    
    //----------------------------------------------
    /// <summary>
    /// Configuration Type
    /// </summary>
    public enum ConfigType
    {
        Complete,
        Partial
    }
}
