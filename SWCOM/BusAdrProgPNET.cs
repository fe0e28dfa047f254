/*
 * Programs a new bus address into one device on a background thread, then reads the address back
 * to check it. StartProg stores the coupler, type number, serial number and address in fields and
 * starts DoProg. DoProg writes Status and progress as it runs, and the caller polls them through
 * GetProgress. DoProg connects and sends a write request to address 0x7E carrying the new address,
 * a zero version byte, function byte 0x13 and a name string. It then reads the identification
 * string from the new address and compares the serial number found there with the requested one.
 */
using System;
using System.Threading;
using FRAKOCOM;

namespace SWCOM
{
    internal class BusAdrProgPNET
    {
        internal SWCOM_Local SWC;
        private UInt16 TypNr;
        private UInt32 SerNr;
        private byte BusAdr;
        private Buskoppler BK;


        protected Thread ProgThread;
        protected const int WaitTimeUntilDisconnect = 120;
        protected AuftragsStatus Status;
        protected float progress;

        internal BusAdrProgPNET(SWCOM_Local SWC)
        {
            this.SWC = SWC;
        }

        //----------------------------------------------------------------------------
        internal void StartProg(Buskoppler BK, UInt16 TypNr, UInt32 SerNr, byte BusAdr)
        //----------------------------------------------------------------------------
        {
            this.BK = BK;
            this.TypNr = TypNr;
            this.SerNr = SerNr;
            this.BusAdr = BusAdr;

            ProgThread = new Thread(DoProg);
            ProgThread.Name = "BusAdrProgThread";
            ProgThread.Start();
        }

        //----------------------------------------------------------------------------
        internal AuftragsStatus GetProgress(out float Progress)
        //----------------------------------------------------------------------------
        {
            Progress = progress;

            return Status;
        }

        //----------------------------------------------------------------------------
        private bool CheckNewBusAdr(Verbindung V, byte BusAdr)
        //----------------------------------------------------------------------------
        {
            // Reads the identification string at the new address; if the request fails, the device
            // counts as not programmed.
            Auftrag_PNET A = new Auftrag_PNET(BusAdr, 4, 3, 0x13, eRW.Read);
            eStatus E = V.DoAuftrag(A);
            if (E != eStatus.Success)
                return false;

            string IdenStr = A.rString();

            uint SerNr = FRAKONET_Tools.FTools.GetSerNrFromIdenStr(IdenStr);

            // Only a matching serial number counts as success, so a different device answering at
            // that address is rejected.
            return SerNr == this.SerNr;
        }
        //----------------------------------------------------------------------------
        private void DoProg()
        //----------------------------------------------------------------------------
        {
            // E starts as UnknownError, so the finally block sees that value on any path that
            // returns or throws before the write.
            eStatus E = eStatus.UnknownError;

            Status = AuftragsStatus.Unbekannt;
            progress = 0;
            
            try
            {
                Verbindung V = ConnectionHelper.Connect(SWC, BK, ref Status);
                // A negative status from connecting ends the job here, and the finally block
                // leaves it unchanged because it only acts on positive values.
                if (Status < 0)
                {
                    return;
                }

                Auftrag_PNET A = new Auftrag_PNET(0x7E, 4, 0, 0x16, eRW.Write);          // Bus-Adresse schreiben
                TCFInfoEntry entry = SWC.GetEntryFromTypNr(TypNr);
                // The serial number is zero-padded to at least six digits, so 4711 becomes
                // "004711".
                string str = entry.IdentName + " V 100 SN " + SerNr.ToString("000000");

                A.wByte(BusAdr, 0);             //rBusAdr
                A.wByte(0, 1);                    //rVersion
                A.wByte(0x13, 2);                    //rNodeFunction
                A.wString(str, 3);              //rName

                // The write is sent once only; the readback serves as the check.
                A.AnzahlVersuche = 1;

                // The write result goes to E; the readback below decides the outcome.
                E = V.DoAuftrag(A);
                // The readback starts half a second after the write returns.
                Thread.Sleep(500);
                progress = 50;

                if (CheckNewBusAdr(V, BusAdr))
                {
                    Status = AuftragsStatus.Fertig;
                    progress = 100;
                }
                else
                {
                    // On a failed readback, progress is reset to 0 rather than left at 50.
                    Status = AuftragsStatus.ErrBusAdrWurdeNichtKorrektProgrammiert;
                    progress = 0;
                }
            }
            finally
            {
                // A positive status combined with a negative E is replaced by E; any other positive
                // status is reported as finished with 100 percent, and an error stays.
                if (Status > 0 && E < 0)
                {
                    Status = (AuftragsStatus)E;
                }
                else if (Status > 0)
                {
                    progress = 100;
                    Status = AuftragsStatus.Fertig;
                }
            }
        }
    }
}
