using System;
using System.Collections.ObjectModel;
using DataPreparerToolsAndDef;
using HDBreader;

namespace DataPreparerEdit
{
    /// <summary>
    /// A raw reading in the manual input's grid. TimeStamp is UTC; a local time that is set is
    /// converted. Power is the mean rise per hour since the reading before it in the owner.
    /// </summary>
    public class RawDataEntry : IComparable<RawDataEntry>
    {
        public HDB_Entry HDB;
        readonly SortedObservableRawDataCollection Owner;

        public RawDataEntry(HDB_Entry HDB, DP_Description DPD, SortedObservableRawDataCollection Owner)
        {
            this.HDB = HDB;
            this.Owner = Owner;
        }

        public DateTime TimeStamp
        {
            get { return HDB.TimeStamp; }
            set { HDB.TimeStamp = value.ToUniversalTime(); }
        }

        public double Value
        {
            get { return HDB.Value; }
            set { HDB.Value = value; }
        }

        /// <summary>
        /// The latest reading of the owner before this one; null when there is none.
        /// </summary>
        public HDB_Entry HDB_before
        {
            get
            {
                HDB_Entry before = null;
                foreach (RawDataEntry RDE in Owner)
                    if (RDE.HDB.TimeStamp_sec1980 < HDB.TimeStamp_sec1980) before = RDE.HDB;
                    else break;
                return before;
            }
        }

        /// <summary>
        /// E.g. 10 more than the reading half an hour before gives 20; 0 for the first reading.
        /// </summary>
        public double Power
        {
            get
            {
                HDB_Entry before = HDB_before;
                if (before == null) return 0;
                return (Value - before.Value) / (TimeStamp - before.TimeStamp).TotalHours;
            }
        }

        public int CompareTo(RawDataEntry Other)
        {
            return HDB.TimeStamp_sec1980.CompareTo(Other.HDB.TimeStamp_sec1980);
        }
    }

    /// <summary>
    /// Keeps its entries in time order: an entry is inserted behind every one that is not later.
    /// </summary>
    public class SortedObservableRawDataCollection : ObservableCollection<RawDataEntry>
    {
        protected override void InsertItem(int index, RawDataEntry item)
        {
            index = 0;
            while (index < Count && this[index].CompareTo(item) <= 0) index++;
            base.InsertItem(index, item);
        }
    }
}
