/*
 * A numeric spin control built in code from a text box, two repeat buttons and a unit label.
 * Button clicks and valid typed text both go through SetValue. SetValue stores the number,
 * rewrites the text only when asked, and raises ValueChangedEvent only when the value changes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SW_WPF_Controls
{
    public class ValueChangedEventArgs : EventArgs { }

    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

    /// <summary>
    /// A number to type, or to step by 1 with the two buttons, with its unit behind it. Typed text
    /// that is no number leaves the value as it was.
    /// </summary>
    public class UpDown : UserControl
    {
        readonly TextBox tb = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        readonly TextBlock unit = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
        /// <summary>
        /// The last accepted number; it starts at 0 to match the initial text "0".
        /// </summary>
        double value;

        public event ValueChangedEventHandler ValueChangedEvent;

        public UpDown()
        {
            RepeatButton up = new RepeatButton { Content = "▲", FontSize = 7 };
            RepeatButton down = new RepeatButton { Content = "▼", FontSize = 7 };
            // Each click, repeats included while held, steps by 1 through Value, so the box shows
            // the result; 2.5 becomes 3.5.
            up.Click += (s, e) => Value = value + 1;
            down.Click += (s, e) => Value = value - 1;
            UniformGrid buttons = new UniformGrid { Rows = 2, Width = 16 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel dp = new DockPanel();
            // Right-docked children stack from the right in the order they are added, so the unit
            // sits rightmost, then the buttons. The text box is added last and fills the rest.
            DockPanel.SetDock(unit, Dock.Right);
            DockPanel.SetDock(buttons, Dock.Right);
            dp.Children.Add(unit);
            dp.Children.Add(buttons);
            dp.Children.Add(tb);
            Content = dp;
            tb.Text = "0";
            tb.TextChanged += (s, e) =>
            {
                double v;
                // Show is false so the typed text is not replaced mid-edit; "1.50" stays as typed
                // rather than becoming "1.5".
                if (double.TryParse(tb.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v)) SetValue(v, false);
            };
            // Focus() on the control hands the focus on to its text box.
            Focusable = true;
            IsTabStop = false;
            GotFocus += (s, e) => { if (e.OriginalSource == this) tb.Focus(); };
        }

        public double Value
        {
            get { return value; }
            set { SetValue(value, true); }
        }

        public string UnitText
        {
            get { return unit.Text; }
            set { unit.Text = value; }
        }

        void SetValue(double v, bool Show)
        {
            double old = value;
            value = v;
            if (Show) tb.Text = v.ToString(CultureInfo.CurrentCulture);
            // Assigning the current number again rewrites the text but raises no event.
            if (old != v && ValueChangedEvent != null) ValueChangedEvent(this, new ValueChangedEventArgs());
        }
    }
}
