// Example: a window with the chart control of Diagramm and two curves on two Y axes. The
// control asks for the data of each range it shows (start, zoom, shift buttons, "Heute").
// It builds here; WPF runs on Windows only.
using System;
using System.Windows;
using System.Windows.Media;
using Diagramm;

namespace DiagrammExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application App = new Application();
            Diagram D = new Diagram();
            D.Header = "Leistung und Spannung";
            D.AktYAxis.Unit = "kW";
            YAxis YU = D.AddYAxis(220, 240, Colors.Blue, YAxisPos.Right, YAxisType.Curve, "V");
            D.AddCurve(new Curve(D, D.AktYAxis, 1, Colors.Red, CurveStyle.PointToPoint, "Leistung"));
            D.AddCurve(new Curve(D, YU, 1, Colors.Blue, CurveStyle.StairAfterPoint, "Spannung"));
            D.OnNewCurveDataRequired_DateTime += LoadCurve;
            D.Refresh();
            App.Run(new Window { Title = "Diagramm", Width = 900, Height = 500, Content = D });
        }

        /// <summary>
        /// One value each 5 minutes from Tmin to Tmax, computed from the time as a data source would
        /// read it; points that the curve holds already are left out by AddPoint.
        /// </summary>
        static void LoadCurve(ref Curve C, DateTime Tmin, DateTime Tmax)
        {
            C.DataAcessState = DataAcessState.WaitForData;
            long Step = TimeSpan.FromMinutes(5).Ticks;
            for (DateTime T = new DateTime(Tmin.Ticks - Tmin.Ticks % Step); T <= Tmax; T = T.AddTicks(Step))
            {
                double h = T.TimeOfDay.TotalHours;
                double Wert = C.Name == "Leistung" ? 50 + 40 * Math.Sin(h * Math.PI / 12) : 230 + 4 * Math.Cos(h);
                C.AddPoint(new CurvePoint(T, Wert, true));
            }
            C.DataAcessState = DataAcessState.DataReady;
        }
    }
}
