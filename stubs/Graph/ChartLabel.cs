// Stand-in for the maker's WPF chart library (assembly Graph): a label on a trace. It keeps its
// place and text, shows the text in a box, lets the user type it and raises LabelChanged.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Valmebex.Graph.DataModel;
using Valmebex.Graph.DataModel.RenderOptions;

namespace Valmebex.Graph.Elements
{
	public class ChartLabel : Label
	{
		/// <summary>
		/// Raised when the user has changed the text, or when Location is set.
		/// </summary>
		public static readonly RoutedEvent LabelChangedEvent = EventManager.RegisterRoutedEvent("LabelChanged",
			RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartLabel));

		private Point m_Location;

		/// <summary>
		/// The box shows the summary text alone; a_Title and a_DrawMode are for drawing it, which
		/// the stand-in leaves to Label.
		/// </summary>
		public ChartLabel(string a_Title, string a_SummaryText, Point a_Location, LabelDrawMode a_DrawMode)
		{
			Content = a_SummaryText;
			m_Location = a_Location;
			Background = Brushes.White;
			BorderThickness = new Thickness(1);
			MinWidth = MinHeight = 10;
		}

		public event RoutedEventHandler LabelChanged
		{
			add { AddHandler(LabelChangedEvent, value); }
			remove { RemoveHandler(LabelChangedEvent, value); }
		}

		/// <summary>
		/// Where the label points, in its trace's data values.
		/// </summary>
		public Point Location
		{
			get { return m_Location; }
			set
			{
				m_Location = value;
				RaiseEvent(new RoutedEventArgs(LabelChangedEvent, this));
			}
		}

		public string SummaryText
		{
			get { return Content as string; }
			set { Content = value; }
		}

		public Brush PointBrush
		{
			get { return BorderBrush; }
			set { BorderBrush = value; }
		}

		public Trace ParentTrace { get; internal set; }

		/// <summary>
		/// A chart folds the label back to its point here; the stand-in's box does not fold.
		/// </summary>
		public void Retract(bool a_Animate)
		{
		}

		/// <summary>
		/// Lets the user type the text in a box between the two sizes.
		/// </summary>
		public void Edit(Size a_MinSize, Size a_MaxSize, bool a_AcceptsReturn, bool a_SelectAll)
		{
			TextBox textBox = new TextBox() { Text = SummaryText, AcceptsReturn = a_AcceptsReturn,
				MinWidth = a_MinSize.Width, MinHeight = a_MinSize.Height, MaxWidth = a_MaxSize.Width, MaxHeight = a_MaxSize.Height };
			Button okButton = new Button() { Content = "OK", IsDefault = true };
			StackPanel panel = new StackPanel();
			panel.Children.Add(textBox);
			panel.Children.Add(okButton);
			Window window = new Window() { Content = panel, SizeToContent = SizeToContent.WidthAndHeight, WindowStyle = WindowStyle.ToolWindow };
			okButton.Click += (sender, e) => window.DialogResult = true;
			if (a_SelectAll) textBox.SelectAll();
			FocusManager.SetFocusedElement(window, textBox);
			if (window.ShowDialog() == true && textBox.Text != SummaryText) {
				SummaryText = textBox.Text;
				RaiseEvent(new RoutedEventArgs(LabelChangedEvent, this));
			}
		}
	}
}
