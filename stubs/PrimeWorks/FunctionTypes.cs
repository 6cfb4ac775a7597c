// Stand-in for the host program's data model (PrimeWorks.CommonData): the kinds of logging
// function and of reading that the plug-in names.
namespace PrimeWorks.CommonData
{
	public enum LoggingFunctionEnum
	{
		VOLUME,
		FLOW,
		Average,
		Maximum,
		CumulativeTotal,
		Status,
		AlarmCount,
		AlarmDuration
	}

	public enum ReadingsTypeEnum
	{
		SpotRdg,
		SumRdg,
		SummationReading,
		Alarm
	}

	/// <summary>
	/// A logging function's kind; it compares and casts to its enum and prints as its name.
	/// </summary>
	public class LoggingFunctionType
	{
		public LoggingFunctionType(LoggingFunctionEnum a_LoggingFunctionEnum)
		{
			LoggingFunctionEnum = a_LoggingFunctionEnum;
		}

		public LoggingFunctionEnum LoggingFunctionEnum { get; private set; }

		public static implicit operator LoggingFunctionEnum(LoggingFunctionType a_Type)
		{
			return a_Type.LoggingFunctionEnum;
		}

		public override string ToString()
		{
			return LoggingFunctionEnum.ToString();
		}
	}

	/// <summary>
	/// A logging function's kind of reading; it compares and casts to its enum and prints as its
	/// name.
	/// </summary>
	public class ReadingsType
	{
		public ReadingsType(ReadingsTypeEnum a_ReadingsTypeEnum)
		{
			ReadingsTypeEnum = a_ReadingsTypeEnum;
		}

		public ReadingsTypeEnum ReadingsTypeEnum { get; private set; }

		public static implicit operator ReadingsTypeEnum(ReadingsType a_Type)
		{
			return a_Type.ReadingsTypeEnum;
		}

		public override string ToString()
		{
			return ReadingsTypeEnum.ToString();
		}
	}
}
