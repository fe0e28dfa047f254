using System;
using System.Collections.Generic;

namespace SWCOM
{
    /// <summary>
    /// The entry of the library: it loads the plant (DeviceTree) from the system files or the OPC
    /// system.
    /// </summary>
    public class SWCOM_Local
    {
        public DEVICETREE DeviceTree { get; private set; }

        public SWCOM_Local()
        {
            DeviceTree = new DEVICETREE();
        }

        /// <summary>
        /// Loads a new DeviceTree: from each collector's DS.XML (in DS\DS&lt;n&gt;\ or in its
        /// LASTREADWRITE\), only the collectors of DS_Filter (all when it is empty) and the virtual
        /// ones if IncludeVirtualDS; or from the OPC system (BK\OPC.XML). The collectors that were
        /// read stay in the tree when others fail. Null on success, else the error.
        /// </summary>
        public Exception ReadDeviceTree(DeviceTreeSource DTS, List<UInt16> DS_Filter, bool IncludeVirtualDS)
        {
            DeviceTree = new DEVICETREE();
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
