/*
 * Builds an in-memory database with a folder, a meter's logging function and a base station's
 * counter events, and shows them in a tree. Each node gets a context menu built from the plug-in's
 * items, and choosing an item sends the node's object to the plug-in's Exec. The plug-in's Host is
 * set and Init called before any node asks for menu items. Through IHostBI, the plug-in gets the
 * database and has its forms shown.
 */
using System;
using System.Windows.Forms;
using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;

namespace Valmebex.GraphPlugin.Example
{
	/// <summary>
	/// The host's part and no more: a database of a few objects, the plug-in loaded, and each
	/// object's context-menu items from the plug-in carried out through Exec.
	/// </summary>
	public class ExampleHost : Form, IHostBI
	{
		private DataBase m_Database = new DataBase();
		private IPlugBI m_PlugIn = new GraphPlugIn();
		private TreeView m_TreeView = new TreeView() { Dock = DockStyle.Fill };

		[STAThread]
		public static void Main()
		{
			Application.Run(new ExampleHost());
		}

		public ExampleHost()
		{
			Text = "Example host - right-click an object";
			Controls.Add(m_TreeView);
			// Dragging a node drags its PWObject, not the node.
			m_TreeView.ItemDrag += (sender, e) => m_TreeView.DoDragDrop((e.Item as TreeNode).Tag, DragDropEffects.Copy);
			m_PlugIn.Host = this;
			m_PlugIn.Init();

			PWObject folder = new PWObject("Example folder", ObjectType.PW_OBJT_FOLDER);
			TreeNode folderNode = AddNode(m_TreeView.Nodes, null, folder);

			// A meter logging a flow every 15 minutes for two days, with an hour not logged.
			LoggingFunction flow = new LoggingFunction("Logger1001 Channel1", "Example site", LoggingFunctionEnum.VOLUME, ReadingsTypeEnum.SpotRdg,
				new DataUnitsType(DataUnitsEnum.LITERS_PER_SEC), TimeSpan.FromMinutes(15));
			// 2 * 96 readings are two days at 96 a day; readings 40 to 43 (one hour) are gaps, and
			// the sine completes one cycle a day, between 1 and 5.
			DateTime start = DateTime.Today.AddDays(-2);
			for (int i = 0; i < 2 * 96; i++)
				flow.AddReading(start.AddMinutes(15 * i), i >= 40 && i < 44 ? LoggingFunction.NO_VALUE : 3 + 2 * Math.Sin(i * Math.PI / 48));
			// The database keeps a clone, so later changes to flow do not reach it.
			m_Database.AddLoggingFunction(flow);
			// The object is named after the function because GetLoggedData looks it up by name.
			AddNode(folderNode.Nodes, folder, new PWObject(flow.Name, ObjectType.Meter));

			// A base station counting on channel Counter1 every 7 minutes.
			EventData events = new EventData("Station2001", "Example site");
			EventDataBlock counter = new EventDataBlock(EventDataBlockTypes.Counter, "Counter1", new DataUnitsType(DataUnitsEnum.Count));
			// 2880 / 7 rounds down to 411 events, with values cycling 0 to 4.
			for (int i = 0; i < 2 * 24 * 60 / 7; i++) counter.AddEvent(start.AddMinutes(7 * i), i % 5);
			events.AddEventDataBlock(counter);
			m_Database.AddEventData(events);
			PWObject station = new PWObject(events.Name, ObjectType.BaseStation);
			// These match the block's type and channel; GetEventDataBlock returns null for any
			// other pair.
			station.CustomValues["EventDataType"] = EventDataBlockTypes.Counter;
			station.CustomValues["Channel"] = "Counter1";
			AddNode(folderNode.Nodes, folder, station);

			m_TreeView.ExpandAll();
		}

		private TreeNode AddNode(TreeNodeCollection a_Nodes, PWObject a_Parent, PWObject a_Object)
		{
			// The root has no parent, and children are keyed by their parent's name.
			if (a_Parent != null) m_Database.AddObject(a_Parent, a_Object);
			TreeNode node = a_Nodes.Add(a_Object.Name);
			node.Tag = a_Object;
			PWContextMenuItem[] items = m_PlugIn.ContextMenuItems(string.Empty, a_Object);
			// A null result leaves the node without a menu.
			if (items != null) {
				node.ContextMenuStrip = new ContextMenuStrip();
				foreach (PWContextMenuItem item in items)
					node.ContextMenuStrip.Items.Add(item.Text, null, (sender, e) => Execute(item, a_Object));
			}
			return node;
		}

		private void Execute(PWContextMenuItem a_Item, PWObject a_Object)
		{
			try {
				a_Item.PlugIn.Exec(new PlugCmd("sentpwobject", a_Object));
			} catch (Exception ex) {
				// Creating GraphHostForm needs WPF for its ElementHost, which runs only on Windows.
				MessageBox.Show(this, ex.GetBaseException().Message, a_Item.Text);
			}
		}

		public AppInfo GetAppInfo()
		{
			return new AppInfo(m_Database);
		}

		public IPlugInForm CreatePlugInForm(IPlugBI a_PlugIn, int a_PlugInFormID, object a_Data)
		{
			IPlugInForm form = a_PlugIn.CreateForm(a_PlugInFormID, a_Data);
			(form as Form).Show(this);
			return form;
		}
	}
}
