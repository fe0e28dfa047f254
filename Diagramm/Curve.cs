using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Markup;
using SWTOOLS;

namespace Diagramm
{
    /// <summary> Diese Kurve ist eine Liste von CurvePoints
    /// Sie ist unabhängig vom Diagramm zeichenbar gibt.
    /// Ein XAxis= und ein YAxis-Objekt geben den Anzeigerarum an
    /// Das Diagramm zeichnet die Kurve indem es die Methode Zeichne aufruft</summary>
    public class Curve : INotifyPropertyChanged
    {
        /// <summary>
        /// Back link to the diagram, which supplies the x-axis and the current y-axis for drawing.
        /// </summary>
        public Diagram D;                                   // Übergeordnetes Diagramm
        public YAxis YAxis;                                 // übergeordnete y-Achse
        /// <summary>
        /// Keyed by UX, so each x value holds at most one point; AddPoint rejects a second point at
        /// the same x.
        /// </summary>
        public SortedList<double, CurvePoint> Points;       // Alle Kurvenpunkte: Undsortiert, nicht einander überlappend mit und auch von außerhalb des Diagramms
        /// <summary>
        /// Rebuilt from Points on every Draw; it holds merged copies when there are more than
        /// D.MaxCurvePoints points.
        /// </summary>
        private List<CurvePoint> DPs;                       // Die zu zeichnenden Punkte können eine andere Anzahl und andere Ergebnisse haben als Points
        public object Tag;                                  // Zu einem Tag können Projektspezifische Informationen hinterlegt werden

        private bool beginsAtZero = false;          // Zweikreiser beginnen bei Zero
        /// <summary>
        /// Added to every y value when drawing; set by GetCurveOffsetForBeginsAtZero.
        /// </summary>
        private double offset = 0.0;                // Kurven am TMin auf Null herunterholen (Zweikreiser)

        public String Name                                  // Name der Kurve
        { get { return name; } set { name = value; Changed("Name"); } }

        public DashStyle DashStyle                          // Kurvenstil
        { get { return dashStyle; } set { dashStyle = value; Changed("DashStyle"); } }

        public CurveStyle Style                             // Kurvenstil
        { get { return style; } set { style = value; Changed("Style"); } }

        /// <summary>
        /// Setter raises no Changed, so the legend only follows after Legende.Prepare runs again.
        /// </summary>
        public bool ShowInLegende                           // Kurve in Legende zeigen
        { get { return showInLegende; } set { showInLegende = value; } }

        public bool ShowInCursorWindow                      // Kurve in CursorWindow zeigen
        { get { return showInCursorWindow; } set { showInCursorWindow = value; } }

        public bool NoAutorange                             // Kurve bei AutoRange in YAxix-Berechnung ignorieren
        { get { return noAutorange; } set { noAutorange = value; } }

        public PointType PointType                          //Art der Zeichnung der Kurvenpunkte
        { get { return pointType; } set { pointType = value; Changed("PointType"); } }

        public double PointSize                                 //Größe der Kurvenpunkte
        { get { return pointSize; } set { pointSize = value; Changed("PointSize"); } }

        public Color Color                                      // Kurvenfarbe
        { get { return color; } set { color = value; Changed("Color"); } }

        public bool Visible                                     // Kurve angezeigt
        { get { return visible; } set { visible = value; Changed("Visible"); } }

        public bool PointsVisible   //Art der Zeichnung der Kurvenpunkte
        { get { return pointsVisible; } set { pointsVisible = value; Changed("PointsVisible"); } }
        
        public double CurveThickness                            //Linienstärke der Kurve 
        { get { return curveThickness; } set { curveThickness = value; Changed("CurveThickness"); } }

        public double StateCurveOffset                         // wenn viele Kurven als State-Kurve in einem Diagramm unterergebracht werden muss, kann hiermit die Höhe verschoben werden
        { get { return stateCurveOffset; } set { stateCurveOffset = value; Changed("StateCurveOffset"); } }

        public bool Filled
        { get { return filled; } set { filled = value; Changed("Filled"); } }
            
        public DataAcessState DataAcessState = DataAcessState.Idle;

        private CurveStyle style = CurveStyle.PointToPoint;
        private PointType pointType = PointType.Raute;
        private double pointSize = 3.0;
        private Color color = Colors.DarkGray;
        private bool visible = true;
        private bool pointsVisible = false;
        /// <summary>
        /// Set on every Draw: point markers are suppressed when more than 200 points are drawn.
        /// </summary>
        bool TooManyPointsForPointDrawing = false;
        private double curveThickness = 1;
        private DashStyle dashStyle = DashStyles.Solid;
        private double stateCurveOffset = 0;
        private bool showInLegende=true;
        bool showInCursorWindow=true;
        bool noAutorange=false;
        bool filled=false;
        private String name = string.Empty;

        #region Konstruktoren
        public Curve(Diagram D)
        {
            this.D=D;
            // Curves default to the diagram's current y-axis; the other constructors replace it.
            this.YAxis = D.AktYAxis;
            Points = new SortedList<double, CurvePoint>();
        }
        public Curve(Diagram D, YAxis yAxis)
            : this(D)
        {
            this.YAxis = yAxis;
            Points = new SortedList<double, CurvePoint>();
        }
        public Curve(Diagram D, YAxis yAxis, double Thickness, Color Color, CurveStyle Style, String Name)
            : this(D, yAxis)
        {
            curveThickness = Thickness;
            color = Color;
            pointsVisible = false;
            style = Style;
            name = Name;
        }
        public Curve(Diagram D, YAxis yAxis, double thickness, Color Color, CurveStyle Style, String Name, PointType pointType, double pointSize)
            : this(D, yAxis, thickness, Color, Style, Name)
        {
            this.pointType = pointType;
            this.pointSize = pointSize;
            pointsVisible = true;
        }
        #endregion

        #region Offset
        internal double Offset
        { get { return offset; } set { offset=value; Changed("Offset"); } }
        #region beginsAtZero
        public bool BeginsAtZero
        {
            get { return beginsAtZero; }
            set{  beginsAtZero=value; Changed("BeginsAtZero");}
        }
        /// <summary>
        /// Kann nur von außen aufgerufen werden. Läßt Kurve im Tmin auf Null beginnen.
        /// </summary>
        public void GetCurveOffsetForBeginsAtZero()
        {
            // Offset is the negated first value at or after Tmin, so that point is drawn at zero.
            // Example: a first value of 230 at Tmin gives Offset -230, and a later value of 245 is
            // drawn at 15. With no such point, or with BeginsAtZero off, Offset is 0.
            if (Points.Count == 0) Offset = 0; else
                if (!BeginsAtZero) Offset = 0; else
                {
                    foreach (CurvePoint CP in Points.Values)
                        if (CP.XDate >= D.XAxis.Tmin) { Offset = -CP.UY; return; }
                    Offset = 0;
                }
        }
        #endregion
        #endregion

        /// <summary> Diese Methode ermittelt den min max-Wert des im Diagramm sichtbaren Bereiches
        /// </summary>
        /// <param name="Min"></param>
        /// <param name="Max"></param>
        public void GetMinMax(out double Min, out double Max)
        {
            // If no valid point lies in the visible x range, Min stays double.MaxValue and Max
            // double.MinValue, so Min > Max means no data. Range bounds are inclusive. Each point
            // needs its Curve back link, as AddPoint sets it.
            Min = double.MaxValue; Max = double.MinValue;
            // Minimal und Maximalwert im dargestellten zeigbaren Intervall suchen
            foreach (CurvePoint CP in Points.Values)
            {
                if(!CP.Valid) continue;
                if (CP.UX < CP.Curve.D.XAxis.Min || CP.UX > CP.Curve.D.XAxis.Max) continue;
                Min = Math.Min(CP.UY, Min);
                Max = Math.Max(CP.UY, Max);
            }
        }

        #region Punkte

        /// <summary> Dieser Min-Wert wird zu Berechnung der Y-Kurvenwerte im BeginsAtZero-Mode benötigt
        /// </summary>
        private CurvePoint cP_Min = null;
        public CurvePoint CP_Min { get { return cP_Min; } }
        private CurvePoint cP_Max = null;
        public CurvePoint CP_Max { get { return cP_Max; } }
        
        #region CurvePointMethoden
        /// <summary> Diese Methode fügt ein CurvePoint in die Point-Liste ein
        /// und übergibt ihm einen Backlink auf diese Kurve
        /// </summary>
        /// <param name="CP"></param>
        /// <returns></returns>
        public bool AddPoint(CurvePoint CP)
        {
            //Art des Punktes auf die Kurvenart anpassen
            CP.Type = this.PointType;
            //Backlink zur übergeordneten Kurve
            CP.Curve = this;
            // A point whose x is already present is not stored and false is returned; its Type and
            // Curve were still overwritten above.
            if (!Points.ContainsKey(CP.UX))
            {
                Points.Add(CP.UX, CP);
                return true;
            }
            else return false;
        }
        /// <summary> Alle in CP enthaltenen Punkte in die Kurve einfügen</summary>
        /// <param name="CPL"></param>
        public void AddPoints(List<CurvePoint> CPL)
        { foreach (CurvePoint CP in CPL) AddPoint(CP); }
        #endregion
        #endregion


        #region Set Colors and Thickness for Zeichnen
        /// <summary>
        /// Only P1 gets a marker; markers are skipped while TooManyPointsForPointDrawing is set.
        /// </summary>
        private void DrawPoint(DrawingContext dc, CurvePoint P1, CurvePoint P2, Color Cp, int i, double offset = 0.0)
        {
            if (pointsVisible && ! TooManyPointsForPointDrawing)
            {
                //Punktmodus
                D.DrawPoint(dc, YAxis, P1.UX, P1.UY + offset, P1.Type, pointSize, Cp);
            }
        }
        #endregion

        #region Zeichnen
        private void DrawCurve_PointToPoint(DrawingContext dc)
        {
            CurvePoint P1, P2;
            //Farbe des Intervallsegments ist voll, sonst transparent
            SolidColorBrush C1 = new SolidColorBrush(this.Color) { Opacity = 0.8 };
            // Segments touching an invalid point use this faint pen; with Filled its opacity is 0,
            // so data gaps leave no visible fill.
            SolidColorBrush C2 = new SolidColorBrush(this.Color) { Opacity = filled ? 0 : 0.2 };
            Pen P = new Pen(C1, curveThickness);
            Pen P0 = new Pen(C2, curveThickness);
            P.DashStyle = DashStyle;
            P0.DashStyle = DashStyle;
            // Freezing makes the pens immutable, which spares WPF change tracking for every drawn
            // segment.
            P.Freeze(); //sehr wichtig !!!
            P0.Freeze();

            if (!visible) return;
            // Marker colour is the curve colour darkened by 0.1 per scRGB channel, e.g. ScR 0.6
            // becomes 0.5; alpha is kept.
            Color Cp = new Color();
            Cp.ScA = color.ScA;
            double f = 0.1;
            Cp.ScR = (float)(color.ScR - f);
            Cp.ScG = (float)(color.ScG - f);
            Cp.ScB = (float)(color.ScB - f);
            // Each pass draws the segment from point i-1 to point i, so fewer than two points draw
            // nothing.
            for (int i = 1; i < DPs.Count; i++)
            {
                P1 = DPs[i - 1]; P2 = DPs[i];
                // Copies keep the CosPhi conversion off the stored points; the copy constructor
                // does not take over Type, so it is set here.
                CurvePoint curvePoint1 = new CurvePoint(P1) { Type = pointType };
                CurvePoint curvePoint2 = new CurvePoint(P2) { Type = pointType };
                // Liniensegment zeichnen
                Pen p = (P1.Valid && P2.Valid) ? P : P0;
                // The segment is solid only when both ends are valid. Non-CosPhi values are
                // shifted by the stored offset.
                if (this.YAxis.AxisType != YAxisType.CosPhi) D.DrawLine(dc, YAxis, P1.UX, P1.UY + offset, P2.UX, P2.UY + offset, p, filled);
                else
                {
                    //Liniensegment zeichnen Cos Phi
                    offset = 0;
                    // The offset field was just set to 0 without raising Changed, so CosPhi curves
                    // are drawn unshifted and the stored offset stays cleared until
                    // GetCurveOffsetForBeginsAtZero runs again.
                    curvePoint1.UY = YAxis.AnzeigeWertAusCos(P1.UY);
                    curvePoint2.UY = YAxis.AnzeigeWertAusCos(P2.UY);
                    D.DrawLine(dc, YAxis, curvePoint1.UX, curvePoint1.UY + Offset, curvePoint2.UX, curvePoint2.UY + Offset, p, Filled);
                }
                //Punkt zeichnen
                DrawPoint(dc, curvePoint1, curvePoint2, Cp, i, offset);
            }
        }
        // Stair waagerechtes Liniensegment auf dem ersten Wert
        // 1 steht weil Punkt 0 nur Markierung ist
        private void DrawCurve_Stair_AfterPoint(DrawingContext dc)
        {
            CurvePoint P1, P2;
            SolidColorBrush C1 = new SolidColorBrush(this.Color) { Opacity = 0.8 };
            SolidColorBrush C2 = new SolidColorBrush(this.Color) { Opacity = filled ? 0 : 0.2 };
            Pen P = new Pen(C1, curveThickness);
            Pen P0 = new Pen(C2, curveThickness);
            P.DashStyle = DashStyle;
            P0.DashStyle = DashStyle;
            P.Freeze();
            P0.Freeze();
            // Nichts zeichnen, wenn die Kurve nicht sichtbar ist
            if (!visible) return;
            Color Cp = new Color();
            Cp.ScA = color.ScA;
            double fak = 0.1;
            Cp.ScR = (float)(color.ScR - fak);
            Cp.ScG = (float)(color.ScG - fak);
            Cp.ScB = (float)(color.ScB - fak);
            // wenn nur ein Wert vorhanden ist, eine Waagerechte durch das ganze Diagramm darstellen      
            if (DPs.Count == 1)
            {
                P1 = DPs[0];
                // A single point is drawn from the left edge when it lies before Min, and from the
                // point itself when it lies inside; a point exactly at Min, or at or after Max,
                // draws nothing.
                if (P1.UX < D.XAxis.Min)
                    D.DrawLine(dc, YAxis, D.XAxis.Min, P1.UY + Offset, D.XAxis.Max, P1.UY + Offset, P, Filled);
                else
                    if (P1.UX > D.XAxis.Min && P1.UX < D.XAxis.D.XAxis.Max)
                        D.DrawLine(dc, YAxis, P1.UX, P1.UY + Offset, D.XAxis.Max, P1.UY + Offset, P, Filled);
            }
            else
                // und alle Segmente einzelnd
                for (int i = 1; i < DPs.Count; i++)
                {
                    P1 = DPs[i - 1]; P2 = DPs[i];
                    CurvePoint curvePoint1 = new CurvePoint(P1) { Type = pointType };
                    CurvePoint curvePoint2 = new CurvePoint(P2) { Type = pointType };
                    // Liniensegment zeichnen
                    if (this.YAxis.AxisType == YAxisType.CosPhi)
                    {
                        // Liniensegment zeichnen Cos Phi
                        curvePoint1.UY = YAxis.AnzeigeWertAusCos(P1.UY);
                        curvePoint2.UY = YAxis.AnzeigeWertAusCos(P2.UY);
                    }
                    Pen p = P1.Valid ? P : P0;
                    // Horizontal step at P1's value up to P2's x; its pen depends on P1 alone,
                    // since the value held over that interval is P1's.
                    D.DrawLine(dc, YAxis, curvePoint1.UX, curvePoint1.UY + Offset, curvePoint2.UX, curvePoint1.UY + Offset, p, Filled);
                    p = (P1.Valid && P2.Valid) ? P : P0;
                    // The vertical riser at P2's x is never filled and is solid only when both
                    // ends are valid.
                    D.DrawLine(dc, YAxis, curvePoint2.UX, curvePoint1.UY + Offset, curvePoint2.UX, curvePoint2.UY + Offset, p, false);
                    //Punkt zeichnen
                    DrawPoint(dc, curvePoint1, curvePoint2, Cp, i, Offset);
                }
        }
        private void DrawCurve_StairBeforePoint(DrawingContext dc)
        {
            CurvePoint P1, P2;
            SolidColorBrush C1 = new SolidColorBrush(this.Color) { Opacity = 0.8 };
            SolidColorBrush C2 = new SolidColorBrush(this.Color) { Opacity = filled ? 0 : 0.2 };
            Pen P = new Pen(C1, curveThickness);
            Pen P0 = new Pen(C2, curveThickness);
            P.DashStyle = DashStyle;
            P0.DashStyle = DashStyle;
            P.Freeze();
            P0.Freeze();
            // Nichts zeichnen, wenn die Kurve nicht sichtbar ist
            if (!visible) return;
            Color Cp = new Color();
            Cp.ScA = color.ScA;
            double fak = 0.1;
            Cp.ScR = (float)(color.ScR - fak);
            Cp.ScG = (float)(color.ScG - fak);
            Cp.ScB = (float)(color.ScB - fak);
            // wenn nur ein Wert vorhanden ist, eine Waagerechte durch das ganze Diagramm darstellen      
            if (DPs.Count == 1)
            {
                P1 = DPs[0];
                // A single point inside the range is drawn to Max only if a stored point exists
                // beyond Max; this line adds no Offset.
                if (P1.UX > D.XAxis.Min && P1.UX < D.XAxis.Max)
                    if (GetFirstCurvePointGreater(D.XAxis.Max) != null)
                        D.DrawLine(dc, YAxis, P1.UX, P1.UY, D.XAxis.Max, P1.UY, P, Filled);
            }
            else
                // und alle Segmente einzelnd
                for (int i = 1; i < DPs.Count; i++)
                {
                    P1 = DPs[i - 1]; P2 = DPs[i];
                    CurvePoint curvePoint1 = new CurvePoint(P1) { Type = pointType };
                    CurvePoint curvePoint2 = new CurvePoint(P2) { Type = pointType };
                    // Liniensegment zeichnen
                    if (this.YAxis.AxisType == YAxisType.CosPhi)
                    {
                        // Liniensegment zeichnen Cos Phi
                        curvePoint1.UY = YAxis.AnzeigeWertAusCos(P1.UY);
                        curvePoint2.UY = YAxis.AnzeigeWertAusCos(P2.UY);
                    }
                    Pen p = (P1.Valid && P2.Valid) ? P : P0;
                    // Riser at P1's x first, then P2's level held back to P1's x.
                    D.DrawLine(dc, YAxis, curvePoint1.UX, curvePoint1.UY + Offset, curvePoint1.UX, curvePoint2.UY + Offset, p, false);

                    p = P2.Valid ? P : P0;
                    // The horizontal part carries P2's value, so its pen depends on P2 alone.
                    D.DrawLine(dc, YAxis, curvePoint1.UX, curvePoint2.UY + Offset, curvePoint2.UX, curvePoint2.UY + Offset, p, Filled);
                    //Punkt zeichnen
                    DrawPoint(dc, curvePoint1, curvePoint2, Cp, i, Offset);
                }
        }

        /// <summary>
        /// Linear scan over the x-sorted points; returns the first point strictly after dT, or
        /// null.
        /// </summary>
        public CurvePoint GetFirstCurvePointGreater(double dT)
        {
            foreach (CurvePoint HD in Points.Values)
                if (HD.UX > dT) return HD;
            return null;
        }
        /// <summary>
        /// Returns the last point strictly before dT, but null when no point lies at or after dT,
        /// even if earlier points exist.
        /// </summary>
        public CurvePoint GetLastCurvePointSmaller(double dT)
        {
            CurvePoint last = null;
            foreach (CurvePoint HD in Points.Values)
            {
                if (HD.UX >= dT) return last;
                last = HD;
            }
            return null;
        }

        /// <summary>
        /// Draws each interval as a bar from StateCurveOffset upward in y-axis units: 0.5 high when
        /// the value exceeds 0.5, otherwise a 0.05 stub. StateFirstPoint takes the value from the
        /// interval's start, StateLastPoint from its end. Example: StateCurveOffset 2 and value 1
        /// give a bar from 2 to 2.5.
        /// </summary>
        private void DrawCurve_State(DrawingContext dc,CurveStyle cs)
        {
            CurvePoint P1, P2;
            SolidColorBrush C1 = new SolidColorBrush(this.Color) { Opacity = 0.5 };
            Pen P = new Pen(C1, curveThickness);
            P.DashStyle = DashStyle;
            P.Freeze();
            // Nichts zeichnen, wenn die Kurve nicht sichtbar ist
            if (!visible) return;
            Rect R;
            Color Cp = new Color();
            Cp.ScA = color.ScA;
            double f = 0.1;
            Cp.ScR = (float)(color.ScR - f);
            Cp.ScG = (float)(color.ScG - f);
            Cp.ScB = (float)(color.ScB - f);

            for (int i = 1; i < DPs.Count; i++)
            {
                P1 = DPs[i-1];P2 = DPs[i];
                double y;
                if (cs == CurveStyle.StateFirstPoint)
                { if (P1.UY > 0.5) y = 0.50; else y = 0.05; }
                else
                { if (P2.UY > 0.5) y = 0.50; else y = 0.05; }

                // Only intervals starting at a valid point are drawn; the marker sits on the bar's
                // top edge at P2's x.
                if (P1.Valid)
                {
                    R = new Rect(new Point(D.XAxis.UserCordToScreen(P1.UX), YAxis.UserCordToScreen(stateCurveOffset))
                    , new Point(D.XAxis.UserCordToScreen(P2.UX), YAxis.UserCordToScreen(stateCurveOffset + y)));
                    dc.DrawRectangle(C1, P, R);

                    CurvePoint curvePoint2 = new CurvePoint(P2.UX, stateCurveOffset + y, P2.Valid, P2.Visible, P2.Type, P2.Color);
                    curvePoint2.Curve = P1.Curve;
                    //Punkt zeichnen
                    DrawPoint(dc, curvePoint2, P2, Cp, i, 0);
                }
            }
        }
        /// <summary>
        /// Bar height scales a percentage to half a unit: 100 gives 0.5 and 40 gives 0.2. Heights
        /// below 0.005 (values under 1) are raised to 0.005, so a zero still shows.
        /// </summary>
        private void DrawCurve_StateProz(DrawingContext dc)
        {
            CurvePoint P1, P2;
            SolidColorBrush C1 = new SolidColorBrush(this.Color) { Opacity = 0.5 };
            Pen P = new Pen(C1, curveThickness);
            P.DashStyle = DashStyle;
            P.Freeze();
            // Nichts zeichnen, wenn die Kurve nicht sichtbar ist
            if (!visible) return;
            Rect R;
            Color Cp = new Color();
            Cp.ScA = color.ScA;
            double f = 0.1;
            Cp.ScR = (float)(color.ScR - f);
            Cp.ScG = (float)(color.ScG - f);
            Cp.ScB = (float)(color.ScB - f);

            for (int i = 1; i < DPs.Count; i++)
            {
                P1 = DPs[i - 1]; P2 = DPs[i];
                double y = P2.UY / 100.0*0.5;
                if (y < 0.005) y = 0.005;

                // Both ends must be valid here, unlike in DrawCurve_State.
                if (P1.Valid && P2.Valid)
                {
                    R = new Rect(new Point(D.XAxis.UserCordToScreen(P1.UX), YAxis.UserCordToScreen(stateCurveOffset))
                    , new Point(D.XAxis.UserCordToScreen(P2.UX), YAxis.UserCordToScreen(stateCurveOffset + y)));
                    dc.DrawRectangle(C1, P, R);

                    CurvePoint curvePoint2 = new CurvePoint(P2.UX, stateCurveOffset + y, P2.Valid, P2.Visible, P2.Type, P2.Color);
                    curvePoint2.Curve = P1.Curve;
                    //Punkt zeichnen
                    DrawPoint(dc, curvePoint2, P2, Cp, i, 0);
                }
            }
        }


        internal void Draw(DrawingContext dc)
        {
            //Kurve erst einmal nicht zeichnen
            if (!visible) return;
            //Aus allen aktuell relevanten Kurvenpunken, die für die Anzeige relevanten selektieren 
            //und eine adäquate Anzahl an Punkten in die Liste der darzustellenden Kurvenpunkten aufnehmen
            DPs = GetDPsFromPoints();
            //Wieviele Punkte sollen gezeigt werden? Bei zu vielen verschwindet die Kurve!
            TooManyPointsForPointDrawing = DPs.Count > 200;
            //Zeichenbereich
            RectangleGeometry rg = new RectangleGeometry(new System.Windows.Rect(new System.Windows.Point(D.XAxis.UserCordToScreen(D.XAxis.Min), YAxis.UserCordToScreen(YAxis.Min))
                                          , new System.Windows.Point(D.XAxis.UserCordToScreen(D.XAxis.Max), YAxis.UserCordToScreen(YAxis.Max))));
            // Clips to the axis rectangle, because the neighbouring points outside the range
            // produce segments reaching past the plot area; every path below must reach the Pop at
            // the end.
            dc.PushClip(rg);
            //Die Kurve zeichnen entsprechend der übergebenen Kurvenart
            switch (style)
            {
                case CurveStyle.PointToPoint:
                    DrawCurve_PointToPoint(dc);
                    break;
                case CurveStyle.StairAfterPoint:
                    DrawCurve_Stair_AfterPoint(dc);
                    break;
                case CurveStyle.StairBeforePoint:
                    DrawCurve_StairBeforePoint(dc);
                    break;
                case CurveStyle.StateFirstPoint:
                    DrawCurve_State(dc, CurveStyle.StateFirstPoint);
                    break;
                case CurveStyle.StateLastPoint:
                    DrawCurve_State(dc, CurveStyle.StateLastPoint);
                    break;
                case CurveStyle.StateProz:
                    DrawCurve_StateProz(dc);
                    break;
                // Unknown styles fall back to PointToPoint.
                default:
                    DrawCurve_PointToPoint(dc);
                    break;
            }
            dc.Pop();

        }
        #endregion

        #region Hilfsfunktionen
        /// <summary> Diese Funktion liefert die Kurvenpunkte, die im sichtbaren Bereich gezeichnet werden müssen </summary>
        /// <returns></returns>
        public List<CurvePoint> GetPointsInRange()
        {
            List<CurvePoint> L = new List<CurvePoint>();
            for (int i = 0; i < Points.Count; i++)
            {
                CurvePoint P = Points.Values[i];
                // Bounds are inclusive; neighbours outside the range are not included.
                if (P.UX >= D.XAxis.Min && P.UX <= D.XAxis.Max) L.Add(P);
            }
            return L;
        }
        /// <summary> Diese Funktion liefert die Kurvenpunkte, die im sichtbaren Bereich gezeichnet werden müssen
        /// Zusätzlich wird der erste und der letzte außerhalb gelegene Punkt, der für eine Interpolation benötigt wird
        /// hinzugefügt.
        /// </summary>
        /// <returns></returns>
        internal List<CurvePoint> GetPointsInRangeWithFirstAndLastOutOfRange()
        {
            //alle Punkte selektieren,
            //ersten und letzter noch nicht gezeigte Punkt in dieser Kurve dazu geben
            //ebenfall min, max Wert zur Berechnung der AutoRange ermitteln
            double dMinValue = double.MaxValue;
            double dMaxValue = double.MinValue;
            List<CurvePoint> L = new List<CurvePoint>();
            for (int i = 0; i < Points.Count; i++)
            {
                CurvePoint P = Points.Values[i];
                if (P.UX >= D.XAxis.Min && P.UX <= D.XAxis.Max)
                {
                    // Before the first in-range point at index i, up to 20 earlier points are
                    // added: indices i-20 to i-1, clipped at 0. Example: i=5 adds 0 to 4, and i=30
                    // adds 10 to 29.
                    if (L.Count == 0 && i > 0)
                    {
                        for (int ii = 0; ii < 20; ii++)
                        {
                            if (i + ii < 20) { } else
                                L.Add(Points.Values[i + ii - 20]);
                        }
                    }
                    L.Add(P);
                    // CP_Max and CP_Min come only from valid in-range points and keep their
                    // earlier values when there are none.
                    if (P.Valid && P.UY > dMaxValue) 
                    { 
                        dMaxValue = P.UY;
                        cP_Max = P; 
                    }
                    if (P.Valid && P.UY < dMinValue) 
                    { 
                        dMinValue = P.UY;
                        cP_Min = P;
                    }

                }
                else if (P.UX > D.XAxis.Max)
                {
                    // The first point beyond Max ends the scan. If nothing was in range, the point
                    // before it is added too, so a segment spanning the whole view remains. If all
                    // points lie before Min, the list is empty.
                    if (L.Count == 0)
                        if (i > 0)
                            L.Add(Points.Values[i - 1]);
                    L.Add(P);
                    break;
                }
            }
            return L;
        }


        /// <summary>Fasst bei zu vielen Punkten jeweils mehrere Kurvenpunkte
        /// zu einem Punkt mit gemitteltem Wert zusammen</summary>
        /// <returns></returns>

        private List<CurvePoint> GetDPsFromPoints()
        {
            List<CurvePoint> L = GetPointsInRangeWithFirstAndLastOutOfRange();
            List<CurvePoint> LO = new List<CurvePoint>();
            //wenn zu viele Punkte, dann ausdünnen, sonst sofort zurückgeben
            if (L.Count <= D.MaxCurvePoints) return L;
            //zu viele Punkte begrenzt auf Bildschirmgröße
            int skip = L.Count / D.MaxCurvePoints + 1;
            // Each group of skip consecutive points becomes one point. Example: 2500 points with
            // MaxCurvePoints 1000 give skip 3 and 834 points; the last group may be shorter and is
            // averaged over its own count ii.
            for (int i = 0; i < L.Count; i+=skip)
            {
                double ySumme=0,x=0,yMedia;
                int ii = 0;
                bool iValid=true;
                CurvePoint P=L[i];
                for (int j = i; j < i + skip; j++)
                {
                    if (j > L.Count - 1) 
                    {
                        break; 
                    }
                    ii++;
                    P = L[j];
                    if (P.Valid==false)  iValid=false;
                    if (YAxis.AxisType != YAxisType.CosPhi)
                        ySumme += P.UY;
                    else
                    {
                        ySumme += YAxis.AnzeigeWertAusCos(P.UY) + 1.0;//+1 Damit sehr kleine Werte nicht verloren gehen
                    }
                }
                // The merged point takes x, Visible, Type and Color from the group's last point
                // and is invalid if any member is invalid; it has no Curve back link.
                x = P.UX;
                yMedia = ySumme / ii;
                if (YAxis.AxisType == YAxisType.CosPhi) yMedia = YAxis.AnzeigeWertAusCos(yMedia - 1.0);
                LO.Add(new CurvePoint(x, yMedia, iValid, P.Visible, P.Type, P.Color));
            }
            return LO;
        }
        #endregion


       #region Intervalle zweier Punkte ermitteln
        /// <summary>
        /// Largest x gap between neighbouring stored points over the whole curve, not only the
        /// visible range; 0 for fewer than two points. Example: x values 0, 10 and 35 give 25.
        /// </summary>
        public double GetMaxIntervall()
        {
            double maxIntervall = 0;
            if (Points.Count <= 1) return maxIntervall;
            for (int i = 1; i < Points.Count; i++)
            {
                CurvePoint P1 = Points.Values[i-1];
                CurvePoint P2 = Points.Values[i];
                double d = P2.UX - P1.UX;
                if (d > maxIntervall) maxIntervall = d;
            }
            return maxIntervall;
        }
        #endregion

        #region ToString
        public override string ToString()
        { return Name; }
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
