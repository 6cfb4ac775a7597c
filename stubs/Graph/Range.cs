// Stand-in for the maker's WPF chart library (assembly Graph), which this repository does not
// hold: a range of values on one axis.
namespace Valmebex.Graph
{
	public enum AxisOrientation
	{
		X,
		Y
	}

	/// <summary>
	/// A range of values; new Range() is empty, with a Size of 0.
	/// </summary>
	public class Range
	{
		public Range()
		{
		}

		public Range(double a_Start, double a_End)
		{
			Start = a_Start;
			End = a_End;
		}

		public double Start { get; set; }
		public double End { get; set; }

		public double Size
		{
			get { return End - Start; }
		}
	}
}
