    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;
    using System.Windows.Markup;
using System.Windows.Ink;
using SWTOOLS;

namespace Diagramm
{
	/// <summary> CurvePoint.cs Diese Klasse  definiert einen zu zeichnenden Punkt </summary>
	public class CurvePoint : INotifyPropertyChanged
	{
        public Curve Curve;                                         // übergeordnete Kurve

        private double uX;                                          // x-Wert in user-Einheiten
        /// <summary>
        /// Points are filed in Curve.Points under UX; changing UX after AddPoint does not move the
        /// entry.
        /// </summary>
        public double UX                                            // x-Wert 
        { get { return uX; } set { uX = value; Changed("UX"); } }   // nbenutzerdefinierten x-Wert

        private double uY;                                          // y-Wert in user-Einheiten
        public double UY                                            // y-Wert 
        { get { return uY; } set { uY = value; Changed("UY"); } }   // benutzerdefinierten y-Wert

        private string text = string.Empty;
        public string Text
        { get { return text; } set { text = value; Changed("Text"); } }


        private bool valid = true;                              // Gibt Punkt als gültig/ungültig an
        /// <summary>
        /// Invalid points make their curve segments faint and mark a merged point as invalid.
        /// </summary>
        public bool Valid                                       // Punkt ist kein Fehlerwert und liegt keine Lücke in den Daten
        { get { return valid; } set { valid = value; Changed("Valid"); } }

        private bool visible = false;                           // Wird Punkt gezeigt
        public bool Visible                                     // Punkt gültig darstellen
        { get { return visible; } set { visible = value; Changed("Visible"); } }

        private PointType type = PointType.Raute;               // Art des Punktes
        public PointType Type                                   // Art des Punktes
        { get { return type; } set { type = value; Changed("Type"); } }

        /// <summary>
        /// Reads UX as microseconds since 1980 through swtools; Convert.ToInt64 rounds a fractional
        /// x to the nearest whole number. The result is meaningful only on time axes.
        /// </summary>
        public DateTime XDate { get { return swtools.Time1980µsToTime(Convert.ToInt64(uX)); } }  //x als Datum

        private Color color = Colors.Red;                     // Farbe des Punktes
        public Color Color                                      // Punktfarbe
        { get { return color; } set { color = value; Changed("Color"); } }

        public Point P
        {   get 
            { 
                // Needs the Curve back link that Curve.AddPoint sets; without it this throws a
                // NullReferenceException.
                return new Point(Curve.D.XAxis.UserCordToScreen(uX), Curve.YAxis.UserCordToScreen(uY)); 
            }
        }
        public Point uP
        {
            get
            {
                return new Point(uX, uY);
            }
        }

        public object Tag { get; set; }                         //Projektspezifischer Verweis auf Objekt

		//Konstruktoren
		/// <summary> Punkt mit Yvalid als Parameter anlegen </summary>
		/// <param name="UX"></param>
		/// <param name="UY"></param>
		/// <param name="Valid"></param>
		public CurvePoint( double UX, double UY, bool Valid)
		{ 
			// Points built without these arguments get Visible false and the field default Type
			// Raute.
			uX= UX; uY = UY;
            valid = Valid;
            visible = false;
            color = Colors.Red;
		}
        public CurvePoint(double UX, double UY, bool Valid,object Tag)
            : this(UX, UY, Valid)
        { this.Tag = Tag; }
        public CurvePoint(double UX, double UY, bool Valid, bool Visible, PointType Type, Color Color)
        {
            uX = UX; uY = UY;
            valid = Valid;
            visible = Visible;
            type = Type;
            color = Color;
        }
        public CurvePoint(double UX, double UY, bool Valid, bool Visible, PointType Type, Color Color,object Tag)
            : this(UX,UY, Valid,Visible,Type,Color)
        { this.Tag = Tag; }
	
        //Konstruktoren
		/// <summary> Punkt mit Yvalid als Parameter und Zeitstempel anlegen </summary>
		/// <param name="DT"></param>
		/// <param name="UY"></param>
		/// <param name="Valid"></param>
		public CurvePoint( DateTime DT, double UY, bool Valid, bool Visible, PointType Type, Color Color)
		{ 
            // The date is stored as microseconds since 1980, the same scale XDate reads back.
            uX = swtools.TimeToTime1980µs(DT); 
            uY = UY;
            valid = Valid;
            visible = Visible;
            type = Type;
            color = Color;
		}
        public CurvePoint( DateTime DT, double UY, bool Valid, bool Visible, PointType Type, Color Color,object Tag) : 
            this(DT,UY,Valid,Visible,Type,Color)
        { this.Tag = Tag; }
        /// <summary> Punkt mit Yvalid als Parameter </summary>
        /// <param name="DT"></param>
        /// <param name="UY"></param>
        /// <param name="Valid"></param>
        public CurvePoint(DateTime DT, double UY, bool Valid)
        {
            uX = swtools.TimeToTime1980µs(DT);
            uY = UY;
            valid = Valid;
            visible = false;
            color = Colors.Red;
        }
        public CurvePoint(DateTime DT, double UY, bool Valid,object Tag)
            : this(DT, UY, Valid)
        {
            this.Tag = Tag;
        }
        /// <summary>
        /// Type, Tag and Curve are not copied; the copy has type Raute and no back link.
        /// </summary>
        public CurvePoint(CurvePoint CP)
        {
            uX = CP.UX;
            uY = CP.UY;
            valid = CP.Valid;
            visible = CP.Visible;
            color = CP.Color;
        }
		/// <summary> Vergleichsmethode für das Diagramm: 
		/// Punkte welche nach Datum als größer/gleich kleiner einsortiert werden
		/// </summary>
		/// <param name="P1"></param>
		/// <param name="P2"></param>
		/// <returns></returns>
		public static	int ComparePointsByDate(CurvePoint P1,CurvePoint P2)
		{ return P1.UX.CompareTo(P2.UX); }



        #region ToString
        public override string ToString()
        {
            // Also needs the Curve back link. Float axes show the raw x, other axes show the date.
            if (Curve.D.XAxis.AxisType == XAxisType.Float) return string.Format("({0} , {1})", UX, UY);
            else return string.Format("({0} , {1})", XDate, UY);
        }
        #endregion


        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The Changed event is raised when a Property has changed.
        /// It will be receipt by the Diagram und repaint it
        /// </summary>
        private void Changed(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

    }

}
