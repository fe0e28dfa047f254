using System;

namespace FRAKONET_Tools
{
    /// <summary>
    /// Members of FTools that the communication library (SWCOM) calls: the OPC-system folder
    /// and what follows from the type number of a collector, a coupler or a device.
    /// </summary>
    public static partial class FTools
    {
        /// <summary>
        /// The folder of the OPC system (value OPCSYSTEMDIR of the same registry key as SYSTEMDIR),
        /// ending with a backslash; "" when it is missing.
        /// </summary>
        public static string GetOPCSystempfad()
        {
            return GetRegistryPath("OPCSYSTEMDIR");
        }

        /// <summary>
        /// True for the collectors of the EMIS 1500 family (types 1500 to 1599); false for the
        /// virtual collector (10000) and every other type.
        /// </summary>
        public static bool isEMIS1500_Compatible(UInt16 TypNr)
        {
            return TypNr >= 1500 && TypNr < 1600;
        }

        /// <summary>
        /// The name of a coupler type (the numbers of SWCOM.BuskopplerTyp).
        /// </summary>
        public static string GetBuskopplerTypStrFromTypNr(UInt16 TypNr)
        {
            switch (TypNr)
            {
                case 20: return "EMIS-BK";
                case 21: return "PQM-BK";
                case 50: return "EMP/EMT seriell";
                case 60: return "EMG";
                case 80: return "EM seriell";
                case 100: return "EML seriell";
                case 800: return "EPX TCP/IP";
                case 825: return "EMX TCP/IP";
                case 2000: return "M-Bus";
                case 2500: return "Modbus RTU";
                case 2750: return "Modbus TCP/IP";
                case 4000: return "EIB";
                case 10000: return "Virtuell";
                default: return "Unbekannt";
            }
        }

        /// <summary>
        /// The device class of a type number: below 1000 P-NET, 1000 PL-Master, 2000 to 2499 M-Bus,
        /// 2500 to 3499 Modbus, 4000 to 4249 EIB (NK1), every other type NotPNET.
        /// </summary>
        public static Geräteklasse GetGeräteKlasseFromTypNr(UInt16 TypNr)
        {
            if (TypNr < 1000) return Geräteklasse.PNET;
            if (TypNr == 1000) return Geräteklasse.PLMASTER;
            if (TypNr >= 2000 && TypNr < 2500) return Geräteklasse.MBUS;
            if (TypNr >= 2500 && TypNr < 3500) return Geräteklasse.MODBUS;
            if (TypNr >= 4000 && TypNr < 4250) return Geräteklasse.EIBNK1;
            return Geräteklasse.NotPNET;
        }
    }
}
