/*
 * Defines the shared vocabulary of the SWCOM namespace: enums for how data points are processed
 * and shown, raw data types, job types and states, FTP commands and reply codes, bus and bus
 * coupler kinds and channel categories, plus the delegate signatures used for callbacks. The enums
 * hold no logic, so their numeric values are the contract. AuftragsStatus and FTPAntwortStatus are
 * tied together by arithmetic, and several enums use implicit numbering that shifts when members
 * are inserted. A default-initialized field holds 0, which is a named member in most of these
 * enums, but not in AuftragsTyp or BuskopplerTyp.
 */
using System;
using System.IO;
using System.Net.Sockets;
using FRAKONET_Tools;
using FRAKOCOM;
using GR_MWS_Info;

namespace SWCOM
{
    #region enums

    /// <summary>
    /// ABLAGE_0_BEI_EREIGNIS is fixed at 13. Members added in front of it would shift the implicit
    /// values of the others, but not this one.
    /// </summary>
    public enum VerarbeitungsArt
    {
        /// <summary>
        /// The implicit values run ONLINE = 0 and MITTEL = 1 up to NEBEN = 9, then ÄNDERUNG = 10,
        /// DIFFDB = 11 and ANZAHL_ÄNDERUNGEN = 12. The explicit 13 therefore equals the next
        /// implicit value. If a member were added before ABLAGE_0_BEI_EREIGNIS, ANZAHL_ÄNDERUNGEN
        /// would also become 13, and two names would share one value.
        /// </summary>
        ONLINE, MITTEL, MAX, MIN, ABS, DIFF_1H, ANZAHL_SCHALT, PROZ_EIN, ANFRAGE, NEBEN,
        /// <summary>
        /// The last four members are marked Obsolete and name MITTEL as the replacement. They stay
        /// declared with values 10 to 13, so numbers that are already stored still map to a name.
        /// </summary>
        [Obsolete("Wird vom Frakonet nicht unterstützt!!! Ersatz: MITTEL")]
        ÄNDERUNG,
        [Obsolete("Wird vom Frakonet nicht unterstützt!!! Ersatz: MITTEL")]
        DIFFDB,
        [Obsolete("Wird vom Frakonet nicht unterstützt!!! Ersatz: MITTEL")]
        ANZAHL_ÄNDERUNGEN,
        [Obsolete("Wird vom Frakonet nicht unterstützt!!! Ersatz: MITTEL")]
        ABLAGE_0_BEI_EREIGNIS = 13,
    };

    public enum Darstellungsart
    {
        /// <summary>
        /// STRING = 0 is explicit and the rest follow it: ANALOG = 1, BINÄR = 2, COSPHI = 3,
        /// PROZSCHALT = 4, ZÄHLER = 5. A zeroed field therefore reads as STRING.
        /// </summary>
        STRING = 0, ANALOG, BINÄR, COSPHI, PROZSCHALT, ZÄHLER
    };

    /// <summary>
    /// Members have implicit values counted from BIT0 = 0. Inserting or reordering members changes
    /// the numbers of all members after that point.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// BIT0 to BIT7 take the values 0 to 7, so each bit member's value equals the bit number in
        /// its name. For example, (int)DataType.BIT5 is 5.
        /// </summary>
        BIT0 = 0, BIT1, BIT2, BIT3, BIT4, BIT5, BIT6, BIT7,
        /// <summary>
        /// BOOL = 8 and BYTE = 9 directly follow the bit members, so WORD starts at 10.
        /// </summary>
        BOOL,
        BYTE,
        WORD, WORD_LBYTE, WORD_HBYTE,
        LWORD, LWORD_INV,
        /// <summary>
        /// INT40 = 19, INT48 = 20 and INT64 = 21 come before INT32 = 22 and INT32_INV = 23, so
        /// numeric order does not follow bit width. Compare these members by name, not with &lt; or
        /// &gt;.
        /// </summary>
        INT8, INT16, INT16_LBYTE, INT16_HBYTE, INT40, INT48, INT64,
        INT32, INT32_INV,
        BY40, BY48, BY64,
        SINGLE, SINGLE_INV,
		DOUBLE, DOUBLE_INV,
		STRING, BARRAY,
        PZEIT, COSBYTE, COSINT, COSSING, EML48, MOD10000,
        /// <summary>
        /// None is last with value 39, the highest value rather than 0, so default(DataType) is
        /// BIT0 and not None.
        /// </summary>
        None
    }    

    public enum VergleichsOperator
    {
        /// <summary>
        /// istGrößer = 0 and istKleiner = 1. There is no member for equality.
        /// </summary>
        istGrößer = 0, istKleiner
    }

    public enum DeviceTreeSource
    {
        /// <summary>
        /// The values run from 0 to 3 in declaration order, so FRAKONET_System_DsXmlFromDsDir is
        /// the zero default.
        /// </summary>
        FRAKONET_System_DsXmlFromDsDir = 0,
        FRAKONET_System_DsXmlFromDsLastReadWriteDir,
        XML_File,
        FRAKONET_OPC_SYSTEM
    }

    /// <summary>
    /// Values of 0 and above are states, and negative values are errors. Code that tests for "less
    /// than 0" depends on this split, so a new error code must be negative.
    /// </summary>
    public enum AuftragsStatus
    {
        OK = 0,
        /// <summary>
        /// Angelegt is an alias with the same value 0 as OK, so a status of 0 cannot tell them
        /// apart, Enum.ToString may return either name, and a switch cannot have case labels for
        /// both. Implicit numbering continues from here: Unbekannt = 1, Nochnichtgesendet = 2,
        /// InArbeit = 3, WarteAufVerbindung = 4, Fertig = 5, Erledigt = 6.
        /// </summary>
        Angelegt = OK,
        Unbekannt,
        Nochnichtgesendet,
        InArbeit,
        WarteAufVerbindung,
        Fertig,
        Erledigt,

        /// <summary>
        /// Values in this range match the members of the same name in FRAKOCOM.eStatus, such as
        /// ErrKeinAuftrag and ErrObjectDisposed. Keep them equal if one side changes.
        /// </summary>
        ErrReadWriteTimeout = -1,
        /// <summary>
        /// -2 and -4 have no member, like the other gaps below, so Enum.IsDefined returns false for
        /// them and ToString gives the bare number.
        /// </summary>
        ErrChecksum = -3,
        ErrNichtBereit = -5,
        ErrZuWenigDaten = -6,
        ErrKeinAuftrag = -7,
        ErrDisconnectTimeout = -8,
        ErrConnectTimeout = -9,
        ErrAuftragNotAssigned = -10,
        ErrNoData = -11,
        ErrAuftragListeVoll = -20,
        ErrAuftragBereitsVorhanden = -22,
        ErrAuftragAbgebrochen = -23,
        ErrUnexpectedData = -30,
        ErrBusy = -31,
        ErrProtokollfehler = -32,
        ErrFalscheDatenlaenge = -33,
        ErrAuftragPasstNichtZumProtokoll = -40,
        ErrAuftragNotSupported = -41,
        ErrProtokollNotSupported = -42,
        ErrBusTypNotSupported = -43,
        ErrUnexpectedCommand = -44,
        ErrCommandNotSupported = -45,
        ErrUnbekannterEMFehler = -99,
        
        /// <summary>
        /// The codes from -100 to -321 follow the protocol-level codes, which end at -99.
        /// </summary>
        ErrNotConnected = -100,
  
       ErrDataOutOfRange = -101,
        
       ErrNotANumber = -102,
       ErrUnknownConnectionType = -103,
       ErrWrongPassword = -200,
       ErrObjectDisposed = -300,

       ErrDeCompressFailed = -320,
       ErrCompressFailed = -321,


       
    #region Devices Status über den SysAuftragslisteSetAuftrag Event

        /// <summary>
        /// Device status codes are -1000 minus the device error number. Example: device error 130
        /// becomes -1130. Placeholders keep the numbers unbroken.
        /// </summary>
        [Information("Gerät antwortet nicht.")]
       DevErrGeraetAntwortetNicht = -1001,
       [Information("Server nicht erreichbar.")]
       DevErrServerNichtErreichbar = -1002,
       /// <summary>
       /// Placeholder names carry the device error number, so DevErr0003 is device error 3, which
       /// gives -1003.
       /// </summary>
       [Information("")]
       DevErr0003 = -1003,
       [Information("")]
       DevErr0004 = -1004,
       [Information("Ungültiger Verbindungsweg.")]
       DevErrUngültigerVerbindungsweg = -1005,
       [Information("Protokoll-Fehler.")]
       DevErrProtokollFehler = -1006,
       [Information("Buskoppler nicht erreichbar.")]
       DevErrBuskopplerNichtErreichbar = -1007,
       [Information("Warte auf DFÜ-Verbindung.")]
       DevErrWarteAufDFUVerbindung = -1008,
       [Information("EMIS 1500 Fehler.")]
       DevErrFehlerInEMIS1500 = -1009,
       [Information("Zu Viele Datenpunkte.")]
       DevErrZuVieleDaten = -1010,
       [Information("Zeitdifferenz zu groß.")]
       DevErrZeitDifferenzZuGross = -1011,
       [Information("Alarmweg exisitert nicht.")]
       DevErrAlarmwegExistiertNicht = -1012,
       [Information("")]
       DevErr0013 = -1013,
       [Information("")]
       DevErr0014 = -1014,
       [Information("")]
       DevErr0015 = -1015,
       [Information("")]
       DevErr0016 = -1016,
       [Information("")]
       DevErr0017 = -1017,
       [Information("")]
       DevErr0018 = -1018,
       [Information("")]
       DevErr0019 = -1019,
       [Information("")]
       DevErr0020 = -1020,
       [Information("")]
       DevErr0021 = -1021,
       [Information("")]
       DevErr0022 = -1022,
       [Information("")]
       DevErr0023 = -1023,
       [Information("")]
       DevErr0024 = -1024,
       [Information("")]
       DevErr0025 = -1025,
       [Information("")]
       DevErr0026 = -1026,
       [Information("")]
       DevErr0027 = -1027,
       [Information("")]
       DevErr0028 = -1028,
       [Information("")]
       DevErr0029 = -1029,
       [Information("")]
       DevErr0030 = -1030,
       [Information("Gerät meldet Busy, versuche es bitte später noch einmal.")]
       DevErrGeraetBusy = -1031,
       [Information("Adresse nicht korrekt.")]
       DevErrAdressFehler = -1032,
       [Information("")]
       DevErr0033 = -1033,
       [Information("")]
       DevErr0034 = -1034,
       [Information("")]
       DevErr0035 = -1035,
       [Information("")]
       DevErr0036 = -1036,
       /// <summary>
       /// DevErr0130 breaks the run after -1036. Device errors 37 to 129 have no member, so such
       /// codes are not defined values of this enum.
       /// </summary>
       [Information("Die Ereignisse des Geräts konnten nicht vollständig ausgelesen werden.")]
       DevErr0130 = -1130,

    #endregion


       /// <summary>
       /// Codes from -10000 downward belong to this library. Leave gaps alone, because codes that
       /// are already stored or passed on keep their meaning.
       /// </summary>
       ErrFehlerBeimVerbindungsAufbau = -10000,
       /// <summary>
       /// -10001 and -10003 have no member. After them the series runs without gaps from -10004 to
       /// -10025.
       /// </summary>
       ErrAuftragLiefertFehlerstatus = -10002,
       ErrSysAuftragslisteVoll = -10004,
       ErrUnbekannterAuftragstyp = -10005,
       ErrDatentypPasstNichtZumAuftrag = -10006,
       ErrFalscherSysAuftragstyp = -10007,
       ErrKeinSysAuftrag = -10008,
       ErrAuftragKonnteNichtErstelltWerden = -10009,
       ErrDatentypKannNichtGeschriebenWerden = -10010,
       ErrSysIDKannNichtAufgelöstWerden = -10011,
       ErrDatenpunktNichtGefunden = -10012,
       ErrBuskopplerAuftragslisteVoll = -10013,
       ErrUnbekanntesGerät = -10014,
       ErrFTPKeinAuftragMitDiesemHandleGefunden = -10015,
       ErrFTPFehlerBeimAusführenDesBefehls = -10016,
       ErrFTPUnbekannterBefehl = -10017,
       ErrFTPUngültigeParamter = -10018,
       ErrFTPBefehlLiefertKeinObjectZurück = -10019,
       ErrFTPBefehlLokaleDateiNichtGefunden = -10020,
       ErrFTPBefehlFehlerBeimSpeichernInLokaleDatei = -10021,
       ErrFTPBefehlDatenFormatUngültig = -10022,
       ErrFTPKeineDatenImZeitbereich = -10023,
       ErrBuskopplerGelöscht = -10024,
       ErrFTPZeitstempelLiegtInDerZukunft = -10025,

       /// <summary>
       /// The FTP error codes are -10100 minus the FTPAntwortStatus value. Example:
       /// KeineBerechtigung = 10 becomes -10110, and Busy = 16 becomes -10116.
       /// </summary>
       ErrFTPVerzeichnisExistiertNicht = -10101,
       ErrFTPDateiexistiertNicht = -10102,
       ErrFTPDateiIstGeöffnet = -10103,
       ErrFTPDateiExistiertBereits = -10104,
       ErrFTPDateiIstZuGroß = -10105,
       ErrFTPAnzahlDatenUngleichDateilänge = -10106,
       ErrFTPDateiKonnteNichtAngelegtWerden = -10107,
       ErrFTPGerätIstNichtKonfiguriert = -10108,
       ErrFTPKeineBerechtigung = -10110,
       ErrFTPBusy = -10116,
       ErrFTPKeineDiesemFilterEntsprechendeDatenGefunden = -10121,
       ErrFTPBuskopplerIDExistiertNicht = -10122,
       ErrFTPDateiIstKeineGültigeFirmware = -10123,
       ErrFTPDateiIstKeineGültigeKonfigurationsdatei = -10124,
       ErrFTPFehlerInKonfigurationsdatei = -10125,
       ErrFTPFehlerBeiDerKomprimierung = -10126,
       ErrFTPGetMWSZuVieleIDs = -10127,
       ErrFTPGetInfoLängeNichtKorrekt = -10128,
       ErrFTPGetInfoLängeÜberschreitetMaximum = -10129,
       /// <summary>
       /// From ErrFTPGetMWSZuVieleIDs = -10127 on, the subtraction rule would need FTPAntwortStatus
       /// values of 27 and higher. That enum defines none of these, so these codes have no matching
       /// reply status.
       /// </summary>
       ErrFTPThreadSyncTimeout = -10130,
       ErrFTPGerätLiefertKeinenDateiname = -10131,
       ErrFTPKeineMWSInfoAufServerVorhanden = -10132,
       ErrFTPFehlerBeimLesenDerMWSInfoVomServer = -10133,
       ErrFTPFehlerBeiScpÜbertragung = -10134,
       ErrFTPFehlerBeimDownload = -10135,
       ErrFTPFehlerBeiDerDekomprimierung = -10136,
       ErrFTPFehlerBeimParsenDerAlarme = -10150,

       /// <summary>
       /// -10199 is a fixed value. FTPAntwortStatus.UnbekannterFehler = 255 would give -10355 by
       /// subtraction, so the subtraction rule does not link these two.
       /// </summary>
       ErrFTPUnbekannterFehler = -10199,
       
       ErrBusAdrWurdeNichtKorrektProgrammiert = -10200,
       ErrTypNrWirdNichtUnterstützt = -10201,
       ErrKeineAkualisierungDerDaten = -10202,

       /// <summary>
       /// These codes form a run without gaps from -10203 to -10211: first the general function,
       /// then the four read variants, then the four write variants.
       /// </summary>
       ErrFunktionWirdBeiDiesemBusNichtUnterstützt = -10203,
       ErrReadWirdBeiDiesemBusNichtUnterstützt = -10204,
       ErrReadBoolWirdBeiDiesemBusNichtUnterstützt = -10205,
       ErrReadStringWirdBeiDiesemBusNichtUnterstützt = -10206,
       ErrReadDataWirdBeiDiesemBusNichtUnterstützt = -10207,
       ErrWriteWirdBeiDiesemBusNichtUnterstützt = -10208,
       ErrWriteBoolWirdBeiDiesemBusNichtUnterstützt = -10209,
       ErrWriteStringWirdBeiDiesemBusNichtUnterstützt = -10210,
       ErrWriteDataWirdBeiDiesemBusNichtUnterstützt = -10211,
       ErrEreignisHatKeinenAnhang = -10220,
       ErrDirectImportEMPQ2300MWS = -10230,

       ErrAllgemein = -10300,
       ErrDatensammlerNichtgefunden = -10310,
       ErrDatenpunktListeIstNichtAngemeldet = -10315,
       ErrHandleNichtKorrekt = -10316,
    };

    /// <summary>
    /// The values are set explicitly in steps of 10, so they stay stable and there is room between
    /// them.
    /// </summary>
    public enum AuftragsTyp
    {
        /// <summary>
        /// No member is 0, so a default AuftragsTyp value names no job type.
        /// </summary>
        WriteOnce = 10,
        ReadOnce = 20,
        ReadCyclic = 30,
    };

    /// <summary>
    /// The commands use implicit values from CD = 0. New commands belong at the end so the existing
    /// numbers do not change.
    /// </summary>
    public enum FTPBefehl
    {
        CD = 0,
        LS,
        DEL,
        GET,
        GETMWS,
        GETEREIGNISSE,
        BUSSCAN,
        PUT,
        FIRMWAREUPDATE,
        CONFIGUPLOAD,
        CONFIGDOWNLOAD,
        CANCEL,
        QUIT,
        GETINFO2,
    };

    public enum FTP_UploadBefehl
    {
        /// <summary>
        /// Put = 0, ConfigUpload = 1, FirmwareUpdate = 2. These do not equal the FTPBefehl values
        /// PUT = 7, FIRMWAREUPDATE = 8 and CONFIGUPLOAD = 9, so converting between the two enums
        /// needs a mapping by name, not a cast.
        /// </summary>
        Put, ConfigUpload, FirmwareUpdate
    };

    public enum FTP_DownloadBefehl
    {
        /// <summary>
        /// Get = 0, GetInfo = 1, GetInfo2 = 2, ConfigDownload = 3. In FTPBefehl the matching
        /// commands are GET = 3, GETINFO2 = 13 and CONFIGDOWNLOAD = 10, and FTPBefehl has no member
        /// for GetInfo.
        /// </summary>
        Get = 0, GetInfo, GetInfo2, ConfigDownload
    };



    /// <summary>
    /// The numbers are the status values of the FTP reply, so do not renumber them. Values 1 to 26
    /// map to the ErrFTP codes by subtracting them from -10100.
    /// </summary>
    public enum FTPAntwortStatus
    {
        OK = 0,
        VerzeichnisExistiertNicht = 1,
        DateiexistiertNicht = 2,
        DateiIstGeöffnet = 3,
        DateiExistiertBereits = 4,
        DateiIstZuGroß = 5,
        AnzahlDatenUngleichDateilänge = 6,
        DateiKonnteNichtAngelegtWerden = 7,
        GerätIstNichtKonfiguriert = 8,
        /// <summary>
        /// Values 9, 11 to 15 and 17 to 20 have no member, so no ErrFTP code is defined for them
        /// either.
        /// </summary>
        KeineBerechtigung = 10,
        Busy = 16,
        KeineDiesemFilterEntsprechendeDatenGefunden = 21,
        BuskopplerIDExistiertNicht = 22,
        DateiIstKeineGültigeFirmware = 23,
        DateiIstKeineGültigeKonfigurationsdatei = 24,
        FehlerInKonfigurationsdatei = 25,
        FehlerBeiDerKomprimierung = 26,
        /// <summary>
        /// Values from 100 upward lie outside the -10100 rule. 100 reports a completed transfer,
        /// and 200, 229 and 255 are named for no reply, undefined and unknown error.
        /// </summary>
        DateiErfolgreichÜbertragen = 100,
        KeineAntwortSieheStatus = 200,
        NichtDefiniert = 229,
        UnbekannterFehler = 255,
    }

    public enum FTP_FileType
    {
        /// <summary>
        /// File = 0, so a default value means a file rather than a directory.
        /// </summary>
        File,
        Directory
    }

    public enum MinMaxAvg
    {
        /// <summary>
        /// Min = 0, Avg = 1, Max = 2, so in numeric order Avg lies between Min and Max.
        /// </summary>
        Min = 0,
        Avg,
        Max
    };

    public enum DPReadResult
    {
        /// <summary>
        /// DPReadOK = 0 is the only success value. Each of the three nonzero members names a case
        /// in which the read gave no usable value.
        /// </summary>
        DPReadOK = 0,
        DPReadError,
        NoOnlineOrNebenDatenDP,
        HasNoMP
    };

    /// <summary>
    /// This enum has the same simple name as System.ValueType. Inside namespace SWCOM, ValueType
    /// resolves to this enum. A file outside that namespace that imports both System and SWCOM gets
    /// an ambiguous reference and must qualify the name.
    /// </summary>
    public enum ValueType
    {
       BoolValue = 0,
       FloatValue,
       FloatValue_CosPhi
    };

    public enum ReadWrite
    {
        Read, Write
    }

    public enum ScpTransferStatus
    {
        /// <summary>
        /// Idle = 0, so a newly created status field starts out idle.
        /// </summary>
        Idle = 0,
        PutInProgress,
        GetInProgress
    }

    /// <summary>
    /// Values are set explicitly and in ranges per kind of device. A new type needs a free value,
    /// not the next one in the list.
    /// </summary>
    public enum BuskopplerTyp
    {
        EMIS_BK = 20,
        PQM_BK = 21,

        EMPEMT_SER = 50,

        EMG = 60,

        EM_SER = 80,

        EML_SER = 100,
        
        EPX_TCP = 800,
        EMX_TCP = 825,

        MBUS = 2000,

        MODBUS = 2500,    // MODBUS RTU
        MODBUS_TCP = 2750,    // MODBUS TCP

        EIB = 4000,

        /// <summary>
        /// VIRTUAL = 10000 is the highest value, well above every range used for physical devices.
        /// </summary>
        VIRTUAL = 10000,
    };

    public enum BusDeviceType
    {
        /// <summary>
        /// MasterOrSlave = 2 is a value of its own, not a combination: the enum has no Flags
        /// attribute, and Slave | Master would give 1, which is Master.
        /// </summary>
        Slave = 0,
        Master,
        MasterOrSlave,
    };
    public enum BusTyp
    {
        /// <summary>
        /// PNET = 0 is the default, so an unset BusTyp reads as PNET. undefined = 5 must be
        /// assigned explicitly. MBUS, MODBUS and EIB are 2, 3 and 4 here but 2000, 2500 and 4000 in
        /// BuskopplerTyp, so the two enums cannot be cast into each other.
        /// </summary>
        PNET = 0,
        PLMASTER,
        MBUS,
        MODBUS,
        EIB,
        undefined
    };

    /// <summary>
    /// The name of each member is K followed by its value padded to three digits. Example: K020 =
    /// 20. Keep the two matching when adding members.
    /// </summary>
    public enum Kategorie
    {
        /// <summary>
        /// The values are sparse (0, 10, 20 and so on up to 999). A cast from an int gives a named
        /// member only for these exact numbers, and Enum.IsDefined tells them apart from the rest.
        /// </summary>
        [Information("Standardkanal der die Hauptmenge der Daten liefert. Ursprünglich Mittelwertkanal.")]
        K000 = 0,
        [Information("Unkategorisierter Zeitwert.")]
        K010 = 10,
        [Information("Maximalwertkanal.")]
        K020 = 20,
        [Information("Minimalwertkanal.")]
        K030 = 30,
        [Information("Systemkanal zur einmaligen Anzeige. z.B. CAN-Fehler.")]
        K090 = 90,
        [Information("")]
        K099 = 99,
        [Information("RMS-Kanal, i.d.R. echten Effektivwert in abgetasteten Systemen (z.B. QMG-Direkt-Busgerät)")]
        K100 = 100,
        [Information("Maximalwertkanal. Maximalwert aller Einzelwerte (min/avg/max).")]
        K110 = 110,
        [Information("Minimalwertkanal. Minimalwert aller Einzelwerte (min/avg/max).")]
        K120 = 120,

        [Information("Leerkanal. Kanal liefert i.R. keine Daten")]
        K130 = 130,

        [Information("Zählerwertkanal. z.B. Energiezähler")]
        K140 = 140,
        [Information("Dreileiter-WS/Mehrleiter-WB (Durchschnittsbestimmung). QMG-Direkt-Busgerät.")]
        K150 = 150,
        [Information("Vierleiter-WS/Dreileiter-WB (Durchschnittsbestimmung). QMG-Direkt-Busgerät.")]
        K160 = 160,
        [Information("Taktwert; quasi-RMS*100 (Durchschnittschitt über 2 Perioden); QMG-Direkt-Busgerät.")]
        K161 = 161,
        [Information("Taktungswert (max); quasi-RMS*100 (Durchschnittschitt über 2 Perioden); QMG-Direkt-Busgerät.")]
        K162 = 162,
        [Information("Taktungswert (min); quasi-RMS*100 (Durchschnittschitt über 2 Perioden); QMG-Direkt-Busgerät.")]
        K163 = 163,
        [Information("Flicker-Pst-Wert (1m) X100=83; QMG-Direkt-Busgerät.")]
        K164 = 164,
        [Information("Flicker-Plt-Wert (2h); QMG-Direkt-Busgerät.")]
        K165 = 165,
        [Information("Spannungsanalyse; QMG-Direkt-Busgerät.")]
        K170 = 170,
        [Information("Taktwert auf der Basis von ZV (Auswertung der Zeitverteilung); QMG-Direkt-Busgerät.")]
        K190 = 190,
        [Information("Taktwert auf der Basis von ZV (Auswertung der Zeitverteilung); QMG-Direkt-Busgerät.")]
        K199 = 199,

        [Information("Nichtquelle (no-source). Einige Geräte (EMPxxxMT-3, IPAC-Einspeise-IPM oder MWS) besitzen Kanäle, die keine bestimmte Datenquelle haben. Z.B. der Maximalwert über das Gesamtsystem oder die Summe über alle Leistungen. Weitere Bezeichnungen: virtueller Kanal oder Summationskanal.")]
        K999 = 999,
    };

    #endregion

    public delegate bool onCheckCancelEventHandler();
    public delegate bool Scp_CheckSerNrAfterConnectionEventhandler();
    public delegate void Scp_TransferStartEndEventHandler(string src, string dst);
    public delegate void Scp_TransferErrorEventHandler(string src, string dst, Exception Ex);
    /// <summary>
    /// transferredBytes and totalBytes are long, so sizes beyond the int range fit. Their ratio
    /// gives the progress fraction: for example, 512 of 2048 bytes is 0.25.
    /// </summary>
    public delegate void Scp_TransferEventHandler(string src, string dst, long transferredBytes, long totalBytes, string Filename);
    /// <summary>
    /// Setting Abbruch to true tells the caller to stop. The same holds for GerätFoundEventHandler.
    /// </summary>
    public delegate void NewBusAdrEventHandler(byte BusAdr, out bool Abbruch);
    public delegate void OnPoolClearedEventHandler(Pool P);
    /// <summary>
    /// The detailed handler receives the FileSystemEventArgs with ChangeType, FullPath and Name.
    /// FrakonetConfigChangedHandler receives no arguments.
    /// </summary>
    public delegate void FrakonetConfigChangedDetailedHandler(FileSystemEventArgs e);
    public delegate void FrakonetConfigChangedHandler();
    /// <summary>
    /// Abbruch is an out parameter, so every handler must assign it before returning. When several
    /// handlers are attached to one multicast delegate, the caller sees only the value set by the
    /// last handler invoked.
    /// </summary>
    public delegate void GerätFoundEventHandler(GeräteInfo GeräteInfo, out bool Abbruch);
    public delegate void ProgressEventhandler(float RecordFilesReadProgress, string Text);

}
