/*
 * Holds the German message texts of the system-file loader, the OPC loader and the measured-value
 * store as constants, and gives the display names of the coupler types. Texts with {n} slots are
 * composite format strings for string.Format, so a literal brace in them would have to be doubled.
 * The coupler names are not stored: each BKTyp_ property calls FTools again on every read, through
 * Name.
 */
using System;
using FRAKONET_Tools;

namespace SWCOM
{
    /// <summary>
    /// Texts of the loader of the system files (Frakonet_System).
    /// </summary>
    internal static class FRAKONET_System_Res
    {
        internal const string KANoSYSTEM_DTD_File_Found = "Die Datei {0} wurde nicht gefunden!";
        internal const string DSReadException = "Fehler beim Lesen des Datensammlers!";
        internal const string DSTypNotSupportedException = "Der Typ des Datensammlers wird nicht unterstützt!";
        internal const string DSConnectionStrReadException = "Die Verbindungsdatei des Datensammlers fehlt oder ist leer!";
        /// <summary>
        /// Joins a collector number, a value in parentheses and a message; with the arguments 3,
        /// "A" and "B" it gives "DS3 (A): B".
        /// </summary>
        internal const string DS_Exception = "DS{0} ({1}): {2}";
        internal const string BKReadException = "DS{0}: Fehler beim Lesen eines Buskopplers!";
        internal const string GRReadException = "DS{0}: Fehler beim Lesen eines Gerätes!";
        /// <summary>
        /// {0} is the coupler number and {1} the device number, each printed right after its BK or
        /// GR prefix.
        /// </summary>
        internal const string BKNotFoundException = "Der Buskoppler BK{0} des Gerätes GR{1} wurde nicht gefunden!";
        internal const string NotDefined = "nicht definiert";
        internal const string KAReadException = "DS{0}: Fehler beim Lesen eines Kanals!";
        internal const string KAReadExceptionDeviceNotFound = "DS{0}: Das Gerät GR{1} eines Kanals wurde nicht gefunden!";
        /// <summary>
        /// The slots run collector, data point, device, so the data point number comes before the
        /// device number here, unlike the order of SysID.
        /// </summary>
        internal const string KAReadExceptionDPNotFound = "DS{0}: Der Datenpunkt DP{1} des Gerätes GR{2} wurde nicht gefunden!";
        internal const string BK_Virtuell = "Virtueller Buskoppler";
        /// <summary>
        /// Unlike DSConnectionStrReadException, this text has a slot, {0}, for the name of the
        /// connection file.
        /// </summary>
        internal const string GRConnectionStrReadException = "Die Verbindungsdatei {0} fehlt oder ist leer!";
    }

    /// <summary>
    /// Texts of the loader of the OPC system (OPC_System).
    /// </summary>
    internal static class OPC_System_Res
    {
        internal const string BKReadException = "Fehler beim Lesen eines Buskopplers!";
        internal const string DSConnectionStrReadException = "Die Verbindungsdatei {0} fehlt oder ist leer!";
        internal const string GRReadException = "Fehler beim Lesen eines Gerätes!";
        internal const string BKNotFoundException = "Der Buskoppler BK{0} des Gerätes GR{1} wurde nicht gefunden!";
    }

    /// <summary>
    /// Texts of the measured-value store (Messwertspeicher).
    /// </summary>
    internal static class Messwertspeicher_Res
    {
        internal const string ExTxtInvalidID = "Ungültige ID 0 im Messwertspeicher!";
        internal const string ExTxtInvalidTimeStamp = "Ungültiger Zeitstempel im Messwertspeicher!";
    }

    /// <summary>
    /// The names of the coupler types, as FTools gives them.
    /// </summary>
    internal static class SWCOM
    {
        /// <summary>
        /// Casts the enum to UInt16 because FTools looks the name up by type number.
        /// </summary>
        static string Name(BuskopplerTyp Typ) { return FTools.GetBuskopplerTypStrFromTypNr((UInt16)Typ); }

        internal static string BKTyp_EMIS_BK { get { return Name(BuskopplerTyp.EMIS_BK); } }
        internal static string BKTyp_PQM_BK { get { return Name(BuskopplerTyp.PQM_BK); } }
        internal static string BKTyp_EMPEMT_SER { get { return Name(BuskopplerTyp.EMPEMT_SER); } }
        internal static string BKTyp_EMG { get { return Name(BuskopplerTyp.EMG); } }
        internal static string BKTyp_EM_SER { get { return Name(BuskopplerTyp.EM_SER); } }
        internal static string BKTyp_EML_SER { get { return Name(BuskopplerTyp.EML_SER); } }
        internal static string BKTyp_EPX_TCP { get { return Name(BuskopplerTyp.EPX_TCP); } }
        internal static string BKTyp_EMX_TCP { get { return Name(BuskopplerTyp.EMX_TCP); } }
        internal static string BKTyp_MBUS { get { return Name(BuskopplerTyp.MBUS); } }
        internal static string BKTyp_MODBUS { get { return Name(BuskopplerTyp.MODBUS); } }
        internal static string BKTyp_MODBUS_TCP { get { return Name(BuskopplerTyp.MODBUS_TCP); } }
        internal static string BKTyp_EIB { get { return Name(BuskopplerTyp.EIB); } }
        internal static string BKTyp_VIRTUAL { get { return Name(BuskopplerTyp.VIRTUAL); } }
        /// <summary>
        /// Casts 0 directly, so this works whether or not BuskopplerTyp has a member with that
        /// number.
        /// </summary>
        internal static string BKTyp_Unknown { get { return Name((BuskopplerTyp)0); } }
    }
}
