/*
 * Builds the diagram's legend as a wrap panel held in a rounded, semi-transparent border that the
 * constructor adds to the diagram. Prepare rebuilds the entries on each call, one per curve whose
 * ShowInLegende is set: either a checkbox that toggles the curve's visibility or a read-only
 * colored label. Hovering a checkbox makes that curve's y-axis the current one and raises
 * OnCurveOver. Clicking one shows or hides the curve, moves the current axis to one that still has
 * a visible curve, and refreshes the diagram.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Markup;



namespace Diagramm
{
    //Legende des Diagramms
    public class Legende : WrapPanel
    {
        private Diagram D;
        private Border B;

        public event CurveOverLegendeCheckboxEventHandler OnCurveOver;
        public double NewHeight { get { return B.ActualHeight; } }
        /// <summary>
        /// Setting applies the value to both the border and the panel, so the frame never stays
        /// behind an empty legend; the getter reports the border's value.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return B.Visibility;
            }
            set
            {
                B.Visibility = value;
                base.Visibility = value;
            }
        }

        public Legende(Diagram D)
        {
            this.D = D;
            this.Background = new SolidColorBrush(Colors.LightGray);
            B = new Border();
            B.Background = System.Windows.Media.Brushes.LightGray;
            B.Opacity = 0.75;
            B.BorderBrush = System.Windows.Media.Brushes.Black;
            B.BorderThickness = new Thickness(1);
            B.CornerRadius = new CornerRadius(10);
            B.Padding = new Thickness(5);
            // The panel becomes the border's content, and the border, not the panel, is what is
            // added to the diagram.
            B.Child = this;
            B.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            B.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            D.Children.Add(this.B);
        }
        public void Prepare(bool OnlyLabels)
        {
            // Clearing first keeps repeated calls from adding duplicate entries.
            Children.Clear();
            foreach (Curve C in D.Curves)
            {
                if (!C.ShowInLegende)
                {
                    //Kurve in Legende nichtsichtbar
                }
                else
                {
                    if (!OnlyLabels)
                    {
                        CheckBox CB = new CheckBox();
                        System.Windows.Media.SolidColorBrush SCB = new System.Windows.Media.SolidColorBrush(C.Color);
                        CB.FontWeight = FontWeights.Bold;
                        CB.Foreground = SCB;
                        CB.Content = C.Name;
                        CB.Click += new RoutedEventHandler(CB_Click);
                        CB.MouseMove += new MouseEventHandler(CB_MouseMove);
                        // The curve is stored in Tag so both handlers can recover it from the
                        // sender.
                        CB.Tag = C;
                        CB.Margin = new Thickness(0, 0, 10, 0);
                        CB.IsChecked = C.Visible;
                        Children.Add(CB);
                    }
                    else
                    {
                        // In label mode hidden curves are left out entirely, while in checkbox
                        // mode they appear unchecked.
                        if (! C.Visible) continue;
                        System.Windows.Controls.Label L = new System.Windows.Controls.Label();
                        L.FontFamily = new System.Windows.Media.FontFamily("Arial");
                        L.FontSize = 11;
                        L.FontWeight = FontWeights.Bold;
                        System.Windows.Media.SolidColorBrush SCB = new System.Windows.Media.SolidColorBrush(C.Color);
                        L.Foreground = SCB;
                        L.Content = "-- " + C.Name;
                        Children.Add(L);
                    }
                }
            }
            B.Margin = new Thickness(25, 5, 25, 5);
        }

        void CB_MouseMove(object sender, MouseEventArgs e)
        {
            CheckBox CB = (CheckBox)sender;
            Curve C = (Curve)CB.Tag;
            // If the curve's axis has no visible curve, the axis is not switched and no event is
            // raised.
            if (!C.D.HasVisibleCurve(C.YAxis)) return;
            // Redraws only when the current axis actually changes, so moving the mouse over the
            // same checkbox costs nothing further.
            if (C.YAxis.D.AktYAxis != C.YAxis)
            {
                C.YAxis.D.AktYAxis = C.YAxis;
                D.Redraw();
            }
            if (OnCurveOver != null) OnCurveOver(C,CB);
        }

        void CB_Click(object sender, RoutedEventArgs e)
        {
            D.CursorModeActive = false;
            //Kurve anzeigen
            CheckBox CB = (CheckBox)sender;
            Curve C = (Curve)CB.Tag;
            C.Visible = (CB.IsChecked == true);
            if (C.Visible) D.AktYAxis = C.YAxis;
            // After hiding a curve, if the current axis has no visible curve left, the first axis
            // in YAxisList that has one becomes current; if none has, AktYAxis stays unchanged.
            if (!C.Visible)
                if (!D.HasVisibleCurve(D.AktYAxis))
                    foreach (YAxis YA in D.YAxisList)
                        if (D.HasVisibleCurve(YA)) { D.AktYAxis = YA; break; }
            D.RemoveMinMaxMarkers();
            D.Refresh();
        }

    }


}
