/*
 * Defines XML-serializable settings classes that raise PropertyChanged whenever a property is set.
 * The abstract base gives subclasses one static settings reference and a Remove method they must
 * implement; BASIC_SETTINGS holds a single ushort that defaults to 8.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

//******** OPCCLIENT IDENTIFIERS CONFIGURATION******** 
namespace ConfigFile
{
    [Serializable()]
    public abstract class OPCCLIENTSETTINGS_MEMBER : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every subclass instance reads and writes the same reference.
        /// </summary>
        public static OPCCLIENT_SETTINGS OpcClientSettings;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Changed(string PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }
        public abstract void Remove();
    }

    #region BASIC SETTINGS
    [Serializable()]
    public class BASIC_SETTINGS : INotifyPropertyChanged
    {
        private ushort cSV_Import_TimeEvent_ID;

        /// <summary>
        /// XmlSerializer writes this value as an XML attribute rather than a child element.
        /// </summary>
        [XmlAttribute]
        public ushort CSV_Import_TimeEvent_ID  
        {
            get { return cSV_Import_TimeEvent_ID; }
            set { cSV_Import_TimeEvent_ID = value; Changed("CSV_Import_TimeEvent_ID"); }
        }
        
        public BASIC_SETTINGS()
        {                        
            // Set through the property, so Changed runs here, but no handler can be attached yet.
            CSV_Import_TimeEvent_ID = 8;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Changed(string PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }
    }
    #endregion
}
