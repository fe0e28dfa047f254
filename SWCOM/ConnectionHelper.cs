/*
 * Returns the coupler's connection, opening it only when it is not yet connected, and reports each
 * stage through the ref Status; on a failed open or wait it returns null with an error status.
 */
using System;
using FRAKOCOM;

namespace SWCOM
{
    static class ConnectionHelper
    {
        internal static Verbindung Connect(SWCOM_Local SWC, Buskoppler BK, ref AuftragsStatus Status)
        {
            Verbindung VW = SWC.VW.CreateVerbindung(BK);
            if (!VW.IsConnected)
            {
                if (!VW.Open(BK.VerbindungsStr))
                {
                    Status = AuftragsStatus.ErrFehlerBeimVerbindungsAufbau;
                    return null;
                }

                Status = AuftragsStatus.WarteAufVerbindung;
                // Moves the coupler's disconnect deadline to at least 120 s from now, never
                // earlier; it is set again after the wait, because the wait uses up part of that
                // time.
                if (BK.TimeToDisconnect < DateTime.Now.AddSeconds(120)) BK.TimeToDisconnect = DateTime.Now.AddSeconds(120);
                if (!VW.WaitForConnection())
                {
                    Status = AuftragsStatus.ErrConnectTimeout;
                    return null;
                }
                if (BK.TimeToDisconnect < DateTime.Now.AddSeconds(120)) BK.TimeToDisconnect = DateTime.Now.AddSeconds(120);

                if (SWC.IsModemConnection(BK.ID)) System.Threading.Thread.Sleep(200);
            }

            Status = AuftragsStatus.InArbeit;

            return VW;
        }

    }
}
