/*
 * Displays the min/max entries of a Diagram in a data grid and relays user actions outward: the
 * min and max buttons of a row raise ShowMinMax with that row's entry, and selecting or clicking a
 * row raises MinMaxEntrySelected. The back button restores the diagram's previous zoom range. Its
 * visibility follows whether the X axis has saved zoom ranges and is refreshed after each button
 * action and once a second by a DispatcherTimer, so zoom changes made elsewhere also show up.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Microsoft.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace Diagramm
{
  public partial class MinMaxWindow : Window
  {
    public event ShowMinMaxEventHandler ShowMinMax;
    public event MinMaxEntrySelectedEventHandler MinMaxEntrySelected;

    private DispatcherTimer Timer;

    /// <summary>
    /// Returns null if the grid's source is not an ObservableCollection&lt;MinMaxEntry&gt;.
    /// </summary>
    public ObservableCollection<MinMaxEntry> MinMaxEntries 
    {
      get
      {
        return DG.ItemsSource as ObservableCollection<MinMaxEntry>;
      }
      set
      {
        DG.ItemsSource = value;
      }
    }

    private Diagram D;

    public Visibility ZurückBtnVisible
    {
      get
      {
        return ((D.XAxis.ZoomRangeStack.Count > 0)?Visibility.Visible:Visibility.Collapsed);
      }
    }

    public string Header
    {
      get { return Title; }
      set { Title = value; }
    }

    public int SelectedMinMaxIndex
    {
      get { return DG.SelectedIndex; }
      set { DG.SelectedIndex = value; }
    }

    public MinMaxEntry SelectedMinMaxEntry
    {
      get { return DG.SelectedItem as MinMaxEntry; }
    }

    /// <summary>
    /// Chains to the parameterless constructor so InitializeComponent creates DG and bZurück before
    /// they are used here.
    /// </summary>
    public MinMaxWindow(Diagram D, ObservableCollection<MinMaxEntry> MinMax_Entries) : this()
    {
      this.D = D;
      this.MinMaxEntries = MinMax_Entries;

      this.Timer = new DispatcherTimer();
      this.Timer.Interval = new TimeSpan(0, 0, 1);
      this.Timer.Tick += new EventHandler(Timer_Tick);
      this.Timer.Start();
    }

    void Timer_Tick(object sender, EventArgs e)
    {
      this.bZurück.Visibility = ZurückBtnVisible;
    }

    public MinMaxWindow()
    {
        InitializeComponent();
    }

    private void bMinwertAnzeigen_Click(object sender, RoutedEventArgs e)
    {
      // The clicked button's DataContext is the row's entry; both buttons raise the same event
      // with the same entry, so only the sender tells them apart.
      MinMaxEntry ME = (e.Source as Button).DataContext as MinMaxEntry;
      if (ShowMinMax != null) ShowMinMax(sender, ME);
      this.bZurück.Visibility = ZurückBtnVisible;
    }

    private void bMaxwertAnzeigen_Click(object sender, RoutedEventArgs e)
    {
      MinMaxEntry ME = (e.Source as Button).DataContext as MinMaxEntry;
      if (ShowMinMax != null) ShowMinMax(sender, ME);
      this.bZurück.Visibility = ZurückBtnVisible;
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        this.Hide();
    }

    /// <summary>
    /// The running timer would keep ticking and keep the closed window alive.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      if (this.Timer != null) this.Timer.Stop();
    }

    private void DG_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Ignores deselections, and when several rows are added only the first is reported.
      if (e.AddedItems.Count < 1) return;
      MinMaxEntry ME = e.AddedItems[0] as MinMaxEntry;
      if (MinMaxEntrySelected != null) MinMaxEntrySelected(ME);
    }

    private void DG_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Fires again for a row that is already selected, which SelectionChanged would not report.
      MinMaxEntry ME = DG.SelectedItem as MinMaxEntry;
      if (ME == null) return;
      if (MinMaxEntrySelected != null) MinMaxEntrySelected(ME);
    }

    private void bZurück_Click(object sender, RoutedEventArgs e)
    {
      D.RestoreLastZoomRange();
      this.bZurück.Visibility = ZurückBtnVisible;
    }
  }
}
