/*
 * Describes a dashed vertical marker at an X position of a Diagram, kept in the diagram's user
 * coordinates and painted on demand into a DrawingContext. Draw maps the position through the
 * diagram's X axis and current Y axis each time it is called, so the marker follows zoom and
 * scroll without being rebuilt. Pen, Visible and Text raise PropertyChanged for binding, while
 * setting UX raises nothing.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using SWTOOLS;
using System.Windows.Shapes;

namespace Diagramm
{
    public class MarkerLine : INotifyPropertyChanged
    {
        public Diagram D;

        private double uX;
        public double UX { get { return uX; } set { uX = value; } }

        /// <summary>
        /// Interprets uX as a Time1980µs count and converts it through swtools; Convert.ToInt64
        /// rounds away any fractional part first.
        /// </summary>
        public DateTime XDate { get { return swtools.Time1980µsToTime(Convert.ToInt64(uX)); } }
      
        private Pen pen;
        public Pen Pen 
        { 
          get { return pen; }
          set { pen = value; Changed("Pen"); }
        }

        private bool visible;
        public bool Visible
        {
          get { return visible; }
          set { visible = value; Changed("Visible"); }
        }

        private string text;
        public string Text
        {
          get { return text; }
          set { text = value; Changed("Text"); }
        }
      
        Path PText = new Path();

        public MarkerLine(Diagram D)
        {
            this.D = D;
            Pen = new Pen(Brushes.Red, 1);
            Pen.DashStyle = DashStyles.Dash;
            visible = true;
            // Defaults to the middle of the visible X range, e.g. Min 0 and Max 100 give 50; the
            // other constructors overwrite it after this runs.
            uX = D.XAxis.Min + (D.XAxis.Max - D.XAxis.Min) / 2;
            PText = new Path();
        }

        public MarkerLine(Diagram D, double UX) : this(D) {
          uX = UX;
        }

        public MarkerLine(Diagram D, DateTime DT) : this(D)
        {
            uX = swtools.TimeToTime1980µs(DT);
        }

        public MarkerLine(Diagram D, DateTime DT, string Text) : this(D, DT)
        {
            text = Text;
        }

        public MarkerLine(Diagram D, DateTime DT, Pen P) : this(D, DT)
        {
            pen = P;
        }

        public MarkerLine(Diagram D, DateTime DT, Pen P, string Text) : this(D, DT, P)
        {
            text = Text;
        }

        public bool Draw(DrawingContext dc)
        {
            // Nothing is drawn and false is returned when there is no current Y axis, when the
            // position lies outside the X range (bounds inclusive), or when the marker is hidden.
            if (D.AktYAxis == null) return false;
            else if (uX < D.XAxis.Min || uX > D.XAxis.Max) return false;
            else if (!visible) return false;
            else
            {
              double YMax;
              // With a label, the top end of the line is moved 11 screen units off the axis
              // maximum so the text drawn at the maximum has room.
              if (Text == null || Text == string.Empty) YMax = D.AktYAxis.UserCordToScreen(D.AktYAxis.Max);
              else YMax = D.AktYAxis.UserCordToScreen(D.AktYAxis.Max) + 11;

              D.DrawLine(dc, uX, D.AktYAxis.Min, uX, D.AktYAxis.ScreenToUserCord(YMax), Pen, false);

              if (Text != null && Text != string.Empty)
              {
                FormattedText ft = new FormattedText(Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface("Arial"),
                    10,
                    pen.Brush);

                D.DrawText(dc, ft, D.AktYAxis, UX, D.AktYAxis.Max, -ft.Width / 2.0, 0);
              }

              return true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void Changed(string info)
        {
          if (PropertyChanged != null)
          {
            PropertyChanged(this, new PropertyChangedEventArgs(info));
          }
        }
   }
}
