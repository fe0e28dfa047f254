/*
 * Base for bus scans that keep the connection owner, the coupler with its type-number range and
 * minimum version, a scan thread and the list of found devices. Subclasses start the scan with
 * StartScan and report status, progress and results through GetProgress.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using FRAKONET_Tools;
using DrameNo;

namespace SWCOM
{
    abstract class BusScan
    {
        internal SWCOM_Local SWC;
        protected Buskoppler BK;
        protected UInt16 TypNrMin;
        protected UInt16 TypNrMax;
        protected UInt16 MinVersion;

        protected Thread ScanThread;

        protected const int WaitTimeUntilDisconnect = 120;  // at least 120 seconds waiting in Z200 for data input after connection has been  

        protected List<GeräteInfo> devices;
        
        protected AuftragsStatus Status;
        protected float progress;
        protected bool abbrechen;


        internal BusScan(SWCOM_Local SWC)
        {
            this.SWC = SWC;
            devices = new List<GeräteInfo>();
        }

        internal abstract void StartScan(
            Buskoppler BK,
            UInt16 TypNrMin,
            UInt16 TypNrMax,
            UInt16 MinVersion);

        /// <summary>
        /// Abbrechen is the caller's request to cancel; the device list and the progress come back
        /// as out values beside the returned status.
        /// </summary>
        internal abstract AuftragsStatus GetProgress(
            out List<GeräteInfo> Devices,
            bool Abbrechen,
            out float Progress);
    }
}
