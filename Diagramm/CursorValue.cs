/*
 * Holds one row of the cursor readout: curve name, time, value and delta, all as preformatted
 * strings. Each setter raises PropertyChanged, so a grid bound to these rows refreshes a cell when
 * its text is replaced. The static GetCursorAnzeige builds the name, time and value strings from a
 * curve, a time point, a unit and a raw value. The caller passes them into the constructor or
 * assigns them to an existing row.
 */
using System;
using System.ComponentModel;

namespace Diagramm
{
    public class CursorValue : INotifyPropertyChanged
    {
        string wertName;
        public string WertName { get { return wertName; } set { wertName = value; Changed("WertName"); } }
        string zeit;
        public string Zeit { get { return zeit; } set { zeit = value; Changed("Zeit"); } }
        string wert;
        public string Wert { get { return wert; } set { wert = value; Changed("Wert"); } }
        string deltaWert;
        public string DeltaWert { get { return deltaWert; } set { deltaWert = value; Changed("DeltaWert"); } }
        CursorAnzeigeControl CAC;
        Curve curve;
        public Curve Curve { get { return curve; } set { curve = value; } }
        public CursorValue(CursorAnzeigeControl CAC, Curve Curve, string sWertName, string sZeit, string sWert, string sDeltaWert)
        {
            this.CAC = CAC;
            this.Curve = Curve;
            WertName = sWertName;
            Zeit = sZeit;
            Wert = sWert;
            DeltaWert = sDeltaWert;
        }
        public static void GetCursorAnzeige(Curve Curve, DateTime Zeit, string Unit, double Wert, out string sWertName, out string sZeit, out string sWert)
        {
            sWertName = Curve.Name;
            // The time precision follows the X axis's current TickInterv divided by 100, which
            // gives two more fractional digits than the axis labels. For example, an axis interval
            // of 1E6 becomes 1E4, which getTimeStr formats as HH:mm:ss.ff.
            sZeit = Zeit.ToLongDateString() + " " + Curve.D.XAxis.getTimeStr(Zeit, Curve.D.XAxis.TickInterv / 100.0);
            switch (Curve.Style)
            {
                case CurveStyle.PointToPoint:
                    // The three numeric styles give the same layout: three decimals right-aligned
                    // in 12 characters, then the unit left-aligned in 6. For example, 3.14159 with
                    // unit V gives seven spaces, then 3.142, a space, V and five spaces.
                    sWert = string.Format("{0,12} {1,-6}", Wert.ToString("F3"), Unit);
                    break;
                case CurveStyle.StairBeforePoint:
                    sWert = string.Format("{0,12} {1,-6}", Wert.ToString("F3"), Unit);
                    break;
                case CurveStyle.StairAfterPoint:
                    sWert = string.Format("{0,12} {1,-6}", Wert.ToString("F3"), Unit);
                    break;
                case CurveStyle.StateFirstPoint:
                    // State curves show the ON or OFF resource text instead of a number, with 0.5
                    // as the boundary: 0.4 is OFF and 0.5 is ON.
                    sWert = Wert < 0.5 ? Diagramm_Res.State_OFF : Diagramm_Res.State_ON;
                    break;
                case CurveStyle.StateLastPoint:
                    sWert = Wert < 0.5 ? Diagramm_Res.State_OFF : Diagramm_Res.State_ON;
                    break;
                case CurveStyle.StateProz:
                    // Shown as a percentage-style value with one decimal in a 10-character field.
                    sWert = string.Format("{0,10} {1,-6}", Wert.ToString("F1"), Unit);
                    break;
                default:
                    sWert = Wert.ToString("G5") + " " + Unit;
                    break;
            }
        }
        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        void Changed(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
