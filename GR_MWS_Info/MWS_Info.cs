using System;
using System.Collections.Generic;

namespace GR_MWS_Info
{
    /// <summary>
    /// The measured-value stores (MWS) of a device: which data recordings it has and which of
    /// them each store group keeps.
    /// </summary>
    public class MWS_Info
    {
        public List<GR_MWS> GR_MWSSettings { get; set; }
        public List<GR_DATARECORDING> GR_DataRecordingSettings { get; set; }

        public MWS_Info()
        {
            GR_MWSSettings = new List<GR_MWS>();
            GR_DataRecordingSettings = new List<GR_DATARECORDING>();
        }
    }

    /// <summary>
    /// One store group (MWS_&lt;ID&gt;.DAT) and the IDs of the data recordings it keeps.
    /// </summary>
    public class GR_MWS
    {
        public UInt16 ID { get; set; }
        public List<UInt16> DataRecordings { get; set; }

        public GR_MWS()
        {
            DataRecordings = new List<UInt16>();
        }

        /// <summary>
        /// The group with this ID; null when there is none.
        /// </summary>
        public static GR_MWS Find(UInt16 ID, List<GR_MWS> List)
        {
            foreach (GR_MWS G in List)
                if (G.ID == ID) return G;
            return null;
        }
    }

    /// <summary>
    /// One data recording of the device.
    /// </summary>
    public class GR_DATARECORDING
    {
        public UInt16 ID { get; set; }
    }
}
