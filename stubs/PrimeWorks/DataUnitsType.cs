// Stand-in for the host program's data model (PrimeWorks.CommonData): units of measure and the
// conversions between units of one quantity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrimeWorks.CommonData
{
	public enum DataUnitsEnum
	{
		FRACTION,
		PERCENT,
		SECs,
		MINs,
		HOURs,
		LITERS_PER_SEC,
		LITERS_PER_MIN,
		CUBIC_METERS_PER_HOUR,
		Litre,
		CubicMetre,
		Megalitre,
		Count
	}

	/// <summary>
	/// A unit. Two instances of one unit are Equal, but == compares references.
	/// </summary>
	public class DataUnitsType
	{
		private class UnitInfo
		{
			public string Quantity;
			/// <summary>
			/// The size of the unit in the quantity's first unit.
			/// </summary>
			public double Factor;
			public string Description;
			public string ShortDescription;

			public UnitInfo(string a_Quantity, double a_Factor, string a_Description, string a_ShortDescription)
			{
				Quantity = a_Quantity;
				Factor = a_Factor;
				Description = a_Description;
				ShortDescription = a_ShortDescription;
			}
		}

		private static readonly Dictionary<DataUnitsEnum, UnitInfo> s_Units = new Dictionary<DataUnitsEnum, UnitInfo> {
			{ DataUnitsEnum.FRACTION, new UnitInfo("ratio", 1, "Fraction", "") },
			{ DataUnitsEnum.PERCENT, new UnitInfo("ratio", 0.01, "Percent", "%") },
			{ DataUnitsEnum.SECs, new UnitInfo("time", 1, "Seconds", "s") },
			{ DataUnitsEnum.MINs, new UnitInfo("time", 60, "Minutes", "min") },
			{ DataUnitsEnum.HOURs, new UnitInfo("time", 3600, "Hours", "h") },
			{ DataUnitsEnum.LITERS_PER_SEC, new UnitInfo("flow", 1, "Litres per second", "l/s") },
			{ DataUnitsEnum.LITERS_PER_MIN, new UnitInfo("flow", 1.0 / 60, "Litres per minute", "l/min") },
			{ DataUnitsEnum.CUBIC_METERS_PER_HOUR, new UnitInfo("flow", 1000.0 / 3600, "Cubic metres per hour", "m3/h") },
			{ DataUnitsEnum.Litre, new UnitInfo("volume", 1, "Litres", "l") },
			{ DataUnitsEnum.CubicMetre, new UnitInfo("volume", 1000, "Cubic metres", "m3") },
			{ DataUnitsEnum.Megalitre, new UnitInfo("volume", 1000000, "Megalitres", "Ml") },
			{ DataUnitsEnum.Count, new UnitInfo("count", 1, "Count", "") }
		};

		public DataUnitsType(DataUnitsEnum a_DataUnitsEnum)
		{
			DataUnitsEnum = a_DataUnitsEnum;
		}

		public DataUnitsEnum DataUnitsEnum { get; private set; }

		public string Description
		{
			get { return s_Units[DataUnitsEnum].Description; }
		}

		public string ShortDescription
		{
			get { return s_Units[DataUnitsEnum].ShortDescription; }
		}

		public override bool Equals(object a_Other)
		{
			DataUnitsType other = a_Other as DataUnitsType;
			return other != null && other.DataUnitsEnum == DataUnitsEnum;
		}

		public override int GetHashCode()
		{
			return DataUnitsEnum.GetHashCode();
		}

		/// <summary>
		/// False where the two units measure different quantities.
		/// </summary>
		public static bool TryConvertUnits(double a_Value, DataUnitsEnum a_From, DataUnitsEnum a_To, out double a_Result)
		{
			UnitInfo from = s_Units[a_From], to = s_Units[a_To];
			a_Result = a_Value * from.Factor / to.Factor;
			return from.Quantity == to.Quantity;
		}

		public static double ConvertUnits(double a_Value, DataUnitsEnum a_From, DataUnitsEnum a_To)
		{
			double result;
			if (!TryConvertUnits(a_Value, a_From, a_To, out result))
				throw new ArgumentException(string.Format("{0} does not convert to {1}", a_From, a_To));
			return result;
		}

		public static double ConvertUnits(double a_Value, DataUnitsType a_From, DataUnitsType a_To)
		{
			return ConvertUnits(a_Value, a_From.DataUnitsEnum, a_To.DataUnitsEnum);
		}

		/// <summary>
		/// The unit a function type is shown in: a volume channel logs a rate, shown in litres per
		/// second, a flow is totalled in litres, and every other type keeps a_Fallback.
		/// </summary>
		public static DataUnitsEnum GetDefaultUnits(LoggingFunctionEnum a_Function, DataUnitsEnum a_Fallback)
		{
			if (a_Function == LoggingFunctionEnum.FLOW) return DataUnitsEnum.Litre;
			return a_Function == LoggingFunctionEnum.VOLUME ? DataUnitsEnum.LITERS_PER_SEC : a_Fallback;
		}

		/// <summary>
		/// The default unit of the function's type where its own units convert to it, else its own
		/// units.
		/// </summary>
		public static DataUnitsType GetDefaultUnits(LoggingFunction a_Function)
		{
			DataUnitsEnum own = a_Function.DataUnits.DataUnitsEnum;
			DataUnitsEnum units = GetDefaultUnits(a_Function.Type.LoggingFunctionEnum, own);
			double result;
			return new DataUnitsType(TryConvertUnits(1, own, units, out result) ? units : own);
		}

		/// <summary>
		/// The units of a_Units' quantity; alarm counts are counts and alarm durations times.
		/// </summary>
		public static DataUnitsType[] GetConvertableUnits(LoggingFunctionEnum a_Function, DataUnitsEnum a_Units)
		{
			if (a_Function == LoggingFunctionEnum.AlarmCount) a_Units = DataUnitsEnum.Count;
			if (a_Function == LoggingFunctionEnum.AlarmDuration) a_Units = DataUnitsEnum.SECs;
			string quantity = s_Units[a_Units].Quantity;
			return s_Units.Where(unit => unit.Value.Quantity == quantity).Select(unit => new DataUnitsType(unit.Key)).ToArray();
		}
	}
}
