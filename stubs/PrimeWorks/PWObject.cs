// Stand-in for the host program's object model (PrimeWorks.CommonData): an object of the
// host's tree, with the members that the plug-in and the example host use. It is serializable,
// so that a drag carries a copy of it through OLE to the WPF graph.
using System;
using System.Collections.Generic;

namespace PrimeWorks.CommonData
{
	public enum ObjectType
	{
		PW_OBJT_FOLDER,
		PW_OBJT_PWDEVICE,
		PW_OBJT_PWDEVICEGROUP,
		PW_OBJT_PWDEVICECATEGORY,
		PW_OBJT_GATEWAY,
		Client,
		District,
		Site,
		Zone,
		Node,
		Meter,
		BaseStation,
		Shadow
	}

	[Serializable]
	public class PWObject
	{
		public PWObject(string a_Name, ObjectType a_DataObjectType)
		{
			Name = a_Name;
			DataObjectType = a_DataObjectType;
			CustomValues = new Dictionary<string, object>();
		}

		/// <summary>
		/// A meter's name is its logging function's, a base station's its event data's.
		/// </summary>
		public string Name { get; private set; }
		public ObjectType DataObjectType { get; private set; }
		public Dictionary<string, object> CustomValues { get; private set; }
	}
}
