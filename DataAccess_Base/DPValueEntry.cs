using DataPreparerToolsAndDef;
using System;
using System.ComponentModel;

namespace DataAccess_Base
{
    /// <summary>
    /// A row of the counter correction: a prepared value shown with its local time in dateFormat
    /// and its difference rounded to digits places. Value_Diff and Status write through to DPV.
    /// </summary>
    public class DPValueEntry : INotifyPropertyChanged
    {
        public static UInt16 digits = 3;
        public static string dateFormat = "dd.MM.yyyy HH:mm:ss";

        public DP_Value DPV;
        public DP_Description DPD;

        public event PropertyChangedEventHandler PropertyChanged;

        public DPValueEntry(DP_Value DPV, ushort DpType, DP_Description DPD)
        {
            this.DPV = DPV;
            this.DPD = DPD;
        }

        public string TimeStamp
        {
            get { return DPV.TimeStamp.ToLocalTime().ToString(dateFormat); }
        }

        public double Value_Diff
        {
            get { return Math.Round(DPV.Value_Diff, digits); }
            set { DPV.Value_Diff = value; Changed("Value_Diff"); }
        }

        public short Status
        {
            get { return DPV.Status; }
            set { DPV.Status = value; Changed("Status"); }
        }

        void Changed(string Name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(Name));
        }
    }
}
