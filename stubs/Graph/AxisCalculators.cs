// Stand-in for the maker's WPF chart library (assembly Graph): what an axis's values mean.
using System;

namespace Valmebex.Graph.DataModel.AxisCalculation
{
	/// <summary>
	/// Plain numbers. A chart would place its ticks by it; the stand-in draws none.
	/// </summary>
	public class AxisCalculator
	{
	}

	/// <summary>
	/// Dates, as days since ZeroValueDate.
	/// </summary>
	public class DateTimeAxisCalculator : AxisCalculator
	{
		public DateTimeAxisCalculator(DateTime a_ZeroValueDate)
		{
			ZeroValueDate = a_ZeroValueDate;
		}

		public DateTime ZeroValueDate { get; private set; }

		public double DateTimeToDouble(DateTime a_DateTime)
		{
			return (a_DateTime - ZeroValueDate).TotalDays;
		}

		public DateTime DoubleToDateTime(double a_Value)
		{
			return ZeroValueDate.AddDays(a_Value);
		}
	}

	public static class AxisCalculators
	{
		public static DateTimeAxisCalculator GetDateTimeCalculator(DateTime a_ZeroValueDate)
		{
			return new DateTimeAxisCalculator(a_ZeroValueDate);
		}

		/// <summary>
		/// States are whole numbers, so with no ticks to place they calculate as plain numbers.
		/// </summary>
		public static AxisCalculator GetStateCalculator(Axis a_Axis)
		{
			return new AxisCalculator();
		}
	}
}
