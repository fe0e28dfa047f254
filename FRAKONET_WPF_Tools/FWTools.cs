using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace FRAKONET_WPF_Tools
{
    /// <summary>
    /// Bindings of WPF controls to the objects they edit.
    /// </summary>
    public static class FWTools
    {
        /// <summary>
        /// Binds SelectedValue of the combo box two-way to Path of Source; the items are matched by
        /// their SelectedValuePath.
        /// </summary>
        public static void BindComboBox(ComboBox cb, object Source, string Path, string SelectedValuePath, IValueConverter Converter, object ConverterParameter)
        {
            cb.SelectedValuePath = SelectedValuePath;
            cb.SetBinding(ComboBox.SelectedValueProperty, NewBinding(Source, Path, Converter, ConverterParameter));
        }

        public static void Remove_ComboxSelectedValueBinding(ComboBox cb)
        {
            BindingOperations.ClearBinding(cb, ComboBox.SelectedValueProperty);
        }

        /// <summary>
        /// Binds Text of the text box two-way to Path of Source, updated on every change.
        /// </summary>
        public static void BindTextBox(TextBox tb, object Source, string Path, IValueConverter Converter, object ConverterParameter)
        {
            Binding b = NewBinding(Source, Path, Converter, ConverterParameter);
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tb.SetBinding(TextBox.TextProperty, b);
        }

        public static void Remove_TextBoxBinding(TextBox tb)
        {
            BindingOperations.ClearBinding(tb, TextBox.TextProperty);
        }

        /// <summary>
        /// The window that holds the element; null when it stands in none.
        /// </summary>
        public static Window FindWindow(DependencyObject Element)
        {
            return Window.GetWindow(Element);
        }

        static Binding NewBinding(object Source, string Path, IValueConverter Converter, object ConverterParameter)
        {
            Binding b = new Binding(Path);
            b.Source = Source;
            b.Mode = BindingMode.TwoWay;
            b.Converter = Converter;
            b.ConverterParameter = ConverterParameter;
            return b;
        }
    }

    public static class WpfApplication
    {
        /// <summary>
        /// Lets the dispatcher handle all waiting work down to background priority, e.g. repaints.
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate { return null; }), null);
        }
    }
}
