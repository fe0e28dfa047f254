/*
 * Implements a WPF chart control. Axes, curves, marker lines and a header are drawn in OnRender,
 * and Path children are laid over them for the cursor line, the help lines and the zoom rectangle.
 * Any X range change, whether from drag-zoom, the arrow buttons, the range menus or the
 * auto-update timer, reaches XAxis_OnXRangeChanged. That handler asks the host for missing curve
 * data and starts a 100 ms poll that redraws once no curve waits for data. Drag zooms, the today
 * range and min/max jumps first push the current X and Y ranges, so RestoreLastZoomRange can step
 * back. The cursor and min/max windows are created on Loaded and only hidden until Unloaded, and
 * printing renders a second Diagram that borrows this chart's axes and curves.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Threading;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Printing;
using System.Windows.Media.Imaging;
using Diagramm.Properties;
using Microsoft.Win32;

namespace Diagramm
{    
    /// <summary>
    /// The Grid's children hold the two arrow buttons and the overlay Paths. The chart itself is
    /// drawn in OnRender, so the children always appear above the axes and curves.
    /// </summary>
    public class Diagram : Grid, INotifyPropertyChanged
    {
        #region private Fields
        /// <summary>
        /// Plot margins in pixels. They stay 0 until the first OnRender calls Init, and OnRender
        /// then recomputes the bottom one on every render.
        /// </summary>
        private double diagramLeft;
        private double diagramTop;
        private double diagramRight;
        private double diagramBottom;
        /// <summary>
        /// Size of the plot area: the control size minus the margins. The margin setters,
        /// Diagram_SizeChanged and OnRender keep it up to date.
        /// </summary>
        private double diagramWidth;
        private double diagramHeight;
        /// <summary>
        /// One-shot timer: its Tick handler stops it and then calls Redraw once.
        /// </summary>
        private DispatcherTimer RedrawTimer;
        private XAxis xAxis;
        /// <summary>
        /// Current Y axis. It is used for the zoom rectangle, for clamping mouse points, for the
        /// height of the cursor line and for the header position.
        /// </summary>
        private YAxis aktYAxis;
        /// <summary>
        /// Mouse-down position in control pixels. It is the fixed corner of the zoom rectangle and
        /// the reference point for the cursor's time delta.
        /// </summary>
        private Point P1;
        /// <summary>
        /// Latest mouse position, clamped into the plot by BegrenzePunktAufDiagramm before use.
        /// </summary>
        private Point P2;
        /// <summary>
        /// Nearest curve points captured at mouse-down in cursor mode. ShowCursorValues subtracts
        /// their values to fill the delta column.
        /// </summary>
        private List<CurvePoint> CPsAtFirstClick;
        internal Legende legende;
        /// <summary>
        /// Tool windows created in Diagram_Loaded. Their Closing handlers cancel the close and only
        /// leave the mode, so the same instances are reused until Diagram_Unloaded.
        /// </summary>
        private CursorAnzeigeWindow CW;
        private MinMaxWindow MW;
        /// <summary>
        /// Owner window for the cursor and min/max windows. The owner is assigned in each window's
        /// Loaded handler.
        /// </summary>
        private Window Win;
        /// <summary>
        /// Drives AutoDate: on each tick the X range keeps its width and moves to end at the
        /// current time.
        /// </summary>
        private DispatcherTimer AutoUpdateTimer;
        /// <summary>
        /// Polls every 100 ms after an X range change until no curve is in WaitForData.
        /// </summary>
        private DispatcherTimer CheckCurveTimer;

        /// <summary>
        /// Makes OnRender call Init once, on the first render only.
        /// </summary>
        private bool FirstCall = true;
        /// <summary>
        /// The constructor overwrites this from the settings, clamped to 200..50000, and
        /// Diagram_Unloaded writes it back.
        /// </summary>
        private int maxCurvePoints = 10000;
        private bool autoDate = false;
        /// <summary>
        /// Used as the first interval when AutoDate is switched on. ActualizeXRange then replaces
        /// it with an interval derived from the range width.
        /// </summary>
        private TimeSpan updateIntervall = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Row collection of the cursor window. It is passed to CursorAnzeigeWindow, so
        /// ShowCursorValues clears and refills it rather than replacing it.
        /// </summary>
        private ObservableCollection<CursorValue> CVs = new ObservableCollection<CursorValue>();
        /// <summary>
        /// Entry collection of the min/max window, handed to MinMaxWindow. UpdateMinMaxEntries
        /// clears and refills it.
        /// </summary>
        private ObservableCollection<MinMaxEntry> MEs = new ObservableCollection<MinMaxEntry>();
        /// <summary>
        /// Overlay Paths reused on every cursor update. Adding a Path that is already a Grid child
        /// throws, so each show path removes them before adding them again.
        /// </summary>
        private Path CursorlineX = new Path();
        private Path CursorlineRange = new Path();
        private Path CursorText = new Path();
        private Path CursorRangeText = new Path();
        /// <summary>
        /// One dashed horizontal Path per visible curve, from the curve point to that curve's Y
        /// axis. InitCursorLine rebuilds the list.
        /// </summary>
        private List<Path> HelpLines = new List<Path>();
        /// <summary>
        /// Semi-transparent zoom selection rectangle. It is shown while dragging and removed on
        /// release.
        /// </summary>
        private Path Auswahlrechteck = new Path();
        private string header = string.Empty;
        private double headerTextSize = 16;
        private bool buttonsVisible = true;
        private bool supressXAxis = false;
        private bool allowZooming = true;
        /// <summary>
        /// Chooses how the arrow buttons move the X range; SetNewBereich reads it.
        /// </summary>
        private XAxisShiftState xAxisShiftState = Diagramm.XAxisShiftState.GanzerBereich;
        private System.Windows.Controls.Button bBack = new System.Windows.Controls.Button();
        private System.Windows.Controls.Button bForward = new System.Windows.Controls.Button();
        /// <summary>
        /// Shared context menu of both arrow buttons. Its items choose the shift mode and are
        /// checked like radio buttons.
        /// </summary>
        private System.Windows.Controls.ContextMenu cmBereich = new System.Windows.Controls.ContextMenu();
        private System.Windows.Controls.MenuItem miHalberBereich = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miGanzerBereich = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miEineStunde = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miHalberTag = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miGanzerTagGleicheZeit = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miGanzerTag = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miEineWoche = new System.Windows.Controls.MenuItem();
        /// <summary>
        /// Context menu of the chart area. It is assigned as this control's ContextMenu in the
        /// constructor.
        /// </summary>
        private System.Windows.Controls.ContextMenu cmDiagramm = new System.Windows.Controls.ContextMenu();
        private System.Windows.Controls.MenuItem miDiagZurück = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miDiagCursor = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miDiagPrint = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miDiagRangeToday = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miDiagAutoDate = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miDiagAutoSizeY = new System.Windows.Controls.MenuItem();
        private System.Windows.Controls.MenuItem miDiagMinMaxAnzeigen = new System.Windows.Controls.MenuItem();
        /// <summary>
        /// Fixed at each zoom start. It is true when every Y axis autosizes, and then the drag
        /// zooms only X.
        /// </summary>
        private bool CompleteAutosized = true;
        /// <summary>
        /// True only between a mouse-down inside the plot with zooming allowed and the following
        /// mouse-up.
        /// </summary>
        private bool Zooming = false;
        /// <summary>
        /// CursorAktiv is the mode itself. CursorMoving is true only while the left button is held
        /// after a press inside the plot in that mode.
        /// </summary>
        private bool CursorAktiv = false;
        private bool CursorMoving = false;
        private bool MinMaxAktiv = false;
        /// <summary>
        /// Markers currently shown. ShowMinMaxMarker keeps at most the min and max pair of one
        /// entry here.
        /// </summary>
        private List<MinMaxMarker> MarkersMinMax = new List<MinMaxMarker>();
        /// <summary>
        /// One-shot flag. While it is set, the next MinMaxEntrySelected with a valid index clears
        /// it instead of drawing markers.
        /// </summary>
        private bool No_MW_MinMaxEntrySelectedEvent = false;

        /// <summary>
        /// Lets Redraw post InvalidateVisual to the dispatcher when it is called off the UI thread.
        /// </summary>
        private delegate void InvalidateVisualDelegate();
        #endregion

        #region public Properties

        /// <summary>
        /// The setter only stores the mode; the check marks in cmBereich are set by the click
        /// handlers, so setting it from code leaves the old item checked.
        /// </summary>
        public XAxisShiftState XAxisShiftState
        {
            get { return xAxisShiftState; }
            set
            {
                xAxisShiftState = value;
            }
        }

        public Legende Legende
        {
            get
            { return legende; }
            set
            {
                legende = value;
            }
        }
        public double HeaderTextSize
        {
            get
            { return headerTextSize; }
            set
            {
                headerTextSize = value;
            }
        }
        public string Header
        {
            get
            { return header; }
            set
            {
                header = value;
            }
        }
        /// <summary>
        /// Uses Hidden, so the buttons keep their layout space, whereas SupressXAxis collapses
        /// them.
        /// </summary>
        public bool ButtonsVisible
        {
            get
            { return buttonsVisible; }
            set
            {
                buttonsVisible = value;
                bBack.Visibility = buttonsVisible ? Visibility.Visible : Visibility.Hidden;
                bForward.Visibility = buttonsVisible ? Visibility.Visible : Visibility.Hidden;

            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden legend frees its space.
        /// </summary>
        public bool LegendeVisible
        {
            get 
            { 
                return this.Legende.Visibility == System.Windows.Visibility.Visible; 
            }
            set
            {
                this.Legende.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public bool MenuItem_AutoSizeY_Visible
        {
            get
            { 
                return miDiagAutoSizeY.Visibility == System.Windows.Visibility.Visible; 
            }
            set
            {
                miDiagAutoSizeY.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public bool MenuItem_AutoDate_Visible
        {
            get
            {
                return miDiagAutoDate.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                miDiagAutoDate.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public bool MenuItem_Zurück_Visible
        {
            get 
            { 
                return miDiagZurück.Visibility == System.Windows.Visibility.Visible; 
            }
            set
            {
                miDiagZurück.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public bool MenuItem_Print_Visible
        {
            get
            {
                return miDiagPrint.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                miDiagPrint.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public bool MenuItem_RangeToday_Visible
        {
            get
            {
                return miDiagRangeToday.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                miDiagRangeToday.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public bool MenuVisible
        {
            get
            { 
                return cmDiagramm.Visibility == System.Windows.Visibility.Visible ? true : false; 
            }
            set
            {
                cmDiagramm.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }
        public bool AllowZooming
        {
            get { return allowZooming; }
            set
            {
                allowZooming = value;
            }
        }
        public bool SupressXAxis
        {
            get
            { return supressXAxis; }
            set
            {
                supressXAxis = value;
                // With the X axis suppressed, the arrow buttons collapse, OnRender draws no X axis
                // and the bottom margin shrinks to 10 px.
                bBack.Visibility = (SupressXAxis || !ButtonsVisible) ? Visibility.Collapsed : Visibility.Visible;
                bForward.Visibility = (SupressXAxis || !ButtonsVisible) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Shows the auto-date and today menu items only for a DateTime axis. The constructor
        /// writes the field directly, so this runs only on later assignments such as CloneForPrint.
        /// </summary>
        public XAxis XAxis
        {
            get
            { return xAxis; }
            set
            {
                xAxis = value;
                if (xAxis.AxisType != XAxisType.DateTime)
                {
                    MenuItemDiagAutoDateVisible = false;
                    MenuItemDiagRangeTodayVisibile = false;
                }
                else
                {
                    MenuItemDiagAutoDateVisible = true;
                    MenuItemDiagRangeTodayVisibile = true;
                }
            }
        }
        /// <summary>
        /// Falls back to the first Y axis when none is set. It returns null only if YAxisList is
        /// empty.
        /// </summary>
        public YAxis AktYAxis
        {
            get
            {
                if (aktYAxis == null && YAxisList.Count > 0) aktYAxis = YAxisList[0];
                return aktYAxis;
            }
            set
            { aktYAxis = value; }
        }
        public Brush DiagrammBackground
        {
            get { return this.Background; }
            set { this.Background = value; }
        }
        /// <summary>
        /// The only property that raises PropertyChanged.
        /// </summary>
        public int MaxCurvePoints
        {
            get { return maxCurvePoints; }
            set
            {
                maxCurvePoints = value;                
                Changed("MaxCurvePoints");
            }
        }
        /// <summary>
        /// Switching on sets the interval, moves the range to now at once and starts the timer;
        /// ActualizeXRange then replaces the interval. Switching off only stops the timer, and
        /// Diagram_Unloaded switches it off.
        /// </summary>
        public bool AutoDate
        {
            get { return autoDate; }
            set
            { 
                autoDate = value;
                this.miDiagAutoDate.IsChecked = AutoDate;
                if (AutoDate)
                {
                    AutoUpdateTimer.Interval = UpdateIntervall;
                    ActualizeXRange();
                    AutoUpdateTimer.Start();
                }
                else
                {
                    AutoUpdateTimer.Stop();
                }
            }
        }
        public TimeSpan UpdateIntervall
        {
            get { return updateIntervall; }
            set
            { updateIntervall = value; }
        }
        public bool ButtonContextMenuVisible
        {
            get
            {
                return cmBereich.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value) cmBereich.Visibility = System.Windows.Visibility.Visible;
                else cmBereich.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        public bool MenuItemDiagAutoDateVisible
        {
            get
            {
                return miDiagAutoDate.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value) miDiagAutoDate.Visibility = System.Windows.Visibility.Visible;
                else miDiagAutoDate.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        public bool MenuItemDiagRangeTodayVisibile
        {
            get
            {
                return miDiagRangeToday.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value) miDiagRangeToday.Visibility = System.Windows.Visibility.Visible;
                else miDiagRangeToday.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        public bool MenuItem_MinMaxAnzeigen_Visible
        {
            get
            {
                return miDiagMinMaxAnzeigen.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                miDiagMinMaxAnzeigen.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Switching on needs CW and Win, which Diagram_Loaded sets, and places the cursor window
        /// at the owner's top-left corner. Switching off removes all cursor overlays, hides the
        /// window and raises OnCursorLineRemoved. Every X range change switches it off.
        /// </summary>
        public bool CursorModeActive
        {
            get
            {
                return CursorAktiv;
            }
            set
            {
                this.CursorAktiv = value;
                this.miDiagCursor.IsChecked = value;
                // Cross is always set first; the off branch replaces it with Arrow.
                this.Cursor = System.Windows.Input.Cursors.Cross;
                if (CursorAktiv)
                {
                    CW.Show();
                    CW.Left = Win.Left;
                    CW.Top = Win.Top;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    HideCursorLine();
                    HideCursorLineRange();
                    if (CW != null) CW.Hide();
                    if (OnCursorLineRemoved != null) OnCursorLineRemoved(this);
                    if (CW != null) CW.Hide();
                }
            }
        }

        /// <summary>
        /// Switching on refills the entries and shows the window with no row selected. Switching
        /// off removes the markers and hides the window. Switching on needs MW from Diagram_Loaded.
        /// </summary>
        public bool MinMaxModeAktiv
        {
            get { return MinMaxAktiv; }
            set
            {
                MinMaxAktiv = value;
                miDiagMinMaxAnzeigen.IsChecked = value;
                if (MinMaxAktiv)
                {
                    UpdateMinMaxEntries();
                    No_MW_MinMaxEntrySelectedEvent = false;
                    MW.SelectedMinMaxIndex = -1;
                    MW.Show();
                }
                else
                {
                    RemoveMinMaxMarkers();
                    if (MW != null) MW.Hide();
                }
            }
        }
        /// <summary>
        /// When false, ShowCursorLine adds neither the time label nor the delta label; the
        /// constructor sets it to true.
        /// </summary>
        public bool TimeAtCursorVisible { get; set; }
       
        /// <summary>
        /// Switches the time-only shift items together with the today and auto-date items. The
        /// half-range and whole-range items always stay visible.
        /// </summary>
        public bool MenuItemsForTimeAxisVisible
        {
            get { return miEineStunde.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                if (value)
                {
                    miEineStunde.Visibility = System.Windows.Visibility.Visible;
                    miHalberTag.Visibility = System.Windows.Visibility.Visible;
                    miGanzerTagGleicheZeit.Visibility = System.Windows.Visibility.Visible;
                    miGanzerTag.Visibility = System.Windows.Visibility.Visible;
                    miEineWoche.Visibility = System.Windows.Visibility.Visible;
                    miDiagRangeToday.Visibility = System.Windows.Visibility.Visible;
                    miDiagAutoDate.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    miEineStunde.Visibility = System.Windows.Visibility.Collapsed;
                    miHalberTag.Visibility = System.Windows.Visibility.Collapsed;
                    miGanzerTagGleicheZeit.Visibility = System.Windows.Visibility.Collapsed;
                    miGanzerTag.Visibility = System.Windows.Visibility.Collapsed;
                    miEineWoche.Visibility = System.Windows.Visibility.Collapsed;
                    miDiagRangeToday.Visibility = System.Windows.Visibility.Collapsed;
                    miDiagAutoDate.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Static, so it is shared by every Diagram, print clones included. It holds the last X
        /// that was passed to OnCursorLineMoved.
        /// </summary>
        private static double olduX = 0.0;
        /// <summary>
        /// Y-Achsen des Diagram
        /// </summary>
        public List<YAxis> YAxisList { get; set; }

        /// <summary>
        /// Kurven des Diagram
        /// </summary>
        public List<Curve> Curves { get; set; }

        /// <summary>
        /// Drawn after the curves in OnRender. CloneForPrint hands the same objects to the clone.
        /// </summary>
        public List<MarkerLine> MarkerLines { get; set; }

        /// <summary>
        /// Palette of 21 colors, cycled by GetNextCurveColor.
        /// </summary>
        public Color[] CurveColors = { Colors.Black, Colors.Red, Colors.Blue, Colors.Green, Colors.Magenta,
                                         Colors.DodgerBlue, Colors.MediumSeaGreen, Colors.Olive, Colors.Orange, Colors.Tomato,
                                         Colors.Purple, Colors.DarkBlue, Colors.DarkCyan, Colors.HotPink, Colors.Maroon,
                                         Colors.Peru, Colors.YellowGreen, Colors.Cyan, Colors.DarkGoldenrod, Colors.Brown, Colors.Plum
                                     };
        /// <summary>
        /// Index of the last color handed out. It starts at 0, so the first GetNextCurveColor call
        /// returns index 1.
        /// </summary>
        ushort AktColorPos = 0;

        #region Diagram-Events
        /// <summary>
        /// Raised from XAxis_OnXRangeChanged with the curve by ref and the missing X interval. The
        /// _DateTime variant gets the same interval converted by Time1980µsToTime.
        /// </summary>
        public event NewCurveDataRequiredEventHandler OnNewCurveDataRequired;
        public event NewCurveDataRequiredEventHandler_DateTime OnNewCurveDataRequired_DateTime;
        /// <summary>
        /// Raised from ShowCursorLine, only when the cursor's user X differs from olduX.
        /// </summary>
        public event CursorLineMoveEventHandler OnCursorLineMoved;
        /// <summary>
        /// Called last in OnRender with the same DrawingContext, so whatever the handler draws lies
        /// above the chart.
        /// </summary>
        public event RedrawEventHandler OnRedraw;
        public event CursorLineRemovedEventHandler OnCursorLineRemoved; 
        public event ShowCursorValue OnShowCursorValue;
        /// <summary>
        /// A handler that returns true takes over that tick: ActualizeXRange is skipped, but the
        /// timer keeps running.
        /// </summary>
        public event AutoUpdateStarted OnAutoUpdateStarted;
        #endregion

        #endregion

        #region public Functions

        public Diagram()
        {
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            // Two range-changed handlers end up on this axis: this one adjusts the auto-update
            // interval, and the one added later in the constructor requests curve data.
            this.xAxis = new XAxis(this, XAxisType.DateTime);
            this.xAxis.OnXAxisTypeChanged += new XAxisTypeChangedEventHandler(xAxis_OnXAxisTypeChanged);
            this.xAxis.OnXRangeChanged += new RangeChangedEventHandler(xAxis_OnXRangeChanged);

            // After construction at least one Y axis exists, and it is the current one.
            YAxisList = new List<YAxis>();
            YAxis yA = new YAxis(this, YAxisType.Curve);
            yA.OnYAxisTypeChanged += new YAxisTypeChangedEventHandler(YA_OnYAxisTypeChanged);
            YAxisList.Add(yA);
            aktYAxis = YAxisList[0];

            this.Background = Brushes.Wheat;
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(Diagram_MouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Diagram_PreviewMouseLeftButtonUp);
            this.MouseMove += new System.Windows.Input.MouseEventHandler(Diagram_MouseMove);

            this.SizeChanged += new SizeChangedEventHandler(Diagram_SizeChanged);

            // Default view: the last 24 hours on X and -10..10 on the left Y axis.
            this.XAxis.SetXRangeTime(DateTime.Now.AddDays(-1), DateTime.Now);
            AktYAxis.Min = -10;
            AktYAxis.Max = 10;
            AktYAxis.AxisPos = YAxisPos.Left;

            Curves = new List<Curve>();
            MarkerLines = new List<MarkerLine>();

            System.Windows.Controls.Image bBackImage = new System.Windows.Controls.Image();
            bBackImage.Stretch = System.Windows.Media.Stretch.Uniform;
            bBackImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            bBackImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            bBackImage.Source = LoadBitmap(Diagramm.Properties.Resources.arrow_left_green);
            bBack.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            bBack.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            bBack.Width = 30;
            bBack.Height = 30;
            bBack.Margin = new Thickness(2);
            bBack.Content = bBackImage;
            bBack.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(bBack_PreviewMouseLeftButtonUp);
            bBack.ToolTip = Diagramm_Res.bBack_Forward_Tooltip;
            this.Children.Add(bBack);

            System.Windows.Controls.Image bForwardImage = new System.Windows.Controls.Image();
            bForwardImage.Stretch = System.Windows.Media.Stretch.Uniform;
            bForwardImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            bForwardImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            bForwardImage.Source = LoadBitmap(Diagramm.Properties.Resources.arrow_right_green);
            bForward.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            bForward.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            bForward.Width = 30;
            bForward.Height = 30;
            bForward.Margin = new Thickness(2);
            bForward.Content = bForwardImage;
            bForward.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(bForward_PreviewMouseLeftButtonUp);
            bForward.ToolTip = Diagramm_Res.bBack_Forward_Tooltip;
            this.Children.Add(bForward);

            // The legend must exist before the first render, because OnRender reads its height for
            // the bottom margin.
            legende = new Legende(this);
            InitDiagContextMenu();
            this.ContextMenu = cmDiagramm;
            InitBereichContextMenü();

            // Created stopped; only the AutoDate setter starts it.
            AutoUpdateTimer = new DispatcherTimer();
            AutoUpdateTimer.Interval = this.UpdateIntervall;
            AutoUpdateTimer.Tick += new EventHandler(AutoUpdateTimer_Tick);

            CheckCurveTimer = new DispatcherTimer();
            CheckCurveTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            CheckCurveTimer.Tick += new EventHandler(CheckCurveTimer_Tick);
            
            // Loaded creates the tool windows and finds the owner; Unloaded closes them and saves
            // the settings.
            this.Loaded += new RoutedEventHandler(Diagram_Loaded);
            this.Unloaded += new RoutedEventHandler(Diagram_Unloaded);
            this.XAxis.OnXRangeChanged +=new RangeChangedEventHandler(XAxis_OnXRangeChanged);
            TimeAtCursorVisible = true;
            RedrawTimer = new DispatcherTimer();
            RedrawTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            RedrawTimer.Tick += new EventHandler(RedrawTimer_Tick);

            // This assignment also raises PropertyChanged. For example, a stored 100 becomes 200
            // and a stored 80000 becomes 50000.
            this.MaxCurvePoints = Properties.Settings.Default.MaxCurvePoints;
            if (this.MaxCurvePoints < 200) this.MaxCurvePoints = 200;
            if (this.MaxCurvePoints > 50000) this.MaxCurvePoints = 50000;
        }

        /// <summary>
        /// Stops first, so each Start yields exactly one Redraw.
        /// </summary>
        void RedrawTimer_Tick(object sender, EventArgs e)
        {
            RedrawTimer.Stop();
            Redraw();
        }

        void AutoUpdateTimer_Tick(object sender, EventArgs e)
        {
            // With no handler, or a handler that returns false, the range moves to now.
            if (OnAutoUpdateStarted!= null && OnAutoUpdateStarted()) return;
            ActualizeXRange();
        }

        /// <summary>
        /// Returns while any curve is still waiting, so the timer ticks again after 100 ms. Once
        /// none waits, it redraws and stops. With no curves at all it redraws and stops on the
        /// first tick.
        /// </summary>
        void CheckCurveTimer_Tick(object sender, EventArgs e)
        {
            foreach (Curve C in Curves)
            {
                if (C.DataAcessState == DataAcessState.WaitForData) return;
            }
            Redraw();
            CheckCurveTimer.Stop();
        }

        private void Diagram_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the auto-update timer through the property.
            AutoDate = false;

            // Persists the current limit, which the next constructor reads back and clamps.
            Properties.Settings.Default.MaxCurvePoints = this.MaxCurvePoints;
            Properties.Settings.Default.Save();

            // The handlers are removed first because CW_Closing would cancel the close and only
            // hide the window.
            if (CW != null)
            {
                CW.Closing -= new CancelEventHandler(CW_Closing);
                CW.Loaded -= new RoutedEventHandler(CW_Loaded);
                CW.Close();
            }

            // Same for MW: without its Closing handler, Close really closes the window.
            MW.Loaded -= new RoutedEventHandler(MW_Loaded);
            MW.Closing -= new CancelEventHandler(MW_Closing);
            MW.ShowMinMax -= new ShowMinMaxEventHandler(MW_ShowMinMax);
            MW.MinMaxEntrySelected -= new MinMaxEntrySelectedEventHandler(MW_MinMaxEntrySelected);
            MW.Close();
        }

        void Diagram_Loaded(object sender, RoutedEventArgs e)
        {
            Win = FRAKONET_WPF_Tools.FWTools.FindWindow(this);
            if (Win == null) Win = Application.Current.MainWindow; //bei Print gibt es kein Owner
            // Both windows receive the row collections this control keeps refilling. Their Owner
            // is set only in their Loaded handlers.
            CW = new CursorAnzeigeWindow(CVs);
            CW.Closing += new CancelEventHandler(CW_Closing);
            CW.Loaded += new RoutedEventHandler(CW_Loaded);            
            CW.ShowInTaskbar = false;
            
            MW = new MinMaxWindow(this, MEs);
            MW.ShowInTaskbar = false;
            MW.Loaded += new RoutedEventHandler(MW_Loaded);
            MW.Closing += new CancelEventHandler(MW_Closing);
            MW.ShowMinMax += new ShowMinMaxEventHandler(MW_ShowMinMax);
            MW.MinMaxEntrySelected += new MinMaxEntrySelectedEventHandler(MW_MinMaxEntrySelected);

            if (Win != null)
            {
                MW.Left = Win.Left;
                MW.Top = Win.Top;
            }
        }

        #region MinMaxMarker

        private void AddMinMaxMarkers(MinMaxMarker M)
        {
            MarkersMinMax.Add(M);
            M.Show();
        }

        /// <summary>
        /// Also resets the min/max window selection to -1, so no row stays selected while no marker
        /// is shown.
        /// </summary>
        internal void RemoveMinMaxMarkers()
        {
            foreach (MinMaxMarker M in MarkersMinMax)
            {
                M.Hide();
            }
            MarkersMinMax.Clear();
            if (MW != null) MW.SelectedMinMaxIndex = -1;
        }

        void MW_MinMaxEntrySelected(MinMaxEntry ME)
        {
            // A cleared selection (-1) draws nothing and leaves the flag untouched.
            if (MW.SelectedMinMaxIndex < 0)
            {
                return;
            }
            // Consumes the one-shot suppression that UpdateMinMaxEntries sets while it restores
            // the selected row.
            if (No_MW_MinMaxEntrySelectedEvent)
            {
                No_MW_MinMaxEntrySelectedEvent = false;
            }
            else
                ShowMinMaxMarker(ME);
        }

        /// <summary>
        /// Both markers use the curve's color with dash-dot pens and labels built from the min or
        /// max value and unit. The old markers are removed only after the new ones are built, and
        /// that removal also resets the window selection.
        /// </summary>
        void ShowMinMaxMarker(MinMaxEntry ME)
        {
            string MinText = String.Format(Properties.Resources.MarkerTextMin, ME.WertMin, ME.WertEinheit);
            string MaxText = String.Format(Properties.Resources.MarkerTextMax, ME.WertMax, ME.WertEinheit);
            Pen PenMin = new Pen(new SolidColorBrush(ME.Curve.Color), 1);
            PenMin.DashStyle = DashStyles.DashDot;
            Pen PenMax = new Pen(new SolidColorBrush(ME.Curve.Color), 1);
            PenMax.DashStyle = DashStyles.DashDot;
            MinMaxMarker Min = new MinMaxMarker(this, ME.ZeitMin, PenMin, MinText);
            MinMaxMarker Max = new MinMaxMarker(this, ME.ZeitMax, PenMax, MaxText);
            RemoveMinMaxMarkers();
            AddMinMaxMarkers(Min);
            AddMinMaxMarkers(Max);
        }

        void MW_ShowMinMax(object Sender, MinMaxEntry ME)
        {
            // Stored first, so Back returns to the view before the jump.
            StoreZoomRange();
            // Saved because the range change below runs XAxis_OnXRangeChanged, which resets the
            // selection to -1.
            int SelectedMinMaxIndex = MW.SelectedMinMaxIndex;            
            System.Windows.Controls.Button b = Sender as System.Windows.Controls.Button;
            TimeSpan TsGesamt = (xAxis.Tmax.Subtract(xAxis.Tmin)); // die Werttabelle nimmt immer den Gesamten X-Achsenbereich, deshalb ref auf Xaxis und nicht auf TAxis
            // The new view is one tenth of the full range, centred on the min or max time. For
            // example, a 10-day range gives a 1-day view, 12 hours on each side.
            TimeSpan Ts1_10Gesamt = new TimeSpan(TsGesamt.Ticks / 10);
            if (b.Name == "bMinwertAnzeigen")
            {
                xAxis.SetXRangeTime(ME.ZeitMin.AddTicks(-Ts1_10Gesamt.Ticks / 2), ME.ZeitMin.AddTicks(Ts1_10Gesamt.Ticks / 2));
            }
            else if (b.Name == "bMaxwertAnzeigen")
            {
                xAxis.SetXRangeTime(ME.ZeitMax.AddTicks(-Ts1_10Gesamt.Ticks / 2), ME.ZeitMax.AddTicks(Ts1_10Gesamt.Ticks / 2));
            }
            MW.SelectedMinMaxIndex = SelectedMinMaxIndex;
            ShowMinMaxMarker(ME);
        }
        #endregion

        /// <summary>
        /// Cancelled so the window is only hidden through MinMaxModeAktiv and can be shown again.
        /// </summary>
        private void MW_Closing(object sender, CancelEventArgs e)
        {
            MinMaxModeAktiv = false;
            e.Cancel = true;
        }

        private void MW_Loaded(object sender, RoutedEventArgs e)
        {
            MW.Owner = Win;
        }

        private void CW_Loaded(object sender, RoutedEventArgs e)
        {
            CW.Owner = Win;
        }

        /// <summary>
        /// While AutoDate is on, every range change resets the timer interval to 1/288 of the new
        /// visible width.
        /// </summary>
        void xAxis_OnXRangeChanged(object Sender, double Xmin, double Xmax)
        {
            if (AutoDate) UpdateTimerIntervall();
        }

        /// <summary>
        /// Cancelled, and the mode is left through CursorModeActive, so the window is only hidden
        /// and reused.
        /// </summary>
        private void CW_Closing(object sender, CancelEventArgs e)
        {
            CursorModeActive = false;
            e.Cancel = true;
        }

        #region YAxis

        private void YA_OnYAxisTypeChanged(YAxis YAxis)
        {
        }

        #endregion

        #region XAxis

        /// <summary>
        /// Follows X axis type changes: the time-range menu items are visible only for DateTime.
        /// </summary>
        void xAxis_OnXAxisTypeChanged(XAxis XAxis)
        {
            MenuItemsForTimeAxisVisible = XAxis.AxisType == XAxisType.DateTime;
        }
        #endregion

        #region Curves

        /// <summary>
        /// Returns a new list in Curves order, matched by reference. It is empty when no curve uses
        /// the axis.
        /// </summary>
        public List<Curve> GetCurvesOfYAxis(YAxis YA)
        {
            List<Curve> CL = new List<Curve>();
            foreach (Curve C in Curves)
            {
                if (C.YAxis == YA) CL.Add(C);
            }
            return CL;
        }
        #endregion

        #region AutoUpdate

        private void ActualizeXRange()
        {
            // Width of the view in X user units, which are microseconds (the one-hour step in
            // SetNewBereich is 3600000000). Multiplying by 10 converts them to DateTime ticks.
            long AktTimeDiff = (long)(this.XAxis.Max - this.XAxis.Min);
            // Keeps the width and moves the range to end now. For example, a one-day view becomes
            // now minus 24 h until now.
            this.XAxis.SetXRangeTime(DateTime.Now.AddTicks(-AktTimeDiff*10), DateTime.Now);

            //Timer neu einstellen, schneller beim einzoomen, aber nicht schneller wie 288 mal innerhalb des sichtbaren Bereiches
            UpdateTimerIntervall();
            // For example, a 10-minute view gives 600 s / 288, about 2.1 s, which is raised to 5
            // s; a one-day view gives 300 s.
            if (AutoUpdateTimer.Interval.TotalSeconds < 5) AutoUpdateTimer.Interval = TimeSpan.FromSeconds(5);
            Redraw(); //jetzt die Curves neu anfordern
        }

        /// <summary>
        /// (Max − Min) in microseconds times 10 gives ticks, and the result is divided by 288. For
        /// example, one day gives 86400 s / 288 = 300 s.
        /// </summary>
        private void UpdateTimerIntervall()
        {
            AutoUpdateTimer.Interval =
                TimeSpan.FromTicks((long)(((this.XAxis.Max - this.XAxis.Min) * 10) / 288));
        }

        #endregion
        #endregion

        #region eventually obsolete Functions

        /// <summary>
        /// Marker and cursor line positions are in screen coordinates and stale after a resize. The
        /// cursor line is removed; the shown min/max markers are rebuilt at the new size (the
        /// selection cannot name them, as ShowMinMaxMarker clears it).
        /// </summary>
        private void Diagram_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (CursorModeActive) HideCursorLine();

            // The margins are 0 until the first OnRender runs Init, so a resize before that gives
            // the full control size.
            diagramWidth = e.NewSize.Width - DiagramLeft - DiagramRight;
            diagramHeight = e.NewSize.Height - DiagramTop - DiagramBottom;
            foreach (MinMaxMarker M in MarkersMinMax) M.Refresh();
        }

        /// <summary>
        /// True when no Y axis has AutorangeMode.None, and also when the list is empty.
        /// </summary>
        bool AllYAxisAutosized()
        {
            foreach (YAxis YA in YAxisList)
            {
                if (YA.AutoSize == AutorangeMode.None) return false;
            }
            return true;
        }

        #region Zooming

        /// <summary>
        /// Called at every zoom start. Besides styling the rectangle, it fixes CompleteAutosized
        /// for both the drag and the release.
        /// </summary>
        private void InitAuswahlRechteck()
        {
            Auswahlrechteck.Stroke = Brushes.Black;
            SolidColorBrush scb = new SolidColorBrush(Colors.LightGray);
            scb.Opacity = 0.5;
            Auswahlrechteck.Fill = scb;
            CompleteAutosized = AllYAxisAutosized();
        }

        /// <summary>
        /// P1 and P2 here are Point structs passed by value, so the changes below do not touch the
        /// fields with the same names.
        /// </summary>
        private void ShowAuswahlRechteck(Point P1, Point P2, bool OnlyXZoom)
        {
            // Removed and added again, so the rectangle is a child only once and ends up last
            // among the children.
            this.Children.Remove(Auswahlrechteck);

            // In an X-only zoom the rectangle spans the whole current Y axis, whatever the
            // vertical drag.
            if (OnlyXZoom)
            {
                P1.Y = AktYAxis.UserCordToScreen(AktYAxis.Min);
                P2.Y = AktYAxis.UserCordToScreen(AktYAxis.Max);                
            }
            // For example, on a ZeroBased axis at 20..80, a box dragged from 40 to 60 has its P1
            // edge moved to the pixel of 0.
            if (!OnlyXZoom && AktYAxis.AutoSize == AutorangeMode.ZeroBased)
            {
                //In diesem Fall muss die Zeropos mit eingezoomt werden, weil sonst die automatische
                //Anpassung (ZeroRange) an die Nulllinie nach dem 2. Male zoomen nicht funktioniert
                if (AktYAxis.Min > 0)
                    P1.Y = AktYAxis.UserCordToScreen(0);
                else if (AktYAxis.Max < 0)
                    P2.Y = AktYAxis.UserCordToScreen(0);
            }

            // Rect orders the corners itself, so a drag in any direction gives a valid rectangle.
            RectangleGeometry rg = new RectangleGeometry(new Rect(P1, P2));
            Auswahlrechteck.Data = rg;
            rg.Freeze();

            this.Children.Add(Auswahlrechteck);
        }

        #endregion

        #region CursorModus

        /// <summary>
        /// Adds one dashed Path per visible curve to HelpLines, tagged with the curve so
        /// GetHelpLine can find it. The Paths of the last call are dropped first, also from the
        /// children, so each curve has one.
        /// </summary>
        private void InitCursorLine()
        {
            foreach (Path p in HelpLines) this.Children.Remove(p);
            HelpLines.Clear();
            CursorlineX.SnapsToDevicePixels = true;
            CursorlineX.Stroke = Brushes.Black;
            CursorlineX.StrokeThickness = 0.7;
            CursorlineX.StrokeDashArray = new DoubleCollection() { 10, 5 };
            foreach (Curve C in Curves)
            {
                if (!C.Visible)
                {
                    RemoveHelpLine(C);
                    continue;
                }
                Path hl = new Path();
                hl.StrokeDashArray = new DoubleCollection() { 10, 5 };
                SolidColorBrush scbc = new SolidColorBrush(C.Color);
                scbc.Freeze();
                hl.Stroke = scbc;
                hl.StrokeThickness = 0.7;
                // GetHelpLine finds the Path by comparing this Tag with the curve by reference.
                hl.Tag = C;
                HelpLines.Add(hl);
            }
        }

        /// <summary>
        /// Green dashed line that stays at the mouse-down X while the cursor is dragged.
        /// </summary>
        private void InitCursorLineRange()
        {
            CursorlineRange.SnapsToDevicePixels = true;
            CursorlineRange.Stroke = Brushes.Green;
            CursorlineRange.StrokeThickness = 0.7;
            CursorlineRange.StrokeDashArray = new DoubleCollection() { 10, 5 };
        }

        /// <summary>
        /// Converts to user coordinates of the X axis and the current Y axis and checks inclusive
        /// bounds, so a point on the plot border counts as inside.
        /// </summary>
        public bool PointIsInDiagramm(Point P)
        {
            Point uP = PointToUserPoint(P);

            if (uP.X < XAxis.Min || uP.X > XAxis.Max || uP.Y < AktYAxis.Min || uP.Y > aktYAxis.Max) return false;
            else return true;
        }

        /// <summary>
        /// Returns null for a hidden curve or for a curve added since the last InitCursorLine.
        /// </summary>
        private Path GetHelpLine(Curve C)
        {
            foreach (Path p in HelpLines)
            {
                if ((Curve)p.Tag == C) return p;
            }
            return null;
        }

        /// <summary>
        /// Removes the Path from HelpLines only; if it is a child of the Grid, it stays one.
        /// </summary>
        private void RemoveHelpLine(Curve C)
        {
            Path P = GetHelpLine(C);
            if (P != null) HelpLines.Remove(P);
        }

        /// <summary>
        /// Places the cursor from code at user X, without a delta. It fills the cursor window and
        /// may raise OnCursorLineMoved, but it does not switch cursor mode on.
        /// </summary>
        public void ShowCursorLineAtUserCord(double UX)
        {
            // Init comes first so the help lines match the visible curves; the old Paths are
            // removed from the children there and in HideCursorLine.
            InitCursorLine();
            HideCursorLine();
            HideCursorLineRange();
            List<CurvePoint> CPs = GetNextCurvePoints(this.XAxis.UserCordToScreen(UX), 9999);
            ShowCursorLine(this.XAxis.UserCordToScreen(UX), CPs, false);
            ShowCursorValues(CPs, false);
        }

        /// <summary>
        /// Leaves CursorlineRange in place, which HideCursorLineRange removes. Removing a Path that
        /// is not a child has no effect.
        /// </summary>
        public void HideCursorLine()
        {
            this.Children.Remove(CursorlineX);
            this.Children.Remove(CursorText);
            this.Children.Remove(CursorRangeText);
            foreach (Path p in HelpLines) this.Children.Remove(p);
        }

        /// <summary>
        /// The caller must first run HideCursorLine, since every overlay Path is added again here.
        /// X is in pixels, and CPs should come from GetNextCurvePoints for the same X.
        /// </summary>
        private void ShowCursorLine(double X, List<CurvePoint> CPs, bool ShowDelta = true)
        {
            double UX;
            UX = xAxis.ScreenToUserCord(X);

            // Auch wenn der Cursor nicht bewegt wird, kommen mehrfache OnUserCordChanged() Events
            if (OnCursorLineMoved != null)
            {
                if (UX != olduX)
                {
                    olduX = UX;
                    OnCursorLineMoved(this, UX, CPs);
                }
            }

            // Vertical line spanning the current Y axis from Min to Max.
            LineGeometry LGX = new LineGeometry(new Point(X, AktYAxis.UserCordToScreen(AktYAxis.Min)),
                new Point(X, AktYAxis.UserCordToScreen(AktYAxis.Max)));
            LGX.Freeze();

            // Each help line runs horizontally from the curve point to the pixel X of that curve's
            // own Y axis. State curves and curves hidden from the cursor window get no line.
            foreach (CurvePoint CP in CPs)
            {
                if (!CP.Curve.ShowInCursorWindow) continue;
                if (CP.Curve.Style == CurveStyle.StateFirstPoint) continue;
                if (CP.Curve.Style == CurveStyle.StateLastPoint) continue;
                if (CP.Curve.Style == CurveStyle.StateProz) continue;
                double X1 = CP.Curve.YAxis.XPosYAxis;
                YAxis YA = CP.Curve.YAxis;
                LineGeometry LG;
                if (YA.AxisType != YAxisType.CosPhi)
                    LG = new LineGeometry(CP.P, new Point(X1, CP.P.Y));
                else
                {
                    // On a CosPhi axis the line sits at the displayed value derived from UY by
                    // AnzeigeWertAusCos, not at CP.P.
                    double Yp = YA.UserCordToScreen(YA.AnzeigeWertAusCos(CP.UY));
                    LG = new LineGeometry(new Point(this.XAxis.UserCordToScreen(CP.UX),Yp),new Point(X1,Yp));
                }
                LG.Freeze();
                Path p = GetHelpLine(CP.Curve);
                if (p != null)
                {
                    p.Data = LG;
                }
                
            }

            DateTime ACTDATE = SWTOOLS.swtools.Time1980µsToTime((long)UX);
            string str = ACTDATE.ToShortDateString() + " " + this.xAxis.getTimeStr(ACTDATE, xAxis.TickInterv / 100);
            FormattedText Akt_CursorText = new FormattedText(str, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Arial"), 10, Brushes.Blue);
            // The time label is centred on the line, 11 px above the top of the current Y axis.
            Geometry AktCursorTextGeometry = Akt_CursorText.BuildGeometry(new Point(X - Akt_CursorText.Width / 2, this.AktYAxis.UserCordToScreen(AktYAxis.Max) - 11));
            AktCursorTextGeometry.Freeze();
            CursorText.Data = AktCursorTextGeometry;
            CursorText.Fill = Brushes.Blue;

            // Delta is the absolute time between the mouse-down X and this X. Dragging right, the
            // label ends at the line; dragging left, it starts 2 px right of it, 11 px above the
            // axis bottom.
            if (ShowDelta)
            {
                DateTime OLDDATE = SWTOOLS.swtools.Time1980µsToTime((long)this.XAxis.ScreenToUserCord(P1.X));
                TimeSpan DeltaDate;
                if (ACTDATE > OLDDATE) DeltaDate = ACTDATE.Subtract(OLDDATE);
                else DeltaDate = OLDDATE.Subtract(ACTDATE);
                str = "Δ = " + this.XAxis.getTimeSpanStr(DeltaDate); 
                FormattedText Delta_CursorText = new FormattedText(str, System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface("Arial"), 10, Brushes.Blue);
                Geometry DeltaCursorTextGeometry;
                if (OLDDATE < ACTDATE)
                    DeltaCursorTextGeometry = Delta_CursorText.BuildGeometry(new Point(X - Delta_CursorText.Width, this.AktYAxis.UserCordToScreen(AktYAxis.Min) - 11));
                else
                    DeltaCursorTextGeometry = Delta_CursorText.BuildGeometry(new Point(X + 2, this.AktYAxis.UserCordToScreen(AktYAxis.Min) - 11));
                DeltaCursorTextGeometry.Freeze();
                CursorRangeText.Data = DeltaCursorTextGeometry;
                CursorRangeText.Fill = Brushes.Green;
            }
            // Added in this order, so the help lines lie above the cursor line and its labels.
            CursorlineX.Data = LGX;
            this.Children.Add(CursorlineX);
            if (TimeAtCursorVisible)
            {
                this.Children.Add(CursorText);
                // Removed first so the following Add never meets it as an existing child.
                this.Children.Remove(CursorRangeText);
                if (ShowDelta) this.Children.Add(CursorRangeText);
            }
            foreach (Path p in HelpLines) this.Children.Add(p);
        }

        /// <summary>
        /// Spans the same height as the cursor line. Callers run HideCursorLineRange first, because
        /// adding it while it is already a child throws.
        /// </summary>
        private void ShowCursorLineRange(double X)
        {
            LineGeometry LGX = new LineGeometry(new Point(X, AktYAxis.UserCordToScreen(AktYAxis.Min)), new Point(X, AktYAxis.UserCordToScreen(AktYAxis.Max)));
            LGX.Freeze();
            CursorlineRange.Data = LGX;
            this.Children.Add(CursorlineRange);
        }

        public void HideCursorLineRange()
        {
            this.Children.Remove(CursorlineRange);
            this.Children.Remove(CursorRangeText);
        }

        /// <summary>
        /// Binary search over the curve's points in range plus one outside on each side; the points
        /// must ascend in UX. Example with UX 0,10,20,30 and uX 14: mid 1 gives Low 1, mid 2 gives
        /// High 2, bracket 1..2. PointToPoint picks 10 (4 &lt; 6), StairBeforePoint picks 20 and
        /// StairAfterPoint picks 10.
        /// </summary>
        private CurvePoint GetNearestPoint(Curve C, double uX)
        {
            List<CurvePoint> CPs = C.GetPointsInRangeWithFirstAndLastOutOfRange();
            UInt32 LowIndex = 0;
            UInt32 HighIndex = (UInt32)CPs.Count - 1;
            UInt32 IndexM = (HighIndex - LowIndex) / 2;
            CurvePoint CP;
            if (CPs.Count == 0)
                CP = null;
            else if (CPs.Count == 1)
                CP = CPs.Last();
            else
            {
                while (true)
                {
                    // An exact hit on a midpoint returns that point whatever the style. A value
                    // equal to a bracket end falls through to the style choice.
                    if (uX < CPs[(int)IndexM].UX)
                        HighIndex = IndexM;
                    else if (uX > CPs[(int)IndexM].UX)
                        LowIndex = IndexM;
                    else
                    {
                        CP = CPs[(int)IndexM];
                        break;
                    }

                    IndexM = LowIndex + (HighIndex - LowIndex) / 2;
                    // The loop ends when the midpoint can no longer move, that is when the bracket
                    // holds two neighbours or one index.
                    if (IndexM == LowIndex || IndexM == HighIndex)
                    {

                        switch (C.Style)
                        {
                            case CurveStyle.PointToPoint:
                                {
                                    if (Math.Abs(uX - CPs[(int)LowIndex].UX) < Math.Abs(uX - CPs[(int)HighIndex].UX))
                                        CP = CPs[(int)LowIndex];
                                    else
                                        CP = CPs[(int)HighIndex];
                                }
                                break;

                            //für die Kurvenstyles StairBefore und StairAfter gilt, dass der Wert in der CurvePoint-Liste
                            //links oder rechts bevorzugt wird.
                            case CurveStyle.StairBeforePoint:
                                CP = CPs[(int)HighIndex];
                                break;
                            case CurveStyle.StairAfterPoint:
                                CP = CPs[(int)LowIndex];
                                break;
                            // High is taken only when uX lies beyond it, which happens when uX is
                            // past the last point; otherwise Low is taken.
                            case CurveStyle.StateFirstPoint:
                                if (uX > CPs[(int)HighIndex].UX)
                                    CP = CPs[(int)HighIndex];
                                else
                                    CP = CPs[(int)LowIndex];
                                break;
                            case CurveStyle.StateLastPoint:
                                CP = CPs[(int)HighIndex]; //muss in jedem Fall der nächst liegende sein
                                break;
                            case CurveStyle.StateProz:
                                CP = CPs[(int)HighIndex]; //muss in jedem Fall der nächst liegende sein
                                break;
                            // Any other style yields null, so GetNextCurvePoints leaves that curve
                            // out.
                            default:
                                CP = null;
                                break;
                        }
                        break;
                    }
                }

            } //if
            return CP;
        }

        /// <summary>
        /// Returns the nearest point of each visible curve, in Curves order. A curve without a
        /// point, or whose point is farther than MaxDistance pixels from X, is left out; callers
        /// pass 9999.
        /// </summary>
        public List<CurvePoint> GetNextCurvePoints(double X, double MaxDistance)
        {
            List<CurvePoint> CPs = new List<CurvePoint>();
            double uX = this.XAxis.ScreenToUserCord(X);
            foreach (Curve C in Curves)
            {
                if (!C.Visible) continue;
                CurvePoint CP = GetNearestPoint(C, uX);
                if (CP != null && Math.Abs(CP.P.X-X) <= MaxDistance) CPs.Add(CP);
            }
            return CPs;
        }

        /// <summary>
        /// Clamps in user coordinates of the X axis and the current Y axis, then converts back. For
        /// example, a drag past the right edge stops at the pixel of XAxis.Max.
        /// </summary>
        private void BegrenzePunktAufDiagramm(ref Point P)
        {
            Point uP = PointToUserPoint(P);
            if (uP.X < XAxis.Min) uP.X = XAxis.Min;
            if (uP.X > XAxis.Max) uP.X = XAxis.Max;
            if (uP.Y < AktYAxis.Min) uP.Y = AktYAxis.Min;
            if (uP.Y > aktYAxis.Max) uP.Y = aktYAxis.Max;

            P = userPointToPoint(uP);
        }

        #endregion

        #region MouseMoveEvents

        void Diagram_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press outside the plot cancels any zoom or cursor drag and does nothing else.
            if (!PointIsInDiagramm(e.GetPosition(this)))
            {
                Zooming = false;
                CursorMoving = false;
                return;
            }

            P1 = e.GetPosition(this);
            // In cursor mode the press sets the reference points for the delta and shows the delta
            // column, and the range line marks where the drag began.
            if (CursorAktiv)
            {
                InitCursorLine();
                InitCursorLineRange();
                // Kept until the next press; ShowCursorValues reads it whenever ShowDelta is true.
                this.CPsAtFirstClick = GetNextCurvePoints(P1.X, 9999);
                HideCursorLine();
                ShowCursorLine(P1.X, this.CPsAtFirstClick);
                HideCursorLineRange();
                ShowCursorLineRange(P1.X);
                ShowCursorValues(this.CPsAtFirstClick, true);
                CursorMoving = true;
                CW.CA.dgDeltaWert.Visibility = System.Windows.Visibility.Visible;
            }
            else
                if (AllowZooming)
                {
                    // Zoom start: styles the rectangle and fixes CompleteAutosized for this drag.
                    InitAuswahlRechteck();
                    Zooming = true;
                }
        }

        void Diagram_MouseMove(object sender, MouseEventArgs e)
        {
            P2 = e.GetPosition(this);
            // Clamped so neither the rectangle nor the cursor can leave the plot.
            BegrenzePunktAufDiagramm(ref P2);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (CursorAktiv && CursorMoving)   //immer prüfen wegen MouseCaptureWithin
                {
                    List<CurvePoint> CPs = GetNextCurvePoints(P2.X, 9999);
                    HideCursorLine();
                    ShowCursorLine(P2.X, CPs);
                    ShowCursorValues(CPs, true);
                }
                else
                {
                    // With every Y axis autosized, only X is zoomed, so the rectangle covers the
                    // full axis height.
                    if (Zooming) ShowAuswahlRechteck(P1, P2, this.CompleteAutosized);
                }
            }
        }

        void Diagram_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A preview event, so it runs before children handle the release. In cursor mode it
            // ends the drag and hides the range line and the delta column, but leaves the cursor
            // line in place.
            if (CursorAktiv)
            {
                HideCursorLineRange();
                CursorMoving = false;
                CW.CA.dgDeltaWert.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            if (!Zooming) return;
            try
            {
                this.Children.Remove(Auswahlrechteck);
                P2 = e.GetPosition(this);
                BegrenzePunktAufDiagramm(ref P2);

                // With every Y axis autosized, P2.Y moves to the axis top; OnRender's
                // SetYAxisMinMax later re-fits the autosized axes that have visible curves.
                if (CompleteAutosized)
                    P2.Y = AktYAxis.UserCordToScreen(AktYAxis.Max);

                // Drags under 5 px in either direction count as clicks: no zoom happens and
                // nothing is stored, while finally still clears Zooming.
                if (Math.Abs(P1.X - P2.X) < 5 || Math.Abs(P1.Y - P2.Y) < 5) return;

                StoreZoomRange();
                // Corners are ordered per axis, so a drag in any direction gives Min < Max.
                Point P = PointToUserPoint(P1);
                Point PP = PointToUserPoint(P2);
                if (PP.X > P.X)
                {
                    xAxis.SetXRange(P.X, PP.X);
                }
                else
                {
                    xAxis.SetXRange(PP.X, P.X);
                }

                // Each Y axis converts the same two pixel rows with its own scale, so all axes
                // zoom to the same screen band; State axes keep their range.
                foreach (YAxis yA in YAxisList)
                {
                    if (yA.AxisType == YAxisType.State) continue;
                    P = PointToUserPoint(yA, P1);
                    PP = PointToUserPoint(yA, P2);
                    if (PP.Y > P.Y)
                    {
                        yA.SetYRange(P.Y, PP.Y);
                    }
                    else
                    {
                        yA.SetYRange(PP.Y, P.Y);
                    }
                }

                // Enables Back at once; cmDiagramm_Opened recomputes it from the stack anyway.
                miDiagZurück.IsEnabled = true;
                Redraw();
            }
            finally
            { Zooming = false; }
        }

        /// <summary>
        /// The arrow buttons shift by the current mode without storing a zoom level, so Back does
        /// not undo them.
        /// </summary>
        void bForward_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetNewBereich(ShiftDirection.Forward, false);
            Redraw();
        }
        void bBack_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetNewBereich(ShiftDirection.Backward, false);
            Redraw();
        }

        /// <summary>
        /// Public counterpart of the back button: shifts by the current mode and redraws.
        /// </summary>
        public void MoveLeft()
        {
            SetNewBereich(ShiftDirection.Backward, false);
            Redraw();
        }

        public void MoveRight( )
        {
            SetNewBereich(ShiftDirection.Forward, false);
            Redraw();
        }

        enum ShiftDirection { Forward, Backward };
        /// <summary>
        /// Computes new X limits in microseconds for the current shift mode and applies them with
        /// SetXRange. HalberBereich and GanzerBereich keep the width and shift by half of it or all
        /// of it: 06:00–12:00 going back becomes 03:00–09:00 or 00:00–06:00. The time modes go
        /// through GetNewBereich with step Ink and width Diff.
        /// </summary>
        private void SetNewBereich(ShiftDirection dir, bool FromContextMenü)
        {
            double Ink, NewXmin, NewXmax, Diff;
            switch (this.XAxisShiftState)
            {
                case XAxisShiftState.HalberBereich:
                    Diff = xAxis.Max - xAxis.Min; //dies erfolgt nicht über Xmax.Xmin, weil wir das absolute wollen
                    double Diff05 = Diff / 2;
                    if (dir == ShiftDirection.Backward)
                        NewXmin = (xAxis.Min - Diff05); 
                    else
                        NewXmin = (xAxis.Min + Diff05);
                    NewXmax = NewXmin + Diff;
                    break;
                case XAxisShiftState.GanzerBereich:
                    Diff = xAxis.Max - xAxis.Min;
                    double Diff1 = Diff;
                    if (dir == ShiftDirection.Backward)
                        NewXmin = (xAxis.Min - Diff1);
                    else
                        NewXmin = (xAxis.Min + Diff1);
                    NewXmax = NewXmin + Diff;
                    break;
                // Steps one hour from the hour boundary and keeps the current width.
                case XAxisShiftState.EineStunde:
                        Diff = xAxis.Max - xAxis.Min;
                        Ink = 3600000000;
                        GetNewBereich(dir, FromContextMenü, Diff, Ink, 0, true, out NewXmin, out NewXmax);
                    break;
                // Steps exactly one day without snapping, keeping both the width and the time of
                // day.
                case XAxisShiftState.GanzerTagGleicherZeitraum:
                    Diff = xAxis.Max - xAxis.Min;
                    Ink = 86400000000;
                    GetNewBereich(dir, FromContextMenü, Diff, Ink, 0, false, out NewXmin, out NewXmax);
                    break;
                case XAxisShiftState.HalberTag:
                    // 432000000000 / 10 is 43200000000, twelve hours: the view becomes 12 h long
                    // and aligned to whole 12-hour multiples of the X origin.
                    Diff = 432000000000 / 10;
                    Ink = 43200000000;
                    GetNewBereich(dir, FromContextMenü, Diff, Ink, 0, true, out NewXmin, out NewXmax);
                    break;
                // One-day view aligned to whole days of the X origin, stepping one day.
                case XAxisShiftState.GanzerTag:
                    Diff = 86400000000;
                    Ink = 86400000000;
                    GetNewBereich(dir, FromContextMenü, Diff, Ink, 0, true, out NewXmin, out NewXmax);
                    break;
                case XAxisShiftState.EineWoche:
                    Diff = 604800000000;
                    Ink = 604800000000;
                    // Whole weeks from 01.01.1980 snap to a Tuesday. On a Monday the snapped start
                    // is moved six days later to that Monday (offset −518400000000); on any other
                    // day one day earlier to the Monday before (offset 86400000000).
                    if (xAxis.Tmin.DayOfWeek == DayOfWeek.Monday)
                        GetNewBereich(dir, FromContextMenü, Diff, Ink, -518400000000, true, out NewXmin, out NewXmax);
                    else
                        GetNewBereich(dir, FromContextMenü, Diff, Ink, 86400000000, true, out NewXmin, out NewXmax);
                    break;
                // Any other mode keeps the current range.
                default:
                    NewXmin = xAxis.Min;
                    NewXmax = xAxis.Max;
                    break;
            }
            xAxis.SetXRange(NewXmin, NewXmax);
        }

        /// <summary>
        /// SnapXmin is Min rounded down to a multiple of Ink, then moved back by Offset (a negative
        /// Offset moves it later). From the context menu the view simply starts at SnapXmin.
        /// Otherwise it moves to SnapXmin if that lies in the requested direction, else one more
        /// Ink. In hour mode, Min 10:20 gives 10:00 back and 11:00 forward; Min 10:00 gives 09:00
        /// and 11:00.
        /// </summary>
        private void GetNewBereich(ShiftDirection dir, bool FromContextMenü, double Diff, double Ink, double Offset, bool SnapsToIntValue, out double NewXmin, out double NewXmax)
        {
            double SnapXmin;
            if (SnapsToIntValue)
                SnapXmin = xAxis.Min - (xAxis.Min % Ink) - Offset;
            else SnapXmin = xAxis.Min;
            if (FromContextMenü)
            {
                NewXmin = SnapXmin;
                NewXmax = NewXmin + Diff;
            }
            else
            {
                if (dir == ShiftDirection.Backward)
                {
                    if (SnapXmin < xAxis.Min)
                        NewXmin = SnapXmin;
                    else
                        NewXmin = (SnapXmin - Ink);
                    NewXmax = NewXmin + Diff;
                }
                else
                {
                    if (SnapXmin > xAxis.Min)
                        NewXmin = SnapXmin;
                    else
                        NewXmin = (SnapXmin + Ink);
                    NewXmax = NewXmin + Diff;
                }
            }
        }
        #endregion

        #region CursorWerte
        /// <summary>
        /// Rebuilds the cursor window rows. With ShowDelta the delta column holds the difference to
        /// the point of the same curve captured on mouse down; a curve that had none there keeps
        /// it empty. Shown absolute values include the curve offset; in the delta the
        /// offset cancels.
        /// </summary>
        public void ShowCursorValues(List<CurvePoint> CPs, bool ShowDelta)
        {
            CVs.Clear();
            foreach (CurvePoint CP in CPs)
            {
                if (!CP.Curve.ShowInCursorWindow) continue;

                string Unit = CP.Curve.YAxis.Unit;
                if (CP.Curve.Style == CurveStyle.StateFirstPoint || CP.Curve.Style == CurveStyle.StateLastPoint) Unit = string.Empty;
                else if (CP.Curve.Style == CurveStyle.StateProz) Unit = "%";
                string WertName, Zeit, Wert;
                string DeltaWert = string.Empty;
                CursorValue.GetCursorAnzeige(CP.Curve, SWTOOLS.swtools.Time1980µsToTime((long)CP.UX), Unit, CP.UY + CP.Curve.Offset, out WertName, out Zeit, out Wert);

                if (ShowDelta)
                {
                    // Matched by curve reference against the mouse-down points, so CPsAtFirstClick
                    // must be set before any call with ShowDelta.
                    CurvePoint DeltaCP = CPsAtFirstClick.Find(FirstCP => FirstCP.Curve == CP.Curve);
                    if (DeltaCP != null)
                    {
                        // State curves get no delta and keep DeltaWert empty.
                        if (CP.Curve.Style != CurveStyle.StateFirstPoint && CP.Curve.Style != CurveStyle.StateLastPoint && CP.Curve.Style != CurveStyle.StateProz)
                        {
                            double Delta = CP.UY - DeltaCP.UY;
                            // WertName and Zeit are overwritten with the delta display. The value
                            // string of this call goes to DeltaWert, while Wert keeps the one
                            // from the absolute call.
                            CursorValue.GetCursorAnzeige(CP.Curve, SWTOOLS.swtools.Time1980µsToTime((long)CP.UX), Unit,
                                Delta, out WertName, out Zeit, out DeltaWert);
                        }
                    }
                }

                // The handler may rewrite the name, time and value by ref before the row is built;
                // DeltaWert is not passed to it.
                if (OnShowCursorValue != null) OnShowCursorValue(CP, ref WertName, ref Zeit, ref Wert);
                // Each row refers to CW.CA, so CW must already exist.
                CVs.Add(new CursorValue(this.CW.CA, CP.Curve, WertName, Zeit, Wert, DeltaWert));
            }
        }
        #endregion

        #region Zoom-Wiederherstellung
        /// <summary>
        /// Pops one level from the X stack and from each Y stack. Returns true while X levels
        /// remain, which keeps Back enabled. A Y axis with no stored level (added after the zoom
        /// was stored) keeps its range.
        /// </summary>
        public bool RestoreLastZoomRange()
        {
            if (xAxis.ZoomRangeStack.Count > 0)
            {
                ZoomRange Zbreich = xAxis.ZoomRangeStack.Pop();
                this.XAxis.SetXRange(Zbreich.Min, Zbreich.Max);
                ZoomRange ZYbereich;
                foreach (YAxis YA in YAxisList)
                {
                    if (YA.ZoomRangeStack.Count > 0)
                    {
                        ZYbereich = YA.ZoomRangeStack.Pop();
                        YA.SetYRange(ZYbereich.Min, ZYbereich.Max);
                    }
                }
                Redraw();
            }
            return xAxis.ZoomRangeStack.Count > 0;
        }

        /// <summary>
        /// Pushes one level on X and on every Y axis in the same call, so RestoreLastZoomRange can
        /// pop them as pairs.
        /// </summary>
        public void StoreZoomRange()
        {
            xAxis.ZoomRangeStack.Push(new ZoomRange(xAxis.Min, xAxis.Max));
            foreach (YAxis YA in YAxisList)
            {                
                YA.ZoomRangeStack.Push(new ZoomRange(YA.Min, YA.Max));
            }

        }
        #endregion

        #region Menü

        private System.Windows.Controls.Image GetMenüIconFromResource(System.Drawing.Bitmap BMP)
        {
            System.Windows.Controls.Image I = new System.Windows.Controls.Image();
            I.Source = LoadBitmap(BMP);
            return I;
        }

        /// <summary>
        /// Items appear in the order they are added. Auto-date, cursor and min/max have no icon and
        /// show their state through IsChecked, which their properties set.
        /// </summary>
        private void InitDiagContextMenu()
        {

            this.cmDiagramm.Opened += new RoutedEventHandler(cmDiagramm_Opened);
            this.miDiagZurück.Header = Diagramm.Properties.Resources.cm_Zurück;
            this.miDiagZurück.Icon = GetMenüIconFromResource(Diagramm.Properties.Resources.view_previous);
            miDiagZurück.Click += new RoutedEventHandler(miDiagZurück_Click);
            cmDiagramm.Items.Add(miDiagZurück);

            this.miDiagRangeToday.Header = Diagramm.Properties.Resources.cm_Heute;
            this.miDiagRangeToday.Icon = GetMenüIconFromResource(Diagramm.Properties.Resources.view);
            miDiagRangeToday.Click += new RoutedEventHandler(miDiagRangeToday_Click);
            cmDiagramm.Items.Add(miDiagRangeToday);

            this.miDiagAutoSizeY.Header = Diagramm.Properties.Resources.cm_YBereichAnpassen;
            this.miDiagAutoSizeY.Icon = GetMenüIconFromResource(Diagramm.Properties.Resources.view_1_1);
            miDiagAutoSizeY.Click += new RoutedEventHandler(miDiagAutoSizeY_Click);
            cmDiagramm.Items.Add(miDiagAutoSizeY);

            this.miDiagAutoDate.Header = Diagramm.Properties.Resources.cm_ImmerAktuellenZeitbereichAnzeigen;
            miDiagAutoDate.Click +=new RoutedEventHandler(miDiagAutoDate_Click);
            cmDiagramm.Items.Add(miDiagAutoDate);

            this.miDiagCursor.Header = Diagramm.Properties.Resources.cm_Cursormessung;
            miDiagCursor.Click += new RoutedEventHandler(miDiagCursor_Click);
            cmDiagramm.Items.Add(miDiagCursor);

            this.miDiagMinMaxAnzeigen.Header = Diagramm.Properties.Resources.cm_MinMaxWerteAnzeigen;
            miDiagMinMaxAnzeigen.Click += new RoutedEventHandler(miDiagMinMaxAnzeigen_Click);
            cmDiagramm.Items.Add(miDiagMinMaxAnzeigen);

            this.miDiagPrint.Header = Diagramm.Properties.Resources.cm_Drucken;
            this.miDiagPrint.Icon = GetMenüIconFromResource(Diagramm.Properties.Resources.printer3);
            miDiagPrint.Click += new RoutedEventHandler(miDiagPrint_Click);
            cmDiagramm.Items.Add(miDiagPrint);
        }

        /// <summary>
        /// Rebuilds the min/max table and keeps the selected row index. The header takes its
        /// from/to times from the first curve's diagram X axis. Only visible point-to-point and
        /// stair curves with both extremes are listed. OnRender calls this on every render while
        /// the window is visible.
        /// </summary>
        void UpdateMinMaxEntries()
        {
            // The index is kept, not the entry, so after the curve list changes the same index may
            // name another curve.
            int i = MW.SelectedMinMaxIndex;

            // set Header
            if (Curves.Count > 0)
            {
                Curve C = Curves[0];
                string Von = C.D.XAxis.getDateTimeStr(C.D.XAxis.Tmin, C.D.XAxis.TickInterv / 100);
                string Bis = C.D.XAxis.getDateTimeStr(C.D.XAxis.Tmax, C.D.XAxis.TickInterv / 100);

                MW.Header = String.Format(Diagramm.Properties.Resources.Header, Von, Bis);
            }

            // werte aktualisieren
            MEs.Clear();
            foreach (Curve C in Curves)
            {
                if (!C.Visible) continue;
                if ((C.Style != CurveStyle.StairAfterPoint) && (C.Style != CurveStyle.StairBeforePoint) && (C.Style != CurveStyle.PointToPoint)) continue;
                if (C.CP_Min == null) continue;
                if (C.CP_Max == null) continue;
                MEs.Add(new MinMaxEntry(C));
            }
            No_MW_MinMaxEntrySelectedEvent = true;
            MW.SelectedMinMaxIndex = i;
            No_MW_MinMaxEntrySelectedEvent = false;
        }
        #region Kontrollkästchen

        /// <summary>
        /// Back is enabled only while the X zoom stack holds a level.
        /// </summary>
        void cmDiagramm_Opened(object sender, RoutedEventArgs e)
        {
            this.miDiagZurück.IsEnabled = this.XAxis.ZoomRangeStack.Count > 0;
        }

        void miDiagAutoDate_Click(object sender, RoutedEventArgs e)
        {
            AutoDate = !AutoDate;            
        }

        /// <summary>
        /// Landscape print of a clone that shares this chart's axes and curves. The finally block
        /// points their back-references at this Diagram again even when printing throws, and the
        /// header is passed as the job description.
        /// </summary>
        void miDiagPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog pd = new PrintDialog();
            pd.PrintTicket.PageOrientation = PageOrientation.Landscape;
            if (pd.ShowDialog() == true)
            {
                try
                {
                    FixedDocument doc = CreateDocument(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
                    pd.PrintDocument(doc.DocumentPaginator, Header);
                }
                finally
                {
                    DiagrammverweiseSetzen(this);
                }
               
            }
        }

        void miDiagCursor_Click(object sender, RoutedEventArgs e)
        {
            CursorModeActive = !CursorModeActive;
        }

        void miDiagMinMaxAnzeigen_Click(object sender, RoutedEventArgs e)
        {
            MinMaxModeAktiv = !MinMaxModeAktiv;
        }

        /// <summary>
        /// Back stays enabled while more levels remain on the stack.
        /// </summary>
        void miDiagZurück_Click(object sender, RoutedEventArgs e)
        {
            this.miDiagZurück.IsEnabled = RestoreLastZoomRange();
        }

        /// <summary>
        /// Stores a zoom level, then shows local midnight to the next midnight using
        /// DateTime.Today.
        /// </summary>
        void miDiagRangeToday_Click(object sender, RoutedEventArgs e)
        {
            StoreZoomRange();
            this.XAxis.SetXRangeTime(DateTime.Today, DateTime.Today.AddDays(1));
            Redraw();
        }

        /// <summary>
        /// Forces a fit on every Y axis, including AutorangeMode.None ones. OnRender calls
        /// SetYAxisMinMax without force and that returns early for those axes, so their fitted
        /// range stays.
        /// </summary>
        void miDiagAutoSizeY_Click(object sender, RoutedEventArgs e)
        {
            foreach (YAxis YA in YAxisList)
            {
                SetYAxisMinMax(YA, true);
            }
            Redraw();
        }
        #endregion
        #endregion

        #region Bereich-Kontextmenü

        /// <summary>
        /// Both arrow buttons share this menu, and the default mode shifts by the whole range.
        /// </summary>
        private void InitBereichContextMenü()
        {
            miHalberBereich.Header = Diagramm_Res.Verschiebung_Auswahl_05xBereich;
            miHalberBereich.Click += new RoutedEventHandler(miHalberBereich_Click);
            cmBereich.Items.Add(miHalberBereich);
            miGanzerBereich.Header = Diagramm_Res.Verschiebung_Auswahl_1xBereich;
            miGanzerBereich.Click += new RoutedEventHandler(miGanzerBereich_Click);
            cmBereich.Items.Add(miGanzerBereich);

            miEineStunde.Header = Diagramm_Res.Verschiebung_Auswah_1Std;

            miEineStunde.Click += new RoutedEventHandler(miEineStunde_Click);
            cmBereich.Items.Add(miEineStunde);

            miGanzerTagGleicheZeit.Header = Diagramm_Res.Verschiebung_Auswah_1Tag;
            miGanzerTagGleicheZeit.Click += new RoutedEventHandler(miGanzerTagGleicheZeit_Click);
            cmBereich.Items.Add(miGanzerTagGleicheZeit);

            miHalberTag.Header = Diagramm_Res.Verschiebung_Auswahl_05Tage;
            miHalberTag.Click += new RoutedEventHandler(miHalberTag_Click);
            cmBereich.Items.Add(miHalberTag);

            miGanzerTag.Header = Diagramm_Res.Verschiebung_Auswah_1Tag0Uhr;
            miGanzerTag.Click += new RoutedEventHandler(miGanzerTag_Click);
            cmBereich.Items.Add(miGanzerTag);

            miEineWoche.Header = Diagramm_Res.Verschiebung_Auswah_1Woche;
            miEineWoche.Click += new RoutedEventHandler(miEineWoche_Click);
            cmBereich.Items.Add(miEineWoche);

            bBack.ContextMenu = cmBereich;
            bForward.ContextMenu = cmBereich;

            BereichsContextMenüpunktAuswählen(miGanzerBereich);
            this.XAxisShiftState = XAxisShiftState.GanzerBereich;
        }

        /// <summary>
        /// Unchecks every item, then checks MI, so exactly one item is checked.
        /// </summary>
        private void BereichsContextMenüpunktAuswählen(System.Windows.Controls.MenuItem MI)
        {
            foreach (System.Windows.Controls.MenuItem m in cmBereich.Items)
            {
                m.IsChecked = false;
            }

            MI.IsChecked = true;
        }

        #region LeftRight_Begrenzen

        /// <summary>
        /// Half range, whole range, one hour and same-time-next-day only set the mode for the next
        /// arrow press.
        /// </summary>
        private void miHalberBereich_Click(object sender, RoutedEventArgs e)
        {
            BereichsContextMenüpunktAuswählen((sender as System.Windows.Controls.MenuItem));
            this.XAxisShiftState = XAxisShiftState.HalberBereich;
        }

        private void miGanzerBereich_Click(object sender, RoutedEventArgs e)
        {
            BereichsContextMenüpunktAuswählen((sender as System.Windows.Controls.MenuItem));
            this.XAxisShiftState = XAxisShiftState.GanzerBereich;
        }

        private void miEineStunde_Click(object sender, RoutedEventArgs e)
        {
            BereichsContextMenüpunktAuswählen((sender as System.Windows.Controls.MenuItem));
            this.XAxisShiftState = XAxisShiftState.EineStunde;
        }

        private void miGanzerTagGleicheZeit_Click(object sender, RoutedEventArgs e)
        {
            BereichsContextMenüpunktAuswählen((sender as System.Windows.Controls.MenuItem));
            this.XAxisShiftState = XAxisShiftState.GanzerTagGleicherZeitraum;
        }

        /// <summary>
        /// Half day, whole day and week apply the snapped view at once (FromContextMenü true) and
        /// redraw, without storing a zoom level.
        /// </summary>
        private void miHalberTag_Click(object sender, RoutedEventArgs e)
        {
            BereichsContextMenüpunktAuswählen((sender as System.Windows.Controls.MenuItem));
            this.XAxisShiftState = XAxisShiftState.HalberTag;
            SetNewBereich(ShiftDirection.Forward, true);
            Redraw();
        }

        private void miGanzerTag_Click(object sender, RoutedEventArgs e)
        {
            BereichsContextMenüpunktAuswählen((sender as System.Windows.Controls.MenuItem));
            this.XAxisShiftState = XAxisShiftState.GanzerTag;
            SetNewBereich(ShiftDirection.Forward, true);
            Redraw();
        }

        private void miEineWoche_Click(object sender, RoutedEventArgs e)
        {
            BereichsContextMenüpunktAuswählen((sender as System.Windows.Controls.MenuItem));
            this.XAxisShiftState = XAxisShiftState.EineWoche;
            SetNewBereich(ShiftDirection.Forward, true);
            Redraw();
        }
        #endregion

        #endregion


        /// <summary>
        /// Converts a GDI+ bitmap via a GDI HBITMAP into a WPF BitmapSource. The BitmapSource
        /// holds a copy, so the HBITMAP is freed afterwards.
        /// </summary>
        public static BitmapSource LoadBitmap(System.Drawing.Bitmap source)
        {
            IntPtr hBitmap = source.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                              hBitmap,
                              IntPtr.Zero,
                              Int32Rect.Empty,
                              BitmapSizeOptions.FromEmptyOptions());
            }
            finally { DeleteObject(hBitmap); }
        }

        /// <summary>
        /// Frees the HBITMAP created by GetHbitmap; each conversion would otherwise keep a GDI
        /// handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        #endregion

        #region private Functions

        /// <summary>
        /// Loads a resource by relative URI. XAML is parsed with XamlReader, and an image becomes a
        /// BitmapImage, returned as an ImageSource or wrapped in an Image depending on T. Other
        /// content types or T give default(T), and the stream is closed before returning.
        /// </summary>
        private static T loadResource<T>(string path)
        {
            T resource = default(T);

            StreamResourceInfo sri = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            if (sri.ContentType == "application/xaml+xml")
            {
                resource = (T)XamlReader.Load(sri.Stream);
            }
            else if (sri.ContentType.IndexOf("image") >= 0)
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = sri.Stream;
                bitmap.EndInit();

                if (typeof(T) == typeof(ImageSource))
                {
                    resource = (T)(object)bitmap;
                }
                else if (typeof(T) == typeof(Image))
                {
                    Image img = new Image();
                    img.Source = bitmap;
                    resource = (T)(object)img;
                }
            }

            sri.Stream.Close();
            sri.Stream.Dispose();

            return resource;
        }

        /// <summary>
        /// Default margins in pixels: 25 top, 90 bottom, 50 left, 25 right. Each setter recomputes
        /// the plot size, and OnRender replaces the bottom margin right after.
        /// </summary>
        private void Init()
        {
            DiagramTop = 25.0;
            DiagramBottom = 90.0;
            DiagramLeft = 50.0;
            DiagramRight = 25.0;
        }

        #region Drawing

        /// <summary>
        /// The left side counts as covered when the first point lies at or before Min − 2·delta,
        /// the right side when the last point lies at or after Max + 2·deltaL, using the spacing of
        /// the first two and last two points. Left missing: Min..first point; right missing: last
        /// point..Max; both: Min..Max; neither: false. Fewer than two points: the whole range.
        /// Points 40..140 every 10 with range 0..100 request 0..40.
        /// </summary>
        public bool CheckIfNewCurveDataRequired(Curve C, out double Xmin, out double Xmax)
        {
            if (C.Points.Count > 1)
            {
                double delta = C.Points.Values[1].UX - C.Points.Values[0].UX;
                int iDeltaL = C.Points.Count - 1;
                double deltaL = C.Points.Values[iDeltaL].UX - C.Points.Values[iDeltaL - 1].UX;
                if ((C.Points.Values[0].UX > xAxis.Min - 2 * delta) && (C.Points.Values[iDeltaL].UX >= xAxis.Max + 2 * deltaL)) //links max. 1 Abtastschritt fehlen, rechts kann noch mehr fehlen, wenn z.B. der Letzte Wert eine state-1 war
                {
                    Xmin = xAxis.Min;
                    Xmax = C.Points.Values[0].UX;
                    return true;
                }
                else
                    if ((C.Points.Values[iDeltaL].UX < xAxis.Max + 2 * deltaL) && (C.Points.Values[0].UX <= xAxis.Min - 2 * delta))
                    {
                        Xmin = C.Points.Values[iDeltaL].UX;
                        Xmax = xAxis.Max;
                        return true;
                    }
                    else
                        if ((C.Points.Values[0].UX > xAxis.Min - 2 * delta) && (C.Points.Values[iDeltaL].UX < xAxis.Max + 2 * deltaL))
                        {
                            Xmin = xAxis.Min;
                            Xmax = xAxis.Max;
                            return true;
                        }
            }
            else
            {
                Xmin = xAxis.Min;
                Xmax = xAxis.Max;
                return true;
            }
            Xmin = xAxis.Min;
            Xmax = xAxis.Max;
            return false;
        }

        /// <summary>
        /// Centred over the middle of the X range and lifted above the top of the current Y axis by
        /// its height plus 8 px. MaxTextHeight limits it to the top margin.
        /// </summary>
        private void DrawHeader(DrawingContext dc)
        {            
            SolidColorBrush scb = new SolidColorBrush(Colors.Black);
            FormattedText str = new FormattedText(header, System.Globalization.CultureInfo.CurrentCulture, 
                FlowDirection.LeftToRight, new Typeface("Arial"), HeaderTextSize, scb);
            str.MaxTextHeight = DiagramTop;            
            str.TextAlignment = TextAlignment.Center;
            double XPosH = xAxis.Min + (xAxis.Max - xAxis.Min) / 2;
            DrawText(dc, str, AktYAxis, XPosH, AktYAxis.Max, 0, -str.Height - 8);
        }

        /// <summary>
        /// True when there are no curves. Any other state, Idle included, counts as not ready.
        /// </summary>
        private bool AllDataReady()
        {
            foreach (Curve C in Curves)
            {
                if (C.DataAcessState != DataAcessState.DataReady) return false;
            }
            return true;
        }

        #endregion
        #endregion

        #region new public Functions

        public void Refresh()
        {
            this.XAxis.Refresh();
        }

        #region Events für XRange und YRange Changes

        /// <summary>
        /// Runs on every X range change. It clears the min/max markers and selection, leaves cursor
        /// mode, and asks the host for data for each visible curve whose points miss part of the
        /// range. Curves already waiting are not asked again, and CheckCurveTimer redraws once none
        /// waits.
        /// </summary>
        void XAxis_OnXRangeChanged(object Sender, double Xmin, double Xmax)
        {
            RemoveMinMaxMarkers();
            if (MW != null && MW.IsVisible)
            {
                MW.SelectedMinMaxIndex = -1;
                // Clears any pending suppression, so the next selection the user makes draws its
                // markers.
                No_MW_MinMaxEntrySelectedEvent = false;
            }
            CursorModeActive = false;

            for (int i = 0; i < Curves.Count; i++)
            {
                Curve C = Curves[i];
                if (!C.Visible) continue;
                double Xmin2, Xmax2;
                if (CheckIfNewCurveDataRequired(C, out Xmin2, out Xmax2))
                {
                    if (C.DataAcessState == DataAcessState.WaitForData) continue;
                    if (OnNewCurveDataRequired != null)
                    {
                        // Both events may be attached; each is raised with the same interval.
                        OnNewCurveDataRequired(ref C, Xmin2, Xmax2);
                    }
                    if (OnNewCurveDataRequired_DateTime != null)
                    {
                        OnNewCurveDataRequired_DateTime(ref C, SWTOOLS.swtools.Time1980µsToTime((long) Xmin2), SWTOOLS.swtools.Time1980µsToTime((long) Xmax2));
                    }                    
                }
            }
            CheckCurveTimer.Start();
        }       

        #endregion
        #region Zeichnen

        public bool HasVisibleCurve(YAxis YA)
        {
            foreach (Curve C in Curves)
            {
                if (C.Visible && C.YAxis == YA) return true;
            }
            return false;
        }

        /// <summary>
        /// Draw order: Y axes, X axis, curves, marker lines, header, then OnRedraw. The Grid's
        /// children render above all of it.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Stops polling as soon as every curve reports DataReady.
            if (AllDataReady()) CheckCurveTimer.Stop();

            if (FirstCall)
            {
                FirstCall = false;
                Init();
            }

            // The bottom margin follows the legend height plus 35 px, or is 10 px when the X axis
            // is suppressed.
            if (!SupressXAxis) DiagramBottom = legende.NewHeight + 35;
            else DiagramBottom = 10;

            diagramHeight = this.ActualHeight - DiagramTop - DiagramBottom;
            diagramWidth = this.ActualWidth - DiagramLeft - DiagramRight;

            // Offsets are computed before autosizing, which adds them to the values.
            foreach (Curve C in Curves) C.GetCurveOffsetForBeginsAtZero();

            foreach (YAxis YA in YAxisList)
            {
                // Axes without a visible curve are neither fitted nor drawn.
                if (HasVisibleCurve(YA))
                {
                    SetYAxisMinMax(YA,false);
                    if (YA.Max / (YA.Max- YA.Min)>1e7) // Absturz vermeiden
                    {
                        // For example, Min 99999995 and Max 100000000 give 1e8 / 5 = 2e7, so this
                        // frame is abandoned and the last zoom level restored; if that pops a
                        // level, it also redraws.
                        RestoreLastZoomRange();
                        return;
                    }
                    // About one major tick per 20 px of control height, e.g. 400 px gives 20
                    // ticks.
                    if (YA.AutoSetMajorTickCount) YA.MajorTickCount = (int)this.ActualHeight / 20;
                    YA.Draw(dc);
                }
            }

            if (!SupressXAxis)
            {
                int Diff;
                switch (this.XAxis.AxisType)
                {
                    case XAxisType.DateTime:
                        Diff = getDiffXaxisTypTime();
                        break;
                    case XAxisType.Float:
                        Diff = getDiffXaxisTypFloat();
                        break;
                    default:
                        Diff = 60;
                        break;
                }
                // For example, 900 px width with 60 px spacing gives 15 major ticks.
                this.XAxis.MajorTickCount = (int)this.ActualWidth / Diff;
                this.XAxis.Draw(dc);
            }

            foreach (Curve C in Curves)
            {
                // Curves that are waiting or in any other state are skipped in this frame;
                // CheckCurveTimer redraws once their data arrive.
                if (C.DataAcessState == DataAcessState.DataReady || C.DataAcessState == DataAcessState.Idle) C.Draw(dc);
            }

            // Keeps an open min/max table in step with every render.
            if ((MW != null) && (MW.IsVisible)) UpdateMinMaxEntries();

            foreach (MarkerLine M in MarkerLines)
            {
                M.Draw(dc);
            }

            DrawHeader(dc);
            if (OnRedraw != null) OnRedraw(dc);
        }

        #endregion
        
        /// <summary>
        /// Pixel spacing per major tick from the X width in user units: widths over 10000000 get 60
        /// px and narrower ones up to 85 px. For example, a width of 6000000 gives 65 px.
        /// </summary>
        private int getDiffXaxisTypTime()
        {
            int Diff;
            double Diffs = this.XAxis.Max - this.XAxis.Min;
            if (Diffs > 10000000) Diff = 60;
            else if (Diffs > 5000000) Diff = 65;
            else if (Diffs > 500000) Diff = 70;
            else if (Diffs > 50000) Diff = 75;
            else if (Diffs > 5000) Diff = 80;
            else Diff = 85;
            return Diff;
        }
        /// <summary>
        /// Same thresholds as the time axis, but with 40 to 65 px spacing.
        /// </summary>
        private int getDiffXaxisTypFloat()
        {
            int Diff;
            double Diffs = this.XAxis.Max - this.XAxis.Min;
            if (Diffs > 10000000) Diff = 40;
            else if (Diffs > 5000000) Diff = 45;
            else if (Diffs > 500000) Diff = 50;
            else if (Diffs > 50000) Diff = 55;
            else if (Diffs > 5000) Diff = 60;
            else Diff = 65;
            return Diff;
        }

        #region Curves
        /// <summary>
        /// A white curve takes its Y axis color unless that color is black; the legend is then
        /// rebuilt for screen.
        /// </summary>
        public void AddCurve(Curve C)
        {
            if ((C.Color == Colors.White) && (C.YAxis.Color != Colors.Black)) C.Color = C.YAxis.Color;
            this.Curves.Add(C);
            this.Legende.Prepare(false);
        }
        /// <summary>
        /// Same as AddCurve, but the legend is prepared for printing.
        /// </summary>
        private void AddCurveForPrint(Curve C)
        {
            if ((C.Color == Colors.White) && (C.YAxis.Color != Colors.Black)) C.Color = C.YAxis.Color;       
            this.Curves.Add(C);
            this.Legende.Prepare(true);
        }
        
        public void RemoveCurve(Curve C)
        {
            this.Curves.Remove(C);
            this.Legende.Prepare(false);
        }
        public void ClearCurves()
        {
            Curves.Clear();
            this.Legende.Prepare(false);
        }
        #endregion
        #region MarkerLines
        /// <summary>
        /// Null is ignored; the same line can be added twice and is then drawn twice.
        /// </summary>
        public void AddMarkerLine(MarkerLine M)
        {
            if (M != null)
            {
                MarkerLines.Add(M);
            }
        }
        public void RemoveMarkerLine(MarkerLine M)
        {
            if (M != null)
            {
                MarkerLines.Remove(M);
            }
        }
        #endregion

        /// <summary>
        /// On the UI thread it invalidates directly; from another thread it posts InvalidateVisual
        /// to the control's dispatcher asynchronously. Either way the drawing happens later in
        /// OnRender.
        /// </summary>
        public void Redraw()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.InvalidateVisual();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new InvalidateVisualDelegate(this.InvalidateVisual));
            }
        }
        #region Axis
        /// <summary>
        /// Does not change the current Y axis. The new axis is fitted and drawn only once a visible
        /// curve uses it.
        /// </summary>
        public YAxis AddYAxis(double Min, double Max, Color color, YAxisPos Pos, YAxisType AxisType, string Unit)
        {
            YAxis YA = new YAxis(this, AxisType);
            YA.SetYRange(Min, Max);
            YA.AxisPos = Pos;
            YA.Color = color;
            YA.Unit = Unit;
            YA.OnYAxisTypeChanged += new YAxisTypeChangedEventHandler(YA_OnYAxisTypeChanged);
            YAxisList.Add(YA);            
            return YA;
        }

        #endregion

        #region public Properties
        public double DiagramHeight
        {
            get { return diagramHeight; }
        }

        public double DiagramWidth
        {
            get { return diagramWidth; }
        }

        /// <summary>
        /// Every margin setter recomputes the plot size from ActualHeight or ActualWidth.
        /// </summary>
        public double DiagramBottom
        {
            get { return diagramBottom; }
            set 
            { 
                diagramBottom = value;
                diagramHeight = this.ActualHeight - DiagramTop - DiagramBottom;
            }
        }

        public double DiagramRight
        {
            get { return diagramRight; }
            set 
            { 
                diagramRight = value;
                diagramWidth = this.ActualWidth - DiagramLeft - DiagramRight;
            }
        }

        public double DiagramTop
        {
            get { return diagramTop; }
            set 
            { 
                diagramTop = value;
                diagramHeight = this.ActualHeight - DiagramTop - DiagramBottom;
            }
        }

        public double DiagramLeft
        { 
            get { return diagramLeft; }
            set 
            { 
                diagramLeft = value;
                diagramWidth = this.ActualWidth - DiagramLeft - DiagramRight;
            }
        }
        #endregion

        /// <summary>
        /// Converts user X on the shared X axis and user Y on the given axis to control pixels; the
        /// overloads without an axis use AktYAxis.
        /// </summary>
        public Point userPointToPoint(YAxis yA, Point uP)
        {
            return new Point(xAxis.UserCordToScreen(uP.X), yA.UserCordToScreen(uP.Y));
        }
        public Point userPointToPoint(Point uP)
        {
            return userPointToPoint(AktYAxis, uP);
        }

        public Point PointToUserPoint(YAxis yA, Point P)
        {
            return new Point(xAxis.ScreenToUserCord(P.X), yA.ScreenToUserCord(P.Y));
        }
        public Point PointToUserPoint(Point P)
        {
            return PointToUserPoint(AktYAxis, P);
        }
        #region Graphische Elemente

        /// <summary>
        /// Fills the area between the segment P1–P2 and the horizontal line at Y0. The segments are
        /// created unstroked, so the pen draws no outline and only the brush fill shows.
        /// </summary>
        private void DrawFilledLine(DrawingContext dc, Point P1, Point P2, double Y0, Pen pen)
        {
            PathFigure pf = new PathFigure();
            pf.StartPoint = P1;
            PathSegmentCollection psc = new PathSegmentCollection();
            psc.Add(new LineSegment(P2, false));
            psc.Add(new LineSegment(new Point(P2.X, Y0), false));
            psc.Add(new LineSegment(new Point(P1.X, Y0), false));
            psc.Add(new LineSegment(P1, false));
            pf.Segments = psc;
            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pf);
            PathGeometry pg = new PathGeometry();
            pg.Figures = pfc;
            dc.DrawGeometry(pen.Brush, pen, pg);
        }


        /// <summary>
        /// Filled lines reach down to zero when the axis spans it, otherwise to the axis minimum.
        /// For example, on an axis of −5..5 they fill to 0, on 2..8 they fill to 2.
        /// </summary>
        public void DrawLine(DrawingContext dc, YAxis YA, double uX1, double uY1, double uX2, double uY2, Pen pen, bool Filled)
        {
            DateTime D1 = SWTOOLS.swtools.Time1980µsToTime(Convert.ToInt64(uX1));
            DateTime D2 = SWTOOLS.swtools.Time1980µsToTime(Convert.ToInt64(uX2));
            Point P1 = new Point(this.XAxis.UserCordToScreen(uX1), YA.UserCordToScreen(uY1));
            Point P2 = new Point(this.XAxis.UserCordToScreen(uX2), YA.UserCordToScreen(uY2));
            if (!Filled)
                dc.DrawLine(pen, P1, P2);
            else
            {
                if (YA.Min < 0 && YA.Max > 0)
                    DrawFilledLine(dc, P1, P2, YA.UserCordToScreen(0), pen);
                else
                    DrawFilledLine(dc, P1, P2, YA.UserCordToScreen(YA.Min), pen);
            }
        }

        public void DrawLine(DrawingContext dc, double uX1, double uY1, double uX2, double uY2, Pen pen, bool Filled)
        {
            DrawLine(dc, AktYAxis, uX1, uY1, uX2, uY2, pen, Filled);
        }

        /// <summary>
        /// The stroke width is Size/8 but at least 1: size 12 gives 1.5 and size 4 gives 1. The pen
        /// shares the brush, so the opacity set per type also applies to the stroke, and an
        /// unlisted type draws nothing.
        /// </summary>
        public void DrawPoint(DrawingContext dc, YAxis YA, double uX, double uY, PointType PT, double Size, Color color)
        {
            double X = xAxis.UserCordToScreen(uX);
            double Y = YA.UserCordToScreen(uY);
            double PenStroke = Size / 8;
            if (PenStroke < 1) PenStroke = 1;

            SolidColorBrush scb = new SolidColorBrush(color);
            Pen pen = new Pen(scb, PenStroke);

            switch (PT)
            {
                case PointType.Kreuz:
                    scb.Opacity = 0.8;
                    dc.DrawLine(pen, new Point(X - Size / 2, Y - Size / 2), new Point(X + Size / 2, Y + Size / 2));
                    dc.DrawLine(pen, new Point(X - Size / 2, Y + Size / 2), new Point(X + Size / 2, Y - Size / 2));
                    break;
                case PointType.Raute:
                    scb.Opacity = 0.3;
                    // A square rotated 45° about its own centre.
                    RotateTransform rt = new RotateTransform(45, X, Y);
                    RectangleGeometry geometry = new RectangleGeometry(new Rect(X - Size / 2, Y - Size / 2, Size, Size), 0, 0, rt);
                    dc.DrawGeometry(scb, pen, geometry);
                    break;
                case PointType.Kreis:
                    scb.Opacity = 0.3;
                    dc.DrawEllipse(scb, pen, new Point(X, Y), Size / 2, Size / 2);
                    break;
                case PointType.Quadrat:
                    scb.Opacity = 0.3;
                    dc.DrawRectangle(scb, pen, new Rect(X - Size / 2, Y - Size / 2, Size, Size));
                    break;
            }
            pen.Freeze();
        }

        public void DrawPoint(DrawingContext dc, double uX, double uY, PointType PT, double Size, Color color)
        {
            this.DrawPoint(dc, AktYAxis, uX, uY, PT, Size, color);
        }        

        /// <summary>
        /// Transparenz becomes the brush opacity, from 0 to 1.
        /// </summary>
        public FormattedText GetFormattedText(string Text, double Size, Color color, double Transparenz, string Fontname, TextAlignment TA)
        {
            Typeface typeface = new Typeface(new FontFamily(Fontname),
            FontStyles.Normal, FontWeights.Medium, FontStretches.Medium);

            SolidColorBrush scb = new SolidColorBrush(color);
            scb.Opacity = Transparenz;
            FormattedText F = new FormattedText(Text, System.Globalization.CultureInfo.CurrentCulture, 
                FlowDirection.LeftToRight, typeface, Size, scb);
            F.TextAlignment = TA;

            return F;
        }

        /// <summary>
        /// The offsets are pixels, added after the user point has been converted.
        /// </summary>
        public void DrawText(DrawingContext dc, FormattedText ft, YAxis YA, double uX, double uY, double XOffset, double YOffset)
        {
            double X = xAxis.UserCordToScreen(uX) + XOffset;
            double Y = YA.UserCordToScreen(uY) + YOffset;
            dc.DrawText(ft, new Point(X, Y));
        }
        
        public void DrawText(DrawingContext dc, YAxis YA, string Text, double uX, double uY, double XOffset, double YOffset, double Size, Color color, TextAlignment TA)
        {
            double X = xAxis.UserCordToScreen(uX) + XOffset;
            double Y = YA.UserCordToScreen(uY) + YOffset;
            FormattedText F = GetFormattedText(Text, Size, color, 1, "Arial", TA);
            dc.DrawText(F, new Point(X, Y));
        }

        public void DrawText(DrawingContext dc, string Text, double uX, double uY, double XOffset, double YOffset, double Size, Color color, TextAlignment TA)
        {
            this.DrawText(dc, AktYAxis, Text, uX, uY, XOffset, YOffset, Size, color, TA);
        }        
        #endregion

        /// <summary>
        /// Unlike DrawLine, this adds a retained Path child whose pixel positions are fixed at
        /// creation; the caller has to remove it from Children.
        /// </summary>
        public System.Windows.Shapes.Path Line(YAxis yA, Point uP1, Point uP2, double size, Brush brush)
        {
            Path p = new Path();
            p.Stroke = brush;
            p.StrokeThickness = size;
            p.Data = new LineGeometry(userPointToPoint(yA, uP1), userPointToPoint(yA, uP2));
            this.Children.Add(p);
            return p;
        }

        public System.Windows.Shapes.Path Line(Point uP1, Point uP2, double size, Brush brush)
        {
            return Line(AktYAxis, uP1, uP2, size, brush);
        }
        
        /// <summary>
        /// Fits YA to the visible, autorange curves on it, offsets included; State axes are never
        /// changed. Normal mode pads by 10 % of the span on each side (20..70 → 15..75),
        /// FullSymmetric uses ±1.2 times the largest magnitude (−30..50 → −60..60), and ZeroBased
        /// gives 20..70 → 0..77.
        /// </summary>
        public void SetYAxisMinMax(YAxis YA, bool forceAutosize = false)
    {       
            if (YA.AutoSize == AutorangeMode.None && !forceAutosize) return;
            if (YA.AxisType == YAxisType.State) return;
            double YAxismin = double.MaxValue, YAxismax = Double.MinValue;
            double Xmin_DaravorUndDaraufhin, Xmax_DaravorUndDaraufhin;
            foreach (Curve C in Curves)
            {
                if ((C.YAxis != YA) || (!C.Visible) || (C.NoAutorange)) continue;
                if (C.Points.Count == 1)
                {
                    CurvePoint CP = C.Points.Values[0];
                    if ((C.Points.Values[0].UY + C.Offset) < YAxismin) YAxismin = CP.UY + C.Offset;
                    if ((C.Points.Values[0].UY + C.Offset) > YAxismax) YAxismax = CP.UY + C.Offset;
                }
                else
                {
                    // The scan window reaches the point that still shapes the visible stair: the
                    // first point after Max for StairBeforePoint, which matches GetNearestPoint
                    // taking the later point.
                    if (C.Style == CurveStyle.StairBeforePoint)
                    {
                        Xmin_DaravorUndDaraufhin = xAxis.Min;
                        CurvePoint CP_FolgendeX2 = C.GetFirstCurvePointGreater(xAxis.Max);
                        if (CP_FolgendeX2 != null)
                            Xmax_DaravorUndDaraufhin = CP_FolgendeX2.UX;
                        else
                            Xmax_DaravorUndDaraufhin = xAxis.Max;
                    }
                    else if (C.Style == CurveStyle.StairAfterPoint)
                    {
                        CurvePoint CP_VorhererX1 = C.GetLastCurvePointSmaller(xAxis.Min);
                        if (CP_VorhererX1 != null)
                            Xmin_DaravorUndDaraufhin = CP_VorhererX1.UX;
                        else
                            Xmin_DaravorUndDaraufhin = xAxis.Min;
                        Xmax_DaravorUndDaraufhin = xAxis.Max;
                    }
                    else
                    {
                        CurvePoint CP_VorhererX1 = C.GetLastCurvePointSmaller(xAxis.Min);
                        if (CP_VorhererX1 != null)
                            Xmin_DaravorUndDaraufhin = CP_VorhererX1.UX;
                        else
                            Xmin_DaravorUndDaraufhin = xAxis.Min;
                        CurvePoint CP_FolgendeX2 = C.GetFirstCurvePointGreater(xAxis.Max);
                        if (CP_FolgendeX2 != null)
                            Xmax_DaravorUndDaraufhin = CP_FolgendeX2.UX;
                        else
                            Xmax_DaravorUndDaraufhin = xAxis.Max;
                    }
                    foreach (CurvePoint CP in C.Points.Values)
                    {
                        if (CP.UX >= Xmin_DaravorUndDaraufhin && CP.UX <= Xmax_DaravorUndDaraufhin)
                        {
                            // On a CosPhi axis, the displayed value from AnzeigeWertAusCos is
                            // used, without the curve offset.
                            if (YA.AxisType != YAxisType.CosPhi)
                                {
                                    if ((CP.UY + C.Offset) < YAxismin) YAxismin = CP.UY + C.Offset;
                                    if ((CP.UY +C.Offset)> YAxismax) YAxismax = CP.UY + C.Offset;
                                }
                            else
                            {
                                double uYacos = (YA.AnzeigeWertAusCos(CP.UY));
                                if (uYacos < YAxismin) YAxismin = uYacos;
                                if (uYacos > YAxismax) YAxismax = uYacos;
                            }
                        }
                    } 
                }
            }
        Boolean yAxisdataOverLimit = (YAxismax / Math.Abs(YAxismax - YAxismin) > 10000000);  // Absturz vermeiden
        // The fit needs at least one value, a span of at least 1e-12 and a max-to-span ratio
        // within 1e7.
        if ((YAxismin != double.MaxValue && YAxismax != double.MinValue && Math.Abs(YAxismax-YAxismin)>=0.000000000001) & (!(yAxisdataOverLimit)))
        {
            double Absolut = Math.Abs(YAxismax - YAxismin);
            // ZeroBased leaves the range unchanged when the data have both signs, since neither
            // branch below applies.
            if (YA.AutoSize != AutorangeMode.ZeroBased)
            {
                if (YA.AutoSize == AutorangeMode.FullSymmetric)
                {
                    double MaxAbsolut = Math.Max(Math.Abs(YAxismin), Math.Abs(YAxismax));
                    YA.SetYRange(-MaxAbsolut - MaxAbsolut * 0.2, MaxAbsolut + MaxAbsolut * 0.2);
                }
                else
                    YA.SetYRange(YAxismin - Absolut * 0.1, YAxismax + Absolut * 0.1);
            }
            else
            {
                //In ZeroBased den kleineren Bereich nehmen und nach ZeroLinie skalieren
                if (YAxismin >= 0)
                    YA.SetYRange(0, YAxismax + YAxismax * 0.1);
                else if (YAxismax < 0)
                    YA.SetYRange(YAxismin + YAxismin * 0.1, 0);
            }
            // CosPhi axes are then made symmetric around 0 with at least ±0.1 and clamped to ±1.
            // For example, data 0.3..0.8 pad to 0.25..0.85 and become −0.85..0.85.
            if (YA.AxisType == YAxisType.CosPhi)
            {
                double MaxAbsolut = Math.Max(Math.Abs(YA.Min), Math.Abs(YA.Max));
                if (MaxAbsolut < 0.1) MaxAbsolut = 0.1;
                YA.Min = -MaxAbsolut;
                YA.Max = MaxAbsolut;
            }
            if (YA.AxisType == YAxisType.CosPhi)
            {
                if (YA.Min < -1) YA.Min = -1; if (YA.Max > 1) YA.Max = 1;
            }                     
        }
        else if (YAxismin != double.MaxValue)
        {
            // Flat data gets ±0.1 % around the value, e.g. 50 gives 49.95..50.05. Values near zero
            // get ±0.001. With no value at all the axis keeps its range.
            if (Math.Abs(YAxismin) > 0.0000001)
            {
                // Also reached when the ratio check failed. For example, 100000000 to 100000005
                // gives about 99900000 to 100100005.
                YA.Min = YAxismin - 0.001 * Math.Abs(YAxismin);
                YA.Max = YAxismax + 0.001 * Math.Abs(YAxismax);
            }
            else
            {
                YA.Min = -0.001;
                YA.Max = 0.001;
            }
        }
    }

        #endregion

        #region helpers
        /// <summary>
        /// Advances before reading, so after a reset the sequence is Red, Blue, … Plum, then Black
        /// at the wrap, then Red again.
        /// </summary>
        public Color GetNextCurveColor()
        {
            if (AktColorPos < CurveColors.Length - 1) 
            {
                AktColorPos++;
                return CurveColors[AktColorPos];
            }
            else
            {
                AktColorPos = 0;
                return CurveColors[AktColorPos];
            }
        }

        /// <summary>
        /// After this, the next GetNextCurveColor call returns Red.
        /// </summary>
        public void ResetCurveColors()
        {
            AktColorPos = 0;
        }

        /// <summary>
        /// An out-of-range position resets to 0; the next color returned is the one after Pos.
        /// </summary>
        public void ResetCurveColors(ushort Pos)
        {
            if (Pos < CurveColors.Length)
                AktColorPos = Pos;
            else
                AktColorPos = 0;
        }
        #endregion

        #region Printing

        /// <summary>
        /// Builds a new Diagram without buttons that takes over this chart's XAxis, Y axis list,
        /// curves and marker lines by reference. DiagrammverweiseSetzen then points their D
        /// back-references at the clone, and they belong to it until miDiagPrint_Click sets them
        /// back.
        /// </summary>
        private Diagram CloneForPrint()
        {
            Diagram D = new Diagram();
            D.XAxis = this.XAxis;
            D.XAxis.D = D;
            D.YAxisList = YAxisList;
            D.AktYAxis = AktYAxis;
            foreach (Curve C in Curves)
            {
                D.AddCurveForPrint(C);
            }
            foreach (MarkerLine M in MarkerLines)
            {
                D.AddMarkerLine(M);
            }
            D.ButtonsVisible = false;
            D.Header = Header;
            D.HeaderTextSize = HeaderTextSize;
            D.LegendeVisible = LegendeVisible;
            D.SupressXAxis = SupressXAxis;
            DiagrammverweiseSetzen(D);
            return D;
        }

        /// <summary>
        /// Points the X axis, every Y axis, and every curve and marker line of D at D. D also takes
        /// this chart's Y axis list.
        /// </summary>
        private void DiagrammverweiseSetzen(Diagram D)
        {
            #region Refresh
            D.XAxis.D = D;
            D.YAxisList = YAxisList;
            foreach (YAxis YA in D.YAxisList)
            {
                YA.D = D;
            }
            foreach (Curve C in D.Curves)
            {
                C.D = D;
            }
            foreach (MarkerLine M in D.MarkerLines)
            {
                M.D = D;
            }
            #endregion
        }

        /// <summary>
        /// One fixed page of the printable size minus 60 wide and 100 high, in device-independent
        /// units. The clone gets the page size, sits at 30, 50 on it, and has a transparent
        /// background.
        /// </summary>
        private FixedDocument CreateDocument(double Width, double Height)
        {
            FixedDocument doc = new FixedDocument();

            FixedPage p2 = new FixedPage();
            p2.Width = Width - 60;
            p2.Height = Height - 100;

            PageContent pc2 = new PageContent();
            ((IAddChild)pc2).AddChild(p2);
            doc.Pages.Add(pc2);

            Diagram LastDiagram = CloneForPrint();

            LastDiagram.Width = p2.Width;
            LastDiagram.Height = p2.Height;
            FixedPage.SetLeft(LastDiagram, 30);
            FixedPage.SetTop(LastDiagram, 50);
            p2.Children.Add(LastDiagram);

            LastDiagram.Background = Brushes.Transparent;
            LastDiagram.Redraw();
            return doc;
        }

        #endregion 

        /// <summary>
        /// Raised only from the MaxCurvePoints setter.
        /// </summary>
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
