/*
 * Shows a WPF user control in place of a host panel's content and lets the user choose which
 * datapoints get history in the database. ShowControl reads datapoint, group and data-source
 * descriptions through the data-access object and shows one grid row per datapoint, wrapping the
 * DP_Description values from DpDs. Buttons tick or untick rows in bulk, or load and save the
 * ticked SysIds as a text file with one number per line. OK writes DpDs back to the database, and
 * both OK and cancel go through HideControl, which puts the previous panel content back and raises
 * UserControlClosed. SelectionHasChanged gates the OK command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using DataPreparer_Config;
using DataAccess_Base;
using TELTATEC_WPF_Tools;
using DataPreparerToolsAndDef;
using TELTATEC_Tools;

namespace DataPreparerEdit
{
  /// <summary>
  /// Interaction logic for DataPointSelectionControl.xaml
  /// </summary>
  public partial class DatapointSelectionControl : UserControl, IDPEConfigControl
  {
    /// <summary>
    /// File extension for saved selections, used by the load dialog's filter and the save dialog's
    /// default file name.
    /// </summary>
    private const string DPSelectionExt = ".dpselection";

    /// <summary>
    /// Folder for selection files: the program's config data path with the executing assembly's
    /// name appended. Both dialogs create it before opening.
    /// </summary>
    private string ConfigDataPath;

    public static RoutedCommand OK_Zurück = new RoutedCommand();
    public static RoutedCommand Abbruch_Zurück = new RoutedCommand();

    /// <summary>
    /// Items source of the grid, filled in ShowControl with one entry per datapoint description.
    /// </summary>
    private ObservableCollection<DP_SelectionEntry> DpSEs = new ObservableCollection<DP_SelectionEntry>();

    /// <summary>
    /// One-shot timer that clears the status bar; it stops itself in its Tick handler.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer StatusTimer;

    private DataPreparerCommonObjects DPOs = null;

    /// <summary>
    /// Descriptions read in ShowControl: datapoints in DpDs, groups in GrDs keyed by GrId + DsId *
    /// 256, and data sources in DsDs keyed by DsId.
    /// </summary>
    private SortedList<uint, DP_Description> DpDs;
    private SortedList<uint, GR_Description> GrDs;
    private SortedList<uint, DS_Description> DsDs;

    /// <summary>
    /// Enables the OK command. ShowControl resets it, and user actions and file load/save set it.
    /// </summary>
    private bool SelectionHasChanged = false;

    public DatapointSelectionControl()
    {
      InitializeComponent();

      // The timer is created stopped with a 3-second interval, and ShowStatus sets the interval
      // again before each start.
      StatusTimer = new System.Windows.Threading.DispatcherTimer();
      StatusTimer.Interval = new TimeSpan(0, 0, 0, 3, 0);
      StatusTimer.Stop();
      StatusTimer.Tick += StatusTimer_Tick;

      ConfigDataPath = FTools.GetConfigProgDataPath() + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
    }


    /// <summary>
    /// Stopping before clearing makes each ShowStatus call clear the status only once.
    /// </summary>
    private void StatusTimer_Tick(object sender, EventArgs e)
    {
      StatusTimer.Stop();
      ClearStatus();
    }

    public event UserControlClosedEventHandler UserControlClosed;

    /// <summary>
    /// The panel's first child must exist and be a UserControl. It is kept as ControlToGoBack, and
    /// the panel then holds only this control.
    /// </summary>
    public System.Windows.Controls.UserControl ShowControl(System.Windows.Controls.Panel ParentContainer, DataPreparerCommonObjects DPObjects)
    {
      DPOs = DPObjects;

      this.ParentContainer = ParentContainer;
      this.ControlToGoBack = (UserControl)ParentContainer.Children[0];
      ParentContainer.Children.Clear();
      ParentContainer.Children.Add(this);

      this.VerticalAlignment = VerticalAlignment.Stretch;
      this.HorizontalAlignment = HorizontalAlignment.Stretch;

      // The three reads are chained so each runs only if the previous one returned no exception. E
      // holds the first failure.
      Exception E = DPOs.DA.Read_DpDescriptions(0, 0, out DpDs);
      if (E == null)
        E = DPOs.DA.Read_GrDescriptions(0, 0, out GrDs);
      if (E == null)
        E = DPOs.DA.Read_DsDescriptions(0, out DsDs);

      if (E == null)
      {
        foreach (DP_Description DPD in DpDs.Values)
        {
          // Composite group key example: DsId 2 and GrId 5 give 5 + 2 * 256 = 517. A missing group
          // or data-source key makes the SortedList indexer throw.
          DpSEs.Add(new DP_SelectionEntry(DPD, GrDs[DPD.GrId + DPD.DsId * 256], DsDs[DPD.DsId]));
        }

        dgDpDescriptions.ItemsSource = DpSEs;
      }
      else
      {
        // On a read failure the exception's text is appended to the message, and the grid is left
        // without an items source.
        MessageBox.Show(DataPreparerEdit.Properties.Resources.Beim_Einlesen_der_ZählerBeschreibung_ist_folgender_Fehler_aufgetretenn + E);
      }

      // Starting unchanged keeps OK disabled until the user does something.
      SelectionHasChanged = false;

      return this;
    }

    /// <summary>
    /// Puts the saved ControlToGoBack back as the panel's only child, then notifies any
    /// UserControlClosed subscriber.
    /// </summary>
    public void HideControl()
    {
       ParentContainer.Children.Clear();
      ParentContainer.Children.Add(this.ControlToGoBack);
      IsConfigControlActive = false;

      if (UserControlClosed != null)
        UserControlClosed(this);
    }

    public bool ParameterGeändert { get; set; }

    public bool IsConfigControlActive { get; set; }

    public Panel ParentContainer { get; set; }

    public UserControl ControlToGoBack { get; set; }

      #region Buttons
    /// <summary>
    /// Ticks every datapoint whose UserDefined_Name differs from string.Empty and unticks the rest,
    /// so a null name counts as ticked. The grid updates through the entry's HasHistoryInDB setter.
    /// </summary>
    private void bNurKanäle_Click(object sender, RoutedEventArgs e)
    {
      foreach (DP_SelectionEntry DPSE in DpSEs)
      {
        DPSE.HasHistoryInDB = (DPSE.DPD.UserDefined_Name != string.Empty) ? (short)1 : (short)0;
      }

      SelectionHasChanged = true;
    }

    private void bAllesAuswählen_Click(object sender, RoutedEventArgs e)
    {
      foreach (DP_SelectionEntry DPSE in DpSEs)
      {
        DPSE.HasHistoryInDB = 1;
      }

      SelectionHasChanged = true;
    }

    private void bNichtsAuswählen_Click(object sender, RoutedEventArgs e)
    {
      foreach (DP_SelectionEntry DPSE in DpSEs)
      {
        DPSE.HasHistoryInDB = 0;
      }

      SelectionHasChanged = true;
    }

    /// <summary>
    /// Saves the selection: reads the stored descriptions, raises timestamps for ticked datapoints,
    /// writes DpDs, and reports the count. The finally block hides the control on every path,
    /// including the early return after a failed read.
    /// </summary>
    private void cb_OK_zurück_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        Mouse.SetCursor(System.Windows.Input.Cursors.Wait);

        // Alte Auswahl aus der Datenbank einlesen
        SortedList<uint, DP_Description> DpDs_old;
        Exception E = DPOs.DA.Read_DpDescriptions(0, 0, out DpDs_old);
        if (E != null)
        {
          MessageBox.Show(string.Format("Beim Lesen der Beschreibungstabelle ist folgender Fehler aufgetreten:\n{0}", E.Message), "FEHLER!", MessageBoxButton.OK, MessageBoxImage.Hand);
          return;
        }

        // Runs before the write so the adjusted LastTimeStamp values are part of what
        // Write_DPDescriptions stores.
        SetMinValidTimestampIfDPisActivated(DpDs_old);


        E = DPOs.DA.Write_DPDescriptions(DpDs, DBImportMode.eRemove);
        if (E == null)
        {
          // Counts ticked datapoints for the status text. For example, 12 ticked out of 40 gives
          // "12 von 40 DPs ausgewählt".
          int DPCountSelected = 0;
          foreach (DP_Description DPD in DpDs.Values)
          {
            if (DPD.HasHistoryInDB > 0)
             DPCountSelected ++;
          }
          ShowStatus(string.Format("Auswahl erfolgreich gespeichert! {0} von {1} DPs ausgewählt", DPCountSelected, DpDs.Count), AnzeigeMode.eInformation);
          // DoEvents lets the status text render before Sleep blocks the UI thread for two
          // seconds, and then the finally block hides the control.
          WpfApplication.DoEvents();
          System.Threading.Thread.Sleep(2000);
        }
        else
        {
           MessageBox.Show(string.Format("Beim Schreiben der Auswahl in die Datenbank ist folgender Fehler aufgetreten:\n{0}", E.Message), "FEHLER!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
      finally
      {
        Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
        HideControl();
      }
    }

    /// <summary>
    /// Setzt bei den DPs die der DataPreparer eintragen wird den Timestamp der frühsten Auswertung
    /// </summary>
    private void SetMinValidTimestampIfDPisActivated(SortedList<uint, DP_Description> DpDs_old)
    {
       // For each datapoint in DpDs, looks up the stored description by SysId. If the key is
       // absent, the indexer throws and the empty catch skips that datapoint, so only datapoints
       // already in the stored list are adjusted.
       DateTime minTimeStamp = DataPreparerConsts.GetMinValidTimeStamp();
       foreach(DP_Description DpD in DpDs.Values)
       {
          try
          {
             DP_Description DpD_old = DpDs_old[DpD.SysId];
             // Raises LastTimeStamp to the minimum only for ticked datapoints with an earlier
             // value. Later timestamps and unticked datapoints stay as they are.
             if (DpD.HasHistoryInDB > 0 &&
                 DpD.LastTimeStamp < minTimeStamp)
             {
                DpD.LastTimeStamp = minTimeStamp;
             }
          }
          catch{}
       }
    }

    
    private void cb_OK_zurück_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
       e.CanExecute = SelectionHasChanged;
    }
    
    private void cbCancel_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      HideControl();
    }

    private void cbCancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
       // Cancel is always available, whether or not anything changed.
       e.CanExecute = true;
    }
    #endregion Buttons


    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }
    private void UserControl_LostFocus(object sender, RoutedEventArgs e)
    {
    }


    /// <summary>
    /// Walks up the visual tree starting with the element itself and returns the first element of
    /// type T. It returns null at the root or when a parent is not a UIElement.
    /// </summary>
    private static T FindVisualParent<T>(UIElement element) where T : UIElement
    {
      UIElement parent = element;
      while (parent != null)
      {
        T correctlyTyped = parent as T;
        if (correctlyTyped != null)
        {
          return correctlyTyped;
        }

        parent = VisualTreeHelper.GetParent(parent) as UIElement;
      }
      return null;
    }

    /// <summary>
    /// Lets one click act on an editable, non-editing cell by focusing and selecting it instead of
    /// needing a first click to focus. Focusing a cell sets SelectionHasChanged, even before any
    /// value changes.
    /// </summary>
    private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Microsoft.Windows.Controls.DataGridCell cell = sender as Microsoft.Windows.Controls.DataGridCell;
      if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
      {
        if (!cell.IsFocused)
        {
          try
          {
            cell.Focus();
            SelectionHasChanged = true;
          }
          catch (Exception)
          {
            // If focusing throws, selection is skipped for this click.
            return;
          }
        }

        Microsoft.Windows.Controls.DataGrid dataGrid = FindVisualParent<Microsoft.Windows.Controls.DataGrid>(cell);
        if (dataGrid != null)
        {
          // With cell selection the cell itself is selected. With FullRow selection the containing
          // row is selected instead.
          if (dataGrid.SelectionUnit != Microsoft.Windows.Controls.DataGridSelectionUnit.FullRow)
          {
            if (!cell.IsSelected)
              cell.IsSelected = true;
          }
          else
          {
            Microsoft.Windows.Controls.DataGridRow row = FindVisualParent<Microsoft.Windows.Controls.DataGridRow>(cell);
            if (row != null && !row.IsSelected)
            {
              row.IsSelected = true;
            }
          }
        }
      }
    }




    /// <summary>
    /// Colours bar and text by mode; a mode outside the three cases keeps the current colours.
    /// Timeout is in milliseconds, and zero or less leaves the text until the next status call.
    /// </summary>
    private void ShowStatus(string Text, AnzeigeMode Mode, int Timeout)
    {
      switch (Mode)
      {
        case AnzeigeMode.eFehler:
          StatusBar.Background = System.Windows.Media.Brushes.Red;
          StatusText.Background = System.Windows.Media.Brushes.Red;
          break;

        case AnzeigeMode.eWarnung:
          StatusBar.Background = System.Windows.Media.Brushes.Beige;
          StatusText.Background = System.Windows.Media.Brushes.Beige;
          break;

        case AnzeigeMode.eInformation:
          StatusBar.Background = System.Windows.Media.Brushes.Lime;
          StatusText.Background = System.Windows.Media.Brushes.Lime;
          break;
      }

      StatusText.Text = Text;

      if (Timeout > 0)
      {
        StatusTimer.Interval = new TimeSpan(0, 0, 0, 0, Timeout);
        StatusTimer.Start();
      }
      WpfApplication.DoEvents();
    }
    private void ShowStatus(string Text, AnzeigeMode Mode)
    {
      // Default timeout is 3000 ms, matching the timer's initial interval.
      ShowStatus(Text, Mode, 3000);
    }
    private void ClearStatus()
    {
      // Cleared state uses the same beige background as warnings.
      StatusBar.Background = System.Windows.Media.Brushes.Beige;
      StatusText.Background = System.Windows.Media.Brushes.Beige;

      StatusText.Text = string.Empty;
    }


    /// <summary>
    /// Loads a selection file: each line that parses as uint is a SysId, and other lines are
    /// ignored. Rows whose SysId is in the file are ticked and all others unticked. A repeated
    /// number makes SortedList.Add throw, which the catch reports before any row changes.
    /// </summary>
    private void bAuswahlLaden_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();

      ofd.InitialDirectory = ConfigDataPath;
      System.IO.Directory.CreateDirectory(ofd.InitialDirectory);

      ofd.Filter = string.Format("DP-Auswahl|*{0}", DPSelectionExt);
      if (ofd.ShowDialog() == true)
      {
        try
        {
          //  auswahl in dictionary einlesen
          string[] Texte = System.IO.File.ReadAllLines(ofd.FileName);
          uint DPSysId;
          SortedList<uint, uint> SysIds = new SortedList<uint, uint>();
          foreach (string Text in Texte)
            if (uint.TryParse(Text, out DPSysId))
              SysIds.Add(DPSysId, DPSysId);
          //  dictionary mit auswahl abgleichen
          foreach (DP_SelectionEntry DPSE in DpSEs)
            DPSE.HasHistoryInDB = (short)(SysIds.ContainsKey(DPSE.DPD.SysId) ? 1 : 0);

          ShowStatus(string.Format("Auswahl erfolgreich aus \"{0}\" geladen!", ofd.FileName), AnzeigeMode.eInformation);
          SelectionHasChanged = true;
        }
        catch (Exception ex)
        {
          MessageBox.Show(string.Format("Beim Laden der Auswahl ist folgender Fehler aufgetreten:\n{0}", ex.Message), "FEHLER!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }

    /// <summary>
    /// Writes the SysIds of ticked rows to the chosen file, one per line. The default name is built
    /// from the current date and time made filename-safe, plus the selection extension.
    /// </summary>
    private void bAuswahlSpeichern_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();

      sfd.InitialDirectory = ConfigDataPath;
      System.IO.Directory.CreateDirectory(sfd.InitialDirectory);

      sfd.FileName = "DP-Auswahl vom " + SWTOOLS.swtools.MakeValidFilename(System.DateTime.Now.ToString(), '_') + DPSelectionExt;
      sfd.Filter = "DP-Auswahl|*.dpselection";
      if (sfd.ShowDialog() == true)
      {
        List<string> SysIds = new List<string>();
        foreach (DP_SelectionEntry DPSE in DpSEs)
        {
          if (DPSE.HasHistoryInDB > 0)
          {
            SysIds.Add(DPSE.DPD.SysId.ToString());
          }
        }
        try
        {
          System.IO.File.WriteAllLines(sfd.FileName, SysIds);
          ShowStatus(string.Format("Auswahl erfolgreich in \"{0}\" gespeichert!", sfd.FileName), AnzeigeMode.eInformation);
          // Saving a file also sets SelectionHasChanged, which enables OK even if no row changed.
          SelectionHasChanged = true;
        }
        catch (Exception ex)
        {
          MessageBox.Show(string.Format("Beim Speichern der Auswahl ist folgender Fehler aufgetreten:\n{0}", ex.Message), "FEHLER!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }

    /// <summary>
    /// Grid row model: the read-only properties forward to the wrapped descriptions. Only
    /// HasHistoryInDB raises PropertyChanged, which is how bulk button changes reach the grid.
    /// </summary>
    private class DP_SelectionEntry : INotifyPropertyChanged
    {
      public DP_Description DPD;
      public GR_Description GRD;
      public DS_Description DSD;

      public string GR_Name
      {
        get { return GRD.Name; }
      }

      public string DS_Name
      {
        get { return DSD.Name; }
      }

      public string Name
      {
        get { return DPD.Name; }
      }

      public string Unit
      {
        get { return DPD.Unit; }
      }

      public string Processing
      {
        get { return FTools.GetProcessingStr(DPD.Processing); }
      }

      public uint DSId
      {
        get { return DPD.DsId; }
      }

      public uint GRId
      {
        get { return DPD.GrId; }
      }

      public uint DPId
      {
        get { return DPD.DpId; }
      }

      public string ToolTip
      {
        // Example tooltip for DsId 1, GrId 5, DpId 7: "DS1: <source>", "GR5: <group>" and "DP7:
        // <name>" on three lines.
        get { return string.Format("DS{0}: {1}\nGR{2}: {3}\nDP{4}: {5}", DSId, DS_Name, GRId, GR_Name, DPId, Name); }
      }

      public short? HasHistoryInDB
      {
        get { return DPD.HasHistoryInDB; }
        set
        {
          DPD.HasHistoryInDB = value;
          Changed("HasHistoryInDB");
        }
      }

      public DP_SelectionEntry(DP_Description DPD, GR_Description GRD, DS_Description DSD)
      {
        this.DPD = DPD;
        this.GRD = GRD;
        this.DSD = DSD;
      }

      public event PropertyChangedEventHandler PropertyChanged;

      private void Changed(string info)
      {
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
      }
    }
  }

  /// <summary>
  /// Binds the short history flag to a boolean. Values above zero become true, and zero or negative
  /// values become false. ConvertBack maps true to 1 and false to 0.
  /// </summary>
  public class ShortToBool_Converter : System.Windows.Data.IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType,
                          object parameter, System.Globalization.CultureInfo culture)
    {
      return ((short)value > 0 ? 1 : 0) == 1;
    }

    public object ConvertBack(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
    {
      return (bool)value ? (short)1 : (short)0;
    }

    #endregion
  }
}
