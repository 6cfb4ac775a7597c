// Stand-in for the maker's WPF chart library (assembly Graph): one trace, its points, bounds
// and labels. It keeps what the plug-in sets and reads; it draws nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Shapes;
using Valmebex.Graph.DataModel.EventArgs;
using Valmebex.Graph.DataModel.RenderOptions;
using Valmebex.Graph.Elements;

namespace Valmebex.Graph.DataModel
{
	public class PointBlock
	{
		public PointBlock()
		{
			PointList = new List<Point>();
		}

		public List<Point> PointList { get; private set; }
	}

	public class Trace
	{
		public delegate void BoundsChangedDelegate(Trace a_Trace, RangeChangedEventArgs e);

		/// <summary>
		/// Raised when ResumeRedraw has recomputed DataBounds.
		/// </summary>
		public event BoundsChangedDelegate BoundsChanged;

		private int m_SuspendCount;

		internal Trace(Axis a_XAxis, Axis a_YAxis)
		{
			XAxis = a_XAxis;
			YAxis = a_YAxis;
			DrawOptions = new DrawOptions();
			PointBlockList = new List<PointBlock>();
			Labels = new ObservableCollection<ChartLabel>();
			Labels.CollectionChanged += Labels_CollectionChanged;
			Geometry = new Path();
		}

		public string Name { get; set; }
		public DrawOptions DrawOptions { get; private set; }
		public Axis XAxis { get; private set; }
		public Axis YAxis { get; set; }
		/// <summary>
		/// The chart the trace is on, else null.
		/// </summary>
		public Chart ParentChart { get; internal set; }
		public List<PointBlock> PointBlockList { get; private set; }
		public ObservableCollection<ChartLabel> Labels { get; private set; }
		/// <summary>
		/// What shows the trace on a chart.
		/// </summary>
		public Path Geometry { get; private set; }
		/// <summary>
		/// The bounds of the points in data values; new Rect() with no points.
		/// </summary>
		public Rect DataBounds { get; private set; }

		/// <summary>
		/// DataBounds in the chart's view, through the axes' transforms.
		/// </summary>
		public Rect AxisDerivedBounds
		{
			get {
				return new Rect(new Point(XAxis.ApplyScaleAndOffset(DataBounds.Left), YAxis.ApplyScaleAndOffset(DataBounds.Top)),
					new Point(XAxis.ApplyScaleAndOffset(DataBounds.Right), YAxis.ApplyScaleAndOffset(DataBounds.Bottom)));
			}
		}

		public void SuspendRedraw()
		{
			m_SuspendCount++;
		}

		public void ResumeRedraw()
		{
			if (--m_SuspendCount > 0) return;
			Rect bounds = Rect.Empty;
			foreach (PointBlock block in PointBlockList) {
				foreach (Point point in block.PointList) bounds.Union(point);
			}
			DataBounds = bounds.IsEmpty ? new Rect() : bounds;
			if (BoundsChanged != null) BoundsChanged(this, new RangeChangedEventArgs(DataBounds));
		}

		/// <summary>
		/// A point in the trace's data values as a point of its chart's trace area, in pixels.
		/// </summary>
		public Point AlignPointWithAxis(Point a_Point)
		{
			return ParentChart.ViewToScreen(new Point(XAxis.ApplyScaleAndOffset(a_Point.X), YAxis.ApplyScaleAndOffset(a_Point.Y)));
		}

		private void Labels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null) {
				foreach (ChartLabel label in e.NewItems) label.ParentTrace = this;
			}
		}
	}
}
