/*
 * Gives each cursor readout row a foreground brush in the color of its curve. The binding works
 * only one way; ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Diagramm
{
    public class ForegroundColorConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a CursorValue whose Curve is set, because the color is read
            // through it.
            CursorValue CV = value as CursorValue;
            return new SolidColorBrush(CV.Curve.Color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
