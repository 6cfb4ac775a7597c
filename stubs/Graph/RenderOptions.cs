// Stand-in for the maker's WPF chart library (assembly Graph): how a trace is to be drawn, kept
// for the plug-in to set and read; the stand-in draws nothing.
using System.Windows.Media;

namespace Valmebex.Graph.DataModel.RenderOptions
{
	public enum DrawMode
	{
		Point,
		Line,
		Area
	}

	public enum LabelDrawMode
	{
		None
	}

	public class DrawOptions
	{
		public DrawOptions()
		{
			LineWidth = 1;
		}

		public DrawMode DrawMode { get; set; }
		public Brush StrokeColour { get; set; }
		public double LineWidth { get; set; }
	}
}
