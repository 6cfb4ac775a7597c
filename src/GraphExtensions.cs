using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valmebex.GraphPlugin
{
	public static class GraphExtensions
	{
		/// <summary>
		/// The traces of the collection that share the given trace's data type key, and so its Y
		/// axis and units.
		/// </summary>
		public static List<TraceData> GetMatchingDataTypes(ObservableCollection<TraceData> a_TraceDataCollection, TraceData a_TraceData)
		{
			List<TraceData> matchingTraceDatas = new List<TraceData>();
			foreach (TraceData traceData in a_TraceDataCollection) {
				if (traceData.DataTypeKey == a_TraceData.DataTypeKey) matchingTraceDatas.Add(traceData);
			}
			return matchingTraceDatas;
		}
	}
}
