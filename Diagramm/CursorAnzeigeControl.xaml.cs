/*
 * Displays cursor readout rows in the grid DG. Assigning CursorValues replaces the collection and
 * points the grid's ItemsSource at it, so rows added to that collection later appear in the grid.
 */
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Diagramm
{
    /// <summary>
    /// Interaktionslogik für CursorAnzeigeControl.xaml
    /// </summary>
    public partial class CursorAnzeigeControl : UserControl
    {
        ObservableCollection<CursorValue> cursorValues;
        public ObservableCollection<CursorValue> CursorValues { get { return cursorValues; } set { cursorValues = value; DG.ItemsSource = cursorValues; } }
        public CursorAnzeigeControl()
        {
            InitializeComponent();
        }
    }
}
