/*
 * Edits an OPC client configuration in a WPF window. At startup it loads a settings object from
 * the configuration file and binds its server list, time-event lists, data-point list and unit
 * field to controls; saving writes it back with a raised version number. Routed commands add or
 * remove servers and data points. Selecting a server closes any open OPC connection, connects to
 * that server's URL and fills a tree from its address space, which loads one level deeper as nodes
 * are expanded. Data points picked from that tree are stamped with the DS and GR ids parsed from
 * the command line, and those ids also filter the listed points. The ConfigChanged flag tracks
 * unsaved edits, enables Save and drives the prompts before Load, New and Close.
 */
namespace SyneTec
{
    using DABrowse;
    using Softing.OPCToolbox;
    using Softing.OPCToolbox.Client;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Membervariables
        /// <summary>
        /// Copies of outProc and opcClient that InitOPCTree takes over before it asks for the
        /// session and execution options used by later browsing.
        /// </summary>
        private OutProc m_outProc = null;
        private OpcClient m_opcClient = null;
        /// <summary>
        /// Shared by InitOPCTree and treeRoot_Expanded, which both set WhatPropertyData to ALL
        /// before fetching properties.
        /// </summary>
        private DaGetPropertiesOptions m_propertyGetOptions = new DaGetPropertiesOptions();
        private ExecutionOptions m_executionOptions = null;

        /// <summary>
        /// Recreated by InitOPC for each selected server. opcClient is null while no connection is
        /// open, and every caller tests that before calling CloseOPC.
        /// </summary>
        private OutProc outProc;
        private OpcClient opcClient;
        /// <summary>
        /// Session of the current connection, used to browse the address space when tree nodes are
        /// expanded.
        /// </summary>
        private MyDaSession m_session = null;
        /// <summary>
        /// The configuration being edited. Load and New replace this object, so SetBinding must
        /// then rebind every control to the new one.
        /// </summary>
        private ConfigFile.OPCCLIENT_SETTINGS Config;
        /// <summary>
        /// DS and GR ids from the command line, with 0 meaning not given or not parsable. They are
        /// written into new data points and restrict which points are listed.
        /// </summary>
        private byte cml_GR_Id = 0;
        private byte cml_DS_Id = 0;
        private string ConfigFileName;

        /// <summary>
        /// Edit buffer bound to the interval combo box and the unit text box. Selecting a listed
        /// point copies that point into it, and ChangeDP copies its Unit and TimeEvent_Id back onto
        /// the selected points.
        /// </summary>
        private ConfigFile.DATAPOINT AktDataPoint;
        /// <summary>
        /// Server whose data points are listed and under which new points are added; null when no
        /// server is selected.
        /// </summary>
        private ConfigFile.OPCSERVER AktServer;
        /// <summary>
        /// True while edits are unsaved. A successful load or save clears it, and so does New.
        /// </summary>
        private bool ConfigChanged = false;

        private string cml_Culture;
        /// <summary>
        /// One-shot timer that blanks the status line after the interval passed to ShowStatusText.
        /// </summary>
        private DispatcherTimer StatusTimer;
        #endregion


        #region User-Commands
        public static RoutedCommand AddServer = new RoutedCommand();
        public static RoutedCommand RemoveServer = new RoutedCommand();
        public static RoutedCommand AddDP = new RoutedCommand();
        public static RoutedCommand RemoveDP = new RoutedCommand();
        public static RoutedCommand ChangeDP = new RoutedCommand();
        public static RoutedCommand Load = new RoutedCommand();
        public static RoutedCommand New = new RoutedCommand();
        public static RoutedCommand Save = new RoutedCommand();
        #endregion


        #region Konstruktor
        /// <summary>
        /// Starts from a default configuration until Window_Loaded reads the file. The timer is
        /// created stopped and only runs once ShowStatusText starts it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Config = ConfigFile.OPCCLIENT_SETTINGS.Create_OpcClientSettings();
            AktDataPoint = new ConfigFile.DATAPOINT();
            StatusTimer = new DispatcherTimer();
            StatusTimer.Tick += new EventHandler(StatusTimer_Tick);
        }
        #endregion


        #region Statusbarsteuerung
        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes each status message a single timed display, after
            // which the line returns to blank and beige.
            StatusTimer.Stop();
            StatusText.Text = string.Empty;
            StatusText.Background = Brushes.Beige;
            Statusbar.Background = StatusText.Background;
        }
        #endregion


        #region Init-Funktionen
        /// <summary> 
        /// Initialisiert alle Commandline-Parameter. 
        /// </summary>
        private void InitCommandlineParams()
        {
            // Resets the values that mean "not given". It runs before parsing and again when any
            // parameter fails to parse.
            cml_DS_Id = 0;
            cml_GR_Id = 0;
            cml_Culture = "";
        }
        #endregion


        #region Hilfsfunktionen
        /// <summary> 
        /// Zeigt den angegebenen Text in der Statuzeile mit einer bestimmten Vordergrundfarbe. 
        /// </summary>
        /// <param name="Text">Der anzuzeigende Text</param>
        /// <param name="Mode">Bestimmt die Vordergrundfarbe der Anzeige</param>
        private void ShowStatusText(string Text, int Interval, AnzeigeMode Mode)
        {
            StatusText.Text = Text;
            Brush AnzeigeFarbe = Brushes.Beige;
            // A mode not listed here keeps the beige default.
            switch (Mode)
            {
                case AnzeigeMode.ERROR:
                    AnzeigeFarbe = Brushes.Red;
                    break;
                case AnzeigeMode.NEUTRAL:
                    AnzeigeFarbe = Brushes.Beige;
                    break;
                case AnzeigeMode.OK:
                    AnzeigeFarbe = Brushes.Lime;
                    break;
            }
            StatusText.Background = AnzeigeFarbe;
            Statusbar.Background = AnzeigeFarbe;

            //Dispatchertimer
            StatusTimer.Interval = new TimeSpan(0, 0, 0, 0, Interval);
            // Interval is in milliseconds, so 3000 keeps the message for three seconds. Stopping
            // before Start restarts the countdown, so a newer message gets its full interval
            // instead of what remained of the previous one.
            StatusTimer.Stop();
            StatusTimer.Start();
        }

        /// <summary> 
        /// Überprüft die Commandline-Parameter.
        /// </summary>
        /// <param name="CommandLine">Ausgabe: Kompletexkommandline, die der Benutzer benutzt hat</param>
        /// <returns>true: Commandline-Parameter sind okay, false: Fehler</returns>
        private bool CheckCommandLineParams(out string CommandLine)
        {
            InitCommandlineParams();

            // Res turns false at the first bad id but parsing carries on. The reset at the end
            // then discards every parsed value, the culture included.
            bool Res = true;
            CommandLine = Environment.CommandLine;
            SWTOOLS.swtools.MoveEintrag(ref CommandLine, "/");
            string[] cml = CommandLine.Split(new char[] { '/' });
            foreach (string ss in cml)
            {
                // Each '/'-separated piece is trimmed and upper-cased before matching, so
                // "/selectdevice:ds=3,gr=7" is tested as "SELECTDEVICE:DS=3,GR=7".
                string s = ss.Trim().ToUpper();

                //Parameter 1: Culture
                if (s.StartsWith("CULTURE:"))
                {
                    cml_Culture = SWTOOLS.swtools.GetEintrag(s, 0, ":", @"/|,| ", false);
                } //Parameter 2: SelectedDevice
                else if (s.StartsWith("SELECTDEVICE:"))
                {
                    // GetEintrag is given the DS= and GR= markers, with slash, comma and space as
                    // separators.
                    string sErg = SWTOOLS.swtools.GetEintrag(s, 0, "DS=", @"/|,| ", false);
                    // byte.TryParse accepts only 0 to 255. A missing or out-of-range value such as
                    // DS=300 fails and marks the whole command line invalid.
                    if (!byte.TryParse(sErg, out cml_DS_Id)) { Res = false; }
                    sErg = SWTOOLS.swtools.GetEintrag(s, 0, "GR=", @"/|,| ", false);
                    if (!byte.TryParse(sErg, out cml_GR_Id)) { Res = false; }
                }
            }
            if (!Res) { InitCommandlineParams(); }

            return Res;
        }
        #endregion


        #region Einlesen der Konfigurationsdatei
        /// <summary>
        /// Lädt beim Start die OPC-Clientkonfigurationsdatei.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string CML;
            // A bad command line only shows the error. Loading continues with both ids at 0, which
            // means no DS or GR filter.
            if (!CheckCommandLineParams(out CML))
            { MessageBox.Show(string.Format(Properties.Resources.MsgCommandlineError, CML), Properties.Resources.TitleTextErrorMsg, MessageBoxButton.OK, MessageBoxImage.Error); }

            //Title
            System.Reflection.AssemblyName AsmName = SWTOOLS.swtools.GetMainAssemblyName();
            // The title shows DS, GR and the assembly version, so the ids in effect can be seen.
            Title = string.Format(Properties.Resources.TitleText, cml_DS_Id, cml_GR_Id, AsmName.Version.ToString());

            // Creating the directory first lets a later save succeed even if the file has never
            // existed.
            string s = System.IO.Path.GetDirectoryName(MireTo.FOpcTools.GetOpcClientConfigFileName());
            if (!System.IO.Directory.Exists(s))
                System.IO.Directory.CreateDirectory(s);
            ConfigFileName = MireTo.FOpcTools.GetOpcClientConfigFileName();
            // LoadConfigFile assigns Config through its out parameter and rebinds all controls
            // itself.
            LoadConfigFile(ConfigFileName, out Config);
        }

        /// <summary>
        /// Dienst: Ladt die Konfigurationsdatei des Frakonet-OPC-Clients.
        /// </summary>
        /// <param name="FileName">Der Dateiname mit allem drum und dran.</param>
        private Exception LoadConfigFile(string FileName, out ConfigFile.OPCCLIENT_SETTINGS OpcConfig)
        {
            //Lesen
            object o;
            // Read errors come back as the returned exception rather than being thrown here.
            Exception Ex = ConfigFile.Config_File.LoadFromFile(FileName, typeof(ConfigFile.OPCCLIENT_SETTINGS), out o);
            if (Ex == null)
            {  //Okay
                // On success, the loaded object also becomes the static settings instance that the
                // Find lookups search.
                OpcConfig = (ConfigFile.OPCCLIENT_SETTINGS)o;
                //Statische Variable
                ConfigFile.OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = OpcConfig;
                ShowStatusText(Properties.Resources.StatTxtLoadOK, 3000, AnzeigeMode.OK);
            }
            else
            { //Fehler
                // A failed read still leaves a usable default configuration. A missing file is
                // reported as information, and any other error is shown with its full exception
                // message.
                OpcConfig = ConfigFile.OPCCLIENT_SETTINGS.Create_OpcClientSettings();
                //MessageBox zeigen.
                //Datei nicht vorhanden
                if (Ex is System.IO.FileNotFoundException)
                { MessageBox.Show(Properties.Resources.MsgLoadFileNotFound, Properties.Resources.TitleTextInformation, MessageBoxButton.OK); }
                else //Andere Fehler
                { MessageBox.Show(string.Format(Properties.Resources.MsgErrorLoadConfig, SWTOOLS.swtools.GetCompleteExceptionMessage(Ex)), Properties.Resources.TitleTextErrorMsg, MessageBoxButton.OK); }
            }
            SetBinding(); //Unabhängig vom tatsächlichen Leseerfolg. 
                          //Denn im Fehlerfall wird nun OpcConfig = ConfigFile.OPCCLIENT_SETTINGS.Create_OpcClientSettings() 
                          //neu erstellt, das ist dann die Start-Konfig.
            ConfigChanged = false;
            return Ex;
        }
        #endregion


        #region Speichern der Konfigurationsdatei
        /// <summary>
        /// Dienst: Speichert die bestehende Konfigurationsdatei
        /// </summary>
        /// <param name="Filename">Der Name mit allem drum und dran.</param>
        private Exception SaveConfigFile(string Filename, ConfigFile.OPCCLIENT_SETTINGS OpcConfig)
        {
            //Speichern
            Exception Ex = ConfigFile.Config_File.SaveToFile(Filename, OpcConfig);
            // On failure ConfigChanged stays true. Window_Closing relies on this to keep the
            // window open after a failed save.
            if (Ex != null)
            {
                //MessageBox zeigen
                MessageBox.Show(string.Format(Properties.Resources.MsgErrorSaveConfig, SWTOOLS.swtools.GetCompleteExceptionMessage(Ex)), Properties.Resources.TitleTextErrorMsg, MessageBoxButton.OK);
            }
            else
            {
                //Statuszeilenmeldung für 3 Sekunden
                ShowStatusText(Properties.Resources.StatTxtSaveOK, 3000, AnzeigeMode.OK);
                ConfigChanged = false;
            }
            return Ex;
        }
        #endregion


        #region Binding
        /// <summary>
        /// Clearing ItemsSource first drops the old view, so the list rebinds to whatever Config
        /// now holds.
        /// </summary>
        private void Bind_lbOpcServers()
        {
            //Datenquelle initialisieren
            lbOpcServers.ItemsSource = null;
            //Datenquelle einbinden
            ListCollectionView ucv = new ListCollectionView(Config.OpcServers);

            // The URL sort applies only in the view; Config.OpcServers itself keeps insertion
            // order.
            ucv.SortDescriptions.Add(new SortDescription("URL", ListSortDirection.Ascending));
            lbOpcServers.ItemsSource = ucv;
        }

        /// <summary>
        /// Removes the previous SelectedValue binding, then ties the selection to the current
        /// AktDataPoint's TimeEvent_Id through the time events' ID property.
        /// </summary>
        private void FillAndBindCbIntervall()
        {
            //Datenquelle initialisieren
            cbIntervall.ItemsSource = null;
            //Datenquelle einbinden
            cbIntervall.ItemsSource = Config.TimeEvents;
            //Vorherige Bindung löschen
            FRAKONET_WPF_Tools.FWTools.Remove_ComboxSelectedValueBinding(cbIntervall);
            FRAKONET_WPF_Tools.FWTools.BindComboBox(cbIntervall, AktDataPoint, "TimeEvent_Id", "ID", null, null);
        }

        /// <summary>
        /// Binds to Config.BasicSettings.CSV_Import_TimeEvent_ID. It must be rebound after Config
        /// is replaced, because the old binding targets the previous object's settings.
        /// </summary>
        private void FillAndBindCbImportIntervall()
        {
            //Datenquelle initialisieren
            cbImportIntervall.ItemsSource = null;
            //Datenquelle einbinden
            cbImportIntervall.ItemsSource = Config.TimeEvents;
            //Vorherige Bindung löschen
            FRAKONET_WPF_Tools.FWTools.Remove_ComboxSelectedValueBinding(cbImportIntervall);
            FRAKONET_WPF_Tools.FWTools.BindComboBox(cbImportIntervall, Config.BasicSettings, "CSV_Import_TimeEvent_ID", "ID", null, null);
        }

        /// <summary>
        /// A fresh view is built whenever AktServer changes, because the filter reads AktServer and
        /// the cml ids only when the view is evaluated.
        /// </summary>
        private void FillAndBindCbSelectedDPs()
        {
            //Datenquelle initialisieren
            lbSelectedDPs.ItemsSource = null;
            //Datenquelle einbinden
            ListCollectionView ucv = new ListCollectionView(Config.DataPoints);
            ucv.SortDescriptions.Add(new SortDescription("OpcItem", ListSortDirection.Ascending));
            //Filter installieren
            ucv.Filter = DatapointFilter;
            lbSelectedDPs.ItemsSource = ucv;
        }

        /// <summary>
        /// Filtert die Datenpunkte, die vom aktuellen Server sind und deren GR, DS dem 
        /// Commandline-Settings entspricht.
        /// </summary>
        /// <param name="oDP">Eingabe: Datapointobject</param>
        /// <returns></returns>
        private bool DatapointFilter(object oDP)
        {
            // The view only holds Config.DataPoints, so the cast assumes every entry is a
            // DATAPOINT.
            ConfigFile.DATAPOINT DP = (ConfigFile.DATAPOINT)oDP;
            // A GR or DS filter of 0 means "no filter" for that part, so without command-line IDs
            // every data point of the selected server is listed. With no server selected no point is.
            return AktServer != null && DP.OpcServer_Id == AktServer.ID && (cml_GR_Id == 0 || DP.GR_Id == cml_GR_Id) && (cml_DS_Id == 0 || DP.DS_Id == cml_DS_Id);
        }

        private void SetBinding()
        {
            // The static lookups (OPCSERVER.Find, DATAPOINT.FindAll) search the configuration shown.
            ConfigFile.OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = Config;
            // Each step rebuilds a view or binding that still referred to the previous Config
            // object.
            Bind_lbOpcServers();
            FillAndBindCbIntervall();
            FillAndBindCbImportIntervall();
            FillAndBindCbSelectedDPs();
            //Vorherige Bindung löschen
            FRAKONET_WPF_Tools.FWTools.Remove_TextBoxBinding(tbEinheit);
            // The unit text box edits AktDataPoint.Unit.
            FRAKONET_WPF_Tools.FWTools.BindTextBox(tbEinheit, AktDataPoint, "Unit", null, null);
        }
        #endregion


        #region AddServer
        private void cbAddServer_Executed(object sender, ExecutedRoutedEventArgs e)
        { //OPC-Verbindung schliessen
            // Closes any open connection before the server browser runs. Each outcome below
            // reconnects, either explicitly or through the list's SelectionChanged.
            if (opcClient != null) CloseOPC();
            Cursor = Cursors.Wait;
            ShowStatusText(Properties.Resources.StatTxtGetOPCServers, 10000, AnzeigeMode.NEUTRAL);
            // DoEvents is called so that the wait cursor and status text are processed before
            // Select_OPC_Server is called.
            FRAKONET_WPF_Tools.WpfApplication.DoEvents();
            string URL = OPC_Server_Browser.OpcForm.Select_OPC_Server();
            Cursor = Cursors.Arrow;

            // An empty URL means the user cancelled the selection: the selected server is
            // connected again.
            if (string.IsNullOrEmpty(URL))
            {
                lbOpcServers_SelectionChanged(sender, null);
                return;
            }
            //Gibt es den Server schon?
            ConfigFile.OPCSERVER OS = ConfigFile.OPCSERVER.Find(URL);
            // A known URL only selects the existing entry instead of adding a duplicate. If it is
            // selected already, no SelectionChanged follows, so it is connected again here.
            if (OS != null)
            {
                if (lbOpcServers.SelectedItem == OS) lbOpcServers_SelectionChanged(sender, null);
                lbOpcServers.SelectedItem = OS;
                return;
            }

            // Adding and selecting the new server raises SelectionChanged. That handler connects
            // to it and rebuilds the data-point list.
            OS = new ConfigFile.OPCSERVER(URL);
            Config.OpcServers.Add(OS);
            lbOpcServers.SelectedItem = OS;

            AktServer = OS;
            ConfigChanged = true;
        }
 
        private void cbAddServer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {       
            e.CanExecute = true;
        }
        #endregion


        #region RemoveServer
        /// <summary>
        /// Matching points are collected first and removed afterwards, because removing from
        /// Config.DataPoints while enumerating it would break the foreach.
        /// </summary>
        private void DeleteDPsFromOPCServer(ConfigFile.OPCSERVER OS)
        {
            List<ConfigFile.DATAPOINT> liDP = new List<ConfigFile.DATAPOINT>();
            foreach (ConfigFile.DATAPOINT DP in Config.DataPoints)
            {
                if (DP.OpcServer_Id == OS.ID) liDP.Add(DP);
            }
            foreach (ConfigFile.DATAPOINT DP in liDP)
            { Config.DataPoints.Remove(DP); }
            liDP.Clear();
            liDP = null;
        }

        private void cbRemoveServer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ConfigFile.OPCSERVER OS = lbOpcServers.SelectedItem as ConfigFile.OPCSERVER;
            // The command is only enabled with a selected server, so OS is set here. Declining the
            // prompt leaves everything unchanged.
            if (MessageBox.Show(string.Format(Properties.Resources.MsgWarningDeleteOPCServer, OS.URL), Properties.Resources.TitleTextConfirmation, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            //Zuerst die Datenpunkte des Servers löschen
            DeleteDPsFromOPCServer(OS);
            Config.OpcServers.Remove(OS);
            // The tree showed the removed server, so it is cleared.
            tvAvailableDPs.Items.Clear();
            if (Config.OpcServers.Count > 0)
            {
                // The first server in the sorted list is selected and connected. With none left,
                // AktServer becomes null, so no points are listed or can be added.
                lbOpcServers.SelectedIndex = 0;
                lbOpcServers_SelectionChanged(sender, null);
            }
            else
            { AktServer = null; }
            ConfigChanged = true;
        }

        private void cbRemoveServer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Returning before initialization leaves CanExecute at its default of false.
            if (!IsInitialized) return;
            e.CanExecute = lbOpcServers.SelectedItem != null;
        }
        #endregion


        #region Load, New, Save
        private void cbLoad_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Unsaved edits are discarded only after confirmation. The open connection and the
            // tree are kept.
            if (ConfigChanged && MessageBox.Show(Properties.Resources.MsgLoadWithConfigChanged, Properties.Resources.TitleTextConfirmation, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            LoadConfigFile(ConfigFileName, out Config);
        }

        private void cbLoad_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Load is offered only while the configuration file exists.
            e.CanExecute = System.IO.File.Exists(ConfigFileName);
        }

        private void cbNew_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ConfigChanged && MessageBox.Show(Properties.Resources.MsgConfirmNew, Properties.Resources.TitleTextConfirmation, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            Config = ConfigFile.OPCCLIENT_SETTINGS.Create_OpcClientSettings();
            tvAvailableDPs.Items.Clear();
            SetBinding();
            // The flag is cleared after SetBinding, because rebinding cbImportIntervall can raise
            // its SelectionChanged, and that handler sets the flag.
            ConfigChanged = false;
        }

        private void cbNew_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void cbSave_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each save increments Config_Version, for example from 5 to 6, and stamps Config_Date
            // with TimeToTime1980 of the current UTC time. This happens before the write is
            // attempted.
            Config.Config_Version++;
            Config.Config_Date = SWTOOLS.swtools.TimeToTime1980(DateTime.UtcNow);
            SaveConfigFile(ConfigFileName, Config);
        }

        private void cbSave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is enabled only while edits are pending.
            e.CanExecute = ConfigChanged;
        }
        #endregion


        #region AddDP, RemoveDP, ChangeDP
        private void cbAddDP_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem TVI = (TreeViewItem)tvAvailableDPs.SelectedItem;
            ConfigFile.TIMEEVENT_INTERVAL TE = (ConfigFile.TIMEEVENT_INTERVAL)cbIntervall.SelectedItem;
            // Both a tree node and an interval must be selected; the interval becomes the point's
            // TimeEvent_Id.
            if (TVI == null || TE == null) return;

            //ItemId ermitteln
            string ItemId = string.Empty;
            // The item id comes from a leaf element or from a property node. A branch or any other
            // tag adds nothing.
            if (TVI.Tag is DaAddressSpaceElement)
            {
                DaAddressSpaceElement ASE = (DaAddressSpaceElement)TVI.Tag;
                if (!ASE.IsLeaf) return;
                ItemId = ASE.ItemId;
            }
            else if (TVI.Tag is DaProperty)
            {
                ItemId = ((DaProperty)TVI.Tag).ItemId;
            }
            else return;

            //Gibt es den Datenpunkt schon?
            List<ConfigFile.DATAPOINT> liDP = ConfigFile.DATAPOINT.FindAll(ItemId, TE.ID);
            ConfigFile.DATAPOINT DP = null;
            if (liDP.Count == 0)
            {
                DP = new ConfigFile.DATAPOINT()
                {
                    OpcServer_Id = AktServer.ID,
                    OpcItem = ItemId,
                    Unit = tbEinheit.Text.Trim(),
                    TimeEvent_Id = TE.ID,
                    DS_Id = cml_DS_Id,
                    GR_Id = cml_GR_Id
                };
                Config.DataPoints.Add(DP);
                // Copying into AktDataPoint keeps the bound unit and interval controls in step
                // with the new point.
                AktDataPoint.CopyFrom(DP);
            }
            else
            {
                MessageBox.Show(string.Format(Properties.Resources.MsgDPExists2, liDP.First().DS_Id, liDP.First().GR_Id), Properties.Resources.TitleTextErrorMsg, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // For a duplicate, DP is null, so the list selection is cleared. ConfigChanged is set
            // in both cases.
            lbSelectedDPs.SelectedItem = DP;
            lbSelectedDPs.ScrollIntoView(DP);
            ConfigChanged = true;
        }

        /// <summary>
        /// Repeats the checks at the start of cbAddDP_Executed, except that any tag that is not an
        /// address-space element counts as addable here.
        /// </summary>
        private bool AddDP_CanExecute()
        {
            TreeViewItem TVI = (TreeViewItem)tvAvailableDPs.SelectedItem;
            ConfigFile.TIMEEVENT_INTERVAL TE = (ConfigFile.TIMEEVENT_INTERVAL)cbIntervall.SelectedItem;
            if (TVI == null || TE == null) return false;

            if (TVI.Tag is DaAddressSpaceElement)
            {
                if (!((DaAddressSpaceElement)TVI.Tag).IsLeaf) return false;
            }
            return true;
        }

        private void cbAddDP_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = AddDP_CanExecute();
        }

        private void cbRemoveDP_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            List<ConfigFile.DATAPOINT> liDP = new List<ConfigFile.DATAPOINT>();
            // SelectedItems is copied first, because removing points from Config.DataPoints
            // changes the selection while it is being enumerated.
            foreach (ConfigFile.DATAPOINT DP in lbSelectedDPs.SelectedItems) liDP.Add(DP);
            foreach (ConfigFile.DATAPOINT DP in liDP) Config.DataPoints.Remove(DP);
            ConfigChanged = true;
        }

        private void cbRemoveDP_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!IsInitialized) return;
            e.CanExecute = lbSelectedDPs.SelectedItems.Count > 0;
        }

        private void cbChangeDP_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Applies the edit buffer's Unit and TimeEvent_Id to every selected point. Server,
            // item, DS and GR are left untouched.
            List<ConfigFile.DATAPOINT> liDP = new List<ConfigFile.DATAPOINT>();
            foreach (ConfigFile.DATAPOINT DP in lbSelectedDPs.SelectedItems)
            {
                liDP.Add(DP);
                DP.Unit = AktDataPoint.Unit;
                DP.TimeEvent_Id = AktDataPoint.TimeEvent_Id;
            }
            //Neu binden, damit die Sortierung stimmt, danach die Auswahl wiederherstellen
            FillAndBindCbSelectedDPs();
            // Re-adding restores the selection that rebinding cleared. The points still pass the
            // filter because server, DS and GR are unchanged.
            foreach (ConfigFile.DATAPOINT DP in liDP)
            {
                lbSelectedDPs.SelectedItems.Add(DP);
            }
            ConfigChanged = true;
        }

        private void cbChangeDP_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!IsInitialized) return;
            // Enabled only with at least one selected point and a selected interval.
            e.CanExecute = lbSelectedDPs.SelectedItems.Count > 0 && cbIntervall.SelectedItem != null;
        }
        #endregion


        #region Close
        private void bClose_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void bClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
        #endregion


        #region OPC
        /// <summary>
        /// Creates a fresh OutProc and client for each selected server. If Initialize fails,
        /// opcClient stays null, so later CloseOPC calls are skipped.
        /// </summary>
        private void InitOPC(string url)
        {
            outProc = new OutProc();
            int Res = 0;
            try
            {
                outProc.CreateOpcClient();
                opcClient = outProc.OpcClient;
                if (!ResultCode.SUCCEEDED(opcClient.Initialize()))
                {
                    opcClient = null;
                    return;
                }
                // Res starts at 0, so after the OR it holds the result code of InitializeDaObjects
                // for the URL, which is the selected server's ToString.
                Res |= opcClient.InitializeDaObjects(url);
                // Only a connected server is browsed; otherwise its tree stays empty.
                if (ResultCode.SUCCEEDED(Res)) InitOPCTree();
                else tvAvailableDPs.Items.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void CloseOPC()
        {
            // Callers must check that opcClient is not null; every caller in this window does.
            opcClient.Terminate();
            opcClient = null;
        }

        /// <summary>
        /// Fügt einen Eintrag mit Bild und Text in den Baum ein.
        /// </summary>
        private TreeViewItem AddTreeEntry(ItemCollection ParentItems, string Header, object Device, string sImage)
        {
            // Tag holds the address-space element or property, which AddDP and node expansion read
            // back.
            TreeViewItem TVI = new TreeViewItem();
            TVI.Tag = Device;
            TextBlock TB = new TextBlock();
            TB.Text = Header;
            TB.VerticalAlignment = VerticalAlignment.Center;
            StackPanel SP = new StackPanel();
            SP.Orientation = Orientation.Horizontal;
            Image Img = new Image();
            // The image is loaded from the application's Images resource folder by file name.
            Img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/" + sImage));
            SP.Children.Add(Img);
            SP.Children.Add(TB);
            TVI.Header = SP;
            ParentItems.Add(TVI);
            return TVI;
        }

        private void InitOPCTree()
        {
            try
            {
                // Builds two levels: a root node for the session URL, and under it the root's
                // branches, leaves and properties. Deeper levels are filled on expansion.
                m_outProc = outProc;
                m_opcClient = m_outProc.OpcClient;
                m_session = m_opcClient.GetSession();
                m_executionOptions = m_opcClient.GetExecutionOptions();

                //Wurzel
                DaAddressSpaceElement RootElement = new DaAddressSpaceElement(EnumAddressSpaceElementType.BRANCH, string.Empty, string.Empty, string.Empty, IntPtr.Zero, null);
                RootElement.Session = m_session;
                tvAvailableDPs.Items.Clear();
                TreeViewItem TreeRoot = AddTreeEntry(tvAvailableDPs.Items, m_session.Url, RootElement, "OPCServer.png");
                // Only the root subscribes to Expanded, but the event bubbles, so expanding any
                // descendant also reaches treeRoot_Expanded.
                TreeRoot.Expanded += new RoutedEventHandler(treeRoot_Expanded);

                DaAddressSpaceElement[] Elements = null;
                DaAddressSpaceElementBrowseOptions BrowseOptions = new DaAddressSpaceElementBrowseOptions();
                DaAddressSpaceElement RootTag = (DaAddressSpaceElement)TreeRoot.Tag;

                //Zweige
                BrowseOptions.ElementTypeFilter = EnumAddressSpaceElementType.BRANCH;
                if (ResultCode.SUCCEEDED(m_session.Browse(RootTag.ItemId, RootTag.ItemPath, BrowseOptions, out Elements, m_executionOptions)))
                {
                    if (Elements != null)
                    {
                        for (int i = 0; i < Elements.Length; i++)
                        { AddTreeEntry(TreeRoot.Items, Elements[i].Name, Elements[i], "OPCDevice.png"); }
                    }
                }

                //Blätter
                Elements = null;
                BrowseOptions.ElementTypeFilter = EnumAddressSpaceElementType.LEAF;
                if (ResultCode.SUCCEEDED(m_session.Browse(RootTag.ItemId, RootTag.ItemPath, BrowseOptions, out Elements, m_executionOptions)))
                {
                    if (Elements != null)
                    {
                        for (int i = 0; i < Elements.Length; i++)
                        { AddTreeEntry(TreeRoot.Items, Elements[i].Name, Elements[i], "OPCDatapoint.png"); }
                    }
                }

                //Eigenschaften
                DaProperty[] Properties = null;
                m_propertyGetOptions.WhatPropertyData = EnumPropertyData.ALL;
                if (ResultCode.SUCCEEDED(RootElement.GetDaProperties(m_propertyGetOptions, out Properties, m_executionOptions)))
                {
                    if (Properties != null)
                    {
                        for (int i = 0; i < Properties.Length; i++)
                        {
                            // Only properties with an Id of 100 or more are listed.
                            if (Properties[i].Id >= 100) AddTreeEntry(TreeRoot.Items, Properties[i].Name, Properties[i], "OPCProperty.png");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void lbOpcServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (opcClient != null) CloseOPC();
            // Command handlers also call this with null arguments; e is not read.
            AktServer = lbOpcServers.SelectedItem as ConfigFile.OPCSERVER;
            // With nothing selected AktServer is left null, no connection is made and the tree of
            // the closed connection is cleared.
            if (lbOpcServers.SelectedItem == null)
            {
                tvAvailableDPs.Items.Clear();
                return;
            }
            // The server entry's ToString supplies the URL to connect to.
            InitOPC(lbOpcServers.SelectedItem.ToString());
            // Rebuilt so that the filter runs again against the new AktServer.
            FillAndBindCbSelectedDPs();
        }

        /// <summary>
        /// Lädt beim Aufklappen eines Knotens die nächste Ebene der Unterknoten.
        /// </summary>
        private void treeRoot_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Fills one level ahead: each child of the expanded node gets its own children
                // browsed and added, so they show content once the user expands them.
                tvAvailableDPs.Cursor = Cursors.Wait;
                // e.Source is the node actually expanded, which can be any descendant of the root
                // because Expanded bubbles.
                foreach (TreeViewItem TVI in ((TreeViewItem)e.Source).Items)
                {
                    m_propertyGetOptions.WhatPropertyData = EnumPropertyData.ALL;
                    DaAddressSpaceElement[] Elements = null;
                    // Children are cleared before refilling, so expanding the same node again does
                    // not duplicate entries.
                    TVI.Items.Clear();
                    if (TVI.Tag is DaAddressSpaceElement)
                    {
                        DaAddressSpaceElement Element = TVI.Tag as DaAddressSpaceElement;
                        DaAddressSpaceElementBrowseOptions BrowseOptions = new DaAddressSpaceElementBrowseOptions();

                        //Zweige
                        if (m_session.isConnected())
                        {
                            BrowseOptions.ElementTypeFilter = EnumAddressSpaceElementType.BRANCH;
                            if (ResultCode.SUCCEEDED(m_session.Browse(Element.ItemId, Element.ItemPath, BrowseOptions, out Elements, m_executionOptions)))
                            {
                                if (Elements != null)
                                {
                                    for (int i = 0; i < Elements.Length; i++)
                                    { AddTreeEntry(TVI.Items, Elements[i].Name, Elements[i], "OPCDevice.png"); }
                                }
                            }
                        }

                        //Blätter
                        Elements = null;
                        if (m_session.isConnected())
                        {
                            BrowseOptions.ElementTypeFilter = EnumAddressSpaceElementType.LEAF;
                            if (ResultCode.SUCCEEDED(m_session.Browse(Element.ItemId, Element.ItemPath, BrowseOptions, out Elements, m_executionOptions)))
                            {
                                if (Elements != null)
                                {
                                    for (int i = 0; i < Elements.Length; i++)
                                    { AddTreeEntry(TVI.Items, Elements[i].Name, Elements[i], "OPCDatapoint.png"); }
                                }
                            }
                        }

                        //Eigenschaften
                        DaProperty[] Properties = null;
                        if (m_session.isConnected())
                        {
                            Element.GetDaProperties(m_propertyGetOptions, out Properties, m_executionOptions);
                        }
                    }
                    // Each refilled child is left collapsed.
                    TVI.IsExpanded = false;
                }
                tvAvailableDPs.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                tvAvailableDPs.Cursor = Cursors.Arrow;
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion


        #region Fensterereignisse
        private void Window_Closed(object sender, EventArgs e)
        {
            // Ends any open connection when the window is gone.
            if (opcClient != null) CloseOPC();
        }

        /// <summary>
        /// Wartet maximal 20 Sekunden, bis der Client-Dienst vollständig gestartet ist.
        /// </summary>
        /// <returns>true: Dienst gestartet, false: Zeitüberschreitung</returns>
        private bool WaitUntilClientServiceStartComplete()
        {
            // Polls ReadInfo every two seconds on the UI thread until it returns non-empty info or
            // 20 s pass. If info arrives after 5 s, reads happen at about 0, 2, 4 and 6 s, and the
            // loop ends after the sleep that follows the 6 s read. On timeout, the last read is
            // just past 20 s, plus one more sleep.
            Cursor = Cursors.Wait;
            ShowStatusText(Properties.Resources.StatTxtWaitUntilServiceStartComplete, 20000, AnzeigeMode.NEUTRAL);
            FRAKONET_WPF_Tools.WpfApplication.DoEvents();
            string Info;
            bool Timeout;
            Stopwatch SW = Stopwatch.StartNew();
            do
            {
                MireTo.FOpcTools.ReadInfo(out Info);
                Timeout = SW.ElapsedMilliseconds > 20000;
                System.Threading.Thread.Sleep(2000);
            } while (Info == string.Empty && !Timeout);
            // Replaces the wait message; the timer blanks the line one second later.
            ShowStatusText(string.Empty, 1000, AnzeigeMode.NEUTRAL);
            Cursor = Cursors.Arrow;
            return !Timeout;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (ConfigChanged)
            {
                // Cancel, None and OK keep the window open. No closes and drops the edits.
                switch (MessageBox.Show(Properties.Resources.MsgConfigchangedWhenClose, Properties.Resources.TitleTextConfirmation, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel))
                {
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                    case MessageBoxResult.No:
                        e.Cancel = false;
                        break;
                    case MessageBoxResult.None:
                        e.Cancel = true;
                        break;
                    case MessageBoxResult.OK:
                        e.Cancel = true;
                        break;
                    case MessageBoxResult.Yes:
                        // Saved as by the Save command, with a new version, so that the client restarts.
                        // If the save failed (SaveConfigFile has shown the error) the window stays open.
                        cbSave_Executed(sender, null);
                        e.Cancel = ConfigChanged;
                        break;
                }
            }
            // The service wait runs on every close attempt, including one that was just cancelled.
            WaitUntilClientServiceStartComplete();
        }

        private void lbSelectedDPs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection leaves the buffer as it was, so a later add uses its last unit
            // and interval.
            if (lbSelectedDPs.SelectedItem == null) return;
            ConfigFile.DATAPOINT DP = lbSelectedDPs.SelectedItem as ConfigFile.DATAPOINT;
            // With several points selected, SelectedItem is the first, and only its values fill
            // the unit and interval controls.
            AktDataPoint.CopyFrom(DP);
        }

        private void tvAvailableDPs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click adds the selected tree node under the same conditions as the AddDP
            // command.
            if (AddDP_CanExecute()) cbAddDP_Executed(sender, null);
        }

        private void cbImportIntervall_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The import interval is bound directly to Config.BasicSettings, so any change to its
            // selection counts as an unsaved edit.
            ConfigChanged = true;
        }
        #endregion
    }
}
