// Stand-in for the maker's WPF chart library (assembly Graph): an axis of a chart, shared by
// the traces of one key, and its transform between data and the chart's view.
using System.Linq;
using Valmebex.Graph.DataModel.AxisCalculation;
using Valmebex.Graph.Elements;

namespace Valmebex.Graph.DataModel
{
	/// <summary>
	/// data = view x Scale + Offset.
	/// </summary>
	public class AxisTransform
	{
		public AxisTransform()
		{
			Scale = 1;
		}

		public double Scale { get; set; }
		public double Offset { get; set; }
	}

	public class Axis
	{
		private Chart m_Chart;
		private AxisOrientation m_Orientation;

		internal Axis(string a_Key, AxisOrientation a_Orientation, Chart a_Chart)
		{
			Key = a_Key;
			m_Orientation = a_Orientation;
			m_Chart = a_Chart;
			AxisCalculator = new AxisCalculator();
			Transform = new AxisTransform();
		}

		public string Key { get; private set; }
		public string Label { get; set; }
		public string UnitAbbreviation { get; set; }
		public string UnitLabel { get; set; }
		public bool IsAltPosition { get; set; }
		public AxisCalculator AxisCalculator { get; set; }
		public AxisTransform Transform { get; private set; }

		/// <summary>
		/// The traces on the chart that use this axis.
		/// </summary>
		public Trace[] AttachedTraces
		{
			get { return m_Chart.Traces.Where(trace => trace.XAxis == this || trace.YAxis == this).ToArray(); }
		}

		/// <summary>
		/// A data value to the chart's view.
		/// </summary>
		public double ApplyScaleAndOffset(double a_Value)
		{
			return (a_Value - Transform.Offset) / Transform.Scale;
		}

		/// <summary>
		/// A value of the chart's view to data, the opposite of ApplyScaleAndOffset.
		/// </summary>
		internal double ViewToData(double a_Value)
		{
			return a_Value * Transform.Scale + Transform.Offset;
		}

		/// <summary>
		/// The chart's visible range in this axis's data values.
		/// </summary>
		public Range GetCurrentRange()
		{
			Range view = m_Chart.GetCurrentRange(m_Orientation);
			return new Range(ViewToData(view.Start), ViewToData(view.End));
		}
	}
}
