// Stand-in for the host program's data model (PrimeWorks.CommonData): the readings of one
// logger channel, read through a cursor in the units asked for, with the labels stored on them.
using System;
using System.Collections.Generic;

namespace PrimeWorks.CommonData
{
	public class LoggingFunction
	{
		/// <summary>
		/// A reading that was not logged: a gap.
		/// </summary>
		public const double NO_VALUE = -9999.99;

		private static readonly TimeSpan[] s_IntervalUnits = { TimeSpan.FromDays(1), TimeSpan.FromHours(1), TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(1) };
		private static readonly string[] s_IntervalUnitNames = { "Days", "Hours", "Minutes", "Seconds" };

		private List<DateTime> m_Times = new List<DateTime>();
		private List<double> m_Values = new List<double>();
		private List<DataLabel> m_DataLabels = new List<DataLabel>();
		private int m_Cursor;
		private DataUnitsEnum m_CursorUnits;

		public LoggingFunction(string a_Name, string a_SiteName, LoggingFunctionEnum a_Type, ReadingsTypeEnum a_ReadingsType, DataUnitsType a_DataUnits, TimeSpan a_DataInterval)
		{
			Name = a_Name;
			SiteName = a_SiteName;
			Type = new LoggingFunctionType(a_Type);
			ReadingsType = new ReadingsType(a_ReadingsType);
			DataUnits = a_DataUnits;
			DataInterval = a_DataInterval;
		}

		public string Name { get; private set; }
		public string SiteName { get; private set; }
		public LoggingFunctionType Type { get; private set; }
		public ReadingsType ReadingsType { get; private set; }
		public DataUnitsType DataUnits { get; private set; }
		public TimeSpan DataInterval { get; private set; }
		public bool IsDerived { get; internal set; }
		public EventDataBlock DerivedEventDataBlock { get; internal set; }
		/// <summary>
		/// What a derived function was derived from.
		/// </summary>
		public object DerivedDataOrigin { get; internal set; }

		public List<DataLabel> DataLabels
		{
			get { return m_DataLabels; }
		}

		/// <summary>
		/// The time of the last reading.
		/// </summary>
		public DateTime DataFinish
		{
			get { return m_Times.Count > 0 ? m_Times[m_Times.Count - 1] : DateTime.MinValue; }
		}

		/// <summary>
		/// DataInterval in the largest unit it is a whole number of: 15 for 15 minutes.
		/// </summary>
		public int MostAppropriateDataIntervalUnits
		{
			get { return (int)(DataInterval.Ticks / s_IntervalUnits[MostAppropriateIntervalUnit()].Ticks); }
		}

		public string MostAppropriateDataIntervalUnitsDesc
		{
			get { return s_IntervalUnitNames[MostAppropriateIntervalUnit()]; }
		}

		private int MostAppropriateIntervalUnit()
		{
			int unit = 0;
			while (unit < s_IntervalUnits.Length - 1 && DataInterval.Ticks % s_IntervalUnits[unit].Ticks != 0) unit++;
			return unit;
		}

		/// <summary>
		/// A function of running totals.
		/// </summary>
		public bool IsCumulative()
		{
			return ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.SumRdg || ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.SummationReading;
		}

		/// <summary>
		/// Adds a reading after the last one, in DataUnits; NO_VALUE adds a gap.
		/// </summary>
		public void AddReading(DateTime a_Time, double a_Value)
		{
			m_Times.Add(a_Time);
			m_Values.Add(a_Value);
		}

		#region Reading cursor
		public bool GetFirstReading(out double a_Value, out DateTime a_Time, DataUnitsEnum a_Units)
		{
			m_CursorUnits = a_Units;
			return ReadAt(0, out a_Value, out a_Time);
		}

		public bool GetFirstReading(out double a_Value, out DateTime a_Time, DataUnitsType a_Units)
		{
			return GetFirstReading(out a_Value, out a_Time, a_Units.DataUnitsEnum);
		}

		/// <summary>
		/// Starts at the first reading at or after a_Start, or with a_IncludeContaining at the
		/// reading whose interval holds a_Start.
		/// </summary>
		public bool GetFirstReading(out double a_Value, out DateTime a_Time, DateTime a_Start, DataUnitsType a_Units, bool a_IncludeContaining)
		{
			m_CursorUnits = a_Units.DataUnitsEnum;
			int index = m_Times.BinarySearch(a_Start);
			if (index < 0) {
				index = ~index;
				if (a_IncludeContaining && index > 0 && m_Times[index - 1] + DataInterval > a_Start) index--;
			}
			return ReadAt(index, out a_Value, out a_Time);
		}

		/// <summary>
		/// False, with NO_VALUE, after the last reading.
		/// </summary>
		public bool GetNextReading(out double a_Value, out DateTime a_Time)
		{
			return ReadAt(m_Cursor + 1, out a_Value, out a_Time);
		}

		/// <summary>
		/// False, with NO_VALUE, after the last reading at or before a_End.
		/// </summary>
		public bool GetNextReading(out double a_Value, out DateTime a_Time, DateTime a_End)
		{
			if (ReadAt(m_Cursor + 1, out a_Value, out a_Time) && a_Time <= a_End) return true;
			a_Value = NO_VALUE;
			return false;
		}

		private bool ReadAt(int a_Index, out double a_Value, out DateTime a_Time)
		{
			m_Cursor = a_Index;
			if (a_Index >= m_Times.Count) {
				a_Value = NO_VALUE;
				a_Time = DataFinish;
				return false;
			}
			a_Time = m_Times[a_Index];
			a_Value = ReadingIn(a_Index, m_CursorUnits);
			return true;
		}
		#endregion

		/// <summary>
		/// The reading at a_Index in a_Units; a gap stays NO_VALUE.
		/// </summary>
		private double ReadingIn(int a_Index, DataUnitsEnum a_Units)
		{
			return m_Values[a_Index] == NO_VALUE ? NO_VALUE : DataUnitsType.ConvertUnits(m_Values[a_Index], DataUnits.DataUnitsEnum, a_Units);
		}

		/// <summary>
		/// The reading, in DataUnits, whose interval holds a_Time; the cursor stays where it is.
		/// </summary>
		public bool GetReadingContaining(DateTime a_Time, out double a_Value)
		{
			int index = IndexAtOrBefore(a_Time);
			bool found = index >= 0 && a_Time < m_Times[index] + DataInterval;
			a_Value = found ? m_Values[index] : NO_VALUE;
			return found;
		}

		/// <summary>
		/// The reading nearest before a_Time, or with a_Before false nearest after it, in
		/// a_Units; a_Time moves to it. NO_VALUE where there is none.
		/// </summary>
		public double GetReading(ref DateTime a_Time, bool a_Before, DataUnitsType a_Units)
		{
			int index = IndexAtOrBefore(a_Time);
			if (!a_Before && (index < 0 || m_Times[index] != a_Time)) index++;
			if (index < 0 || index >= m_Times.Count) return NO_VALUE;
			a_Time = m_Times[index];
			return ReadingIn(index, a_Units.DataUnitsEnum);
		}

		private int IndexAtOrBefore(DateTime a_Time)
		{
			int index = m_Times.BinarySearch(a_Time);
			return index < 0 ? ~index - 1 : index;
		}

		/// <summary>
		/// The running total of the readings in a_Units; a gap stays a gap. It is derived from
		/// what this function was derived from.
		/// </summary>
		public LoggingFunction CreateDerivedCumulativeTotalLoggingFunction(TimeSpan a_Interval, DataUnitsEnum a_Units)
		{
			LoggingFunction total = new LoggingFunction(Name, SiteName, LoggingFunctionEnum.CumulativeTotal, ReadingsTypeEnum.SumRdg, new DataUnitsType(a_Units), a_Interval);
			total.IsDerived = true;
			total.DerivedEventDataBlock = DerivedEventDataBlock;
			total.DerivedDataOrigin = DerivedDataOrigin;
			double sum = 0;
			for (int i = 0; i < m_Times.Count; i++) {
				double value = ReadingIn(i, a_Units);
				if (value != NO_VALUE) sum += value;
				total.AddReading(m_Times[i], value == NO_VALUE ? NO_VALUE : sum);
			}
			return total;
		}

		public LoggingFunction CreateDerivedCumulativeTotalLoggingFunction(TimeSpan a_Interval, DataUnitsType a_Units)
		{
			return CreateDerivedCumulativeTotalLoggingFunction(a_Interval, a_Units.DataUnitsEnum);
		}

		/// <summary>
		/// A copy with its own readings and labels, as the database stores and returns it.
		/// </summary>
		internal LoggingFunction Clone()
		{
			LoggingFunction copy = (LoggingFunction)MemberwiseClone();
			copy.m_Times = new List<DateTime>(m_Times);
			copy.m_Values = new List<double>(m_Values);
			copy.m_DataLabels = m_DataLabels.ConvertAll(label => label.Clone());
			return copy;
		}

		/// <summary>
		/// A label stored with the readings.
		/// </summary>
		public class DataLabel
		{
			/// <summary>
			/// Version0 labels stand at the reading of LabelDateTime, Version1 labels at the point
			/// of LabelRectangle.
			/// </summary>
			public enum VersionEnum
			{
				Version0,
				Version1
			}

			public class SerialRect
			{
				public SerialRect(double a_X, double a_Y, double a_Width, double a_Height)
				{
					X = a_X;
					Y = a_Y;
					Width = a_Width;
					Height = a_Height;
				}

				public double X { get; private set; }
				public double Y { get; private set; }
				public double Width { get; private set; }
				public double Height { get; private set; }
			}

			public DataLabel(SerialRect a_LabelRectangle, DateTime a_LabelDateTime, string a_Text)
			{
				LabelRectangle = a_LabelRectangle;
				LabelDateTime = a_LabelDateTime;
				Text = a_Text;
			}

			public SerialRect LabelRectangle { get; set; }
			public DateTime LabelDateTime { get; private set; }
			public string Text { get; set; }
			public VersionEnum Version { get; set; }

			internal DataLabel Clone()
			{
				return (DataLabel)MemberwiseClone();
			}
		}
	}
}
