// Stand-in for the host program's data model (PrimeWorks.CommonData): a base station's events,
// in blocks by type and channel, and the logging functions made from them.
using System;
using System.Collections.Generic;

namespace PrimeWorks.CommonData
{
	public enum EventDataBlockTypes
	{
		NormalRealValue,
		EnabledDisabled,
		Relay,
		Digital,
		Counter,
		Pulse,
		Aggregate,
		Unavailable
	}

	/// <summary>
	/// The events of one channel, added in time order.
	/// </summary>
	public class EventDataBlock
	{
		internal List<DateTime> m_Times = new List<DateTime>();
		internal List<double> m_Values = new List<double>();

		public EventDataBlock(EventDataBlockTypes a_Type, string a_Channel, DataUnitsType a_Units)
		{
			Type = a_Type;
			Channel = a_Channel;
			Units = a_Units;
		}

		public EventDataBlockTypes Type { get; private set; }
		public string Channel { get; private set; }
		public DataUnitsType Units { get; private set; }

		public void AddEvent(DateTime a_Time, double a_Value)
		{
			m_Times.Add(a_Time);
			m_Values.Add(a_Value);
		}
	}

	public class EventData
	{
		/// <summary>
		/// Events are stamped to the second, so a function of the events has that interval.
		/// </summary>
		private static readonly TimeSpan EVENT_RESOLUTION = TimeSpan.FromSeconds(1);

		private List<EventDataBlock> m_Blocks = new List<EventDataBlock>();

		public EventData(string a_Name, string a_SiteName)
		{
			Name = a_Name;
			SiteName = a_SiteName;
		}

		public string Name { get; private set; }
		public string SiteName { get; private set; }

		public void AddEventDataBlock(EventDataBlock a_Block)
		{
			m_Blocks.Add(a_Block);
		}

		/// <summary>
		/// Null where there is no block of that type on that channel.
		/// </summary>
		public EventDataBlock GetEventDataBlock(EventDataBlockTypes a_Type, string a_Channel)
		{
			return m_Blocks.Find(block => block.Type == a_Type && block.Channel == a_Channel);
		}

		/// <summary>
		/// The block's events as readings, one at each event.
		/// </summary>
		public LoggingFunction CreateNonDerivedLoggingFunction(EventDataBlock a_Block)
		{
			LoggingFunction function = NewLoggingFunction(a_Block, LoggingFunctionEnum.Status, EVENT_RESOLUTION);
			for (int i = 0; i < a_Block.m_Times.Count; i++) function.AddReading(a_Block.m_Times[i], a_Block.m_Values[i]);
			return function;
		}

		/// <summary>
		/// The average of the block's events in each a_Interval, from the interval of the first
		/// event to that of the last; an interval without events is a gap.
		/// </summary>
		public LoggingFunction CreateDerivedLoggingFunction(TimeSpan a_Interval, EventDataBlock a_Block)
		{
			LoggingFunction function = NewLoggingFunction(a_Block, LoggingFunctionEnum.Average, a_Interval);
			function.IsDerived = true;
			function.DerivedEventDataBlock = a_Block;
			function.DerivedDataOrigin = this;
			List<DateTime> times = a_Block.m_Times;
			if (times.Count == 0) return function;
			int index = 0;
			for (DateTime start = new DateTime(times[0].Ticks - times[0].Ticks % a_Interval.Ticks); start <= times[times.Count - 1]; start += a_Interval) {
				double sum = 0;
				int count = 0;
				for (; index < times.Count && times[index] < start + a_Interval; index++, count++) sum += a_Block.m_Values[index];
				function.AddReading(start, count > 0 ? sum / count : LoggingFunction.NO_VALUE);
			}
			return function;
		}

		private LoggingFunction NewLoggingFunction(EventDataBlock a_Block, LoggingFunctionEnum a_Type, TimeSpan a_Interval)
		{
			return new LoggingFunction(Name + " " + a_Block.Channel, SiteName, a_Type, ReadingsTypeEnum.SpotRdg, a_Block.Units, a_Interval);
		}
	}
}
