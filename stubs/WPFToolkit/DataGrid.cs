// Stand-in for the DataGrid of the old WPF Toolkit (WPFToolkit.dll, namespace
// Microsoft.Windows.Controls): only the types the suite names, handing on to WPF's own DataGrid.
// The grid makes rows and cells of the types below, so that styles and casts that name them match.
// Not the maker's code.
using System.Windows;
using System.Windows.Markup;
using Primitives = System.Windows.Controls.Primitives;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }
    }

    /// <summary>
    /// Its template (Themes/Generic.xaml) holds the cells presenter below.
    /// </summary>
    public class DataGridRow : System.Windows.Controls.DataGridRow
    {
        static DataGridRow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridRow), new FrameworkPropertyMetadata(typeof(DataGridRow)));
        }
    }

    public class DataGridCellsPresenter : Primitives.DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridCell();
        }
    }

    public class DataGridCell : System.Windows.Controls.DataGridCell { }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn { }

    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn { }

    /// <summary>
    /// The values of the grid's SelectionUnit, which is WPF's own enum.
    /// </summary>
    public static class DataGridSelectionUnit
    {
        public const System.Windows.Controls.DataGridSelectionUnit FullRow = System.Windows.Controls.DataGridSelectionUnit.FullRow;
    }
}
