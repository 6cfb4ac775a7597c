// Stand-in for the maker's WPF chart library (assembly Graph): the ranges of a changed view or
// of changed trace bounds.
using System.Windows;

namespace Valmebex.Graph.DataModel.EventArgs
{
	public class RangeChangedEventArgs : System.EventArgs
	{
		public RangeChangedEventArgs(Rect a_Range)
		{
			X = new Range(a_Range.Left, a_Range.Right);
			Y = new Range(a_Range.Top, a_Range.Bottom);
		}

		public Range X { get; private set; }
		public Range Y { get; private set; }
	}
}
