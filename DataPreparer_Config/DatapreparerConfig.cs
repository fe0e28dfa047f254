/*
 * Holds the data preparer's database connection and import settings, each persisted as an XML
 * attribute in one file under the system folder. The constructor fills in defaults, including a
 * password obtained through DB_password with the class key. StoreConfig saves a copy whose
 * password is hex-encoded with SWTOOLS.CodeDecode, and LoadConfig reads the file back and decodes
 * the password again. Both return an Exception instead of throwing, and a null return means
 * success.
 */
using DataPreparer_Config;
using DataPreparerToolsAndDef;
using DB_Password;
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace DataPreparer_Config {
  [Serializable()]
  public class DatapreparerConfig : FRAKONET_Tools.CopyableObject {
    public DatapreparerConfig() {

      DB_Type = DB_Type.Firebird;
      DB_Hostname = "localhost";
      // The PREP database path depends on DB_Type, so DB_Type must be assigned before this line.
      DB_DatabaseName_PREP = DataPreparerTools.GetDataBasePath(DB_Type, DB_PREPRAW.PREP);
      DB_UserName = "garneno";
      DB_Password = new DB_password(key).Get_Firebird_PW_For_User_GARNENO();
      DS_Filter = "DS_FILTER=; INCLUDEVIRTUALDS";
      OnlyChannels = false;
      ReadNamesAndUnits = false;
      MinImportDate = new DateTime(2000, 1, 1);
      Delete_Mode = DPValues_Delete_Mode.No;
      // Stored as a culture name string such as "de-DE" rather than as a CultureInfo, so it can be
      // written as an XML attribute.
      Culture = System.Globalization.CultureInfo.InstalledUICulture.ToString();
      InterpolateValuesWhenMovingOnGrid = false;
      DaysToReadFromHDBperDeviceBeforeImport = 90;
    }
    [XmlAttribute]
    public string DB_Hostname { get; set; }
    /// <summary>
    /// Backing field for DB_DatabaseName_PREP; ToString reads it directly.
    /// </summary>
    string DB_DatabaseName;
    [XmlAttribute]
    public string DB_DatabaseName_PREP { get { return DB_DatabaseName; } set { DB_DatabaseName = value; } }

    string dB_DatabaseName_RAW;
    [XmlAttribute]
    public string DB_DatabaseName_RAW {
      get {
        // The RAW name is derived from the PREP name on every read, e.g. "...PREP_EMIS.FDB"
        // becomes "...RAW_EMIS.FDB", so a value set through the setter is overwritten on the next
        // get. A null PREP name makes Replace throw.
        dB_DatabaseName_RAW = DB_DatabaseName_PREP.Replace("PREP_EMIS", "RAW_EMIS");
        return dB_DatabaseName_RAW;
      }
      set {
        dB_DatabaseName_RAW = value;
      }
    }

    [XmlAttribute]
    public DB_Type DB_Type {get;set;}
    [XmlAttribute]
    public string DB_UserName { get; set; }
    [XmlAttribute]
    public string DB_Password { get; set; }
    [XmlAttribute]
    public string DS_Filter { get; set; }
    [XmlAttribute]
    public bool OnlyChannels { get; set; }
    [XmlAttribute]
    public bool ReadNamesAndUnits { get; set; }
    [XmlAttribute]
    public DateTime MinImportDate { get; set; }
    [XmlAttribute]
    public int DaysToReadFromHDBperDeviceBeforeImport { get; set; }
    [XmlAttribute]
    public bool InterpolateValuesWhenMovingOnGrid { get; set; }
    [XmlAttribute]
    public DPValues_Delete_Mode Delete_Mode { get; set; }

    [XmlAttribute]
    public string Culture { get; set; }

    public override String ToString() {
      // The password and the RAW database name are not included in this listing.
      return ("DPType                                = " + DB_Type + "\n" + "DB_Hostname                           = " + DB_Hostname + "\n" + "DB_DatabaseName                       = " + DB_DatabaseName + "\n" + "DB_UserName                           = " + DB_UserName + "\n" + "DS-Filter                             = " + DS_Filter + "\n" + "Only Channels                         = " + OnlyChannels.ToString() + "\n" + "Read names and units                  = " + ReadNamesAndUnits.ToString() + "\n" + "Min. import date                      = " + MinImportDate + "\n" + "DaysToReadFromHDBperDeviceBeforImport = " + DaysToReadFromHDBperDeviceBeforeImport + "\n" + "Delete mode                           = " + Delete_Mode + "\n" + "Culture                               = " + Culture + "\n" + "InterpolateValuesWhenMovingOnGrid     = " + InterpolateValuesWhenMovingOnGrid.ToString());
    }


    const string key = "<encryption-key>";

    public static Exception StoreConfig(DatapreparerConfig DC) {
      DatapreparerConfig DPC = new DatapreparerConfig();
      // Works on a copy so that encoding the password does not change the caller's instance, which
      // keeps its plain password.
      DPC.CopyFrom(DC);
      string filename = GetConfigFilename();
      string dirName = Path.GetDirectoryName(filename);
      if (!Directory.Exists(dirName))
        Directory.CreateDirectory(dirName);
      SWTOOLS.CodeDecode codeDecode = new SWTOOLS.CodeDecode(key);
      // Encodes the caller's plain password and stores the hex string only on the copy that is
      // saved.
      DPC.DB_Password = codeDecode.CodeToHexStr(DC.DB_Password);
      return GeräteKonfiguration.Konfiguration.SaveToFile(filename, DPC);
    }

    public static Exception LoadConfig(out DatapreparerConfig DC) {
      string filename = GetConfigFilename();
      object o;
      // Reports failure as the returned exception rather than by throwing; o holds the
      // deserialized object only when e is null.
      Exception e = GeräteKonfiguration.Konfiguration.LoadFromFile(filename, typeof(DatapreparerConfig), out o);


      if (e == null) {
        DC = (DatapreparerConfig)o;
        SWTOOLS.CodeDecode codeDecode = new SWTOOLS.CodeDecode(key);
        DC.DB_Password = codeDecode.DecodeFromHexStr(DC.DB_Password);
      }
      else {
        // On any load failure the caller still gets a non-null config with constructor defaults,
        // and the error is passed back in the return value.
        DC = new DatapreparerConfig();
      }
      return e;
    }

    static string GetConfigFilename() {
      return FRAKONET_Tools.FTools.GetSystempfad() + "KONFIGPRGDATA\\DATAPREPARER\\DATAPREPARER.XML";
    }
  }
}
