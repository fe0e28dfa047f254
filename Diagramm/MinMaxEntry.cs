/*
 * Holds one row of a min/max table for a Curve: its name, unit, the times and values of its lowest
 * and highest points, and their difference, all raising PropertyChanged for data binding. The
 * constructor copies everything from the curve's CP_Min and CP_Max points. Setting a time also
 * refreshes its display string through the diagram's X axis, and setting either value recomputes
 * DiffMinMax. Two converters feed the table: one colours a row's text with its curve's colour, and
 * the other pads a value and its unit into fixed columns.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;

namespace Diagramm
{
    public class MinMaxEntry : INotifyPropertyChanged
    {
      private string wertName;
      public string WertName 
      { 
        get { return wertName; }
        set { wertName = value; Changed("WertName"); }
      }

      private string wertEinheit; 
      public string WertEinheit 
      {
        get { return wertEinheit; }
        set { wertEinheit = value; Changed("WertEinheit"); }
      }

      private DateTime zeitMin; 
      public DateTime ZeitMin 
      {
        get { return zeitMin; }
        set { zeitMin = value; 
              // Needs Curve to be set already, since the string is formatted through Curve.D.XAxis
              // with a hundredth of the current tick interval.
              SZeitMin = this.Curve.D.XAxis.getDateTimeStr(ZeitMin, this.Curve.D.XAxis.TickInterv / 100.0);
              Changed("ZeitMin"); }
      }
      private string sZeitMin;
      public string SZeitMin
      {
        get { return sZeitMin; }
        set { sZeitMin = value; Changed("SZeitMin"); } 
      }

      private double wertMin; 
      public double WertMin 
      {
        get { return wertMin; }
        set { wertMin = value;
              // Recomputed from both values by either setter, so the difference is right only once
              // both are set; while the constructor has set only WertMin, DiffMinMax briefly
              // equals minus WertMin.
              DiffMinMax = WertMax - WertMin;
              Changed("WertMin"); }
      }

      private DateTime zeitMax; 
      public DateTime ZeitMax 
      {
        get { return zeitMax; }
        set { zeitMax = value; 
              SZeitMax = this.Curve.D.XAxis.getDateTimeStr(ZeitMax, this.Curve.D.XAxis.TickInterv / 100.0);
              Changed("ZeitMax");
            }
      }
      private string sZeitMax;
      public string SZeitMax
      {
        get { return sZeitMax; }
        set { sZeitMax = value; Changed("SZeitMax"); }
      }

      private double wertMax; 
      public double WertMax 
      {
        get { return wertMax; }
        set { wertMax = value;
              DiffMinMax = WertMax - WertMin;
              Changed("WertMax"); }
      }

      private double diffMinMax; 
      public double DiffMinMax 
      {
        get { return diffMinMax; }
        set { diffMinMax = value; Changed("DiffMinMax"); }
      }

      private Curve curve;
      public Curve Curve
      {
          get { return curve; }
          set { curve = value; }
      }

      public MinMaxEntry(Curve C)
      {
        // Curve must be assigned first because the ZeitMin and ZeitMax setters reach the diagram
        // through it.
        this.Curve = C;
        this.WertName = C.Name; this.WertEinheit = C.YAxis.Unit;
        // Stored values include the curve's Offset, e.g. UY 4.0 with Offset 1.5 gives 5.5.
        this.ZeitMin = C.CP_Min.XDate; this.WertMin = C.CP_Min.UY + C.Offset;
        this.ZeitMax = C.CP_Max.XDate; this.WertMax = C.CP_Max.UY + C.Offset;
      }

      public event PropertyChangedEventHandler PropertyChanged;
      public void Changed(string propertyName)
      {
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
      }
    }

  public class MinMaxForegroundColorConverter : System.Windows.Data.IValueConverter
  {
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      MinMaxEntry ME = value as MinMaxEntry;
      return new SolidColorBrush(ME.Curve.Color);
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new System.NotSupportedException();
    }
  }

  /// <summary>
  /// Converter zur Erzeugung von MinMaxtext in einem 2-Stelligen Array mit Wert und Einheit
  /// </summary>
  public class DoubleWithUnitStringConverter : System.Windows.Data.IMultiValueConverter
  {
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      double Wert = (double)values[0];
      string Unit = (string)values[1];
      // Right-aligns the value with three decimals in 12 characters and left-aligns the unit in 6,
      // e.g. 3.14159 and "kW" become "       3.142 kW    ".
      return string.Format("{0,12} {1,-6}", Wert.ToString("F3"), Unit);
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new System.NotSupportedException();
    }
  }
}
