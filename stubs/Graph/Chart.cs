// Stand-in for the maker's WPF chart library (assembly Graph): the chart control. It keeps the
// traces, axes and visible range, and raises RangeChanged and ChartAreaClick. It draws no trace;
// it only places the traces' labels on its trace area, so that they can be used, and places them
// again when it is redrawn.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Valmebex.Graph.DataModel;
using Valmebex.Graph.DataModel.EventArgs;

namespace Valmebex.Graph.Elements
{
	public class Chart : UserControl
	{
		private Dictionary<string, Axis> m_XAxisList = new Dictionary<string, Axis>();
		/// <summary>
		/// The visible range in view values.
		/// </summary>
		private Rect m_View = new Rect(0, 0, 1, 1);
		private Stack<Rect> m_PreviousViews = new Stack<Rect>();

		/// <summary>
		/// Raised when the visible range changes, with that range in view values.
		/// </summary>
		public event EventHandler<RangeChangedEventArgs> RangeChanged;
		/// <summary>
		/// Raised by a click in the trace area.
		/// </summary>
		public event MouseButtonEventHandler ChartAreaClick;

		public Chart()
		{
			Traces = new List<Trace>();
			YAxisList = new Dictionary<string, Axis>();
			AllowNavigation = true;
			TraceArea = new Canvas() { Background = Brushes.Transparent };
			TraceArea.MouseLeftButtonDown += (sender, e) => { if (ChartAreaClick != null) ChartAreaClick(this, e); };
			TraceArea.SizeChanged += (sender, e) => PlaceLabels();
			TraceArea.AddHandler(ChartLabel.LabelChangedEvent, new RoutedEventHandler((sender, e) => PlaceLabels()));
			Content = TraceArea;
		}

		public List<Trace> Traces { get; private set; }
		public Dictionary<string, Axis> YAxisList { get; private set; }
		public Trace SelectedTrace { get; set; }
		public bool AllowNavigation { get; set; }
		public Canvas TraceArea { get; private set; }

		/// <summary>
		/// A new trace on the axes of the given keys; an axis is made for a key the first time.
		/// </summary>
		public Trace GetNewTrace(string a_XAxisKey, string a_YAxisKey)
		{
			return new Trace(GetAxis(m_XAxisList, a_XAxisKey, AxisOrientation.X), GetAxis(YAxisList, a_YAxisKey, AxisOrientation.Y));
		}

		private Axis GetAxis(Dictionary<string, Axis> a_AxisList, string a_Key, AxisOrientation a_Orientation)
		{
			if (!a_AxisList.ContainsKey(a_Key)) a_AxisList.Add(a_Key, new Axis(a_Key, a_Orientation, this));
			return a_AxisList[a_Key];
		}

		public void AddTrace(Trace a_Trace, bool a_Redraw)
		{
			Traces.Add(a_Trace);
			a_Trace.ParentChart = this;
			a_Trace.Labels.CollectionChanged += Labels_CollectionChanged;
			foreach (ChartLabel label in a_Trace.Labels) TraceArea.Children.Add(label);
			PlaceLabels();
		}

		public void RemoveTrace(Trace a_Trace, bool a_Redraw)
		{
			Traces.Remove(a_Trace);
			a_Trace.ParentChart = null;
			a_Trace.Labels.CollectionChanged -= Labels_CollectionChanged;
			foreach (ChartLabel label in a_Trace.Labels) TraceArea.Children.Remove(label);
		}

		private void Labels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null) {
				foreach (ChartLabel label in e.OldItems) TraceArea.Children.Remove(label);
			}
			if (e.NewItems != null) {
				foreach (ChartLabel label in e.NewItems) TraceArea.Children.Add(label);
			}
			PlaceLabels();
		}

		/// <summary>
		/// Puts each label's top left corner at the point it is for.
		/// </summary>
		private void PlaceLabels()
		{
			foreach (Trace trace in Traces) {
				foreach (ChartLabel label in trace.Labels) {
					Point point = trace.AlignPointWithAxis(label.Location);
					Canvas.SetLeft(label, point.X);
					Canvas.SetTop(label, point.Y);
				}
			}
		}

		public Range GetCurrentRange(AxisOrientation a_Orientation)
		{
			return a_Orientation == AxisOrientation.X ? new Range(m_View.Left, m_View.Right) : new Range(m_View.Top, m_View.Bottom);
		}

		/// <summary>
		/// Shows a_Range on one axis; an empty range leaves the view as it is.
		/// </summary>
		public void ViewRange(Range a_Range, AxisOrientation a_Orientation, bool a_Animate, bool a_Redraw)
		{
			if (a_Range.Size == 0) return;
			if (a_Orientation == AxisOrientation.X)
				ViewRange(new Rect(a_Range.Start, m_View.Top, a_Range.Size, m_View.Height), a_Animate, a_Redraw);
			else
				ViewRange(new Rect(m_View.Left, a_Range.Start, m_View.Width, a_Range.Size), a_Animate, a_Redraw);
		}

		public void ViewRange(Rect a_Range, bool a_Animate, bool a_Redraw)
		{
			m_PreviousViews.Push(m_View);
			SetView(a_Range);
		}

		/// <summary>
		/// Scales the view about its centre: 0.9 narrows it by 10%.
		/// </summary>
		public void Zoom(double a_Factor)
		{
			Size size = new Size(m_View.Width * a_Factor, m_View.Height * a_Factor);
			Point centre = new Point(m_View.Left + m_View.Width / 2, m_View.Top + m_View.Height / 2);
			ViewRange(new Rect(new Point(centre.X - size.Width / 2, centre.Y - size.Height / 2), size), false, true);
		}

		/// <summary>
		/// Goes back to the range shown before the last change.
		/// </summary>
		public void UndoZoom(bool a_Animate)
		{
			if (m_PreviousViews.Count > 0) SetView(m_PreviousViews.Pop());
		}

		/// <summary>
		/// Shows the bounds of every trace with points.
		/// </summary>
		public void ViewEntireDataRange(bool a_Animate, bool a_Redraw)
		{
			Rect bounds = Rect.Empty;
			foreach (Trace trace in Traces) {
				if (trace.PointBlockList.Count > 0) bounds.Union(trace.AxisDerivedBounds);
			}
			if (!bounds.IsEmpty) ViewRange(bounds, a_Animate, a_Redraw);
		}

		private void SetView(Rect a_View)
		{
			m_View = a_View;
			PlaceLabels();
			if (RangeChanged != null) RangeChanged(this, new RangeChangedEventArgs(a_View));
		}

		/// <summary>
		/// A point of the trace area, in pixels from its top left, in the trace's data values.
		/// </summary>
		public Point GetLabelPointFromScreen(Point a_Point, Trace a_Trace)
		{
			Size area = AreaSize;
			double x = m_View.Left + a_Point.X / area.Width * m_View.Width;
			double y = m_View.Bottom - a_Point.Y / area.Height * m_View.Height;
			return new Point(a_Trace.XAxis.ViewToData(x), a_Trace.YAxis.ViewToData(y));
		}

		/// <summary>
		/// A point of the view in pixels of the trace area, the opposite of GetLabelPointFromScreen.
		/// </summary>
		internal Point ViewToScreen(Point a_Point)
		{
			Size area = AreaSize;
			return new Point((a_Point.X - m_View.Left) / m_View.Width * area.Width, (m_View.Bottom - a_Point.Y) / m_View.Height * area.Height);
		}

		/// <summary>
		/// The trace area's size, counted as a pixel either way before it is laid out, so that the
		/// two conversions stay each other's opposite.
		/// </summary>
		private Size AreaSize
		{
			get { return new Size(Math.Max(TraceArea.ActualWidth, 1), Math.Max(TraceArea.ActualHeight, 1)); }
		}

		/// <summary>
		/// A chart redraws for its new size here; the stand-in draws no trace.
		/// </summary>
		public void OnResize(Size a_OldSize)
		{
		}

		/// <summary>
		/// Places the labels again for the chart's current size; the stand-in draws no trace.
		/// </summary>
		public void RedrawAll()
		{
			PlaceLabels();
		}
	}
}
