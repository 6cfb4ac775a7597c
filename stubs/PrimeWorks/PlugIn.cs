// Stand-in for the host program's plug-in interface (PrimeWorks.PlugIn), which this repository
// does not hold: only the members that the plug-in and the example host use.
using System;
using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;

namespace PrimeWorks.PlugIn
{
	/// <summary>
	/// A plug-in as the host loads it.
	/// </summary>
	public interface IPlugBI
	{
		string PlugID { get; }
		string Name { get; }
		string Version { get; }
		IHostBI Host { get; set; }
		void Init();
		void Term();
		bool Support(string Action);
		bool Exec(PlugCmd Cmd);
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
		IPlugInForm CreateForm(int iPlugInFormID, object objData);
		PWTabPage[] PropertyPages { get; }
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWMenuItem[] MenuItems { get; }
		PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject);
	}

	/// <summary>
	/// A window that a plug-in builds for the host.
	/// </summary>
	public interface IPlugInForm
	{
		IPlugBI SourcePlugIn { get; }
		bool CloseAfterCreate { get; }
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWTabPage[] PropertyPages { get; }
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
	}

	/// <summary>
	/// What the host offers its plug-ins.
	/// </summary>
	public interface IHostBI
	{
		AppInfo GetAppInfo();
		/// <summary>
		/// Has a_PlugIn build the window a_PlugInFormID through its CreateForm, shows it and
		/// returns it.
		/// </summary>
		IPlugInForm CreatePlugInForm(IPlugBI a_PlugIn, int a_PlugInFormID, object a_Data);
	}

	public class AppInfo
	{
		public AppInfo(DataBase a_Database)
		{
			Database = a_Database;
		}

		public DataBase Database { get; private set; }
	}

	/// <summary>
	/// A command the host sends to a plug-in, with its argument.
	/// </summary>
	public class PlugCmd
	{
		public PlugCmd(string a_Cmd, object a_ArgIn)
		{
			Cmd = a_Cmd;
			ArgIn = a_ArgIn;
		}

		public string Cmd { get; private set; }
		public object ArgIn { get; private set; }
	}

	/// <summary>
	/// An item a plug-in adds to the context menu of an object, kept so that the host can show
	/// it and send the command to the plug-in that offered it.
	/// </summary>
	public class PWContextMenuItem
	{
		public PWContextMenuItem(string a_Text, ObjectType a_ObjectType, IPlugBI a_PlugIn)
		{
			Text = a_Text;
			ObjectType = a_ObjectType;
			PlugIn = a_PlugIn;
		}

		public string Text { get; private set; }
		public ObjectType ObjectType { get; private set; }
		public IPlugBI PlugIn { get; private set; }
	}

	public class PWTabPage
	{
	}

	public class PWStatusBarPanel
	{
	}

	public class PWToolBar
	{
	}

	public class PWMenuItem
	{
	}

	public class PlugInPropertiesEventArgs : EventArgs
	{
	}
}
