using System;
using PrimeWorks.CommonData;
using PrimeWorks.PlugIn;
using Xunit;

namespace Valmebex.GraphPlugin.Tests
{
	/// <summary>
	/// A test whose code names GraphHostForm: Mono lays out that class when the code is compiled,
	/// and its ElementHost needs WPF, which Mono on Linux lacks, so there it is skipped.
	/// </summary>
	public sealed class WpfFactAttribute : FactAttribute
	{
		public WpfFactAttribute()
		{
			if (Type.GetType("System.Windows.Forms.Integration.ElementHost, WindowsFormsIntegration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
				Skip = "Exec names GraphHostForm, whose ElementHost needs WPF, which runs only on Windows";
		}
	}

	public class GraphPlugInTests
	{
		private GraphPlugIn m_PlugIn = new GraphPlugIn();

		[Fact]
		public void NameComesFromTheResources()
		{
			Assert.Equal("Graph2", m_PlugIn.PlugID);
			Assert.Equal("Graph", m_PlugIn.Name);
		}

		[Fact]
		public void AFolderGetsOneGraphItem()
		{
			PWObject folder = new PWObject("Folder", ObjectType.PW_OBJT_FOLDER);

			PWContextMenuItem[] items = m_PlugIn.ContextMenuItems("", folder);

			PWContextMenuItem item = Assert.Single(items);
			Assert.Equal("Graph", item.Text);
			Assert.Equal(ObjectType.PW_OBJT_FOLDER, item.ObjectType);
			Assert.Same(m_PlugIn, item.PlugIn);
		}

		[Fact]
		public void AMeterGetsNoItems()
		{
			Assert.Null(m_PlugIn.ContextMenuItems("", new PWObject("Meter", ObjectType.Meter)));
		}

		[WpfFact]
		public void AnUnknownCommandIsNotHandled()
		{
			Assert.False(m_PlugIn.Exec(new PlugCmd("unknown", new PWObject("Folder", ObjectType.PW_OBJT_FOLDER))));
		}
	}
}
