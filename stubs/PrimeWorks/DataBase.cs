// Stand-in for the host program's database library (PrimeWorks.DataBaseLibrary): an in-memory
// database of the object tree, the meters' logging functions and the base stations' events.
using System.Collections.Generic;
using PrimeWorks.CommonData;

namespace PrimeWorks.DataBaseLibrary
{
	/// <summary>
	/// Called for each object of a walk; a result other than null ends the walk with it.
	/// a_IsFirstPass is true for the object the walk starts at.
	/// </summary>
	public delegate PWObject RecurseObjectsHandler(PWObject a_CurrentPWObject, object a_State, bool a_IsFirstPass);

	public class DataBase
	{
		/// <summary>
		/// Children under their parent's name, so that a dropped copy of the parent finds them too.
		/// </summary>
		private Dictionary<string, List<PWObject>> m_Children = new Dictionary<string, List<PWObject>>();
		private Dictionary<string, LoggingFunction> m_LoggedData = new Dictionary<string, LoggingFunction>();
		private Dictionary<string, EventData> m_EventData = new Dictionary<string, EventData>();

		public void AddObject(PWObject a_Parent, PWObject a_Object)
		{
			if (!m_Children.ContainsKey(a_Parent.Name)) m_Children.Add(a_Parent.Name, new List<PWObject>());
			m_Children[a_Parent.Name].Add(a_Object);
		}

		/// <summary>
		/// Visits a_Root and everything under it, parents before children.
		/// </summary>
		public PWObject RecurseObjects(RecurseObjectsHandler a_Handler, PWObject a_Root, object a_State)
		{
			return Recurse(a_Handler, a_Root, a_State, true);
		}

		private PWObject Recurse(RecurseObjectsHandler a_Handler, PWObject a_Object, object a_State, bool a_IsFirstPass)
		{
			PWObject result = a_Handler(a_Object, a_State, a_IsFirstPass);
			List<PWObject> children;
			if (result == null && m_Children.TryGetValue(a_Object.Name, out children)) {
				foreach (PWObject child in children) {
					result = Recurse(a_Handler, child, a_State, false);
					if (result != null) break;
				}
			}
			return result;
		}

		/// <summary>
		/// Saves a copy of the function with its labels, under its name.
		/// </summary>
		public void AddLoggingFunction(LoggingFunction a_LoggingFunction)
		{
			m_LoggedData[a_LoggingFunction.Name] = a_LoggingFunction.Clone();
		}

		/// <summary>
		/// A copy of what was last saved for the meter.
		/// </summary>
		public LoggingFunction GetLoggedData(PWObject a_Meter)
		{
			return m_LoggedData[a_Meter.Name].Clone();
		}

		public void AddEventData(EventData a_EventData)
		{
			m_EventData[a_EventData.Name] = a_EventData;
		}

		public EventData GetEventData(PWObject a_BaseStation)
		{
			return m_EventData[a_BaseStation.Name];
		}
	}
}
