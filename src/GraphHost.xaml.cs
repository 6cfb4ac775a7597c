/*
 * Hosts a chart of logged readings taken from a database and lets the user choose, shift, compare,
 * label, save, print and capture them. Objects passed in or dropped are walked recursively for
 * meters and base stations, and each of their logging functions becomes a trace by way of
 * AddLoggedData, SetupTrace and AddTraceToChart. Traces with the same data type key share one Y
 * axis, one list of convertible units and one current unit, held in three dictionaries keyed by
 * that key. Selecting a trace in the legend runs LegendSelectionChanged, which refreshes the
 * units, interval and overlay interval combos, trace isolation and axis placement. Overlay mode
 * copies the selected trace onto its own date axis, which can be shifted by days, and Compare
 * plots the difference between the two. The ViewRangeStart and ViewRangeEnd properties and the
 * chart's visible range are kept in step, with m_IgnoreChartRangeChanges set while either side
 * pushes its value to the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shapes;
using Valmebex.Graph;
using Valmebex.Graph.DataModel;
using Valmebex.Graph.DataModel.AxisCalculation;
using Valmebex.Graph.DataModel.EventArgs;
using Valmebex.Graph.DataModel.RenderOptions;
using Valmebex.Graph.Elements;
using Valmebex.UILibrary;
using Valmebex.UILibrary.Wpf;
using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using PluginResources = Valmebex.GraphPlugin.Resources;


namespace Valmebex.GraphPlugin
{
	/// <summary>
	/// Interaction logic for GraphHost.xaml
	/// </summary>
	public partial class GraphHost : UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		#region Constants
		/// <summary>
		/// X axis key given to Chart.GetNewTrace for ordinary traces and for the compare trace.
		/// </summary>
		public const string DATETIME_AXIS_KEY = "dateaxis";
		/// <summary>
		/// X axis key used only by the overlay trace, whose axis transform is then shifted on its
		/// own by OffsetOverlay.
		/// </summary>
		public const string DATETIME_AXIS_OVERLAY_KEY = "dateaxis_overlay";

		/// <summary>
		/// Passed as both size arguments to ChartLabel.Edit whenever a label is opened for editing.
		/// </summary>
		private readonly Size LABEL_EDIT_SIZE = new Size(150, 50);
		/// <summary>
		/// Stroke colour of the overlay trace. It replaces the palette colour that AddLoggedData
		/// gave it.
		/// </summary>
		private readonly Color OVERLAY_COLOUR = System.Windows.Media.Colors.DarkMagenta;
		/// <summary>
		/// Stroke colour of the difference trace built by CreateCompareTrace.
		/// </summary>
		private readonly Color COMPARE_COLOUR = System.Windows.Media.Colors.RoyalBlue;
		/// <summary>
		/// Opacity of the stroke brush made in PopulateTraceColors.
		/// </summary>
		private const double ALPHA_STROKE = 1;
		/// <summary>
		/// Opacity of the fill brush made in PopulateTraceColors.
		/// </summary>
		const double ALPHA_FILL = .2;
		#endregion

		#region Private Fields
		/// <summary>
		/// Palette handed out in order by PopulateTraceColors. After eight traces the index wraps,
		/// so the ninth trace is red again.
		/// </summary>
		private Color[] m_ColorList = new Color[] {
			System.Windows.Media.Colors.Red,
			System.Windows.Media.Colors.Blue,
			System.Windows.Media.Colors.Green,
			System.Windows.Media.Colors.Purple,
			System.Windows.Media.Colors.MediumSlateBlue,
			System.Windows.Media.Colors.Peru,
			System.Windows.Media.Colors.Teal,
			System.Windows.Media.Colors.Maroon
		};
		/// <summary>
		/// Set while this control pushes a range into the chart or into the ViewRange properties.
		/// The property callbacks and Chart_RangeChanged test it so a change is not echoed back to
		/// where it came from.
		/// </summary>
		private bool m_IgnoreChartRangeChanges = false;
		/// <summary>
		/// Backing list for the TraceData property and the legend's normal ItemsSource. The overlay
		/// trace is added to it through AddLoggedData, but the compare trace is not.
		/// </summary>
		private ObservableCollection<TraceData> m_TraceDataCollection = new ObservableCollection<TraceData>();
		/// <summary>
		/// One Y axis per data type key. The first trace of a key supplies the axis, and later
		/// traces of that key are moved onto it in SetupTrace.
		/// </summary>
		private Dictionary<string, Axis> m_ValueAxisList = new Dictionary<string, Axis>();
		/// <summary>
		/// Unit currently shown for each data type key. SetupTrace fills it with a default, and
		/// ConvertUnits replaces it.
		/// </summary>
		private Dictionary<string, DataUnitsType> m_CurrentUnitsDict = new Dictionary<string, DataUnitsType>();
		/// <summary>
		/// Units each data type key can be converted to. LegendSelectionChanged uses the list as
		/// the source of the units combo.
		/// </summary>
		private Dictionary<string, List<DataUnitsType>> m_UnitsCollections = new Dictionary<string, List<DataUnitsType>>();
		/// <summary>
		/// Palette slot that PopulateTraceColors hands out next.
		/// </summary>
		private int m_ColourIndex = 0;
		private bool m_IsDataCompareAbsolute = false;
		/// <summary>
		/// True from LabelMoveeOn until LabelMoveOff. While it is set, the next chart area click
		/// places m_LabelToMove.
		/// </summary>
		private bool m_MovingLabel = false;
		private ChartLabel m_LabelToMove = null;
		/// <summary>
		/// The view value of the first Region Zoom click, or null before it.
		/// </summary>
		private double? m_RegionZoomStart = null;
		/// <summary>
		/// Database supplied to the constructor. It is used for object recursion, logged and event
		/// data, and saving.
		/// </summary>
		private DataBase m_Database;
		/// <summary>
		/// Trace that was selected when overlay mode began. The overlay copies it, and Compare
		/// subtracts the overlay from it.
		/// </summary>
		private TraceData m_RootOverlayTrace;
		/// <summary>
		/// Copy of the root trace on the overlay X axis. It is null outside overlay mode.
		/// </summary>
		private TraceData m_OverlayTrace;
		/// <summary>
		/// Difference trace, created once and refilled on each compare. It is set back to null when
		/// overlay mode ends.
		/// </summary>
		private TraceData m_CompareTrace;
		/// <summary>
		/// Fixed overlay step choices, built once. AddOverlayIntervals filters them against the
		/// selected trace's interval each time the selection changes.
		/// </summary>
		private ComboBoxItem[] m_OverlayIntervalOptions;
		#endregion

		#region Public Properties
		#region ViewRangeStart
		/// <summary>
		/// Start of the visible date range. Chart_RangeChanged writes it, and setting it from
		/// outside moves the chart through SetDateRange.
		/// </summary>
		public DateTime ViewRangeStart {
			get { return (DateTime)GetValue(ViewRangeStartProperty); }
			set { SetValue(ViewRangeStartProperty, value); }
		}
		/// <summary>
		/// Defaults to midnight of today. Every change runs OnViewRangeStartChanged.
		/// </summary>
		public static readonly DependencyProperty ViewRangeStartProperty =
			DependencyProperty.Register("ViewRangeStart", typeof(DateTime), typeof(GraphHost),
				new UIPropertyMetadata(System.DateTime.Today, OnViewRangeStartChanged));
		private static  void OnViewRangeStartChanged(DependencyObject sender,
			DependencyPropertyChangedEventArgs e)
		{
			GraphHost host = sender as GraphHost;
			// When Chart_RangeChanged is the writer, the flag is set, so the chart is not told to
			// view the range it has just reported.
			if (!host.m_IgnoreChartRangeChanges) host.SetDateRange();
		}
		#endregion

		#region ViewRangeEnd
		/// <summary>
		/// Gets or sets the end of the date/time that must be displayed in the graph.
		/// </summary>
		public DateTime ViewRangeEnd {
			get { return (DateTime)GetValue(ViewRangeEndProperty); }
			set { SetValue(ViewRangeEndProperty, value); }
		}

		/// <summary>
		/// Dependency registration of the <see cref="ViewRangeEnd"/> property.
		/// </summary>
		public static readonly DependencyProperty ViewRangeEndProperty =
			DependencyProperty.Register("ViewRangeEnd", typeof(DateTime), typeof(GraphHost),
				new PropertyMetadata(System.DateTime.Now, OnViewRangeEndChanged));

		/// <summary>
		/// Works like OnViewRangeStartChanged, but for the end of the range.
		/// </summary>
		private static void OnViewRangeEndChanged(DependencyObject sender,
			DependencyPropertyChangedEventArgs e)
		{
			GraphHost host = sender as GraphHost;
			if (!host.m_IgnoreChartRangeChanges) host.SetDateRange();
		}
		#endregion

		#region DateTimeAxis
		/// <summary>
		/// Null until SetupTrace takes the X axis of the first trace. Several methods return early
		/// while it is null.
		/// </summary>
		private Axis m_DateTimeAxis;
		/// <summary>
		/// The Axis on the Chart that displays the date/time.
		/// </summary>
		public Axis DateTimeAxis {
			get { return m_DateTimeAxis; }
			// The setter raises PropertyChanged, so bindings pick up the axis once the first trace
			// provides it.
			private set {
				m_DateTimeAxis = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DateTimeAxis"));
				}
			}
		}

		#endregion

		#region SelectedTrace
		/// <summary>
		/// The legend's selected item as a TraceData. It is null when nothing is selected or when
		/// the selected item is not a TraceData.
		/// </summary>
		public TraceData SelectedTrace {
			get {
				if (m_Legend != null) {
					return m_Legend.SelectedItem as TraceData;
				} else {
					return null;
				}
			}
		}
		#endregion

		#region DateTimeAxisCalculator
		/// <summary>
		/// Gets the DateTimeAxisCalculator of the DateTimeAxis.
		/// </summary>
		public DateTimeAxisCalculator DateTimeAxisCalculator {
			// Only usable once the first trace has set m_DateTimeAxis. Before that, this getter
			// dereferences null.
			get { return m_DateTimeAxis.AxisCalculator as DateTimeAxisCalculator; }
		}
		#endregion

		#region TraceData
		/// <summary>
		/// Gets the Collection of TraceData instances added to this graph.
		/// </summary>
		public ObservableCollection<TraceData> TraceData {
			get { return m_TraceDataCollection; }
		}
		#endregion
		#endregion

		#region Constructor
		/// <summary>
		/// Fills both interval lists and adds every DataRange value to the range combo with its
		/// translated text. Index 8 in the list built by AddIntervals is the 20 minute entry. No
		/// trace is selected yet, so RederiveSelectedTrace does nothing when that selection
		/// changes.
		/// </summary>
		public GraphHost(DataBase a_Database)
		{
			InitializeComponent();
			m_Database = a_Database;
			AddIntervals();
			foreach (DataRange dataRange in Enum.GetValues(typeof(DataRange)))
				m_ComboBox_DataRange.Items.Add(new EnumUIObject(dataRange, dataRange.ToTranslatedString(typeof(DataRange), PluginResources.ResourceManager, "strDataRange")));
			m_ComboBox_Interval.SelectedIndex = 8;
		}

		/// <summary>
		/// Adds 19 fixed spans, from 1 minute to 1 week, to the interval combo. The overlay options
		/// are only created here and are put into their combo later by AddOverlayIntervals.
		/// </summary>
		private void AddIntervals()
		{
			AddIntervalComboItem(m_ComboBox_Interval, "1 " + PluginResources.strIntervalMinute, new TimeSpan(0, 0, 1, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "2 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 2, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "3 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 3, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "4 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 4, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "5 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 5, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "6 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 6, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "10 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 10, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "15 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 15, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "20 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 20, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "30 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 30, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "1 " + PluginResources.strIntervalHour, new TimeSpan(0, 1, 0, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "2 " + PluginResources.strIntervalHours, new TimeSpan(0, 2, 0, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "3 " + PluginResources.strIntervalHours, new TimeSpan(0, 3, 0, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "4 " + PluginResources.strIntervalHours, new TimeSpan(0, 4, 0, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "5 " + PluginResources.strIntervalHours, new TimeSpan(0, 5, 0, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "6 " + PluginResources.strIntervalHours, new TimeSpan(0, 6, 0, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "12 " + PluginResources.strIntervalHours, new TimeSpan(0, 12, 0, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "1 " + PluginResources.strIntervalDay, new TimeSpan(1, 0, 0, 0));
			AddIntervalComboItem(m_ComboBox_Interval, "1 " + PluginResources.strIntervalWeek, new TimeSpan(7, 0, 0, 0));

			// A month step is a flat 30 days and a year step a flat 365 days, so shifting by
			// either ignores calendar lengths.
			m_OverlayIntervalOptions = new ComboBoxItem[] {
				GetComboBoxItem(m_ComboBox_OverlayControlInterval, "15 " + PluginResources.strIntervalMinutes, new TimeSpan(0, 0, 15, 0)),
				GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalHour, new TimeSpan(0, 1, 0, 0)),
				GetComboBoxItem(m_ComboBox_OverlayControlInterval, "12 " + PluginResources.strIntervalHours, new TimeSpan(0, 12, 0, 0)),
				GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalDay, new TimeSpan(1, 0, 0, 0)),
				GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalWeek, new TimeSpan(7, 0, 0, 0)),
				GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalMonth, new TimeSpan(30, 0, 0, 0)),
				GetComboBoxItem(m_ComboBox_OverlayControlInterval, "1 " + PluginResources.strIntervalYear, new TimeSpan(365, 0, 0, 0))
			};
		}

		private void AddOverlayIntervals()
		{
			// Uses a 50 millisecond base, which divides every listed option evenly, so all seven
			// options are kept.
			AddOverlayIntervals(new TimeSpan(0, 0, 0, 0, 50));
		}

		/// <summary>
		/// Keeps only the options for which the larger of the two spans is an exact multiple of the
		/// smaller, and preselects the 1 day option when it is kept. For a 20 minute trace, 15
		/// minutes is dropped and the hour, 12 hour, day, week, 30 day and 365 day options stay. A
		/// zero interval makes the modulo divide by zero.
		/// </summary>
		private void AddOverlayIntervals(TimeSpan a_MinInterval)
		{
			m_ComboBox_OverlayControlInterval.Items.Clear();
			int indexOfDay = 0;
			foreach (ComboBoxItem item in m_OverlayIntervalOptions) {
				TimeSpan intervalTimeSpan = (TimeSpan)item.Tag;
				// Despite the names, minTicks holds the larger and maxTicks the smaller of the two
				// tick counts.
				long minTicks = Math.Max(a_MinInterval.Ticks, intervalTimeSpan.Ticks);
				long maxTicks = Math.Min(a_MinInterval.Ticks, intervalTimeSpan.Ticks);
				if (minTicks % maxTicks == 0) {
					m_ComboBox_OverlayControlInterval.Items.Add(item);
					// Only the 1 day option has TotalDays equal to 1.
					if (intervalTimeSpan.TotalDays == 1) indexOfDay = m_ComboBox_OverlayControlInterval.Items.IndexOf(item);
				}
			}

			// When the day option was dropped, for example for a 7 hour interval that does not
			// divide 24 hours, indexOfDay stays 0 and the first kept option is selected.
			m_ComboBox_OverlayControlInterval.SelectedIndex = indexOfDay;
		}

		private ComboBoxItem GetComboBoxItem(ComboBox a_Parent, string a_Text, TimeSpan timeSpan)
		{
			// The Tag carries the TimeSpan. Every handler reads the span back by casting Tag.
			return new ComboBoxItem() { Content = a_Text, Tag = timeSpan };
		}

		private void AddIntervalComboItem(ComboBox a_Parent, string a_Text, TimeSpan timeSpan)
		{
			a_Parent.Items.Add(GetComboBoxItem(a_Parent, a_Text, timeSpan));
		}
		#endregion

		#region Data Functions
		/// <summary>
		/// Saves all dirty events to database using a wait cursor.
		/// </summary>
		public void SaveAll()
		{
			foreach (TraceData trace in m_TraceDataCollection) {
				if (trace.NeedsSaving) {
					// The wait cursor is shown only around each individual save, and the arrow is
					// restored after each one.
					this.Cursor = Cursors.Wait;
					SaveLoggedData(trace);
					this.Cursor = Cursors.Arrow;
				}
			}
		}

		public void AddPWObject(PWObject a_Data)
		{
			List<PWObject> graphableObjects = new List<PWObject>();
			// RecurseObjects calls this handler for each object under a_Data and passes
			// graphableObjects as its state. The handler appends the meters and base stations it
			// meets.
			RecurseObjectsHandler handler = new RecurseObjectsHandler(this.IsGraphableRecurseHandler);
			// Taken before anything is added. AddTraceToChart already fits the view when the
			// chart's first trace arrives, so only later additions need the ViewTrace call at the
			// end.
			bool firstTrace = m_TraceDataCollection.Count == 0;
			m_Database.RecurseObjects(handler, a_Data, graphableObjects);
			foreach (PWObject graphableObject in graphableObjects) {
				switch (graphableObject.DataObjectType) {
					case ObjectType.Meter:
						LoggingFunction loggedData = m_Database.GetLoggedData(graphableObject);
						// Alarm readings are drawn as points and every other readings type as a
						// filled area.
						switch (loggedData.ReadingsType.ReadingsTypeEnum) {
							case ReadingsTypeEnum.Alarm:
								AddLoggedData(loggedData, DrawMode.Point, "", DATETIME_AXIS_KEY);
								break;
							default:
								AddLoggedData(loggedData, DrawMode.Area, "", DATETIME_AXIS_KEY);
								break;
						}
						break;
					case ObjectType.BaseStation:
						AddEventData(graphableObject);
						break;
				}
			}
			// SelectedTrace here is the trace added last, because AddTraceToChart selects each new
			// trace in the legend.
			if (!firstTrace) ViewTrace(SelectedTrace, false);
		}

		/// <summary>
		/// Reads the block type and channel from the object's CustomValues and handles only relay,
		/// digital and counter blocks. It builds a raw function, a 15 minute average and a running
		/// total derived from that average. A relay adds the raw points; digital adds the raw line
		/// and the average; counter adds all three. When no block matches the channel, nothing is
		/// added.
		/// </summary>
		private void AddEventData(PWObject a_Data)
		{
			EventData eventData = m_Database.GetEventData(a_Data);
			EventDataBlockTypes type = (EventDataBlockTypes)a_Data.CustomValues["EventDataType"];
			string channel = (string)a_Data.CustomValues["Channel"];
			switch (type) {
				case EventDataBlockTypes.Relay:
				case EventDataBlockTypes.Digital:
				case EventDataBlockTypes.Counter:
					EventDataBlock eventDataBlock = eventData.GetEventDataBlock(type, channel);
					if (eventDataBlock != null) {
						LoggingFunction nonDerivedLoggingFunction = eventData.CreateNonDerivedLoggingFunction(eventDataBlock);
						// The average starts at 15 minutes. RederiveSelectedTrace rebuilds it when
						// another interval is picked.
						LoggingFunction averageLoggingFunction = eventData.CreateDerivedLoggingFunction(new TimeSpan(0, 15, 0), eventDataBlock);
						LoggingFunction cumulativeLoggingFunction = averageLoggingFunction.CreateDerivedCumulativeTotalLoggingFunction(averageLoggingFunction.DataInterval, DataUnitsEnum.Count);
						switch (type) {
							case EventDataBlockTypes.Relay:
								AddLoggedData(nonDerivedLoggingFunction, DrawMode.Point, "", DATETIME_AXIS_KEY);
								break;
							case EventDataBlockTypes.Digital:
								AddLoggedData(nonDerivedLoggingFunction, DrawMode.Line, "", DATETIME_AXIS_KEY);
								AddLoggedData(averageLoggingFunction, DrawMode.Area, PluginResources.strDerivedAverage, DATETIME_AXIS_KEY);
								break;
							case EventDataBlockTypes.Counter:
								AddLoggedData(nonDerivedLoggingFunction, DrawMode.Line, "", DATETIME_AXIS_KEY);
								AddLoggedData(averageLoggingFunction, DrawMode.Area, PluginResources.strDerivedAverage, DATETIME_AXIS_KEY);
								AddLoggedData(cumulativeLoggingFunction, DrawMode.Point, PluginResources.strDerivedCumulativeTotal, DATETIME_AXIS_KEY);
								break;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Builds a trace on the given X axis and names it from the site, interval, readings type
		/// and function type, followed by the second word of the logged data name. A name of "Flow
		/// Rate" adds "Rate", and a one-word name adds nothing. SetupTrace runs before
		/// AddTraceToChart because it assigns the axes, units and points that AddTraceToChart uses
		/// to size the axis.
		/// </summary>
		private TraceData AddLoggedData(LoggingFunction a_LoggedData, DrawMode a_DrawMode, string a_CustomSuffix, string XAxisKey)
		{
			Trace trace = Chart.GetNewTrace(XAxisKey, Valmebex.GraphPlugin.TraceData.GetDataTypeKey(a_LoggedData));
			string[] splitName = a_LoggedData.Name.Split(' ');
			trace.Name = string.Format("{0} - {1} {2} {3} {4} {5}",
				a_LoggedData.SiteName,
				a_LoggedData.MostAppropriateDataIntervalUnits,
				a_LoggedData.MostAppropriateDataIntervalUnitsDesc,
				a_LoggedData.ReadingsType,
				a_LoggedData.Type,
				splitName.Length > 1 ? splitName[1] : string.Empty);
			trace.DrawOptions.DrawMode = a_DrawMode;
			TraceData traceData = new TraceData(trace, a_LoggedData);
			traceData.AdditionalInfo = a_CustomSuffix;
			SetupTrace(traceData, a_DrawMode);
			AddTraceToChart(traceData);
			return traceData;
		}

		/// <summary>
		/// Sets the axis transform so that desiredRange is mapped onto dataRange. The scale is
		/// dataSize / desiredSize, and the offset is dataStart - desiredStart * scale. With data 50
		/// to 250 and desired 0 to 100, the scale is 2 and the offset 50, so desired 0 gives 50 and
		/// desired 100 gives 250. A flat trace, with zero data size, leaves the transform
		/// unchanged.
		/// </summary>
		private void ScaleAxisToFitRange(Axis axis, Range dataRange, Range desiredRange)
		{
			if (dataRange.Size != 0) {
				// Calculate the amount of scale required to fit the range in the desired range.
				double scale = dataRange.Size / desiredRange.Size;
				// Set the scale on the axis transform.
				axis.Transform.Scale = scale;
				// Set the offset on the axis transform, offseting the range of the data by the platform range start.
				axis.Transform.Offset = dataRange.Start - (desiredRange.Start * scale);
			}
		}

		private delegate void TraceCreatedDelegate(Trace a_NewTrace, TimeSpan a_TimeTaken);

		/// <summary>
		/// Can be called from any thread. Off the UI thread it re-invokes itself synchronously
		/// through the Dispatcher and returns. Otherwise it records and draws the trace, loads its
		/// stored labels, selects it in the legend and resizes the legend columns.
		/// </summary>
		private void AddTraceToChart(TraceData a_TraceData)
		{
			if (!Dispatcher.CheckAccess()) {
				Dispatcher.Invoke(
					new Action<TraceData>(AddTraceToChart),
					a_TraceData);
				return;
			}
			m_TraceDataCollection.Add(a_TraceData);
			Chart.AddTrace(a_TraceData.Trace, false);
			// Only the first trace on a Y axis rescales that axis to the chart's current Y range.
			// Later traces that share the axis keep the transform already set.
			if (a_TraceData.Trace.YAxis.AttachedTraces.Length == 1) {
				Range currentRange = Chart.GetCurrentRange(AxisOrientation.Y);
				Range dataRange = new Range(a_TraceData.Trace.DataBounds.Top, a_TraceData.Trace.DataBounds.Bottom);
				ScaleAxisToFitRange(a_TraceData.Trace.YAxis, dataRange, currentRange);
			}
			LoadLabels(a_TraceData);
			m_Legend.SelectedItem = a_TraceData;

			AutoSizeLegendColumns();
			// The very first trace on the chart is fitted into view. AddPWObject fits later
			// additions.
			if (Chart.Traces.Count == 1)
				ViewTrace(a_TraceData, false);
		}

		private void PopulateTraceColors(Trace a_Trace)
		{
			// Takes the next palette colour and wraps the index back to 0 after the last entry.
			// Only the opaque stroke brush is assigned to the trace.
			Color col = m_ColorList[m_ColourIndex++];
			if (m_ColourIndex == m_ColorList.Length) m_ColourIndex = 0;
			SolidColorBrush brush = new SolidColorBrush(col);
			brush.Opacity = ALPHA_STROKE;
			SolidColorBrush fillBrush = new SolidColorBrush(col);
			fillBrush.Opacity = ALPHA_FILL;
			a_Trace.DrawOptions.StrokeColour = brush;
		}

		/// <summary>
		/// Prepares a new trace before it is added to the chart. The first trace ever gives up its
		/// X axis as the shared date axis, with a calculator whose zero is today's date. Each data
		/// type key is registered once, with its convertible units, Y axis, axis labels and default
		/// unit. The logged data is then parsed into points in the key's current unit, and the
		/// trace is given a colour.
		/// </summary>
		private void SetupTrace(TraceData a_NewTraceData, DrawMode a_DrawMode)
		{
			String dataTypeKey = a_NewTraceData.DataTypeKey;
			if (m_DateTimeAxis == null) {
				DateTimeAxis = a_NewTraceData.Trace.XAxis;
				DateTimeAxis.AxisCalculator = AxisCalculators.GetDateTimeCalculator(DateTime.Now.Date);
				DateTimeAxis.Label = string.Empty;
			}
			if (!m_UnitsCollections.ContainsKey(dataTypeKey)) {
				LoggingFunctionEnum func = a_NewTraceData.LoggedData.Type;
				// For alarm readings, the units are looked up for a different function. A
				// cumulative total becomes an alarm count, and an average or maximum becomes an
				// alarm duration.
				if (a_NewTraceData.LoggedData.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Alarm) {
					switch (a_NewTraceData.LoggedData.Type.LoggingFunctionEnum) {
						case LoggingFunctionEnum.CumulativeTotal:
							func = LoggingFunctionEnum.AlarmCount;
							break;
						case LoggingFunctionEnum.Average:
						case LoggingFunctionEnum.Maximum:
							func = LoggingFunctionEnum.AlarmDuration;
							break;
					}
				}
				DataUnitsType[] convertableUnitsArray = DataUnitsType.GetConvertableUnits(func, a_NewTraceData.LoggedData.DataUnits.DataUnitsEnum);
				// A null result becomes an empty list, so the units combo still gets a source.
				if (convertableUnitsArray == null) convertableUnitsArray = new DataUnitsType[0];
				m_UnitsCollections.Add(dataTypeKey, new List<DataUnitsType>(convertableUnitsArray));
			}

			if (!m_ValueAxisList.ContainsKey(dataTypeKey)) {
				m_ValueAxisList.Add(dataTypeKey, a_NewTraceData.Trace.YAxis);
				m_ValueAxisList[dataTypeKey].UnitAbbreviation = a_NewTraceData.LoggedData.DataUnits.ShortDescription;
				m_ValueAxisList[dataTypeKey].UnitLabel = a_NewTraceData.LoggedData.DataUnits.Description;
				if (a_NewTraceData.LoggedData.IsCumulative()) {
					m_ValueAxisList[dataTypeKey].Label = string.Format("{0} - {1}",
						a_NewTraceData.LoggedData.Type.LoggingFunctionEnum.ToTranslatedString(typeof(LoggingFunctionEnum), PluginResources.ResourceManager, "strReadingType"),
						a_NewTraceData.LoggedData.ReadingsType.ReadingsTypeEnum.ToTranslatedString(typeof(ReadingsTypeEnum), PluginResources.ResourceManager, "strReadingType"));
				} else {
					m_ValueAxisList[dataTypeKey].Label = a_NewTraceData.LoggedData.Type.LoggingFunctionEnum.ToTranslatedString(typeof(LoggingFunctionEnum), PluginResources.ResourceManager, "strReadingType");
				}
				switch (a_NewTraceData.LoggedData.Type.LoggingFunctionEnum) {
					case LoggingFunctionEnum.Status:
						// Status data gets the state calculator on its Y axis.
						m_ValueAxisList[dataTypeKey].AxisCalculator = AxisCalculators.GetStateCalculator(m_ValueAxisList[dataTypeKey]);
						break;
				}
			} else {
				// A key already seen reuses its stored axis, so all traces of one data type share
				// a scale and unit labels.
				a_NewTraceData.Trace.YAxis = m_ValueAxisList[dataTypeKey];
			}

			if (!m_CurrentUnitsDict.ContainsKey(a_NewTraceData.DataTypeKey)) {
				DataUnitsType defaultUnit = DataUnitsType.GetDefaultUnits(a_NewTraceData.LoggedData);
				// For cumulative data, counter blocks default to Count and digital blocks to
				// Litre. Every other block type keeps GetDefaultUnits.
				if (a_NewTraceData.LoggedData.IsCumulative()) {
					switch (a_NewTraceData.GetEventBlockType()) {
						case EventDataBlockTypes.Relay:
						case EventDataBlockTypes.Pulse:
						case EventDataBlockTypes.Aggregate:
						case EventDataBlockTypes.Unavailable:
							break;
						case EventDataBlockTypes.Counter:
							defaultUnit = new DataUnitsType(DataUnitsEnum.Count);
							break;
						case EventDataBlockTypes.Digital:
							defaultUnit = new DataUnitsType(DataUnitsEnum.Litre);
							break;
						default:
							break;
					}
				}
				m_CurrentUnitsDict.Add(a_NewTraceData.DataTypeKey, defaultUnit);
			}
			// Needs DateTimeAxisCalculator, which is why the date axis is set at the top of this
			// method, and needs the unit entry added just above.
			a_NewTraceData.ParseLoggingFunction(a_NewTraceData.LoggedData, DateTimeAxisCalculator, m_CurrentUnitsDict[a_NewTraceData.DataTypeKey]);
			PopulateTraceColors(a_NewTraceData.Trace);
		}
		#endregion

		#region Data Display / UI Functions
		/// <summary>
		/// Updates the visible part of the chart depending on the m_ComboBox_DataRange value.
		/// </summary>
		private void UpdateDataRange()
		{
			if (!IsLoaded) return;
			if (m_DateTimeAxis == null) return;

			bool doAnimation = true;
			Range visibleRange = null;

			// With nothing selected, the end is the latest DataFinish among all traces, but never
			// earlier than now. With a selection, it is that trace's DataFinish, even if that is
			// in the past.
			DateTime lastReading = DateTime.Now;
			if (SelectedTrace == null) {
				if (TraceData.Count > 0) {
					foreach (TraceData traceData in TraceData) {
						if (traceData.LoggedData.DataFinish > lastReading) {
							lastReading = traceData.LoggedData.DataFinish;
						}
					}
				}
			} else {
				lastReading = SelectedTrace.LoggedData.DataFinish;
			}
			DateTimeAxisCalculator dateAxisCalculator = m_DateTimeAxis.AxisCalculator as DateTimeAxisCalculator;
			switch ((DataRange)(m_ComboBox_DataRange.SelectedItem as EnumUIObject).Value) {
				case DataRange.Last24Hours:
					double last24Hours = dateAxisCalculator.DateTimeToDouble(lastReading);
					visibleRange = new Range(last24Hours - 1, last24Hours);
					break;
				case DataRange.Last7Days:
					if (m_DateTimeAxis != null) {
						double last7Days = dateAxisCalculator.DateTimeToDouble(lastReading);
						visibleRange = new Range(last7Days - 7, last7Days);
					}
					break;
				case DataRange.LastWeek: {
						DateTime currentTime = System.DateTime.Now;
						// This is the Sunday before this week's Monday and the next line moves to
						// Monday. On a Wednesday it goes back 3 days, on a Sunday 7.
						DateTime thisWeekStart = currentTime.Date.AddDays(-(((int)currentTime.Date.DayOfWeek + 6) % 7) - 1);
						DateTime weekStart = thisWeekStart.AddDays(1); // Bias placing monday at start of week.
						visibleRange = new Range(DateTimeAxisCalculator.DateTimeToDouble(weekStart.AddDays(-7)),
							DateTimeAxisCalculator.DateTimeToDouble(weekStart));
					}
					break;
				case DataRange.ThisWeek: {
						DateTime currentTime = System.DateTime.Now;
						// Finds the same Monday as the LastWeek case. The range runs from that
						// Monday to the next Monday, seven days later.
						DateTime thisWeekStart = currentTime.Date.AddDays(-(((int)currentTime.Date.DayOfWeek + 6) % 7) - 1);
						DateTime weekStart = thisWeekStart.AddDays(1); // Bias placing monday at start of week.
						visibleRange = new Range(DateTimeAxisCalculator.DateTimeToDouble(weekStart),
							DateTimeAxisCalculator.DateTimeToDouble(weekStart) + 7);
					}
					break;
				case DataRange.Last2Weeks:
					double last2Weeks = dateAxisCalculator.DateTimeToDouble(lastReading);
					visibleRange = new Range(last2Weeks - (7 * 2), last2Weeks);
					break;
				case DataRange.Last30Days:
					double last30Days = dateAxisCalculator.DateTimeToDouble(lastReading);
					visibleRange = new Range(last30Days - 30, last30Days);
					break;
				case DataRange.LastMonth: {
						DateTime currentTime = System.DateTime.Now;
						// Moves back to the 1st of the month. On the 17th it adds -16 days.
						// LastMonth then runs from the 1st of the previous month to the 1st of
						// this month.
						DateTime monthStart = currentTime.Date.AddDays(-currentTime.Day + 1);
						DateTime endRange = monthStart;
						DateTime startRange = endRange.AddMonths(-1);
						visibleRange = new Range(DateTimeAxisCalculator.DateTimeToDouble(startRange),
							DateTimeAxisCalculator.DateTimeToDouble(endRange));
					}
					break;
				case DataRange.ThisMonth: {
						DateTime currentTime = System.DateTime.Now;
						DateTime monthStart = currentTime.Date.AddDays(-currentTime.Day + 1);
						DateTime startRange = monthStart;
						DateTime endRange = startRange.AddMonths(1);
						visibleRange = new Range(DateTimeAxisCalculator.DateTimeToDouble(startRange),
							DateTimeAxisCalculator.DateTimeToDouble(endRange));
					}
					break;
				case DataRange.LastYear:
					double lastYear = dateAxisCalculator.DateTimeToDouble(lastReading);
					visibleRange = new Range(lastYear - 365, lastYear);
					break;
				case DataRange.ThisYear: {
						DateTime currentTime = System.DateTime.Now;
						// Moves back to 1 January. On day 40 of the year it adds -39 days.
						DateTime yearStart = currentTime.Date.AddDays(-System.DateTime.Now.DayOfYear + 1);
						DateTime startRange = yearStart;
						DateTime endRange = startRange.AddYears(1);
						visibleRange = new Range(DateTimeAxisCalculator.DateTimeToDouble(startRange),
							DateTimeAxisCalculator.DateTimeToDouble(endRange));
					}
					break;
			}
			if (SelectedTrace != null) {
				// A preset without a case above leaves the range null, and a default Range is used
				// in its place.
				if (visibleRange == null) visibleRange = new Range();
				// The day values are passed through the selected trace's X axis scale and offset
				// before viewing.
				visibleRange.Start = SelectedTrace.Trace.XAxis.ApplyScaleAndOffset(visibleRange.Start);
				visibleRange.End = SelectedTrace.Trace.XAxis.ApplyScaleAndOffset(visibleRange.End);

				// While the flag is set, a range change reported by the chart only resizes the
				// legend columns. This keeps Chart_RangeChanged from resetting the preset combo
				// that caused it.
				m_IgnoreChartRangeChanges = true;
				Chart.ViewRange(visibleRange, AxisOrientation.X, doAnimation, true);
				m_IgnoreChartRangeChanges = false;
			}
		}

		/// <summary>
		/// Enables or disables overlay mode. Enabling records the selected trace as the root,
		/// creates the overlay copy, and makes the legend show only those two with the root
		/// selected. Disabling rebinds the legend to all traces, reselects the root, and removes
		/// the overlay trace from the chart and the collection. The compare trace is dropped along
		/// with it.
		/// </summary>
		private void ToggleOverlayMode(TraceData a_TraceToOverlay, bool a_OverlayStatus)
		{
			const bool ENABLE_OVERLAY = true;

			switch (a_OverlayStatus) {
				case ENABLE_OVERLAY:
					m_Button_Compare.IsEnabled = true;
					m_Button_IssolateSelected.IsEnabled = false;
					m_RootOverlayTrace = a_TraceToOverlay;
					m_Button_Compare.Visibility = Visibility.Visible;
					m_ComboBox_OverlayControlInterval.Visibility = Visibility.Visible;
					m_StackPanel_OverlayOffsetControls.Visibility = Visibility.Visible;
					// AddLoggedData, called from here, adds the overlay to m_TraceDataCollection
					// and the chart and selects it. The root is reselected a few lines below.
					TraceData overlayTrace = CreateOverlayTrace(a_TraceToOverlay);
					if (overlayTrace != null) m_OverlayTrace = overlayTrace;
					// WPF does not allow direct use of Items while ItemsSource is set, so the
					// binding is cleared first.
					m_Legend.ItemsSource = null;
					m_Legend.Items.Add(m_OverlayTrace);
					m_Legend.Items.Add(a_TraceToOverlay);
					m_Legend.SelectedItem = a_TraceToOverlay;
					LegendSelectionChanged(SelectedTrace);
					break;
				case !ENABLE_OVERLAY:
					m_Button_Compare.IsEnabled = false;
					m_Button_Compare.Visibility = Visibility.Collapsed;
					m_ComboBox_OverlayControlInterval.Visibility = Visibility.Collapsed;
					m_StackPanel_OverlayOffsetControls.Visibility = Visibility.Collapsed;
					// When Compare was checked, unchecking it runs m_Button_Compare_Unchecked,
					// which takes the compare trace off the legend and chart.
					m_Button_Compare.IsChecked = false;
					m_Button_IssolateSelected.IsEnabled = true;
					m_Legend.ItemsSource = null;
					// Items must be empty before an ItemsSource can be set again.
					m_Legend.Items.Clear();
					m_Legend.ItemsSource = m_TraceDataCollection;
					m_Legend.SelectedItem = a_TraceToOverlay;
					m_Legend.SelectedItem = m_RootOverlayTrace;
					m_RootOverlayTrace = null;
					LegendSelectionChanged(SelectedTrace);
					Chart.RemoveTrace(m_OverlayTrace.Trace, true);
					m_TraceDataCollection.Remove(m_OverlayTrace);
					m_CompareTrace = null;
					m_OverlayTrace = null;
					break;
			}
		}

		/// <summary>
		/// Returns null for a null trace. Otherwise it copies the trace's data onto the overlay X
		/// axis with the same units, draw mode and transform. The copy starts exactly over the
		/// root, and only the offset added later by OffsetOverlay separates them. Because
		/// AddLoggedData runs here, the palette index still advances.
		/// </summary>
		private TraceData CreateOverlayTrace(TraceData a_TraceToOverlay)
		{
			if (a_TraceToOverlay != null) {
				TraceData newTrace = AddLoggedData(a_TraceToOverlay.LoggedData, a_TraceToOverlay.Trace.DrawOptions.DrawMode, PluginResources.strOverlay, DATETIME_AXIS_OVERLAY_KEY);
				newTrace.Units = a_TraceToOverlay.Units;
				newTrace.Trace.DrawOptions.StrokeColour = new SolidColorBrush(OVERLAY_COLOUR);
				// Shares the main calculator's zero date, so both X axes turn a given date into
				// the same number before their transforms are applied.
				newTrace.Trace.XAxis.AxisCalculator = AxisCalculators.GetDateTimeCalculator(DateTimeAxisCalculator.ZeroValueDate);
				newTrace.Trace.XAxis.Transform.Scale = a_TraceToOverlay.Trace.XAxis.Transform.Scale;
				newTrace.Trace.XAxis.Transform.Offset = a_TraceToOverlay.Trace.XAxis.Transform.Offset;
				return newTrace;
			}
			return null;
		}

		/// <summary>
		/// Builds the difference trace. overlayOffset is the root's X offset minus the overlay's,
		/// in days. Each overlay reading time is moved by that offset plus one data interval, and
		/// the root reading containing that time is found; the point's value is root minus overlay.
		/// After a Next step of 7 days, overlayOffset is -7, so with a 15 minute interval an
		/// overlay reading at 10:00 on the 8th is set against the root reading containing 10:15 on
		/// the 1st.
		/// </summary>
		private TraceData CreateCompareTrace(TraceData a_OverlayTrace, TraceData a_OverlayRootTrace)
		{
			List<PointBlock> pointBlocks = new List<PointBlock>();
			PointBlock pointBlock = new PointBlock();
			double overlayOffset = a_OverlayRootTrace.Trace.XAxis.Transform.Offset - a_OverlayTrace.Trace.XAxis.Transform.Offset;
			DateTime currentOverlayDateTime = DateTime.Now;
			double currentOverlayValue = 0;
			double currentMainValue = 0;
			// Overlay values are read in the key's current unit. Root values are converted below
			// from their stored unit into the same current unit.
			if (a_OverlayTrace.LoggedData.GetFirstReading(out currentOverlayValue, out currentOverlayDateTime, m_CurrentUnitsDict[a_OverlayTrace.DataTypeKey])) {
				bool endedBlock;
				do {
					endedBlock = false;
					DateTime offsetCurrentOverlayDateTime = currentOverlayDateTime.AddDays(overlayOffset);
					DateTime dataTime = offsetCurrentOverlayDateTime.Add(a_OverlayTrace.LoggedData.DataInterval);
					if (a_OverlayRootTrace.LoggedData.GetReadingContaining(dataTime, out currentMainValue)) {
						if (currentOverlayValue != LoggingFunction.NO_VALUE && currentMainValue != LoggingFunction.NO_VALUE) {
							currentMainValue = DataUnitsType.ConvertUnits(currentMainValue, a_OverlayRootTrace.LoggedData.DataUnits, m_CurrentUnitsDict[a_OverlayRootTrace.DataTypeKey]);
							double difference = currentMainValue - currentOverlayValue;
							// With no shift, the two traces are the same data, so the difference
							// is set to 0 rather than computed.
							if (overlayOffset == 0) difference = 0;
							pointBlock.PointList.Add(new Point(DateTimeAxisCalculator.DateTimeToDouble(dataTime), difference));
						} else {
							endedBlock = true;
						}
					} else {
						endedBlock = true;
					}
					// A missing root reading or a NO_VALUE on either side closes the current
					// block. The chart then shows a gap instead of joining points across it.
					if (endedBlock) {
						if (pointBlock.PointList.Count > 0) pointBlocks.Add(pointBlock);
						pointBlock = new PointBlock();
					}
				} while (a_OverlayTrace.LoggedData.GetNextReading(out currentOverlayValue, out currentOverlayDateTime));
				if (pointBlock.PointList.Count > 0) pointBlocks.Add(pointBlock);

				Trace compareTrace = null;
				// The compare trace is built once, on the overlay's Y axis, and is reused
				// afterwards. Later calls only replace its point blocks.
				if (m_CompareTrace == null) {
					// Create and add the new compare trace.
					compareTrace = Chart.GetNewTrace(DATETIME_AXIS_KEY, a_OverlayTrace.Trace.YAxis.Key);
					compareTrace.Name = PluginResources.strComparedTrace;
					m_CompareTrace = new TraceData(compareTrace, a_OverlayTrace.LoggedData);
					m_CompareTrace.Units = a_OverlayTrace.LoggedData.DataUnits;
				} else {
					compareTrace = m_CompareTrace.Trace;
				}

				// Redraw is suspended around the bulk replacement of the point blocks and resumed
				// once they are all in.
				compareTrace.SuspendRedraw();
				compareTrace.DrawOptions.StrokeColour = new SolidColorBrush(COMPARE_COLOUR);
				compareTrace.DrawOptions.DrawMode = a_OverlayTrace.Trace.DrawOptions.DrawMode;
				compareTrace.PointBlockList.Clear();
				// Set the data.
				foreach (PointBlock pointInBlock in pointBlocks) compareTrace.PointBlockList.Add(pointInBlock);

				compareTrace.ResumeRedraw();
				// Add it to the visible traces.
				if (!m_Legend.Items.Contains(m_CompareTrace)) {
					m_Legend.Items.Add(m_CompareTrace);
					Chart.AddTrace(m_CompareTrace.Trace, true);
				}
				m_CompareTrace.Trace.Geometry.Visibility = Visibility.Visible;
			}
			// Null when the overlay has no first reading and no compare trace was made before.
			return m_CompareTrace;
		}

		/// <summary>
		/// Applies a new legend selection. The selected trace is drawn at width 1.5 and the others
		/// at 0.8. The units combo gets the key's list and current unit, and the interval panel is
		/// enabled only for derived data. Labels cannot be added to the overlay or compare trace.
		/// The interval combo, overlay steps, isolation and axis sides are then refreshed, and
		/// PropertyChanged is raised for SelectedTrace.
		/// </summary>
		private void LegendSelectionChanged(TraceData a_NewLegendSelection)
		{
			// Set all traces to have a default LineWidth.
			Chart.SelectedTrace = a_NewLegendSelection.Trace;
			foreach (TraceData traceData in m_TraceDataCollection) {
				if (traceData != SelectedTrace) {
					traceData.Trace.DrawOptions.LineWidth = 0.8;
				} else {
					traceData.Trace.DrawOptions.LineWidth = 1.5;
				}
			}
			List<DataUnitsType> convertUnits = null;
			if (m_UnitsCollections.TryGetValue(a_NewLegendSelection.DataTypeKey, out convertUnits)) {
				m_ComboBox_Units.ItemsSource = convertUnits;
				m_ComboBox_Units.SelectedValue = m_CurrentUnitsDict[a_NewLegendSelection.DataTypeKey];
			}
			if (SelectedTrace.LoggedData.IsDerived) {
				m_StackPanel_Interval.IsEnabled = true;
			} else {
				m_StackPanel_Interval.IsEnabled = false;
			}
			m_Button_Overlay.IsEnabled = true;
			if (SelectedTrace == m_CompareTrace || SelectedTrace == m_OverlayTrace) {
				m_Button_AddLabel.IsChecked = false;
				m_Button_AddLabel.IsEnabled = false;
			} else {
				m_Button_AddLabel.IsEnabled = true;
			}
			// When the interval combo's selection changes here, RederiveSelectedTrace runs through
			// its handler.
			SelectInterval(SelectedTrace.LoggedData.DataInterval);
			AddOverlayIntervals(a_NewLegendSelection.LoggedData.DataInterval);
			QueryTraceIsolation();
			AdjustAxisLocations();
			if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedTrace"));
		}

		/// <summary>
		/// Selects the combo entry whose Tag equals the interval. When none matches, for example
		/// for an 8 minute interval, it falls back to the first entry, 1 minute.
		/// </summary>
		private void SelectInterval(TimeSpan a_TimeSpan)
		{
			foreach (ComboBoxItem item in m_ComboBox_Interval.Items) {
				if (((TimeSpan)item.Tag) == a_TimeSpan) {
					m_ComboBox_Interval.SelectedItem = item;
					return;
				}
			}
			m_ComboBox_Interval.SelectedIndex = 0;
		}


		/// <summary>
		/// The selected trace's Y axis is kept in the normal position, and every other Y axis is
		/// moved to the alternate position.
		/// </summary>
		private void AdjustAxisLocations()
		{
			if (SelectedTrace != null) {
				foreach (Axis axis in Chart.YAxisList.Values) {
					if (axis != SelectedTrace.Trace.YAxis) axis.IsAltPosition = true;
					else axis.IsAltPosition = false;
				}
			}
		}

		/// <summary>
		/// Removes the trace selected in the legend from the graph.
		/// </summary>
		private void RemoveSelectedTrace()
		{
			// After the removal, the first legend row is selected.
			if (SelectedTrace != null) {
				TraceData selectedTrace = m_Legend.SelectedItem as TraceData;
				Chart.RemoveTrace(selectedTrace.Trace, true);
				m_TraceDataCollection.Remove(selectedTrace);
				m_Legend.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Reparses, in the new unit, every trace whose data type matches, so that traces on the
		/// shared axis stay on one scale. It then relabels the axis and records the unit for the
		/// key, so later traces and selections use it.
		/// </summary>
		private void ConvertUnits(DataUnitsType a_NewUnits, TraceData a_TraceData)
		{
			if (a_NewUnits != a_TraceData.LoggedData.DataUnits) {
				List<TraceData> matchingTraceDatas = GraphExtensions.GetMatchingDataTypes(m_TraceDataCollection, a_TraceData);
				// The given trace is added if the match list does not already contain it, so it is
				// always reparsed.
				if (!matchingTraceDatas.Contains(a_TraceData)) matchingTraceDatas.Add(a_TraceData);
				foreach (TraceData traceData in matchingTraceDatas) {
					traceData.ReparseExistingLoggingFunction(DateTimeAxisCalculator, a_NewUnits);
				}
				a_TraceData.Trace.YAxis.UnitAbbreviation = a_NewUnits.ShortDescription;
				a_TraceData.Trace.YAxis.UnitLabel = a_NewUnits.Description;
				m_CurrentUnitsDict[a_TraceData.DataTypeKey] = a_NewUnits;
			}
		}

		/// <summary>
		/// Fits the view to the trace's axis bounds, padded by 10 percent of the height on each
		/// side. The top pad uses the already padded bottom: Top 20 and Bottom 120 give a bottom of
		/// 130 and then a top of 20 - 11 = 9. A flat trace at 5 is shown from -45 to 55.
		/// </summary>
		private void ViewTrace(TraceData a_Trace, bool a_Animate)
		{
			Trace traceToView = a_Trace.Trace;
			double top = traceToView.AxisDerivedBounds.Top;
			double bottom = traceToView.AxisDerivedBounds.Bottom;
			if (bottom == top) {
				bottom += 50;
				top -= 50;
			} else {
				bottom += Math.Abs(bottom - top) * 0.1;
				top -= Math.Abs(bottom - top) * 0.1;
			}
			Rect newDataRange = new Rect(new Point(traceToView.AxisDerivedBounds.Left, bottom),
				new Point(traceToView.AxisDerivedBounds.Right, top));
			Chart.ViewRange(newDataRange, true, a_Animate);
		}

		/// <summary>
		/// Traces that are not in the legend, which in overlay mode is all but the overlay and
		/// root, are hidden. Of those listed, the selected trace is always shown, and the rest are
		/// hidden only while Isolate is checked.
		/// </summary>
		private void QueryTraceIsolation()
		{
			if (SelectedTrace != null) {
				foreach (TraceData traceData in m_TraceDataCollection) {
					if (m_Legend.Items.Contains(traceData)) {
						if (traceData == SelectedTrace) {
							traceData.Trace.Geometry.Visibility = Visibility.Visible;
						} else {
							if (m_Button_IssolateSelected.IsChecked == true) {
								traceData.Trace.Geometry.Visibility = Visibility.Collapsed;
							} else {
								traceData.Trace.Geometry.Visibility = Visibility.Visible;
							}
						}
					} else {
						traceData.Trace.Geometry.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		/// <summary>
		/// Only a derived trace that still knows its source event block is rebuilt, and only when
		/// the interval really changes. A new average is made at that interval, with a running
		/// total derived from it. Digital traces take the average. Counter traces take the average
		/// when drawn as an area and the running total when drawn as points.
		/// </summary>
		private void RederiveSelectedTrace(TimeSpan a_NewInterval)
		{
			if (SelectedTrace != null && SelectedTrace.LoggedData.IsDerived) {
				if (SelectedTrace.LoggedData.DataInterval != a_NewInterval && SelectedTrace.LoggedData.DerivedEventDataBlock != null) {
					EventDataBlock eventDataBlock = SelectedTrace.LoggedData.DerivedEventDataBlock;
					EventData eventData = SelectedTrace.LoggedData.DerivedDataOrigin as EventData;
					eventData.CreateNonDerivedLoggingFunction(eventDataBlock);
					LoggingFunction averageLoggingFunction = eventData.CreateDerivedLoggingFunction(a_NewInterval, eventDataBlock);
					LoggingFunction cumulativeLoggingFunction = averageLoggingFunction.CreateDerivedCumulativeTotalLoggingFunction(averageLoggingFunction.DataInterval, averageLoggingFunction.DataUnits);
					switch (eventDataBlock.Type) {
						case EventDataBlockTypes.Digital:
							SelectedTrace.ParseLoggingFunction(averageLoggingFunction, DateTimeAxisCalculator, averageLoggingFunction.DataUnits);
							break;
						case EventDataBlockTypes.Counter:
							switch (SelectedTrace.Trace.DrawOptions.DrawMode) {
								case DrawMode.Area:
									SelectedTrace.ParseLoggingFunction(averageLoggingFunction, DateTimeAxisCalculator, averageLoggingFunction.DataUnits);
									break;
								case DrawMode.Point:
									SelectedTrace.ParseLoggingFunction(cumulativeLoggingFunction, DateTimeAxisCalculator, cumulativeLoggingFunction.DataUnits);
									break;
							}
							break;
					}
				}
			}
		}

		private void SaveLoggedData(TraceData a_TraceToSave)
		{
			m_Database.AddLoggingFunction(a_TraceToSave.LoggedData);
		}

		private void SaveLoggedData()
		{
			// Saves the selected trace and clears its dirty flag, so SaveAll skips it until it
			// changes again.
			if (SelectedTrace != null) {
				SaveLoggedData(SelectedTrace);
				SelectedTrace.NeedsSaving = false;
			}
		}
		#endregion

		#region Data Label related Functions
		/// <summary>
		/// Writes a chart label back to its trace's stored labels. The owning trace is found by
		/// searching every trace, and the last match wins. The label's chart X and Y are stored as
		/// a 100 by 100 rectangle with version 1. A label with no Tag is new and gets a stored
		/// entry appended; a tagged label is updated in place. Either way the trace is marked as
		/// needing saving.
		/// </summary>
		private void UpdateLabel(ChartLabel a_LabelToUpdate)
		{
			TraceData traceData = null;
			foreach (TraceData traceDataToSearch in m_TraceDataCollection) {
				if (traceDataToSearch.Trace.Labels.Contains(a_LabelToUpdate)) {
					traceData = traceDataToSearch;
				}
			}
			LoggingFunction.DataLabel.SerialRect serialRect = new LoggingFunction.DataLabel.SerialRect(a_LabelToUpdate.Location.X, a_LabelToUpdate.Location.Y, 100, 100);
			LoggingFunction.DataLabel dataLabel;
			if (a_LabelToUpdate.Tag == null) {
				dataLabel = new LoggingFunction.DataLabel(serialRect, DateTime.MinValue, a_LabelToUpdate.SummaryText);
				dataLabel.Version = LoggingFunction.DataLabel.VersionEnum.Version1;
				a_LabelToUpdate.Tag = dataLabel;
				traceData.LoggedData.DataLabels.Add(dataLabel);
			} else {
				(a_LabelToUpdate.Tag as LoggingFunction.DataLabel).LabelRectangle = serialRect;
				(a_LabelToUpdate.Tag as LoggingFunction.DataLabel).Text = a_LabelToUpdate.SummaryText;
				(a_LabelToUpdate.Tag as LoggingFunction.DataLabel).Version = LoggingFunction.DataLabel.VersionEnum.Version1;
			}
			traceData.NeedsSaving = true;
		}

		/// <summary>
		/// Each stored label becomes a chart label tagged with its stored entry, so later edits
		/// update that entry instead of adding a new one.
		/// </summary>
		private void LoadLabels(TraceData a_TraceData)
		{
			foreach (LoggingFunction.DataLabel dataLabel in a_TraceData.LoggedData.DataLabels) {
				Point pointOnAxis = GetLabelLocationValue(a_TraceData, dataLabel);
				ChartLabel newLabelToAdd = GetNewLabel(pointOnAxis, a_TraceData.Trace, a_TraceData.Trace.DrawOptions.StrokeColour);
				newLabelToAdd.Tag = dataLabel;
				newLabelToAdd.SummaryText = dataLabel.Text;
				a_TraceData.Trace.Labels.Add(newLabelToAdd);
			}
		}

		/// <summary>
		/// Version 0 labels stored only a time. The reading at that time, which may adjust
		/// labelTime, gives the Y value in the current unit, and the time is run through the date
		/// axis transform. Version 1 labels stored chart coordinates, which are aligned to the
		/// trace's axes. Any other version gives the point (0,0).
		/// </summary>
		public Point GetLabelLocationValue(TraceData a_Data, LoggingFunction.DataLabel a_DataLabel)
		{
			switch (a_DataLabel.Version) {
				case LoggingFunction.DataLabel.VersionEnum.Version0:
					DateTime labelTime = new DateTime(a_DataLabel.LabelDateTime.Ticks);
					double value = a_Data.LoggedData.GetReading(ref labelTime, true, m_CurrentUnitsDict[a_Data.DataTypeKey]);
					double time = DateTimeAxisCalculator.DateTimeToDouble(labelTime);
					time = m_DateTimeAxis.ApplyScaleAndOffset(time);
					return new Point(time, value);
				case LoggingFunction.DataLabel.VersionEnum.Version1:
					return a_Data.Trace.AlignPointWithAxis(new Point(a_DataLabel.LabelRectangle.X, a_DataLabel.LabelRectangle.Y));
				default:
					break;
			}
			return new Point();
		}

		/// <summary>
		/// The new label has no Tag yet. UpdateLabel creates its stored entry when LabelChanged
		/// fires after editing.
		/// </summary>
		private void CreateAndEditNewLabel(Point a_Location)
		{
			if (SelectedTrace != null) {
				ChartLabel newLabel = GetNewLabel(a_Location, SelectedTrace.Trace, SelectedTrace.Trace.DrawOptions.StrokeColour);
				SelectedTrace.Trace.Labels.Add(newLabel);
				SelectedTrace.NeedsSaving = true;
				newLabel.Edit(LABEL_EDIT_SIZE, LABEL_EDIT_SIZE, false, true);
			}
		}

		/// <summary>
		/// Each label gets a context menu of Edit, Move and Remove, in that order. LabelMoveeOn and
		/// LabelMoveOff rely on Move being at index 1. The menu's Tag holds the label, so the menu
		/// handlers find it from the sender's parent.
		/// </summary>
		private ChartLabel GetNewLabel(Point a_Location, Trace a_ParentTrace, Brush a_PointBrush)
		{
			Point pointOnChart = Chart.GetLabelPointFromScreen(a_Location, a_ParentTrace);
			ChartLabel newLabel = new ChartLabel("", "", pointOnChart, LabelDrawMode.None);
			newLabel.PointBrush = a_PointBrush;
			newLabel.Retract(false);
			newLabel.LabelChanged += new RoutedEventHandler(ChartLabel_LabelChanged);
			ContextMenu labelContext = new ContextMenu();
			MenuItem editMenuItem = new MenuItem();
			editMenuItem.Header = PluginResources.strEdit;
			editMenuItem.Click += new RoutedEventHandler(LabelEdit_MenuItem_Click);
			MenuItem moveMenuItem = new MenuItem();
			moveMenuItem.IsCheckable = true;
			moveMenuItem.Header = PluginResources.strMove;
			moveMenuItem.Checked += new RoutedEventHandler(LabelMove_Checked);
			moveMenuItem.Unchecked += new RoutedEventHandler(LabelMove_Unchecked);
			MenuItem removeMenuItem = new MenuItem();
			removeMenuItem.Header = PluginResources.strRemove;
			removeMenuItem.Click += new RoutedEventHandler(LabelRemove_MenuItem_Click);

			labelContext.Items.Add(editMenuItem);
			labelContext.Items.Add(moveMenuItem);
			labelContext.Items.Add(removeMenuItem);
			labelContext.Tag = newLabel;

			newLabel.ContextMenu = labelContext;
			return newLabel;
		}

		private void EditLabel(ChartLabel a_LabelToEdit)
		{
			a_LabelToEdit.Edit(LABEL_EDIT_SIZE, LABEL_EDIT_SIZE, false, true);
		}

		private void MoveLabel(ChartLabel a_Label, Point point)
		{
			// The click position is converted to a chart point for the label's own trace.
			Point pointOnChart = Chart.GetLabelPointFromScreen(point, a_Label.ParentTrace);
			a_Label.Location = pointOnChart;
		}

		/// <summary>
		/// Enters label move mode. Chart navigation is turned off until LabelMoveOff runs.
		/// </summary>
		private void LabelMoveeOn(ChartLabel clickedLabel)
		{
			(clickedLabel.ContextMenu.Items[1] as MenuItem).IsChecked = true;
			m_LabelToMove = clickedLabel;
			m_MovingLabel = true;
			Chart.AllowNavigation = false;
		}

		private void LabelMoveOff()
		{
			// Unchecking Move runs LabelMove_Unchecked, which calls this method again. The inner
			// call finds the item already unchecked, so it only clears the fields and the outer
			// call carries on.
			if (m_LabelToMove != null) (m_LabelToMove.ContextMenu.Items[1] as MenuItem).IsChecked = false;
			Chart.AllowNavigation = true;
			m_MovingLabel = false;
			m_LabelToMove = null;
		}
		#endregion

		#region User Interaction Functions
		/// <summary>
		/// Offsets the overlay trace by a period of days.
		/// </summary>
		private void OffsetOverlay(double a_OffsetPeriod)
		{
			// Adds the period in days to the overlay X axis offset: Next with a 1 week step adds
			// 7, and Previous subtracts 7. It needs an overlay trace, which exists only in overlay
			// mode.
			decimal newValue = Convert.ToDecimal(m_OverlayTrace.Trace.XAxis.Transform.Offset);
			newValue += Convert.ToDecimal(a_OffsetPeriod);
			m_OverlayTrace.Trace.XAxis.Transform.Offset = Convert.ToDouble(newValue);
			// The difference is rebuilt only while Compare is checked and a compare trace already
			// exists.
			if (m_CompareTrace != null && m_Button_Compare.IsChecked == true) CreateCompareTrace(m_OverlayTrace, m_RootOverlayTrace);
		}

		private void TakeScreenShot()
		{
			TraceData selectedTrace = m_Legend.SelectedItem as TraceData;
			// The legend selection is cleared during the capture and restored at the end, whether
			// or not a file was saved.
			m_Legend.SelectedItem = null;
			Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
			saveDialog.AddExtension = true;
			saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			saveDialog.Filter = "Portable Network Graphics (.png)|*.png";
			saveDialog.CheckPathExists = true;
			saveDialog.ValidateNames = true;
			if (saveDialog.ShowDialog() == true) {
				// Captures m_Grid_ScreenshotArea to a bitmap and writes it as PNG to the chosen
				// file. The user may then open that file with the shell's default program.
				RenderTargetBitmap rtb = m_Grid_ScreenshotArea.RenderToBitmap();
				PngBitmapEncoder png = new PngBitmapEncoder();
				png.Frames.Add(BitmapFrame.Create(rtb));
				Stream stm = File.Create(saveDialog.FileName);
				png.Save(stm);
				stm.Close();
				if (MessageBox.Show(PluginResources.strViewScreenshot,
					PluginResources.strViewScreenshotCaption, MessageBoxButton.YesNo,
					MessageBoxImage.Question) == MessageBoxResult.Yes) {
					System.Diagnostics.Process.Start(saveDialog.FileName);
				}
			}
			m_Legend.SelectedItem = selectedTrace;
		}

		private void Print()
		{
			PrintDialog printDialog = new PrintDialog();
			if (printDialog.ShowDialog() == true) {
				int selectedItemIndex = m_Legend.SelectedIndex;
				// The legend selection is cleared while printing and restored after the visual has
				// been sent.
				m_Legend.SelectedIndex = -1;
				printDialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
				// PrintableAreaWidth and PrintableAreaHeight are in WPF device-independent units.
				// A margin of 50 per side takes 100 from each, so a printable width of 1056 gives
				// a print width of 956.
				int margin = 50;
				m_Grid_PrintWrapper.Visibility = Visibility.Hidden;
				m_Border_PrintBorder.BorderThickness = new Thickness(1);
				Size printSize = new Size(printDialog.PrintableAreaWidth - (margin * 2),
					printDialog.PrintableAreaHeight - (margin * 2));
				Size printAreaOriginalSize = new Size(Chart.ActualWidth, Chart.ActualHeight);
				// The print grid is measured and arranged at the page size, offset by the margin.
				// Its Width and Height are cleared after printing so that normal layout takes over
				// again.
				m_Grid_PrintArea.Measure(printSize);
				m_Grid_PrintArea.Arrange(new Rect(new Point(margin, margin), printSize));
				Chart.OnResize(printAreaOriginalSize);
				Chart.RedrawAll();
				printDialog.PrintVisual(m_Grid_PrintArea, PluginResources.strGraphPrint);
				m_Legend.SelectedIndex = selectedItemIndex;
				m_Grid_PrintArea.ClearValue(Grid.WidthProperty);
				m_Grid_PrintArea.ClearValue(Grid.HeightProperty);
				m_Grid_PrintArea.InvalidateVisual();
				m_Border_PrintBorder.BorderThickness = new Thickness(0);
				m_Grid_PrintWrapper.Visibility = Visibility.Visible;
			}
		}
		#endregion

		#region Layout Functions
		private void SetDateRange()
		{
			// Does nothing before the control is loaded or before the first trace has set the date
			// axis.
			if (this.IsLoaded && m_DateTimeAxis != null) {
				DateTimeAxisCalculator dateAxisCalculator = m_DateTimeAxis.AxisCalculator as DateTimeAxisCalculator;
				Chart.ViewRange(new Range(dateAxisCalculator.DateTimeToDouble(ViewRangeStart),
					dateAxisCalculator.DateTimeToDouble(ViewRangeEnd)),
					AxisOrientation.X, true, true);
			}
		}

		private void AutoSizeLegendColumns()
		{
			GridView gv = m_Legend.View as GridView;
			if (gv != null) {
				foreach (GridViewColumn column in gv.Columns) {
					// Setting NaN on a column that is already NaN does not remeasure it. Each
					// auto-width column is therefore pinned to its actual width first, and the NaN
					// that follows makes it refit to its content.
					if (double.IsNaN(column.Width)) column.Width = column.ActualWidth;
					column.Width = double.NaN;
				}
			}
		}
		#endregion

		#region Recurse Methods

		private PWObject IsGraphableRecurseHandler(PWObject a_CurrentPWObject, object a_GraphableObjectsList, bool a_IsFirstPass)
		{
			// Only meters and base stations are collected. Higher-level objects are just passed
			// through by the recursion. Every call returns null.
			if (a_CurrentPWObject.DataObjectType == ObjectType.Meter || a_CurrentPWObject.DataObjectType == ObjectType.BaseStation) {
				List<PWObject> graphableObjects = a_GraphableObjectsList as List<PWObject>;
				graphableObjects.Add(a_CurrentPWObject);
			}
			return null;
		}
		#endregion

		#region UI Event Handling
		private void m_ComboBox_DataRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateDataRange();
		}

		private void Chart_RangeChanged(object sender, RangeChangedEventArgs e)
		{
			// Before loading, without a date axis, or for a range this control pushed itself, only
			// the legend columns are resized.
			if (!IsLoaded || m_IgnoreChartRangeChanges || m_DateTimeAxis == null) {
				AutoSizeLegendColumns();
				return;
			}
			// SourceCollection is whatever the legend currently lists, so in overlay mode only the
			// overlay, root and compare traces recompute their metrics.
			foreach (TraceData traceData in m_Legend.Items.SourceCollection) {
				traceData.CalculateMetrics();
			}
			DateTimeAxisCalculator dateAxisCalculator = m_DateTimeAxis.AxisCalculator as DateTimeAxisCalculator;
			// The flag stops the ViewRange callbacks from sending this range straight back to the
			// chart through SetDateRange.
			m_IgnoreChartRangeChanges = true;
			ViewRangeStart = dateAxisCalculator.DoubleToDateTime(e.X.Start);
			ViewRangeEnd = dateAxisCalculator.DoubleToDateTime(e.X.End);
			m_IgnoreChartRangeChanges = false;
			if (!m_IgnoreChartRangeChanges) {
				// A pan or zoom by the user sets the range combo back to its first entry.
				m_ComboBox_DataRange.SelectedIndex = 0;
			}
			AutoSizeLegendColumns();
		}

		private void m_Button_UndoZoom_Click(object sender, RoutedEventArgs e)
		{
			Chart.UndoZoom(true);
		}

		private void m_Legend_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (SelectedTrace != null) LegendSelectionChanged(SelectedTrace);
			else m_Button_Overlay.IsEnabled = false;
		}

		private void m_MenuItem_Remove_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedTrace();
			e.Handled = true;
		}

		private void m_ComboBox_Units_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0 && SelectedTrace != null) {
				(m_Legend.View as GridView).Columns[0].Width = double.NaN;
				DataUnitsType newUnits = e.AddedItems[0] as DataUnitsType;
				// The conversion factor of one unit, multiplied into the Y axis scale. If one old
				// unit equals 1000 new units, the scale is multiplied by 1000.
				double unitScale = DataUnitsType.ConvertUnits(1, SelectedTrace.Units, newUnits);
				SelectedTrace.Trace.YAxis.Transform.Scale *= unitScale;
				// In overlay mode the overlay, the root and, when Compare is on, the compare trace
				// are all converted. Otherwise only the selected trace is.
				if (m_Button_Overlay.IsChecked == true) {
					ConvertUnits(newUnits, m_OverlayTrace);
					ConvertUnits(newUnits, m_RootOverlayTrace);
					if (m_Button_Compare.IsChecked == true) ConvertUnits(newUnits, m_CompareTrace);
				} else {
					ConvertUnits(newUnits, SelectedTrace);
				}
			}
			AutoSizeLegendColumns();
		}

		private void m_MenuItem_ViewAll_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedTrace != null) ViewTrace(SelectedTrace, true);
		}

		private void m_Button_IssolateSelected_Checked(object sender, RoutedEventArgs e)
		{
			QueryTraceIsolation();
		}

		private void m_Button_ViewAll_Click(object sender, RoutedEventArgs e)
		{
			Chart.ViewEntireDataRange(true, false);
		}

		private void m_ComboBox_Interval_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectInterval also lands here. When the trace already has that interval,
			// RederiveSelectedTrace does nothing.
			if (e.AddedItems.Count > 0) RederiveSelectedTrace((TimeSpan)(e.AddedItems[0] as ComboBoxItem).Tag);
		}

		private void m_Button_SaveData_Click(object sender, RoutedEventArgs e)
		{
			SaveLoggedData();
		}

		private void m_Button_Overlay_Checked(object sender, RoutedEventArgs e)
		{
			// Isolation is turned off and locked for as long as overlay is on. Overlay visibility
			// comes from legend membership in QueryTraceIsolation instead.
			m_Button_IssolateSelected.IsChecked = false;
			m_Button_IssolateSelected.IsEnabled = false;
			ToggleOverlayMode(SelectedTrace, true);
		}

		private void m_Button_Overlay_Unchecked(object sender, RoutedEventArgs e)
		{
			// Passes the overlay trace, which the disable branch selects briefly before it moves
			// the selection to the root.
			ToggleOverlayMode(m_OverlayTrace, false);
		}

		private void m_Button_Compare_Checked(object sender, RoutedEventArgs e)
		{
			// Compare only works on top of an active overlay.
			if (m_Button_Overlay.IsChecked == true) {
				CreateCompareTrace(m_OverlayTrace, m_RootOverlayTrace);
			}
		}

		private void m_Button_Compare_Unchecked(object sender, RoutedEventArgs e)
		{
			// Removes the compare trace from the legend and the chart, but keeps m_CompareTrace,
			// so checking Compare again refills and re-adds the same trace.
			m_Legend.Items.Remove(m_CompareTrace);
			Chart.RemoveTrace(m_CompareTrace.Trace, true);
			// When the removed compare trace was the selection, the root trace is selected
			// instead.
			if (m_Legend.SelectedItem == null) m_Legend.SelectedItem = m_RootOverlayTrace;
		}

		private void m_Button_OverlayControlPrevious_Click(object sender, RoutedEventArgs e)
		{
			// The step is the overlay interval combo's choice in days. These items are
			// ComboBoxItems with no value path, so SelectedValue is the item itself.
			OffsetOverlay(-(((TimeSpan)(m_ComboBox_OverlayControlInterval.SelectedValue as ComboBoxItem).Tag).TotalDays));
		}

		private void m_Button_OverlayControlNext_Click(object sender, RoutedEventArgs e)
		{
			OffsetOverlay(((TimeSpan)(m_ComboBox_OverlayControlInterval.SelectedValue as ComboBoxItem).Tag).TotalDays);
		}

		private void m_Legend_ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			// Remove is hidden for the overlay and compare traces, because the Overlay and Compare
			// buttons take those off the chart.
			if (SelectedTrace == m_CompareTrace || SelectedTrace == m_OverlayTrace) {
				m_MenuItem_Remove.Visibility = Visibility.Collapsed;
			} else {
				m_MenuItem_Remove.Visibility = Visibility.Visible;
			}
		}
		#endregion

		#region Chart Event Handling
		/// <summary>
		/// Add-label, region zoom and label move are each checked in turn on the same click.
		/// </summary>
		private void Chart_ChartAreaClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (m_Button_AddLabel.IsChecked == true) {
				CreateAndEditNewLabel(e.GetPosition(Chart.TraceArea));
				m_Button_AddLabel.IsChecked = false;
			}
			// Region Zoom takes one click at each end of the date range, shows that range and
			// then switches itself off.
			if (m_Button_RegionZoom.IsChecked == true) {
				Range currentRange = Chart.GetCurrentRange(AxisOrientation.X);
				// Maps the click linearly into the current X range. With a range of 100 to 110, a
				// click 300 pixels into a 600 pixel wide area gives 105.
				double clickValue = currentRange.Start + e.GetPosition(Chart.TraceArea).X / Chart.TraceArea.ActualWidth * currentRange.Size;
				if (m_RegionZoomStart == null) {
					m_RegionZoomStart = clickValue;
				} else {
					// Min and Max let the two clicks come in either order.
					Chart.ViewRange(new Range(Math.Min(m_RegionZoomStart.Value, clickValue), Math.Max(m_RegionZoomStart.Value, clickValue)), AxisOrientation.X, true, true);
					m_RegionZoomStart = null;
					m_Button_RegionZoom.IsChecked = false;
				}
			}
			if (m_MovingLabel) {
				MoveLabel(m_LabelToMove, e.GetPosition(Chart.TraceArea));
				LabelMoveOff();
			}
		}
		#endregion

		#region Label related Event Handling
		private void LabelEdit_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The label is found through the Tag of the context menu that owns the clicked item.
			ChartLabel labelToEdit = ((sender as MenuItem).Parent as ContextMenu).Tag as ChartLabel;
			labelToEdit.Edit(LABEL_EDIT_SIZE, LABEL_EDIT_SIZE, false, true);
		}

		private void LabelMove_Unchecked(object sender, RoutedEventArgs e)
		{
			LabelMoveOff();
		}

		private void LabelMove_Checked(object sender, RoutedEventArgs e)
		{
			ChartLabel labelToMove = ((sender as MenuItem).Parent as ContextMenu).Tag as ChartLabel;
			LabelMoveeOn(labelToMove);
		}


		private void LabelRemove_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			ChartLabel labelToRemove = ((sender as MenuItem).Parent as ContextMenu).Tag as ChartLabel;
			foreach (TraceData traceData in m_TraceDataCollection) {
				if (traceData.Trace.Labels.Contains(labelToRemove)) {
					// Removes the stored label from whichever trace holds the chart label and
					// marks that trace for saving. The chart label is then taken off its parent
					// trace.
					traceData.LoggedData.DataLabels.Remove((LoggingFunction.DataLabel)labelToRemove.Tag);
					traceData.NeedsSaving = true;
				}
			}
			labelToRemove.ParentTrace.Labels.Remove(labelToRemove);
		}
		#endregion

		private void m_Button_AddLabel_Click(object sender, RoutedEventArgs e)
		{
			// Pressing the add-label button cancels any label move in progress.
			LabelMoveOff();
		}

		private void m_Button_RegionZoom_Click(object sender, RoutedEventArgs e)
		{
			// Starting or stopping Region Zoom cancels any pending label move and region start.
			LabelMoveOff();
			m_RegionZoomStart = null;
		}

		private void ChartLabel_LabelChanged(object sender, RoutedEventArgs e)
		{
			// Fired after a label is edited or moved. UpdateLabel copies its text and position
			// into the stored labels.
			UpdateLabel(e.OriginalSource as ChartLabel);
		}


		#region Input Events

		/// <summary>
		/// The right and left arrows shift the overlay by the selected step in days and mark the
		/// key as handled. This relies on an overlay trace existing.
		/// </summary>
		private void Host_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key) {
				case Key.Right:
					OffsetOverlay(((TimeSpan)(m_ComboBox_OverlayControlInterval.SelectedValue as ComboBoxItem).Tag).TotalDays);
					e.Handled = true;
					break;
				case Key.Left:
					OffsetOverlay(-(((TimeSpan)(m_ComboBox_OverlayControlInterval.SelectedValue as ComboBoxItem).Tag).TotalDays));
					e.Handled = true;
					break;
			}
		}

		private void m_Button_TakeScreenshot_Click(object sender, RoutedEventArgs e)
		{
			TakeScreenShot();
		}

		private void m_Button_Print_Click(object sender, RoutedEventArgs e)
		{
			Print();
		}

		private void ZoomOut_Click(object sender, RoutedEventArgs e)
		{
			// Chart.Zoom gets 1.1 for zoom out and 0.9 for zoom in.
			Chart.Zoom(1.1);
		}

		private void ZoomIn_Click(object sender, RoutedEventArgs e)
		{
			Chart.Zoom(0.9);
		}

		private void Host_DragEnter(object sender, DragEventArgs e)
		{
			// Shows a copy effect only for a dragged PWObject of one of the listed object types.
			// Anything else gets no effect.
			e.Effects = DragDropEffects.None;
			if (e.Data.GetDataPresent(typeof(PWObject))) {
				ObjectType sourceType = (e.Data.GetData(typeof(PWObject)) as PWObject).DataObjectType;
				switch (sourceType) {
					case ObjectType.Client:
					case ObjectType.District:
					case ObjectType.Site:
					case ObjectType.Zone:
					case ObjectType.Node:
					case ObjectType.BaseStation:
					case ObjectType.Meter:
					case ObjectType.Shadow:
						e.Effects = DragDropEffects.Copy;
						break;
					default:
						break;
				}
			}
			e.Handled = true;
		}

		private void Host_Drop(object sender, DragEventArgs e)
		{
			// Repeats the type check done in Host_DragEnter. AddPWObject then recurses into the
			// object to find its meters and base stations.
			PWObject objectDropped = e.Data.GetData(typeof(PWObject)) as PWObject;
			switch (objectDropped.DataObjectType) {
				case ObjectType.Client:
				case ObjectType.District:
				case ObjectType.Site:
				case ObjectType.Zone:
				case ObjectType.Node:
				case ObjectType.BaseStation:
				case ObjectType.Meter:
				case ObjectType.Shadow:
					AddPWObject(objectDropped);
					break;
				default:
					break;
			}
		}

		#endregion

		#region INotifyPropertyChanged Members
		/// <summary>
		/// <see cref="INotifyPropertyChanged"/>.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		#endregion

		private void Chart_Loaded(object sender, RoutedEventArgs e)
		{
		}

	}
}
