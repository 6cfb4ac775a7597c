/*
 * Checks the keys and event block types that TraceData gives logging functions. Cumulative meter
 * functions put their readings type before the function type, and a function derived from an
 * enabled/disabled event block adds that suffix. Derived functions, including a running total
 * built from one, report the type of the block they came from.
 */
using System;
using PrimeWorks.CommonData;
using Xunit;

namespace Valmebex.GraphPlugin.Tests
{
	public class TraceDataTests
	{
		/// <summary>
		/// A meter function with 15-minute readings, whose readings type each test chooses;
		/// IsCumulative holds only for SumRdg and SummationReading.
		/// </summary>
		private static LoggingFunction NewMeterFunction(ReadingsTypeEnum a_ReadingsType)
		{
			return new LoggingFunction("Logger1 Channel1", "Site", LoggingFunctionEnum.VOLUME, a_ReadingsType,
				new DataUnitsType(DataUnitsEnum.LITERS_PER_SEC), TimeSpan.FromMinutes(15));
		}

		/// <summary>
		/// Adds a count block holding one event to a_EventData and returns it, for deriving a
		/// function from.
		/// </summary>
		private static EventDataBlock NewBlock(EventData a_EventData, EventDataBlockTypes a_Type)
		{
			EventDataBlock block = new EventDataBlock(a_Type, "Channel1", new DataUnitsType(DataUnitsEnum.Count));
			block.AddEvent(new DateTime(2026, 1, 5, 10, 3, 0), 2);
			a_EventData.AddEventDataBlock(block);
			return block;
		}

		/// <summary>
		/// Spot and alarm readings are not cumulative, so their key is the function type alone.
		/// </summary>
		[Theory]
		[InlineData(ReadingsTypeEnum.SumRdg, "SumRdgVOLUME")]
		[InlineData(ReadingsTypeEnum.SummationReading, "SummationReadingVOLUME")]
		[InlineData(ReadingsTypeEnum.SpotRdg, "VOLUME")]
		[InlineData(ReadingsTypeEnum.Alarm, "VOLUME")]
		public void TheReadingsTypeLeadsTheKeyOfCumulativeReadingsOnly(ReadingsTypeEnum a_ReadingsType, string a_Key)
		{
			Assert.Equal(a_Key, TraceData.GetDataTypeKey(NewMeterFunction(a_ReadingsType)));
		}

		[Fact]
		public void AnEnabledDisabledBlockAddsItsSuffix()
		{
			EventData eventData = new EventData("Station1", "Site");
			EventDataBlock enabledDisabled = NewBlock(eventData, EventDataBlockTypes.EnabledDisabled);
			EventDataBlock counter = NewBlock(eventData, EventDataBlockTypes.Counter);

			LoggingFunction average = eventData.CreateDerivedLoggingFunction(TimeSpan.FromMinutes(15), enabledDisabled);

			Assert.Equal("AverageEnabledDisabled", TraceData.GetDataTypeKey(average));
			Assert.Equal("Average", TraceData.GetDataTypeKey(eventData.CreateDerivedLoggingFunction(TimeSpan.FromMinutes(15), counter)));
		}

		[Fact]
		public void ADerivedFunctionHasTheTypeOfItsEventBlock()
		{
			EventData eventData = new EventData("Station1", "Site");
			LoggingFunction average = eventData.CreateDerivedLoggingFunction(TimeSpan.FromMinutes(15), NewBlock(eventData, EventDataBlockTypes.Counter));
			// The running total copies DerivedEventDataBlock from the average, so it keeps the
			// counter block.
			LoggingFunction total = average.CreateDerivedCumulativeTotalLoggingFunction(average.DataInterval, DataUnitsEnum.Count);

			Assert.Equal(EventDataBlockTypes.Counter, TraceData.GetEventBlockType(average));
			Assert.Equal(EventDataBlockTypes.Counter, TraceData.GetEventBlockType(total));
			// A meter function's DerivedEventDataBlock is never set, and the test expects
			// NormalRealValue for it.
			Assert.Equal(EventDataBlockTypes.NormalRealValue, TraceData.GetEventBlockType(NewMeterFunction(ReadingsTypeEnum.SpotRdg)));
		}
	}
}
