using System;

namespace SWCOM
{
    /// <summary>
    /// The P-NET devices of a bus coupler.
    /// </summary>
    public class PNETGeraete
    {
        /// <summary>
        /// True for the couplers that reach their P-NET devices over TCP/IP (EPX_TCP, EMX_TCP).
        /// </summary>
        public static bool IsTCPIP_Device(BuskopplerTyp Typ)
        {
            return Typ == BuskopplerTyp.EPX_TCP || Typ == BuskopplerTyp.EMX_TCP;
        }
    }
}
