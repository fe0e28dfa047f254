using System;
using System.Collections.Generic;

namespace SWCOM
{
    /// <summary>
    /// The entry of the library: it loads the plant (DeviceTree) from the system files or the OPC
    /// system, and reads and writes the data points of its devices.
    /// </summary>
    public class SWCOM_Local
    {
        public DEVICETREE DeviceTree { get; private set; }
        internal Verbindungsverwaltung VW;
        SysAuftragsVerwaltung SAV = new SysAuftragsVerwaltung();

        public SWCOM_Local()
        {
            DeviceTree = new DEVICETREE();
            VW = new Verbindungsverwaltung(SAV, new FTPoverPNET(), DeviceTree);
            SAV.VW = VW;
            SAV.DT = DeviceTree;
        }

        /// <summary>
        /// Does a request: the first call sends it, each call tells its progress (percent) and
        /// whether it has ended; its Status is then Fertig or an error. It returns the Status.
        /// </summary>
        public AuftragsStatus DoAuftrag(SysAuftrag sa, out float fortschritt, out bool abgeschlossen)
        {
            return SAV.DoAuftrag(sa, out fortschritt, out abgeschlossen);
        }

        /// <summary>
        /// What the template of a device type says of it; null when it has none.
        /// </summary>
        public TCFInfoEntry GetEntryFromTypNr(UInt16 TypNr)
        {
            return TCFInfoEntry.Read(TypNr);
        }

        BusScanPNET Scan;
        BusAdrProgPNET Prog;

        /// <summary>
        /// Starts a search of the P-NET coupler's bus for devices of the types TypNrMin to TypNrMax
        /// with at least MinVersion; GetBusScanProgress tells what it has found.
        /// </summary>
        public void StartBusScan(Buskoppler BK, UInt16 TypNrMin, UInt16 TypNrMax, UInt16 MinVersion)
        {
            Scan = new BusScanPNET(this);
            Scan.StartScan(BK, TypNrMin, TypNrMax, MinVersion);
        }

        /// <summary>
        /// The devices found since the last call, the progress (100 at the end) and the state;
        /// Abbrechen stops the search.
        /// </summary>
        public AuftragsStatus GetBusScanProgress(out List<GeräteInfo> Devices, bool Abbrechen, out float Progress)
        {
            return Scan.GetProgress(out Devices, Abbrechen, out Progress);
        }

        /// <summary>
        /// Starts giving the device of type TypNr with serial number SerNr the bus address BusAdr;
        /// GetBusAdrProgProgress tells the outcome (Fertig when the device answers there).
        /// </summary>
        public void StartBusAdrProg(Buskoppler BK, UInt16 TypNr, UInt32 SerNr, byte BusAdr)
        {
            Prog = new BusAdrProgPNET(this);
            Prog.StartProg(BK, TypNr, SerNr, BusAdr);
        }

        public AuftragsStatus GetBusAdrProgProgress(out float Progress)
        {
            return Prog.GetProgress(out Progress);
        }

        /// <summary>
        /// True when the coupler is reached over a dial-up line (connection string "MODEM=...").
        /// </summary>
        public bool IsModemConnection(BKID ID)
        {
            foreach (Buskoppler BK in VW.GetAllBKs())
                if (BK.ID.CompareTo(ID) == 0) return BK.VerbindungsStr.Trim().ToUpper().StartsWith("MODEM");
            return false;
        }

        /// <summary>
        /// Loads a new DeviceTree: from each collector's DS.XML (in DS\DS&lt;n&gt;\ or in its
        /// LASTREADWRITE\), only the collectors of DS_Filter (all when it is empty) and the virtual
        /// ones if IncludeVirtualDS; or from the OPC system (BK\OPC.XML). The collectors that were
        /// read stay in the tree when others fail. Null on success, else the error.
        /// </summary>
        public Exception ReadDeviceTree(DeviceTreeSource DTS, List<UInt16> DS_Filter, bool IncludeVirtualDS)
        {
            VW.CloseAllConnections();
            DeviceTree = new DEVICETREE();
            VW.DT = SAV.DT = DeviceTree;
            switch (DTS)
            {
                case DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir:
                    return new Frakonet_System().Read_DeviceTree_from_FrakonetSystem(DeviceTree, false, DS_Filter, IncludeVirtualDS);
                case DeviceTreeSource.FRAKONET_System_DsXmlFromDsLastReadWriteDir:
                    return new Frakonet_System().Read_DeviceTree_from_FrakonetSystem(DeviceTree, true, DS_Filter, IncludeVirtualDS);
                case DeviceTreeSource.FRAKONET_OPC_SYSTEM:
                    return new OPC_System().Read_DeviceTree_form_OPCSystem(DeviceTree);
                default:
                    return new NotSupportedException(DTS.ToString());
            }
        }
    }
}
