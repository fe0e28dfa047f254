/*
 * Lets a user view and hand-enter timestamped readings for the data points of a chosen device, and
 * checks each entry for plausibility before accepting it. ShowControl reads the description tables
 * once. Selecting a source in cbDS fills the device combo. Selecting a device loads all its raw
 * data into DPObjects.DP.HDBData and fills the data point combo. Selecting a data point copies
 * that point's list into RDEs, which the grid shows. Add, change and delete edit RDEs, write it
 * straight back into the point's HDBData list and set DP_Geändert; leaving the device, the control
 * or the window then goes through CanExit, which offers to save, drop or keep the edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using SWTOOLS;
using HDBreader;
using TELTATEC_WPF_Tools;
using TELTATEC_Tools;
using DataAccess_Base;
using DataPreparerToolsAndDef;
using DataPreparerEdit.Properties;
using Microsoft.Win32;
using System.ComponentModel;

namespace DataPreparerEdit
  {
  /// <summary>
  /// Interaction logic for ManualInputControl.xaml
  /// </summary>
  public partial class ManualInputControl : UserControl, IDPEConfigControl
    {
    #region globale Objekte und Variablen

    /// <summary>
    /// Set by ShowControl; every database read and write and all raw data loading go through its DA
    /// and DP members, so nothing here works before ShowControl has run.
    /// </summary>
    private DataPreparerCommonObjects DPObjects;

    /// <summary>
    /// Description tables filled by Read_DS_GR_DPs; FillcbGR looks up GRDs with the key GrId + DsId
    /// * 256, so that table is keyed that way.
    /// </summary>
    private SortedList<uint, DP_Description> DPDs;
    private SortedList<uint, DS_Description> DSDs;
    private SortedList<uint, GR_Description> GRDs;
    /// <summary>
    /// One instance for the control's lifetime; it is cleared and refilled for each selected data
    /// point and stays bound to dgValues, so edits to it show in the grid at once.
    /// </summary>
    private SortedObservableRawDataCollection RDEs;
    /// <summary>
    /// Clears the status bar once the timeout given to ShowStatus has passed.
    /// </summary>
    private DispatcherTimer StatusTimer;

    /// <summary>
    /// Set by add, change and delete. Cleared by a successful save, by answering No in CanExit, or
    /// by discarding changes. It enables the save and discard commands and triggers the CanExit
    /// prompt.
    /// </summary>
    private bool DP_Geändert = false;
    /// <summary>
    /// Makes the longer success message box appear only after the first successful save of this
    /// control instance; later saves only update the status bar.
    /// </summary>
    private bool SaveInDatabaseFirstCall = true;
    #endregion

    #region Routed Commands
    public static RoutedCommand OK_Zurück = new RoutedCommand();
    public static RoutedCommand PrevChannel = new RoutedCommand();
    public static RoutedCommand NextChannel = new RoutedCommand();

    public static RoutedCommand Hinzufügen = new RoutedCommand();
    public static RoutedCommand Ändern = new RoutedCommand();
    public static RoutedCommand Löschen = new RoutedCommand();
    public static RoutedCommand ÄnderungenÜbernehmen = new RoutedCommand();
    public static RoutedCommand ÄnderungenVerwerfen = new RoutedCommand();
    #endregion

    #region Konstruktor und UserControl-Functions
    public ManualInputControl()
      {
      // RDEs is created after InitializeComponent, so it exists before any selection handler can
      // refill it.
      InitializeComponent();
      RDEs = new SortedObservableRawDataCollection();

      StatusTimer = new DispatcherTimer();
      // This interval is only an initial value; ShowStatus sets the interval again on each timed
      // call.
      StatusTimer.Interval = new TimeSpan(0, 0, 0, 3,0);
      StatusTimer.Stop();
      StatusTimer.Tick += StatusTimer_Tick;
      }

    public event UserControlClosedEventHandler UserControlClosed;

    private void StatusTimer_Tick(object sender, EventArgs e)
      {
      // Stopping first makes each timed message clear once, not every three seconds.
      StatusTimer.Stop();
      ClearStatus();
      }
    /// <summary>
    /// Re-entry guards for the combo handlers. Setting SelectedItem back inside a handler raises
    /// the same event again. The nested call sees the flag set, skips the body and resets the flag,
    /// so the flag ends up false either way.
    /// </summary>
    private bool cbDS_SelectionChanged_Blocked = false;
    private bool cbGR_SelectionChanged_Blocked = false;
    #endregion

    #region Anzeige von Status-Bar
    /// <summary>
    /// Timeout is in milliseconds, and a value of 0 or less leaves the text until the next call or
    /// ClearStatus. The mode only picks the background colour of the bar and the text.
    /// </summary>
    private void ShowStatus(string Text, AnzeigeMode Mode, int Timeout)
      {
      switch(Mode)
        {
        case AnzeigeMode.Fehler:
          StatusBar.Background = System.Windows.Media.Brushes.Red;
          StatusText.Background = System.Windows.Media.Brushes.Red;
          break;
        case AnzeigeMode.Normal:
          StatusBar.Background = System.Windows.Media.Brushes.Beige;
          StatusText.Background = System.Windows.Media.Brushes.Beige;
          break;
        case AnzeigeMode.Information:
          StatusBar.Background = System.Windows.Media.Brushes.Lime;
          StatusText.Background = System.Windows.Media.Brushes.Lime;
          break;
        }
      StatusText.Text = Text;

      if(Timeout > 0)
        {
        StatusTimer.Interval = new TimeSpan(0, 0, 0, 0, Timeout);
        StatusTimer.Start();
        }
      // Lets the status repaint right away, before any long database call that follows on the UI
      // thread.
      WpfApplication.DoEvents();
      }
    /// <summary>
    /// Timed variant that clears itself after 3000 ms.
    /// </summary>
    private void ShowStatus(string Text, AnzeigeMode Mode)
      {
      ShowStatus(Text, Mode, 3000);
      }
    private void ClearStatus()
      {
      StatusBar.Background = System.Windows.Media.Brushes.Beige;
      StatusText.Background = System.Windows.Media.Brushes.Beige;
      StatusText.Text = string.Empty;
      }
    #endregion

    #region Lesen der Datenbescherung aus DB und Füllen der selektierbaren Combos
    //Einlesen der Beschreibungstabellen
    private Exception Read_DS_GR_DPs()
      {
      // Tables are read in the order data points, devices, sources; the first error is returned at
      // once, and any table read before it stays assigned.
      Exception exx = DPObjects.DA.Read_DpDescriptions(0, 0, out DPDs);
      if(exx != null) return exx;
      exx = DPObjects.DA.Read_GrDescriptions(0, 0, out GRDs);
      if(exx != null) return exx;
      exx = DPObjects.DA.Read_DsDescriptions(0, out DSDs);
      if(exx != null) return exx;
      return null;
      }

    /// <summary>
    /// Same as calling FillcbDS directly.
    /// </summary>
    private void init()
      {
      FillcbDS();
      }
    /// <summary>
    /// Builds one combo entry per source that owns at least one device of TypeNo 10100. The
    /// SortedList keyed by DsId drops duplicates and orders the entries by ID.
    /// </summary>
    private void FillcbDS()
      {
      SortedList<uint, DSEntry> ls = new SortedList<uint, DSEntry>();

      foreach(GR_Description GRD in GRDs.Values)
        {
        if(GRD.TypeNo == 10100) // nur Zähler
          {
          if(!ls.ContainsKey(GRD.DsId)) ls.Add(GRD.DsId, new DSEntry(DSDs[GRD.DsId]));
          }
        }
      cbDS.ItemsSource = ls.Values;
      // Selecting index 0 raises cbDS_SelectionChanged, which fills the device combo, which in
      // turn loads the first device and its data points.
      if(cbDS.Items.Count > 0) cbDS.SelectedIndex = 0;
      }
    private void FillcbGR()
      {
      DSEntry DSE = (DSEntry)cbDS.SelectedItem;
      if(DSE == null) return;
      SortedList<uint, GREntry> ls = new SortedList<uint, GREntry>();
      foreach(GR_Description GRD in GRDs.Values)
        {
        if(GRD.TypeNo == 10100 && GRD.DsId == DSE.DSD.DsId)
          {
          // Rebuilds the GRDs key from the two IDs, e.g. DsId 3 and GrId 7 give 7 + 3 * 256 = 775.
          uint sysid = GRD.GrId + (GRD.DsId * 256u);
          ls.Add(sysid, new GREntry(GRDs[sysid]));
          }
        }
      cbGR.ItemsSource = ls.Values;
      if(cbDS.Items.Count > 0) cbGR.SelectedIndex = 0;
      }
    /// <summary>
    /// Lists the data points of the selected device; with OnlyCounters set, points whose DpType is
    /// not 5 are skipped. Each entry also carries the device and source descriptions for display.
    /// </summary>
    private void FillcbDP(bool OnlyCounters)
      {
      GREntry GE = (GREntry)cbGR.SelectedItem;
      DSEntry DSE = (DSEntry)cbDS.SelectedItem;
      if(GE == null) return;
      SortedList<uint, DPEntry> ls = new SortedList<uint, DPEntry>();
      foreach(DP_Description DPD in DPDs.Values)
        {
        if(DPD.DsId == GE.GRD.DsId && DPD.GrId == GE.GRD.GrId)
          {
          if(OnlyCounters && DPD.DpType != 5) continue;
          ls.Add(DPD.SysId, new DPEntry(DPDs[DPD.SysId], GE.GRD, DSE.DSD));
          }
        }
      cbDP.ItemsSource = ls.Values;
      // Setting index 0 raises cbDP_SelectionChanged, which fills the grid with the first point's
      // readings.
      if(cbDS.Items.Count > 0) cbDP.SelectedIndex = 0;
      }
    #endregion

    #region Interface IDPEConfigControl
    public Panel ParentContainer { get; set; }
    public UserControl ControlToGoBack { get; set; }
    /// <summary>
    /// Takes the container's first child as the control to return to, so the container must hold at
    /// least one child. If reading the descriptions fails, an error is shown and the combos stay
    /// empty.
    /// </summary>
    public UserControl ShowControl(Panel ParentContainer, DataPreparerCommonObjects DPObjects)
      {
      this.DPObjects = DPObjects;
      this.ParentContainer = ParentContainer;
      ControlToGoBack = (UserControl)ParentContainer.Children[0];
      ParentContainer.Children.Clear();
      ParentContainer.Children.Add(this);
      this.VerticalAlignment = VerticalAlignment.Stretch;
      this.HorizontalAlignment = HorizontalAlignment.Stretch;
      Exception exx = Read_DS_GR_DPs();
      if(exx != null) MessageBox.Show(
         Properties.Resources.Beim_Einlesen_der_ZählerBeschreibung_ist_folgender_Fehler_aufgetretenn +
           exx, Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Error);
      else FillcbDS();
      dtpTimeStamp.Value = DateTime.Now;

      // Hooks the host window's Closing event, so closing the window with unsaved edits also goes
      // through CanExit; HideControl removes the hook again.
      Window.GetWindow(this).Closing += ManualInputControl_Closing;
      return this;
      }
    void ManualInputControl_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
      // Cancelling the close keeps the window open when the user picks Cancel or the save fails.
      e.Cancel = !CanExit();
      }
    /// <summary>
    /// Undoes ShowControl: it unhooks Closing, puts back the control that was shown before, and
    /// notifies UserControlClosed subscribers.
    /// </summary>
    public void HideControl()
      {
      Window W = Window.GetWindow(this);
      if(W != null)W.Closing -= ManualInputControl_Closing;

      ParentContainer.Children.Clear();
      ParentContainer.Children.Add(ControlToGoBack);
      IsConfigControlActive = false;
      if(UserControlClosed != null) UserControlClosed(this);
      }

    public bool ParameterGeändert { get; set; }
    public bool IsConfigControlActive { get; set; }

    /// <summary>
    /// Returns false when the user cancels or when saving fails; callers then keep the current
    /// selection so unsaved data is not replaced by another device's data. Yes saves GE, or the
    /// selected device when GE is null.
    /// </summary>
    private bool CanExit(GREntry GE = null)
      {
      if(DP_Geändert)
        {
        MessageBoxResult res =
          MessageBox.Show(Properties.Resources.Sie_haben_beim_aktuellen_Gerät_Einstellungen_geändertnWollen_Sie_die_Einstellungen_Übernehmen,
          Properties.Resources.BESTÄTIGEN,
          MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
        switch(res)
          {
          // Wenn Abbruch, dann andere Combos nicht umstellen --> return false
          case MessageBoxResult.Cancel:
            return false;
          case MessageBoxResult.Yes:
            Exception exx = SaveInDatabase(GE ?? (GREntry)cbGR.SelectedItem);
            if(exx != null) MessageBox.Show(Properties.Resources.Beim_Speichern_der_geänderten_Messwert_ist_folgender_Fehler_aufgetretenn +
               exx, Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Warning);
            return exx == null;// wenn DB-Save fehlschlägt, dann anderen Gerät nicht einlesen
          default:
            // No drops the unsaved changes.
            DP_Geändert = false;
            return true;
          }
        }
      return true;
      }
    #endregion

    #region Command-Funktionen
    private void cb_OK_zurück_Executed(object sender, ExecutedRoutedEventArgs e)
      {
      // If CanExit refuses, the command is marked handled and the control stays in place.
      e.Handled = !CanExit();
      if(!e.Handled) HideControl();
      }
    /// <summary>
    /// Collects every data point description of the given device, keyed by SysId; it is used both
    /// to save the device and to make sure each point has a list in HDBData.
    /// </summary>
    private SortedList<uint, DP_Description> Get_DP_Description_of_GR(GREntry GE)
      {
      SortedList<uint, DP_Description> NEW_DPD = new SortedList<uint, DP_Description>();
      foreach(DP_Description DPD in DPDs.Values)
        {
        if(DPD.DsId == GE.GRD.DsId && DPD.GrId == GE.GRD.GrId) NEW_DPD.Add(DPD.SysId, DPD);
        }
      return NEW_DPD;
      }
    /// <summary>
    /// Gathers every HDBData list whose SysId decodes to this device's DsId and GrId and passes
    /// them, with the device's point descriptions, to
    /// ReplaceAllDpRawValues_And_UpdateLastValidTimeStamp. On success the change flag is cleared;
    /// on failure it stays set and the error is returned to the caller.
    /// </summary>
    private Exception SaveInDatabase(GREntry GE)
      {
      Exception exx=null;
      SortedList<uint, DP_Description> NEW_DPD = Get_DP_Description_of_GR(GE);
      List<HDB_Entry> hdbs = new List<HDB_Entry>();
      foreach(var td in DPObjects.DP.HDBData)
        {
        byte DsID, GrID; ushort DpID;
        FTools.GetIDsFromSysID(td.Key, out DsID, out GrID, out DpID);
        // Filtering by decoded IDs matters because HDBData can also hold entries of points not
        // assigned to this device, as GetRawData_of_Device notes.
        if(DsID == GE.GRD.DsId && GrID == GE.GRD.GrId) hdbs.AddRange(td.Value);
        }
      exx = DPObjects.DA.ReplaceAllDpRawValues_And_UpdateLastValidTimeStamp((ushort)GE.GRD.DsId, (ushort)GE.GRD.GrId, NEW_DPD, hdbs);
      if(exx == null)
        {
        DP_Geändert = false;
        ShowStatus(
          string.Format(Properties.Resources.Änderungen_von_Gerät_0_wurden_erfolgreich_gespeichert,GE.GRD.Name) 
          , AnzeigeMode.Information);
        if(SaveInDatabaseFirstCall)
          {
          SaveInDatabaseFirstCall = false;
          MessageBox.Show(string.Format(
          Properties.Resources.Die_Änderungen_von_Gerät_0_wurden_erfolgreich_übernommennBitte_beachten_Sie_dass_die_Änderungen_erst_beim_nächsten_Lauf_des_Datapreparers_also_in_ca_510_Minuten_wirksam_werden, 
          GE.GRD.Name), Properties.Resources.INFORMATION,
          MessageBoxButton.OK, MessageBoxImage.Asterisk);
          }
        }
      else
        {
        ShowStatus(string.Format(
          Properties.Resources.Beim_Speichern_der_Änderungen_von_Gerät_0_ist_ein_Fehler_aufgetreten, GE.GRD.Name), AnzeigeMode.Fehler);
        MessageBox.Show(string.Format(
          Properties.Resources.Beim_Speichern_der_Änderungen_von_Gerät_0_ist_folgender_Fehler_aufgetretenn1, GE.GRD.Name, exx), Properties.Resources.FEHLER,
          MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      return exx;
      }
    private void cb_OK_zurück_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      e.CanExecute = true;
      }
    private void dgValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
      PutDataGridEntryInMask();
      }
    /// <summary>
    /// Copies the selected row into the input fields. The stored UTC time is shown in local time;
    /// with no row selected, the fields reset to now and an empty value.
    /// </summary>
    private void PutDataGridEntryInMask()
      {
      RawDataEntry RDE = (RawDataEntry)dgValues.SelectedItem;
      if(RDE != null)
        {
        dtpTimeStamp.Value = RDE.TimeStamp.ToLocalTime();
        tbValue.Value = RDE.Value;
        }
      else
        {
        dtpTimeStamp.Value = DateTime.Now;
        tbValue.Value = null;
        }
      tbValue.Focus();
      }
    private void cbDS_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
      if(!cbDS_SelectionChanged_Blocked)
        {
        cbDS_SelectionChanged_Blocked = true;
        if(!CanExit())
          {
          // Putting the old source back raises this handler again. That nested call only resets
          // the block flag, so the device combo is not refilled.
          cbDS.SelectedItem = e.RemovedItems[0];
          e.Handled = true;
          return;
          }
        else
          {
          // Refilling the devices selects the first one. Its own CanExit check then finds no
          // pending edits, because the check just above has either saved them or dropped them.
          FillcbGR();
          }
        }
      cbDS_SelectionChanged_Blocked = false;
      }
    private void cbGR_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
      if(!cbGR_SelectionChanged_Blocked)
        {
        cbGR_SelectionChanged_Blocked = true;
        // SelectedItem is already the new device: the readings in HDBData are those of the one left.
        if(!CanExit(e.RemovedItems.Count > 0 ? (GREntry)e.RemovedItems[0] : null))
          {
          cbGR.SelectedItem = e.RemovedItems[0];
          e.Handled = true;
          return;
          }
        else
          {
          // Clears the grid binding before loading, so rows of the device just left are not shown
          // while the new data is read.
          dgValues.ItemsSource = null;
          GetRawData_of_Device();
          FillcbDP(chbOnlyCounters.IsChecked.Value);
          }
        }
      cbGR_SelectionChanged_Blocked = false;
      }
    /// <summary>
    /// Switching data points inside one device asks nothing. Each edit has already been written
    /// back to the point's HDBData list, so nothing is lost when RDEs is refilled.
    /// </summary>
    private void cbDP_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
      DPEntry DPE = null;
      if(e.AddedItems.Count > 0)
        {
        DPE = (DPEntry)e.AddedItems[0];
        GetDataForDataGrid_FromLoadedDeviceRawData(DPE);
        tbValue.Focus();
        }
      }
    /// <summary>
    /// Writes RDEs back into the selected point's HDBData list, but only while edits are pending;
    /// the list object is kept and only its contents are replaced.
    /// </summary>
    private void Daten_Für_DP_Übernehmen()
      {
      if(DP_Geändert)
        {
        DPEntry DPE = (DPEntry)cbDP.SelectedItem;
        List<HDB_Entry> hdb = DPObjects.DP.HDBData[DPE.DPD.SysId];
        hdb.Clear();
        foreach(RawDataEntry RDE in RDEs)
          {
          hdb.Add(RDE.HDB);
          }
        }
      }

    /// <summary>
    /// Loads the whole stored time range for the selected device. Unless the data came from
    /// ROGPASarchive, every loaded list is first imported into the database. On any error a message
    /// is shown and the exception is returned.
    /// </summary>
    private Exception GetRawData_of_Device()
      {
      RawDataSource rds;
      GREntry GE = (GREntry)cbGR.SelectedItem;
      if(GE == null) return new NullReferenceException(Properties.Resources.Es_wurde_noch_kein_Datenpunkt_ausgewählt);
      Exception exx = DPObjects.DP.LoadRawData(
        (byte)GE.GRD.DsId, (byte)GE.GRD.GrId, DateTime.MinValue, DateTime.MaxValue, out rds); // kompletter Bereich
      if(exx != null)
        {
        MessageBox.Show(
          string.Format(Properties.Resources.Beim_Lesen_der_Rohdaten_ist_folgender_Fehler_aufgetretenn0, exx), Properties.Resources.FEHLER,
          MessageBoxButton.OK, MessageBoxImage.Error);
        return exx;
        }
      // Die aus ROGPASarchive etc gelesenen Daten in DB schreiben, falls sie nicht schon dort liegen
      if(rds != RawDataSource.ROGPASarchive)
        {
        foreach(List<HDB_Entry> hdbs in DPObjects.DP.HDBData.Values)
          {
          // The first failing import ends the loop, so lists after it are not written.
          exx = DPObjects.DA.Write_DpRawValues(hdbs, DBImportMode.AlleEintraegeImportieren);
          if(exx != null)
            {
            MessageBox.Show(string.Format(
              Properties.Resources.Beim_Importieren_der_gelesenen_HDBDaten_in_die_Rohdatentabelle_ist_folgender_Fehler_aufgetretenn0, exx), Properties.Resources.FEHLER,
              MessageBoxButton.OK, MessageBoxImage.Error);
            return exx;
            }
          }
        }
      // Jetzt die Tabelle mit den gewählten Datenpunkten fügen.
      // Beachte: Wenn es aus lokalem ROGPA gelesen wurde, dann sind in DPObjects.DP.HDBData auch nicht zugeordnete Einträge
      var NEW_DP = Get_DP_Description_of_GR(GE);
      foreach(var DP in NEW_DP.Values)
        {
        // Ensures every point of the device has a list in HDBData, even one without readings. The
        // grid loader and the write-back code index HDBData by SysId directly and would otherwise
        // fail on such points.
        if(!DPObjects.DP.HDBData.ContainsKey(DP.SysId))
          {
          DPObjects.DP.HDBData.Add(DP.SysId, new List<HDB_Entry>());
          }
        }
      return null;
      }
    /// <summary>
    /// Rebuilds the shared RDEs collection from the point's list; each RawDataEntry is given the
    /// collection it is added to.
    /// </summary>
    private void GetDataForDataGrid_FromLoadedDeviceRawData(DPEntry de)
      {
      if(de == null) return;
      if(DPObjects.DP.HDBData == null) return;
      RDEs.Clear();
      foreach(HDB_Entry HDBe in DPObjects.DP.HDBData[de.DPD.SysId])
        {
        RDEs.Add(new RawDataEntry(HDBe, de.DPD, RDEs));
        }
      dgValues.ItemsSource = RDEs;
      }
    /// <summary>
    /// Clears and refills the existing list in place, so HDBData keeps the same list object that
    /// SaveInDatabase later gathers.
    /// </summary>
    private void PutDataFromDataGrid_ToLoadedDeviceRawData(DPEntry de)
      {
      if(de == null) return;
      List<HDB_Entry> hdbs = DPObjects.DP.HDBData[de.DPD.SysId];
      hdbs.Clear();
      foreach(RawDataEntry RDE in RDEs)
        {
        hdbs.Add(RDE.HDB);
        }
      }

    private void cb_PrevChannel_Executed(object sender, ExecutedRoutedEventArgs e)
      {
      // Both channel commands stay within the combo's bounds, and their CanExecute handlers
      // disable them at either end.
      if(cbDP.SelectedIndex > 0) cbDP.SelectedIndex--;
      }
    private void cb_PrevChannel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      e.CanExecute = cbDP.SelectedIndex > 0;
      }
    private void cb_NextChannel_Executed(object sender, ExecutedRoutedEventArgs e)
      {
      if(cbDP.SelectedIndex < cbDP.Items.Count - 1) cbDP.SelectedIndex++;
      }
    private void cb_NextChannel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      e.CanExecute = cbDP.SelectedIndex < cbDP.Items.Count - 1;
      }
    /// <summary>
    /// Runs the checks in order: a selected point, a value and a timestamp must exist; in Add mode
    /// a duplicate timestamp is refused; then warnings follow, and any No answer rejects the entry.
    /// Entry_before is returned even when a later check fails.
    /// </summary>
    private bool ValueOK(EditMode EditMode, out RawDataEntry Entry_before, out DPEntry DPE)
      {
      Entry_before = null;
      DPE = (DPEntry)cbDP.SelectedItem;
      if(DPE == null) return false;
      if(tbValue.Value == null) return false;
      if(dtpTimeStamp.Value == null) return false;
      DateTime TimeStamp = dtpTimeStamp.Value.Value.ToUniversalTime();
      double Value = (double)tbValue.Value;

      if(EditMode == EditMode.Add) Entry_before = GetVorgänger(TimeStamp);
      else
        {
        RawDataEntry RDE_tochange = (RawDataEntry)dgValues.SelectedItem;
        // In Change mode the edited row is skipped, so it cannot become its own predecessor.
        Entry_before = GetVorgänger(TimeStamp, RDE_tochange);
        }

      // wenn der zeitstempel bereits besteht, dann Abbruch
      if(EditMode == EditMode.Add && GetEntryWithThisTimeStamp(TimeStamp) != null)
        {
        MessageBox.Show(Properties.Resources.Ein_Eintrag_mit_diesem_Zeitstempel_existiert_bereits_Das_Hinzufügen_des_Messwertes_mit_diesem_Zeitstempel_ist_nicht_möglich, Properties.Resources.FEHLER,
          MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
        }
      // Warnung, wenn der hinzugefügte Zeitstempel kleiner als der letzte ist
      RawDataEntry LastOneInList = GetLast();
      // Only applies to Add; a changed entry may be moved earlier without this warning.
      if(EditMode == EditMode.Add && LastOneInList != null && TimeStamp < LastOneInList.TimeStamp)
        {
        if(MessageBox.Show(Properties.Resources.Der_Zeitstempel_ist_kleiner_als_der_des_letzten_Eintrags_in_der_Liste_Wollen_Sie_den_Zählerstand_trotzdem_Hinzufügen,
          Properties.Resources.WARNUNG, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) return false;
        }

      // Plausibilität über Intervalldauer
      if(Entry_before != null && Entry_before.HDB_before != null)
        {
        TimeSpan dt_actual = TimeStamp.Subtract(Entry_before.TimeStamp);
        TimeSpan dt_before = Entry_before.TimeStamp.Subtract(Entry_before.HDB_before.TimeStamp);
        double dt_change = Math.Abs(dt_actual.TotalSeconds - dt_before.TotalSeconds);
        // Compares the new gap with the previous gap. Example: a previous gap of 300 s and a new
        // gap of 600 s give 300 / 300 * 100 = 100 %. The user is only asked when the value has
        // also dropped.
        double change = dt_change / dt_before.TotalSeconds * 100.0; // in 100 %
        if(change > 50.0 && Entry_before.Value > Value)
          {
          if(MessageBox.Show(string.Format(Properties.Resources.Die_aktuelle_Intervalldauer_weicht_starkt_von_der_vorangegangenen_Intervalldauer_ab_0__1nZählerstand_trotzdem_übernehmen,
            dt_actual, dt_before), Properties.Resources.WARNUNG, MessageBoxButton.YesNo, MessageBoxImage.Error) ==
            MessageBoxResult.No) return false;
          }
        }

      // Wenn der ausgewählte Datenpunkt ein Zähler ist
      if(DPE.DPD.DpType == 5)
        {
        // Falls der eingegebene Zeitstempel in der Zukunft ist, dann Abbruch
        DateTime MaxFutureTime = DateTime.UtcNow.AddHours(2);// TimeZone ist eine Stunde vor, und Sommerzeit
        if(TimeStamp > MaxFutureTime)
          {
          MessageBox.Show(Properties.Resources.Der_eingegebene_Zeitstempel_liegt_in_der_Zukunft_Das_Hinzufügen_des_Zählers_mit_diesem_Zeitstempel_ist_nicht_möglich, Properties.Resources.FEHLER,
            MessageBoxButton.OK, MessageBoxImage.Error);
          return false;
          }

        // wenn Value kleiner ist als vorhergehender, dann anzeigen
        if(Entry_before != null && Entry_before.Value > Value)
          {
          if(MessageBox.Show(string.Format(Properties.Resources.Der_zeilich_vorangehende_Zählerstand_ist_größer_als_der_aktuell_eingegebene_Zählerstand_0F3__1F3nDies_ist_nur_der_Fall_wenn_ein_Zähler_getauscht_oder_ein_Zählerüberlauf_stattfandn_Zählerstand_trotzdem_übernehmen,
            Entry_before.Value, tbValue.Value), Properties.Resources.WARNUNG, MessageBoxButton.YesNo, MessageBoxImage.Error) ==
            MessageBoxResult.No) return false;
          }
        // wenn der Zählersprung viel zu hoch ist, dann anzeigen
        if(Entry_before != null && Entry_before.HDB_before != null)
          {
          // Rate per hour since the predecessor, compared with the predecessor's Power. Example:
          // 100 then 110 after 0.5 h gives 20; if Power is 10, the difference is 10, which is 100
          // % and prompts.
          double timespan = TimeStamp.Subtract(Entry_before.HDB.TimeStamp).TotalHours;
          double value = ((double)tbValue.Value - Entry_before.Value) / timespan;
          double change = Math.Abs(value - Entry_before.Power);
          double change_percent = change / Entry_before.Power * 100.0; // in 100 %
          if(change_percent > 50.0)
            {
            if(MessageBox.Show(string.Format(Properties.Resources.Die_mittlere_Leistung_im_aktuellen_Intervall_weicht_sehr_stark_von_der_des_letzten_Intervalls_ab_0F3__1F3nZählerstand_trotzdem_übernehmen,
              value, Entry_before.Power), Properties.Resources.WARNUNG, MessageBoxButton.YesNo, MessageBoxImage.Error) ==
              MessageBoxResult.No) return false;
            }
          }
        }
      else // Wenn es ein analoger Datenpunkt ist, dann anzeigen, falls Datenänderung zu stark ist
        {
        if(Entry_before != null)
          {
          double change = Math.Abs((double)tbValue.Value - Entry_before.Value);
          // Relative jump against the previous value. Example: 100 then 160 gives 60 %, so the
          // user is asked.
          double change_percent = change / Entry_before.Value * 100.0; // in 100 %
          if(change_percent > 50.0)
            {
            if(MessageBox.Show(string.Format(Properties.Resources.Der_aktuelle_Wert_weicht_sehr_stark_von_dem_des_letzten_Intervalls_ab_0F3__1F3_n_Wert_trotzdem_übernehmen,
              tbValue.Value, Entry_before.Value), Properties.Resources.WARNUNG, MessageBoxButton.YesNo,
              MessageBoxImage.Error) ==
              MessageBoxResult.No) return false;
            }
          }
        }
      return true;
      }
    /// <summary>
    /// Returns the entry that sorts last, or null when the grid is empty.
    /// </summary>
    private RawDataEntry GetLast()
      {
      if(RDEs.Count == 0) return null;
      List<RawDataEntry> li = RDEs.ToList(); // erst umkopieren, denn Sortierung knallt im Original (?)
      li.Sort();
      return li.Last();
      }
    /// <summary>
    /// Walks RDEs in collection order and returns the entry just before the first one at or after
    /// the given UTC time. This yields the predecessor as long as the collection is kept in time
    /// order.
    /// </summary>
    private RawDataEntry GetVorgänger(DateTime TimeStampUTC, RawDataEntry EntryToIgnore = null)
      {
      RawDataEntry RDE_last = null;
      foreach(RawDataEntry RDE_new in RDEs)
        {
        if(RDE_new == EntryToIgnore) continue;
        if(RDE_new.HDB.TimeStamp >= TimeStampUTC) return RDE_last;
        RDE_last = RDE_new;
        }
      return RDE_last;
      }
    /// <summary>
    /// Works on a sorted copy and returns the first entry strictly later than the given UTC time,
    /// or null.
    /// </summary>
    private RawDataEntry GetNachfolger(DateTime TimeStampUTC, RawDataEntry EntryToIgnore = null)
      {
      List<RawDataEntry> li = RDEs.ToList(); // erst umkopieren, denn Sortierung knallt im Original (?)
      li.Sort();
      foreach(RawDataEntry RDE in li)
        {
        if(RDE == EntryToIgnore) continue;
        if(RDE.HDB.TimeStamp > TimeStampUTC) return RDE;
        }
      return null;
      }
    private RawDataEntry GetEntryWithThisTimeStamp(DateTime TimeStampUTC)
      {
      foreach(RawDataEntry RDE in RDEs)
        {
        // Both sides go through TimeToTime1980, the same conversion Add_Value uses for the stored
        // timestamp, so the match is made on the value that would actually be stored.
        if(RDE.HDB.TimeStamp.TimeToTime1980() == TimeStampUTC.TimeToTime1980()) return RDE;
        }
      return null;
      }

    private void cb_Hinzufügen_Executed(object sender, ExecutedRoutedEventArgs e)
      {
      Add_Value();
      }

    private void Add_Value()
    {
      RawDataEntry RDE_before;
      DPEntry DPE;
      // Zeitstempel erfasst --> UTC
      DateTime UTCTimeStamp = dtpTimeStamp.Value.Value.ToUniversalTime();
      if(ValueOK(EditMode.Add, out RDE_before, out DPE))
      {
        HDB_Entry HDBe = new HDB_Entry((double)tbValue.Value, DPE.DPD.SysId, UTCTimeStamp.TimeToTime1980(), 0x0D);
        //                               Value        SysID                    TimeStamp       Flags

        RawDataEntry RDE = new RawDataEntry(HDBe, DPE.DPD, RDEs);
        RDEs.Add(RDE);
        dgValues.ScrollIntoView(RDE);

        // The new reading can change the values derived from the reading before it, so the point's
        // last valid timestamp is moved back to that earlier reading.
        SetLastValidTimeStamp(RDE.HDB_before, DPE, RDE);


        // Writes the grid back at once; this is why switching data points needs no prompt.
        PutDataFromDataGrid_ToLoadedDeviceRawData(DPE);

        // With auto-next checked, the next data point is selected so the next value can be typed
        // right away.
        if(chbAutNext.IsChecked == true && (cbDP.SelectedIndex < cbDP.Items.Count - 1)) cbDP.SelectedIndex++;

        DP_Geändert = true;
        tbValue.Focus();
      }
    }
    private void cb_Hinzufügen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      DPEntry DPE = (DPEntry)cbDP.SelectedItem;
      e.CanExecute = DPE != null && tbValue.Value != null && dtpTimeStamp.Value != null;
      }

    private void cb_Ändern_Executed(object sender, ExecutedRoutedEventArgs e)
      {
      RawDataEntry RDE_before;
      DPEntry DPE;
      RawDataEntry RDE_tochange = (RawDataEntry)dgValues.SelectedItem;
      if(RDE_tochange == null) return;
      if(ValueOK(EditMode.Change, out RDE_before, out DPE))
      {

        // The local time from the picker is assigned as it is; the UTC form was already used in
        // ValueOK's checks.
        DateTime TimeStamp     = dtpTimeStamp.Value.Value;
        double Value = (double)tbValue.Value;

        RDE_tochange.TimeStamp = TimeStamp;
        RDE_tochange.Value = Value;

        // Removing and adding the entry again lets the collection place it by its new timestamp.
        RDEs.Remove(RDE_tochange);
        RDEs.Add(RDE_tochange);
        dgValues.ScrollIntoView(RDE_tochange);

        SetLastValidTimeStamp(RDE_tochange.HDB_before, DPE, RDE_tochange);

        PutDataFromDataGrid_ToLoadedDeviceRawData(DPE);
        DP_Geändert = true;
      }
    }
    /// <summary>
    /// With a predecessor, the timestamp is aligned to the 300-second grid and only ever moves
    /// LastValidTimeStamp earlier, never later. Without one, LastValidTimeStamp_sec is set to 0.
    /// </summary>
    private void SetLastValidTimeStamp(HDB_Entry HDB_before, DPEntry de, RawDataEntry rde)
      {
      if(HDB_before != null)
        {
        // einfach um 5 Minuten zurück rechnen ist zu heftig, denn am Grid auszurichten ist präziser
        DateTime DT = HDB_before.TimeStamp_sec1980.GetNearestIntervallOnGrid((uint)DBInterval.I_300sec).Time1980ToTime();
        if(DT < de.DPD.LastValidTimeStamp) de.DPD.LastValidTimeStamp = DT;
        } 
      else de.DPD.LastValidTimeStamp_sec = 0;
      }

    private void cb_Ändern_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      DPEntry DPE = (DPEntry)cbDP.SelectedItem;
      e.CanExecute = dgValues.SelectedItem != null && DPE != null && tbValue.Value != null && dtpTimeStamp.Value != null;
      }

    private void cb_Löschen_Executed(object sender, ExecutedRoutedEventArgs e)
      {
      DPEntry DPE = (DPEntry)cbDP.SelectedItem;
      RawDataEntry RDE_tochange = (RawDataEntry)dgValues.SelectedItem;

      if(RDE_tochange != null)
        {
        RDEs.Remove(RDE_tochange);

        // Looks up the reading that followed the deleted one, so its predecessor-based data can be
        // recalculated and it becomes the new selection.
        RDE_tochange = GetNachfolger(RDE_tochange.HDB.TimeStamp, null);
        if(RDE_tochange != null)
          {
          dgValues.SelectedItem = RDE_tochange;
          dgValues.ScrollIntoView(RDE_tochange);
          }

        if(RDE_tochange != null)
          {
          SetLastValidTimeStamp(RDE_tochange.HDB_before, DPE, RDE_tochange);
          }
        else // wenn der zu löschende Wert der letzte in der Liste war und der Nachfolger null ist, LVTmp auf den vorletzten setzen
          {
          // RDEs.Last() is the last entry in collection order, which is taken to be the entry that
          // now comes last.
          if(RDEs.Count > 0)
            SetLastValidTimeStamp(RDEs.Last().HDB, DPE, RDE_tochange);
          }

        // The point is read again from the combo here; the earlier DPE refers to the same
        // selection.
        PutDataFromDataGrid_ToLoadedDeviceRawData((DPEntry)cbDP.SelectedItem);
        DP_Geändert = true;
        }
      }
    private void cb_Löschen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      DPEntry DPE = (DPEntry)cbDP.SelectedItem;
      e.CanExecute = dgValues.SelectedItem != null && DPE != null && tbValue.Value != null && dtpTimeStamp.Value != null;
      }

    private void bNow_Click(object sender, RoutedEventArgs e)
      {
      dtpTimeStamp.Value = DateTime.Now;
      tbValue.Focus();
      }

    private void cb_ÄnderungenÜbernehmen_Executed(object sender, ExecutedRoutedEventArgs e)
      {
      // The return value is not needed here, because SaveInDatabase reports errors itself.
      SaveInDatabase((GREntry)cbGR.SelectedItem);
      }
    private void cb_ÄnderungenÜbernehmen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      e.CanExecute = DP_Geändert;
      }

    private void cb_ÄnderungenVerwerfen_Executed(object sender, ExecutedRoutedEventArgs e)
      {
      // Discarding reloads the device from its source, which also replaces HDBData, and then
      // refills the point combo, which refills the grid; the flag is cleared only after the
      // reload.
      GetRawData_of_Device();
      FillcbDP(chbOnlyCounters.IsChecked.Value);
      DP_Geändert = false;
      }
    private void cb_ÄnderungenVerwerfen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      e.CanExecute = DP_Geändert;
      }

    private void dgValues_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
      PutDataGridEntryInMask();
      }

    private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
      {
      // Only the first character of each input is checked; digits and the culture's decimal
      // separator from swtools pass, and all other characters, including a minus sign, are
      // blocked.
      if(!char.IsNumber(e.Text[0]) && e.Text[0] != swtools.GetDecimalTrenner())
        {
        e.Handled = true;
        }
      }

    #endregion

    private void chbOnlyCounters_Click(object sender, RoutedEventArgs e)
      {
      // Refilling resets the point selection to the first entry and reloads the grid, but pending
      // edits remain in HDBData.
      FillcbDP(chbOnlyCounters.IsChecked.Value);
      }
    }
  }
