/*
 * Lets a user inspect and correct stored values of one data point over a time range in WPF.
 * ShowControl must run first: it puts this control into the parent panel, fills the data point
 * list and creates the shared DataCorrection (DCorr). ZeitbereichAnzeigen then reads values into
 * DPValueEntries, which backs the grid. WertÜbernehmen turns edited rows into 5-minute correction
 * entries, writes them through DCorr and saves its script. The search buttons move the selection
 * through DPValueEntries by status or value, and HideControl puts the previous control back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataAccess_Base;
using DataPreparerToolsAndDef;
using FRAKONET_Tools;
using FRAKONET_WPF_Tools;
using SW_WPF_Controls;

namespace DataPreparerEdit
{
    /// <summary>
    /// Interaction logic for CounterCorrectionControl.xaml
    /// </summary>
    public partial class CounterCorrectionControl : UserControl, IDPEConfigControl
    {
        /// <summary>
        /// Static command objects shared by all instances of the control.
        /// </summary>
        public static RoutedCommand OK_Zurück = new RoutedCommand();
        public static RoutedCommand Abbruch_Zurück = new RoutedCommand();
        public static RoutedCommand NeuenWertÜbernehmen = new RoutedCommand();

        /// <summary>
        /// Set by ShowControl and null before it; its DA member is used for every database read and
        /// delete in this class.
        /// </summary>
        DataPreparerCommonObjects DPObjects;
        /// <summary>
        /// One-shot timer that clears the status bar; ShowStatus sets its interval and starts it,
        /// and StatusTimer_Tick stops it again.
        /// </summary>
        DispatcherTimer StatusTimer;
        /// <summary>
        /// Rows shown in dgValues. ZeitbereichAnzeigen clears and refills this same instance rather
        /// than replacing it, and the search handlers walk it in list order.
        /// </summary>
        ObservableCollection<DPValueEntry> DPValueEntries;
        /// <summary>
        /// Created and loaded anew on each ShowControl; every apply, save and script run in this
        /// class goes through this one instance.
        /// </summary>
        DataCorrection DCorr;

        public CounterCorrectionControl()
        {
            InitializeComponent();
            StatusTimer = new DispatcherTimer();
            // Default of 3 s; ShowStatus overwrites the interval on each timed call.
            StatusTimer.Interval = new TimeSpan(0, 0, 0, 3, 0);
            StatusTimer.Stop();
            StatusTimer.Tick += new EventHandler(StatusTimer_Tick);
            // Default range runs from midnight two days ago to midnight tomorrow. For example, on
            // 10 Jan it spans 8 Jan 00:00 to 11 Jan 00:00, which covers today and the two previous
            // full days.
            dtpVon.Value = DateTime.Today.AddDays(-2);
            dtpBis.Value = DateTime.Today.AddDays(1);
            DPValueEntries = new ObservableCollection<DPValueEntry>();
        }

        /// <summary>
        /// Writes the DCorr script. On failure it shows a message box and also returns the
        /// exception, so the caller can pick its status text.
        /// </summary>
        Exception SaveScipt()
        {
            Exception e = DCorr.Save();
            if (e != null)
            {
                MessageBox.Show(String.Format(Properties.Resources.Beim_Speichern_des_Änderungsscriptes_ist_folgender_Fehler_aufgetreten, e), Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return e;
        }

        /// <summary>
        /// Stopping here makes each timed status clear only once.
        /// </summary>
        void StatusTimer_Tick(object sender, EventArgs e)
        {
            StatusTimer.Stop();
            ClearStatus();
        }

        /// <summary>
        /// Reads all data point and group descriptions and returns the first read error without
        /// touching the combo box. It keeps the data points that pass the filters below and binds
        /// them to cbZählerAuswahl through a sorted, grouped view.
        /// </summary>
        Exception FillcbZählerAuswahl()
        {
            // Fixed to Device, so only the Device branch of the switch below runs.
            DP_Grouping grouping = DP_Grouping.Device;

            //Read all Descriptions from Database
            ObservableCollection<DPDescriptionEntry> ocEntries = new ObservableCollection<DPDescriptionEntry>();
            SortedList<uint, DP_Description> DpDescriptions = null;
            Exception e = DPObjects.DA.Read_DpDescriptions(0, 0, out DpDescriptions);
            if (e != null) return e;
            uint GrId;
            SortedList<uint, GR_Description> GrDescriptions = null;
            e = DPObjects.DA.Read_GrDescriptions(0, 0, out GrDescriptions);
            if (e != null) return e;
            // A data point is dropped if it has no history in the database, has no matching group,
            // has a DpType other than 5, has an invalid native interval, or belongs to a group
            // with TypeNo 10100.
            foreach (DP_Description dp in DpDescriptions.Values)
            {
                if (dp.HasHistoryInDB == 0) continue;
                // Group key packs DsId above GrId. For example, GrId 3 and DsId 2 give 2*256+3 =
                // 515.
                GrId = dp.GrId + (dp.DsId * 256);
                if (!GrDescriptions.ContainsKey(GrId)) continue;
                if (dp.DpType != 5) continue;
                if (!DataPreparerTools.IsValidDBInterval(dp.Native_Interval_sec)) continue;
                if (GrDescriptions[GrId].TypeNo == 10100) continue;

                DPDescriptionEntry de = new DPDescriptionEntry();
                de.DP = dp;
                de.GR = GrDescriptions[GrId];
                de.Interval = dp.Native_Interval_sec;
                ocEntries.Add(de);
            }

            // The grouping property is added as the first sort key so each group's rows are
            // contiguous.
            ListCollectionView dpCollectionView = new ListCollectionView(ocEntries);
            switch (grouping)
            {
                case DP_Grouping.Field_Medium:
                    dpCollectionView.SortDescriptions.Add(new SortDescription("Field_Medium", ListSortDirection.Ascending));
                    dpCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Field_Medium"));
                    break;
                case DP_Grouping.Medium_Field:
                    dpCollectionView.SortDescriptions.Add(new SortDescription("Medium_Field", ListSortDirection.Ascending));
                    dpCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Medium_Field"));
                    break;
                case DP_Grouping.Medium:
                    dpCollectionView.SortDescriptions.Add(new SortDescription("Medium", ListSortDirection.Ascending));
                    dpCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Medium"));
                    break;
                case DP_Grouping.Field:
                    dpCollectionView.SortDescriptions.Add(new SortDescription("Field", ListSortDirection.Ascending));
                    dpCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Field"));
                    break;
                case DP_Grouping.Device:
                    dpCollectionView.SortDescriptions.Add(new SortDescription("Device", ListSortDirection.Ascending));
                    dpCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Device"));
                    break;
                case DP_Grouping.Unit:
                    dpCollectionView.SortDescriptions.Add(new SortDescription("Unit", ListSortDirection.Ascending));
                    dpCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Unit"));
                    break;
                case DP_Grouping.None:
                    break;
            }
            // Added last, so Name only orders entries within a group.
            dpCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            cbZählerAuswahl.ItemsSource = dpCollectionView;
            return null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// The OK/back command simply returns to the previous control.
        /// </summary>
        private void cb_OK_zurück_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HideControl();
        }

        private void cb_OK_zurück_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Makes ControlToGoBack the panel's only child again, clears the active flag and raises
        /// UserControlClosed. It depends on ParentContainer and ControlToGoBack, which only
        /// ShowControl sets.
        /// </summary>
        public void HideControl()
        {
            ParentContainer.Children.Clear();
            ParentContainer.Children.Add(ControlToGoBack);
            IsConfigControlActive = false;
            if (UserControlClosed != null) UserControlClosed(this);
        }

        #region IDPEConfigControl Members

        public event UserControlClosedEventHandler UserControlClosed;

        /// <summary>
        /// Remembers the panel's first child so HideControl can restore it, then shows this control
        /// in its place. It hides both edit areas, fills the data point list and creates DCorr. A
        /// read error while filling is only reported; the control is still shown, and the search
        /// buttons stay disabled until values are displayed.
        /// </summary>
        public UserControl ShowControl(Panel ParentContainer, DataPreparerCommonObjects DPObjects)
        {
            this.DPObjects = DPObjects;
            this.ParentContainer = ParentContainer;
            // Expects the panel to hold a UserControl as its first child.
            ControlToGoBack = (UserControl)ParentContainer.Children[0];
            ParentContainer.Children.Clear();
            ParentContainer.Children.Add(this);
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;

            caEditRange.Visibility = Visibility.Hidden;
            caEditValue.Visibility = Visibility.Hidden;

            Exception e = FillcbZählerAuswahl();
            if (e != null) MessageBox.Show(Properties.Resources.Beim_Einlesen_der_ZählerBeschreibung_ist_folgender_Fehler_aufgetretenn + e);

            // The handlers that apply, save or run corrections all use this instance.
            DCorr = new DataCorrection(DPObjects.DA);
            DCorr.Load();
            SetSearchButtonsEnabled(false);
            return this;
        }

        public bool ParameterGeändert { get; set; }
        public bool IsConfigControlActive { get; set; }
        public Panel ParentContainer { get; set; }
        public UserControl ControlToGoBack { get; set; }

        #endregion

        #region Misc helper funktions

        /// <summary>
        /// Colors the status bar by mode and shows the text. A positive Timeout, in milliseconds,
        /// sets the timer interval and starts the timer so the text clears later. A Timeout of zero
        /// or less leaves the text until the next status call.
        /// </summary>
        void ShowStatus(string Text, AnzeigeMode Mode, int Timeout)
        {
            switch (Mode)
            {
                case AnzeigeMode.Error:
                    StatusBar.Background = Brushes.Red;
                    StatusText.Background = Brushes.Red;
                    break;
                case AnzeigeMode.Info:
                    StatusBar.Background = Brushes.Beige;
                    StatusText.Background = Brushes.Beige;
                    break;
                case AnzeigeMode.OK:
                    StatusBar.Background = Brushes.Lime;
                    StatusText.Background = Brushes.Lime;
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
        /// <summary>
        /// Timed variant with a 3000 ms (3 s) default.
        /// </summary>
        void ShowStatus(string Text, AnzeigeMode Mode)
        {
            ShowStatus(Text, Mode, 3000);
        }
        /// <summary>
        /// Restores the Info (beige) look with an empty text.
        /// </summary>
        void ClearStatus()
        {
            StatusBar.Background = Brushes.Beige;
            StatusText.Background = Brushes.Beige;
            StatusText.Text = string.Empty;
        }
        /// <summary>
        /// Toggles every button that needs values in the grid; bÄnderungsscripteAusführen is not
        /// among them.
        /// </summary>
        void SetSearchButtonsEnabled(bool Enabled)
        {
            bLastCorrection.IsEnabled = Enabled;
            bNextCorrection.IsEnabled = Enabled;
            bLastError.IsEnabled = Enabled;
            bNextError.IsEnabled = Enabled;
            bFindMax.IsEnabled = Enabled;
            bFindMin.IsEnabled = Enabled;
            bDatenAbMarkierungLöschen.IsEnabled = Enabled;
        }

        #endregion Misc helper funktions

        #region UserControlFunktions

        /// <summary>
        /// Changing the data point drops the displayed values. Items.Count is then 0, so the search
        /// buttons are always disabled until the range is displayed again.
        /// </summary>
        private void cbZählerAuswahl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dgValues.ItemsSource  = null;
            dgValues.SelectedItem = null;
            SetSearchButtonsEnabled(dgValues.Items.Count > 0);
        }

        private void bZeitbereichAnzeigen_Click(object sender, RoutedEventArgs e)
        {
            ZeitbereichAnzeigen();
        }

        /// <summary>
        /// Checks the range and swaps it if it is reversed, then reads the selected data point's
        /// values at its native interval. It rebuilds DPValueEntries and may run
        /// DCorr.DoScript_DataGridOnly on the rows before binding them. Also called after deleting
        /// data, to refresh the grid.
        /// </summary>
        private void ZeitbereichAnzeigen()
        {
            List<DP_Value> DPVs;
            DPDescriptionEntry de;
            Exception e;
            // An equal start and end is rejected like a missing one.
            if (
                dtpVon.Value == null ||
                dtpBis.Value == null ||
                dtpVon.Value == dtpBis.Value)
            {
                MessageBox.Show(Properties.Resources.Bitte_stellen_Sie_zuerst_den_Zeitbereich_ein, Properties.Resources.FEHLER, MessageBoxButton.OK);
                return;
            }
            // For example, Von 10 Jan and Bis 8 Jan become Von 8 Jan and Bis 10 Jan.
            if (dtpBis.Value < dtpVon.Value)
            {
                DateTime? Von = dtpBis.Value;
                dtpBis.Value = dtpVon.Value;
                dtpVon.Value = Von;
            }

            de = (DPDescriptionEntry)cbZählerAuswahl.SelectedItem;
            if (de == null)
            {
                MessageBox.Show(Properties.Resources.Bitte_wählen_Sie_zuerst_einen_Datenpunkt_aus, Properties.Resources.FEHLER, MessageBoxButton.OK);
            }
            else
            {
                // The pickers hold local time and are converted to UTC for the query;
                // dgValues_SelectionChanged converts timestamps back with ToLocalTime.
                e = DPObjects.DA.Read_DpValues(de.DP.SysId, (DBInterval)de.DP.Native_Interval_sec, dtpVon.Value.Value.ToUniversalTime(), dtpBis.Value.Value.ToUniversalTime(), out DPVs);
                if (e != null)
                {
                    MessageBox.Show(Properties.Resources.Beim_Lesen_der_Zählerwerte_aus_der_Datenbank_ist_folgender_Fehler_aufgetretenn + e);
                }
                else
                {
                    // These settings are static and shared by all entries, so they must be set
                    // before the entries are built. udDigits is read only here, so a change to it
                    // shows after the next display.
                    DPValueEntry.digits = (UInt16)udDigits.Value;
                    DPValueEntry.dateFormat = Properties.Resources.ddMMyyyy_HHmmss;
                    DPValueEntries.Clear();
                    foreach (DP_Value dpv in DPVs)
                    {
                        DPValueEntries.Add(new DPValueEntry(dpv, de.DP.DpType, de.DP));
                    }
                    // The script is run on the grid rows only when comparing LastValidTimeStamp
                    // with LastTimeStamp on the 300-second raster gives a negative result.
                    if (DataPreparerTools.CompareTimeStampsRast(de.DP.LastValidTimeStamp, de.DP.LastTimeStamp, DBInterval.I_300sec ) < 0)
                    {
                        DCorr.DoScript_DataGridOnly(DPValueEntries, de.DP.Native_Interval_sec);
                    }

                    dgValues.ItemsSource = DPValueEntries;
                    dgValues.SelectedItem = null;
                    // A found count stays for 5 s; with no rows, the status is blanked.
                    if (DPValueEntries.Count > 0) ShowStatus(String.Format(Properties.Resources._0_Einträge_im_gewählten_Zeitbereich_gefunden, DPValueEntries.Count), AnzeigeMode.Info, 5000);
                    else ShowStatus(String.Empty, AnzeigeMode.Info);
                    SetSearchButtonsEnabled(dgValues.Items.Count > 0);
                }
            }
        }

        /// <summary>
        /// With several rows selected, shows the range editor with factor 1 and addend 0, which
        /// leave values unchanged (v*1+0 = v). With one row, shows the value editor filled with
        /// that row's Value_Diff, unit and local time. When the selection becomes empty, it returns
        /// before any status update.
        /// </summary>
        private void dgValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DPDescriptionEntry de = (DPDescriptionEntry)cbZählerAuswahl.SelectedItem;
            if (de == null) return;
            if (dgValues.SelectedItems.Count > 1)
            {
                caEditValue.Visibility = Visibility.Hidden;
                caEditRange.Visibility = Visibility.Visible;
                udMul.Value = 1;
                udAdd.Value = 0;
            }
            else
            {
                caEditValue.Visibility = Visibility.Visible;
                caEditRange.Visibility = Visibility.Hidden;
                DPValueEntry dpe = (DPValueEntry)dgValues.SelectedItem;
                if (dpe == null) return;
                udValue.Value = dpe.Value_Diff;
                udValue.UnitText = de.DP.Unit;
                tbTime.Text = dpe.DPV.TimeStamp.ToLocalTime().ToString("F");
            }
            udValue.Focus();
            if (dgValues.SelectedItems.Count > 1) ShowStatus(String.Format(Properties.Resources._0_Einträge_zur_Korrektur_ausgewählt, dgValues.SelectedItems.Count), AnzeigeMode.Info, 5000);
            else if (dgValues.SelectedItems.Count == 1) ShowStatus(Properties.Resources._1_Eintrag_zur_Korrektur_ausgewählt, AnzeigeMode.Info);
            else ShowStatus(String.Empty, AnzeigeMode.Info);

        }

        /// <summary>
        /// Splits one native-interval value into count = interval/300 equal 5-minute correction
        /// entries with status 12, appended to the caller's list. For example, a 900 s interval
        /// ending 12:15 with Value_Diff 6 gives count 3 and entries at 12:05, 12:10 and 12:15 of 2
        /// each. For intervals below 300 s, count is 0 and nothing is added.
        /// </summary>
        void Get5MinEntries_From_NativeEntry(DBInterval dbInterval, DP_Value dpv, ref List<DataCorrectionEntry> DCEs)
        {
            UInt32 Interval5;
            UInt32 Intervall;
            UInt32 count;

            Interval5 = (UInt32)DBInterval.I_300sec;
            Intervall = (UInt32)dbInterval;
            // Integer division: for example, 450 s gives count 1, and that single entry at
            // start+300 s carries the whole value.
            count = Intervall / Interval5;

            // The entries run from one 5-minute step after the interval start up to and including
            // dpv.TimeStamp.
            DateTime T_StartPos = dpv.TimeStamp.AddSeconds(-Intervall);      //first position
            for (int i = 1; i <= count; i++)
            {
                DCEs.Add(new DataCorrectionEntry(dpv.SysId, T_StartPos.AddSeconds(i * Interval5), dpv.Value_Diff / count, 12));
            }
            return;
        }

        /// <summary>
        /// Applies the edit to the selected rows, sets their status to 12, collects their 5-minute
        /// entries and moves LastValidTimeStamp back as needed. It then writes the entries with
        /// DCorr.DoScript and saves the script only if that write succeeded. The wait cursor is
        /// restored in finally, including on the early return when no row is selected.
        /// </summary>
        private void WertÜbernehmen()
        {
            Cursor oldCursor = Cursor;
            Cursor = Cursors.Wait;
            try
            {
                ShowStatus(Properties.Resources.Geänderte_Messwerte_werden_in_der_Datenbank_korrigiert, AnzeigeMode.Info);

                List<DataCorrectionEntry> DCEs = new List<DataCorrectionEntry>();

                DPDescriptionEntry de = (DPDescriptionEntry)cbZählerAuswahl.SelectedItem;
                if (dgValues.SelectedItems.Count > 1)
                {
                    foreach (object o in dgValues.SelectedItems)
                    {
                        DPValueEntry dpe = (DPValueEntry)o;

                        // For example, with Mul 1.5 and Add 2, a value of 4 becomes 4*1.5+2 = 8.
                        dpe.Value_Diff = dpe.Value_Diff * udMul.Value + udAdd.Value;
                        // Status 12 is the same value that bNextCorrection and bLastCorrection
                        // search for.
                        dpe.Status = 12;

                        Get5MinEntries_From_NativeEntry((DBInterval)de.DP.Native_Interval_sec, dpe.DPV, ref DCEs);

                        // LastValidTimeStamp only moves back, to the start of the earliest
                        // corrected interval. For example, with a 900 s interval, a row at 12:15
                        // and LastValidTimeStamp 13:00, it becomes 12:00.
                        if (dpe.DPV.TimeStamp.AddSeconds(-de.DP.Native_Interval_sec) < de.DP.LastValidTimeStamp)
                            de.DP.LastValidTimeStamp = dpe.DPV.TimeStamp.AddSeconds(-de.DP.Native_Interval_sec);
                    }
                }
                else
                {
                    DPValueEntry dpe = (DPValueEntry)dgValues.SelectedItem;
                    if (dpe == null) return;
                    dpe.Value_Diff = udValue.Value;
                    dpe.Status = 12;

                    Get5MinEntries_From_NativeEntry((DBInterval)de.DP.Native_Interval_sec, dpe.DPV, ref DCEs);

                    // As with several rows, LastValidTimeStamp only moves back to the start of its
                    // interval.
                    if (dpe.DPV.TimeStamp.AddSeconds(-de.DP.Native_Interval_sec) < de.DP.LastValidTimeStamp)
                        de.DP.LastValidTimeStamp = dpe.DPV.TimeStamp.AddSeconds(-de.DP.Native_Interval_sec);
                }

                // The status tells a save failure (Info) apart from full success (OK), because the
                // values are already written by then.
                Exception e = DCorr.DoScript(DCEs);
                if (e == null)
                {
                    e = SaveScipt();
                    if (e == null) ShowStatus(Properties.Resources.Geänderte_Messwerte_wurden_erfolgreich_übernommen, AnzeigeMode.OK);
                    else ShowStatus(Properties.Resources.Geänderte_Messwerte_wurden_zwar_übernommen_allerdings_trat_ein_Fehler_beim_Speichern_der_Scriptdatei_auf, AnzeigeMode.Info);
                }
                else
                {
                    ShowStatus(Properties.Resources.Beim_Schreiben_der_Messwerte_in_die_Datenbank_ist_ein_Fehler_aufgetreten, AnzeigeMode.Error);
                    MessageBox.Show(String.Format(Properties.Resources.Beim_Schreiben_der_Messwerte_in_die_Datenbank_ist_folgender_Fehler_aufgetretenn0, e), Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                Cursor = oldCursor;
            }
        }


        #endregion UserControlFunktions

        /// <summary>
        /// Enter applies directly, skipping the empty-selection and no-change checks of
        /// bÜbernehmen_Click. With no row selected, WertÜbernehmen returns early.
        /// </summary>
        private void udValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                dgValues.Focus();
                WertÜbernehmen();
            }
        }

        /// <summary>
        /// Refuses to apply when nothing is selected or when the edit would change nothing. For one
        /// row, no change means the new value is within 0.000001 of the current Value_Diff. For
        /// several rows, it means a factor of about 1 and an addend of about 0.
        /// </summary>
        private void bÜbernehmen_Click(object sender, RoutedEventArgs e)
        {
            if (dgValues.SelectedItems.Count == 0)
            {
                ShowStatus(Properties.Resources.Es_wurde_kein_Wert_zum_Korrigieren_ausgewählt, AnzeigeMode.Error);
                return;
            }
            else if (dgValues.SelectedItems.Count == 1)
            {
                if (Math.Abs(((DPValueEntry)dgValues.SelectedItem).Value_Diff - udValue.Value) < 0.000001 )
                {
                    ShowStatus(Properties.Resources.Der_eingegebene_Korrekturwert_ergibt_keine_Veränderung, AnzeigeMode.Error);
                    return;
                }
            }
            else
            {
                if (Math.Abs(udMul.Value - 1) < 0.000001 && Math.Abs(udAdd.Value) < 0.000001)
                {
                    ShowStatus(Properties.Resources.Die_Korrekturwerte_ergeben_keine_Veränderung, AnzeigeMode.Error);
                    return;
                }
            }
            WertÜbernehmen();
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Scans forward, starting after the selected row or from the first row when none is
        /// selected. It selects the first row whose DPV.Status is above 15 when the previously
        /// scanned row's Status is 15 or less, which is the start of a flagged run. For example,
        /// statuses 0,0,20,20,0 select the third row. A run that begins at the first scanned row is
        /// not found, because no row precedes it yet. Skipping by timestamp relies on the rows
        /// being in ascending time order.
        /// </summary>
        private void bNextError_Click(object sender, RoutedEventArgs e)
        {
            DPValueEntry dpvePrevious = null;
            DPValueEntry dpveCurrent = null;

            bool Found = false;
            dpvePrevious = (DPValueEntry)dgValues.SelectedItem;
            DPValueEntry dpv = null;

            foreach (DPValueEntry dpe in DPValueEntries)
            {
                if (dpvePrevious != null && dpe.DPV.TimeStamp <= dpvePrevious.DPV.TimeStamp) continue; //skip all values before
                if (dpe.DPV.Status > 15 && dpv != null && dpv.Status <= 15)      //a label is in previously found record
                {
                    dpveCurrent = dpe;
                    Found = true;
                    break;
                }
                dpv = dpe;
            }

            if (Found)
            {
                if (dpveCurrent != null)
                {
                    dgValues.SelectedItem = dpveCurrent;
                    dgValues.ScrollIntoView(dgValues.SelectedItem);
                }
                ShowStatus(Properties.Resources.Fehler_gefunden, AnzeigeMode.OK);
            }
            else
            {
                ShowStatus(Properties.Resources.Kein_weiterer_Fehler_gefunden, AnzeigeMode.Error);
            }
        }

        /// <summary>
        /// Backward version of bNextError_Click; here dpv is the later neighbour. It selects the
        /// last row of a flagged run. For example, statuses 0,20,20,0 with no selection select the
        /// third row.
        /// </summary>
        private void bLastError_Click(object sender, RoutedEventArgs e)
        {
            bool Found = false;
            DPValueEntry dpv = null;
            DPValueEntry dpveCurrent = null;

            dpveCurrent = (DPValueEntry)dgValues.SelectedItem;


            int i = DPValueEntries.Count - 1;
            while (i >= 0)
            {
                DPValueEntry dpe = DPValueEntries[i];
                if (dpveCurrent != null && dpe.DPV.TimeStamp >= dpveCurrent.DPV.TimeStamp)
                {
                    i -= 1;
                    continue; //skip all values after
                }
                if (dpe.DPV.Status > 15 && dpv != null && dpv.Status <= 15)      //a label is in previously found record
                {
                    dpveCurrent = dpe;
                    Found = true;
                    break;
                }
                dpv = dpe;
                i -= 1;
            }

            if (Found)
            {
                if (dpveCurrent != null)
                {
                    dgValues.SelectedItem = dpveCurrent;
                    dgValues.ScrollIntoView(dgValues.SelectedItem);
                }
                ShowStatus(Properties.Resources.Fehler_gefunden, AnzeigeMode.OK);
            }
            else
            {
                ShowStatus(Properties.Resources.Kein_weiterer_Fehler_gefunden, AnzeigeMode.Error);
            }
        }

        /// <summary>
        /// Selects the row with the smallest DPV.Value_Diff among rows whose DPV.Status is 15 or
        /// less. The strict comparison keeps the first row on ties. If no row qualifies, the
        /// selection stays as it was and no status is shown.
        /// </summary>
        private void bFindMin_Click(object sender, RoutedEventArgs e)
        {
            DPValueEntry dpe = null;
            double minimum = Double.MaxValue;
            foreach (DPValueEntry dpv in DPValueEntries)
            {
                if (dpv.DPV.Value_Diff < minimum)
                {
                    if (dpv.DPV.Status <= 15)      //label is not in found record
                    {
                        dpe = dpv;
                        minimum = dpv.DPV.Value_Diff;
                    }
                }
            }

            if (dpe != null)
            {
                dgValues.SelectedItem = dpe;
                dgValues.ScrollIntoView(dgValues.SelectedItem);
            }
        }

        /// <summary>
        /// Mirror of bFindMin_Click: picks the largest DPV.Value_Diff under the same status filter
        /// and tie rule.
        /// </summary>
        private void bFindMax_Click(object sender, RoutedEventArgs e)
        {
            DPValueEntry dpe = null;
            double maximum = double.MinValue;
            foreach (DPValueEntry dpv in DPValueEntries)
            {
                if (dpv.DPV.Value_Diff > maximum)
                {
                    if (dpv.DPV.Status <= 15)      //label is not in found record
                    {
                        dpe = dpv;
                        maximum = dpv.DPV.Value_Diff;
                    }
                }
            }

            if (dpe != null)
            {
                dgValues.SelectedItem = dpe;
                dgValues.ScrollIntoView(dgValues.SelectedItem);
            }
        }

        /// <summary>
        /// Same forward scan as bNextError_Click, but it finds the start of a run of status-12
        /// rows, that is, a row with DPV.Status 12 after a scanned row whose Status is not 12.
        /// </summary>
        private void bNextCorrection_Click(object sender, RoutedEventArgs e)
        {
            bool Found = false;
            DPValueEntry dpvePrevious = null;
            DPValueEntry dpveCurrent = null;

            dpvePrevious = (DPValueEntry)dgValues.SelectedItem;
            DPValueEntry dpv = null;

            foreach (DPValueEntry dpe in DPValueEntries)
            {
                if (dpvePrevious != null && dpe.DPV.TimeStamp <= dpvePrevious.DPV.TimeStamp) continue; //skip all values before
                if (dpe.DPV.Status == 12 && dpv != null && dpv.Status != 12)      //a label is in previously found record
                {
                    dpveCurrent = dpe;
                    Found = true;
                    break;
                }
                dpv = dpe;
            }

            if (Found)
            {
                if (dpveCurrent != null)
                {
                    dgValues.SelectedItem = dpveCurrent;
                    dgValues.ScrollIntoView(dgValues.SelectedItem);
                }
                ShowStatus(Properties.Resources.Korrektur_gefunden, AnzeigeMode.OK);
            }
            else
            {
                ShowStatus(Properties.Resources.Keine_weitere_Korrektur_gefunden, AnzeigeMode.Error);
            }
        }

        /// <summary>
        /// Backward scan that selects the last row of a status-12 run, seen from the selected row
        /// or from the end of the list.
        /// </summary>
        private void bLastCorrection_Click(object sender, RoutedEventArgs e)
        {
            bool Found = false;
            DPValueEntry dpvActual = (DPValueEntry)dgValues.SelectedItem;
            DPValueEntry dpv = null;
            DPValueEntry dpveCurrent = null;

            int i = DPValueEntries.Count - 1;
            while (i >= 0)
            {
                DPValueEntry dpe = DPValueEntries[i];
                if (dpvActual != null && dpe.DPV.TimeStamp >= dpvActual.DPV.TimeStamp)
                {
                    i -= 1;
                    continue; //skip all values after
                }
                if (dpe.DPV.Status == 12 && dpv != null && dpv.Status != 12)      //a label is in previously found record
                {
                    dpveCurrent = dpe;
                    Found = true;
                    break;
                }
                dpv = dpe;
                i -= 1;
            }

            if (Found)
            {
                if (dpveCurrent != null)
                {
                    dgValues.SelectedItem = dpveCurrent;
                    dgValues.ScrollIntoView(dgValues.SelectedItem);
                }
                ShowStatus(Properties.Resources.Korrektur_gefunden, AnzeigeMode.OK);
            }
            else
            {
                ShowStatus(Properties.Resources.Keine_weitere_Korrektur_gefunden, AnzeigeMode.Error);
            }
        }

        private void udDigits_ValueChangedEvent(object sender, ValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs every change recorded in DCorr against the database after an OK/Cancel confirmation
        /// showing the count. An empty script is refused. The grid is cleared first and is not
        /// refilled, so the range must be displayed again afterwards.
        /// </summary>
        private void bÄnderungsscripteAusführen_Click(object sender, RoutedEventArgs e)
        {
            if (DCorr.DCs_All.Count == 0)
            {
                ShowStatus(Properties.Resources.Bisher_wurden_keine_Änderungen_im_Änderungsscript_protokolliert, AnzeigeMode.Error);
                return;
            }
            else
            {
                if (MessageBox.Show(String.Format(Properties.Resources.Es_werden_jetzt_alle_0_im_Änderungsscript_eingetragenen_Änderungen_auf_die_Datenbank_angewendet_Dies_kann_einige_Minuten_dauernnnÄnderungen_jetzt_anwenden, DCorr.DCs_All.Count), Properties.Resources.BESTÄTIGEN, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel) return;

                ShowStatus(Properties.Resources.Änderungsscript_wird_auf_Datenbank_angewendet, AnzeigeMode.Info);
                dgValues.ItemsSource = null;
                Exception e1 = DCorr.DoScript();
                if (e1 == null)
                {
                    ShowStatus(Properties.Resources.Alle_Änderungen_wurden_erfolgreich_ausgeführt, AnzeigeMode.OK);
                }
                else
                {
                    ShowStatus(Properties.Resources.Beim_Ausführen_des_Änderungsscriptes_ist_ein_Fehler_aufgetreten, AnzeigeMode.Error);
                    MessageBox.Show(String.Format(Properties.Resources.Beim_Ausführen_des_Änderungsscriptes_ist_folgender_Fehler_aufgetretenn0, e1), Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Deletes the chosen data point's stored values from the first selected row's timestamp
        /// on, after a Yes/No confirmation. On success it reloads the current range through
        /// ZeitbereichAnzeigen; on failure it shows the exception message.
        /// </summary>
        private void bDatenAbMarkierungLöschen_Click(object sender, RoutedEventArgs e)
        {
            if (dgValues.SelectedItems.Count == 0)
            {
                MessageBox.Show(Properties.Resources.Es_wurde_kein_Eintrag_ab_dem_gelöscht_werden_soll_ausgewählt, Properties.Resources.FEHLER, MessageBoxButton.OK);
                return;
            }
            DPValueEntry dpv = dgValues.SelectedItems[0] as DPValueEntry;
            

            if (MessageBox.Show(String.Format(Properties.Resources.Es_werden_nun_die_Einträge_des_aktuell_gewählten_Datenpunktes_ab_dem_0_gelöscht_damit_sie_beim_nächsten_Import_neu_importiert_werden_könnenn_Einträge_jetzt_löschen, dpv.TimeStamp), Properties.Resources.BESTÄTIGEN, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;

            DPDescriptionEntry dpd = cbZählerAuswahl.SelectedItem as DPDescriptionEntry;

            ShowStatus(String.Format(Properties.Resources.Daten_von_DP_0_werden_ab_dem_1_gelöscht, dpd.ToString(), dpv.TimeStamp), AnzeigeMode.Info);

            // The data point is taken from the row's DPD and the start time from its DPV
            // timestamp.
            Exception e1 = DPObjects.DA.Delete_DpValues(dpv.DPD.SysId, dpv.DPV.TimeStamp);
            if (e1 == null)
            {
                ZeitbereichAnzeigen();
                ShowStatus(String.Format(Properties.Resources.Daten_von_DP_0_wurden_erfolgreich_gelöscht, dpd.ToString(), dpv.TimeStamp), AnzeigeMode.OK);
            }
            else
            {
                ShowStatus(String.Format(Properties.Resources.Daten_von_DP_0konnten_nicht_gelöscht_werden, dpd.ToString(), dpv.TimeStamp), AnzeigeMode.Error);
                MessageBox.Show(String.Format(Properties.Resources.Beim_Löschen_der_Einträge_des_aktuell_gewählten_Datenpunktes_ist_folgender_Fehler_aufgetretenn0, e1.Message), Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
