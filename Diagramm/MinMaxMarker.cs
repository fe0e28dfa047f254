/*
 * Shows a dashed vertical marker with an optional label as WPF shapes placed in the Diagram's
 * Children, rather than painting into a DrawingContext. Create computes a Line and a text Path in
 * screen coordinates from the current axes, so the shapes go stale when the axes change and must
 * be rebuilt through Refresh. Show and Hide add and remove the shapes without creating duplicates.
 * Changing Pen or Text rebuilds the shapes and restores the previous visibility, which is not
 * stored but read from whether the line is in Children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SWTOOLS;
using System.ComponentModel;
using System.Windows.Shapes;
using System.Globalization;
using System.Windows;

namespace Diagramm
{
    public class MinMaxMarker : INotifyPropertyChanged
    {
      public Diagram D;

      private double uX;
      public double UX { get{ return uX; } set { uX = value; } }

      public DateTime XDate { get { return swtools.Time1980µsToTime(Convert.ToInt64(uX)); } }

      private Pen pen;
      public Pen Pen 
      {
        get { return pen; }
          set {pen = value; 
               // Visibility is captured before Hide so the rebuilt shapes are shown again only if
               // they were on screen.
               bool IsVisible = Visible;
               Hide();
               this.Create();
               if (IsVisible) this.Show();
               Changed("Pen"); }
      }

      public bool Visible
      {
        get {return D.Children.Contains(this.L);}
        set { if (value) Show(); else Hide(); Changed("Visible"); }
      }

      private string text;
      public string Text
      {
        get { return text; }
        set
        {
          text = value;
          bool IsVisible = Visible;
          Hide();
          this.Create();
          if (IsVisible) this.Show();
          Changed("Text"); 
        }
      }
      
      Path PText = new Path();
      Line L = new Line();

      #region Constructors
      public MinMaxMarker(Diagram D)
      {
        this.D = D;
        // Goes through the Pen setter, which already builds the shapes once before the final
        // Create call; the other constructors set the pen field directly and build only once.
        Pen = new Pen(Brushes.Red, 1);
        Pen.DashStyle = DashStyles.Dash;
        uX = D.XAxis.Min + (D.XAxis.Max - D.XAxis.Min) / 2;
        Create();
      }

      public MinMaxMarker(Diagram D, double UX)
      {
          this.D = D;
          uX = UX;
          this.pen = new Pen(Brushes.Red, 1);
          this.pen.DashStyle = DashStyles.Dash;
          this.text = string.Empty;
          this.Create();
      }

      public MinMaxMarker(Diagram D, DateTime DT)
      {
        this.D = D;
        uX = swtools.TimeToTime1980µs(DT);
        this.pen = new Pen(Brushes.Red, 1);
        this.pen.DashStyle = DashStyles.Dash;
        this.text = string.Empty;
        this.Create();
      }

      public MinMaxMarker(Diagram D, DateTime DT, string Text) 
      {
        this.D = D;
        uX = swtools.TimeToTime1980µs(DT);
        this.pen = new Pen(Brushes.Red, 1);
        this.pen.DashStyle = DashStyles.Dash;
        this.text = Text;
        this.Create();
      }

      public MinMaxMarker(Diagram D, DateTime DT, Pen P)
      {
        this.D = D;
        uX = swtools.TimeToTime1980µs(DT);
        this.pen = P;
        this.text = string.Empty;
        this.Create();
      }

      public MinMaxMarker(Diagram D, DateTime DT, Pen P, string Text)
      {
        this.D = D;
        uX = swtools.TimeToTime1980µs(DT);
        this.pen = P;
        this.text = Text;
        this.Create();
      }
      #endregion

      /// <summary>
      /// Returns false and leaves the shapes as they were when there is no current Y axis or the
      /// position is outside the X range, so a marker moved out of range keeps its last geometry.
      /// </summary>
      private bool Create()
      {
          if (D.AktYAxis == null) return false;
          else if (uX < D.XAxis.Min || uX > D.XAxis.Max) return false;
          else
          {
            double YMin = D.AktYAxis.UserCordToScreen(D.AktYAxis.Min);
            double YMax;
            if (Text == null || Text == string.Empty) YMax = D.AktYAxis.UserCordToScreen(D.AktYAxis.Max);
            else YMax = D.AktYAxis.UserCordToScreen(D.AktYAxis.Max) + 11;

            L.X1 = D.XAxis.UserCordToScreen(UX);
            L.Y1 = YMin;
            L.X2 = L.X1;
            L.Y2 = YMax;

            L.Stroke = Pen.Brush;
            // Copies the pen's stroke settings onto the Line, because a Line shape is stroked from
            // its own properties rather than from a Pen.
            L.StrokeDashArray = Pen.DashStyle.Dashes;
            L.StrokeThickness = Pen.Thickness;
            L.StrokeDashCap = PenLineCap.Round;

            if (Text != null && Text != string.Empty)
            {
              FormattedText FT = new FormattedText(Text,
                         CultureInfo.CurrentCulture,
                         FlowDirection.LeftToRight,
                         new Typeface("Arial"),
                         10,
                         pen.Brush);
              
              // Create Geometry.
              Geometry g = FT.BuildGeometry(new Point(L.X1 - FT.Width / 2, L.Y2 - FT.Height - 2));
              PText.Data = g;
              PText.Fill = Pen.Brush;
            }
            return true;
          }
      }

      /// <summary>
      /// Call this after the axes change, because the shapes hold screen coordinates computed at
      /// the last Create.
      /// </summary>
      internal void Refresh()
      {
        bool IsVisible = Visible;
        if (Visible) Hide();
        Create();
        if (IsVisible) Show();  
      }

      public void Show()
      {
        if (!D.Children.Contains(this.L)) this.D.Children.Add(this.L);
        // The label is added only when Text is not empty, whereas Hide removes it in every case.
        if (this.Text != string.Empty && !D.Children.Contains(this.PText)) this.D.Children.Add(this.PText);
      }

      public void Hide()
      {
        if (D.Children.Contains(this.L)) this.D.Children.Remove(this.L);
        if (D.Children.Contains(this.PText)) this.D.Children.Remove(this.PText);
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
