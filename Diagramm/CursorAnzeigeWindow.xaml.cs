/*
 * Window that hosts the cursor readout control CA. The collection constructor runs this() first,
 * because CA exists only after InitializeComponent. It then hands the rows to CA, which binds them
 * to its grid.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace Diagramm
{
    /// <summary>
    /// Interaktionslogik für CursorAnzeigeWindow.xaml
    /// </summary>
    public partial class CursorAnzeigeWindow : Window
    {
        public CursorAnzeigeWindow()
        {
            InitializeComponent();
        }
        public CursorAnzeigeWindow(ObservableCollection<CursorValue> CursorValues)
            : this()
        {
            CA.CursorValues = CursorValues;
        }
    }
}
