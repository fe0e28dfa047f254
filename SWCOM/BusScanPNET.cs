/*
 * Scans the bus for devices on a background thread and hands found devices to a caller that polls.
 * StartScan stores the coupler, the type number range and the minimum version, then starts
 * DoBusScan. DoBusScan connects and runs a PNETGeraete search whose two callbacks report each
 * address visited and each device found. Found devices collect in the shared devices list under a
 * lock. GetProgress returns clones of the devices collected since its previous call and then
 * empties the list, so each device is delivered once. The Abbrechen value passed to GetProgress is
 * handed back to the search as the abort flag in both callbacks.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using FRAKOCOM;

namespace SWCOM
{
    //---------------------------------------------------------------------------
    internal class BusScanPNET : BusScan
    //---------------------------------------------------------------------------
    {
        //---------------------------------------------------------------------------
        internal BusScanPNET(SWCOM_Local SWC)
            : base(SWC)
        //---------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        internal override void StartScan(Buskoppler BK, UInt16 TypNrMin, UInt16 TypNrMax, UInt16 MinVersion)
        //----------------------------------------------------------------------------
        {
            this.BK = BK;
            this.TypNrMax = TypNrMax;
            this.TypNrMin = TypNrMin;
            this.MinVersion = MinVersion;

            ScanThread = new Thread(DoBusScan);
            ScanThread.Name = "BusScanThread";
            ScanThread.Start();
        }

        //----------------------------------------------------------------------------
        internal override AuftragsStatus GetProgress(out List<GeräteInfo> Devices, bool Abbrechen, out float Progress)
        //----------------------------------------------------------------------------
        {
            lock (devices)
            {
                Devices = new List<GeräteInfo>();
                foreach (GeräteInfo G in devices)
                {
                    Devices.Add(G.Clone());
                }
                devices.Clear();
            }

            Progress = progress;
            // A cancel request takes effect at the next callback from the search, not immediately.
            abbrechen = Abbrechen;

            return Status;
        }
        //----------------------------------------------------------------------------
        private void DoBusScan()
        //----------------------------------------------------------------------------
        {
            eStatus E = eStatus.UnknownError;

            Status = AuftragsStatus.Unbekannt;
            progress = 0;
            abbrechen = false;

            try
            {
                Verbindung V = ConnectionHelper.Connect(SWC, BK, ref Status);
                if (Status < 0)
                {
                    return;
                }

                // The list is emptied before searching so that entries left from an earlier scan
                // are not reported.
                lock (devices) devices.Clear();
                PNETGeraete PG = new PNETGeraete(BK);
                PG.GerätFound += PG_GerätFound;
                PG.NewBusAdr += PG_NewBusAdr;
                PG.Find(TypNrMin, TypNrMax, MinVersion, out E);
            }
            finally
            {
                // A positive status after connecting is replaced by the search result, while a
                // connection error stays as it was.
                if (Status > 0)
                {
                    Status = (AuftragsStatus)E;
                }
                // Progress is forced to 100 only on success; otherwise it keeps the last value
                // computed in PG_NewBusAdr.
                if (E == eStatus.Success)
                {
                    progress = 100;
                }
            }
        }

        //----------------------------------------------------------------------------
        private void PG_NewBusAdr(byte BusAdr, out bool Abbruch)
        //----------------------------------------------------------------------------
        {
            int MaxHauptBusAdr = 115;

            // Address 9 gives 0 percent, address 67 gives 58 / 115 × 100 ≈ 50.4 percent and
            // address 124 gives 100 percent; addresses below 9 give a negative value.
            progress = ((float)(BusAdr - 9)) / MaxHauptBusAdr * 100;
            Abbruch = abbrechen;

        }

        //----------------------------------------------------------------------------
        private void PG_GerätFound(GeräteInfo GeräteInfo, out bool Abbruch)
        //----------------------------------------------------------------------------
        {
            // The device is added even when an abort has been requested, so the last device found
            // still reaches the caller.
            Abbruch = abbrechen;

            lock (devices)
            {
                devices.Add(GeräteInfo);
            }
        }
    }
}    //namespace SWCOM
