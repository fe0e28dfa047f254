using DataPreparerToolsAndDef;

namespace DataPreparerEdit
{
    public enum EditMode { Add, Change }

    /// <summary>
    /// A data collector in the manual input's selection, shown as "DS1: Name".
    /// </summary>
    public class DSEntry
    {
        public DS_Description DSD;

        public DSEntry(DS_Description DSD)
        {
            this.DSD = DSD;
        }

        public override string ToString()
        {
            return string.Format("DS{0}: {1}", DSD.DsId, DSD.Name);
        }
    }

    public class GREntry
    {
        public GR_Description GRD;

        public GREntry(GR_Description GRD)
        {
            this.GRD = GRD;
        }

        public override string ToString()
        {
            return string.Format("GR{0}: {1}", GRD.GrId, GRD.Name);
        }
    }

    public class DPEntry
    {
        public DP_Description DPD;

        public DPEntry(DP_Description DPD, GR_Description GRD, DS_Description DSD)
        {
            this.DPD = DPD;
        }

        public override string ToString()
        {
            return string.Format("DP{0}: {1} [{2}]", DPD.DpId, DPD.Name, DPD.Unit);
        }
    }

    /// <summary>
    /// A counter in the counter correction's selection, grouped by its device and sorted by name.
    /// </summary>
    public class DPDescriptionEntry
    {
        public DP_Description DP;
        public GR_Description GR;
        public uint Interval;

        public string Device { get { return GR.Name; } }
        public string Name { get { return DP.Name; } }

        public override string ToString()
        {
            return Device + ": " + Name;
        }
    }
}
