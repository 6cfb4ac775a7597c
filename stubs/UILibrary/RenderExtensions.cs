// Stand-in for the maker's UI helper library (Valmebex.UILibrary.Wpf): an element rendered to a
// bitmap.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Valmebex.UILibrary.Wpf
{
	public static class RenderExtensions
	{
		/// <summary>
		/// The element as it is shown, at 96 dpi.
		/// </summary>
		public static RenderTargetBitmap RenderToBitmap(this FrameworkElement a_Element)
		{
			Size size = new Size(a_Element.ActualWidth, a_Element.ActualHeight);
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext context = visual.RenderOpen()) {
				context.DrawRectangle(new VisualBrush(a_Element), null, new Rect(size));
			}
			RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height), 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			return bitmap;
		}
	}
}
