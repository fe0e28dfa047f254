// Stand-in for Xceed's Extended WPF Toolkit: the two input controls the suite uses, as text boxes
// that hold a typed value. Not the maker's code.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box whose Value is the typed text read in the current culture; null while the text
    /// is empty or cannot be read. Setting Value writes its text.
    /// </summary>
    public abstract class ValueBox<T> : TextBox where T : struct
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(ValueBox<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ValueBox<T>)d).ShowValue()));

        bool reading;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected abstract string Format(T Value);
        protected abstract bool TryParse(string Text, out T Value);

        void ShowValue()
        {
            if (!reading) Text = Value.HasValue ? Format(Value.Value) : String.Empty;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            T v;
            reading = true;
            Value = TryParse(Text, out v) ? v : (T?)null;
            reading = false;
        }
    }

    /// <summary>
    /// Date and time (local), written as the current culture writes them ("G").
    /// </summary>
    public class DateTimePicker : ValueBox<DateTime>
    {
        protected override string Format(DateTime Value) { return Value.ToString("G", CultureInfo.CurrentCulture); }
        protected override bool TryParse(string Text, out DateTime Value) { return DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out Value); }
    }

    public class DoubleUpDown : ValueBox<double>
    {
        protected override string Format(double Value) { return Value.ToString(CultureInfo.CurrentCulture); }
        protected override bool TryParse(string Text, out double Value) { return double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out Value); }
    }
}
