/*
 * Wraps a chart Trace and the LoggingFunction that feeds it, and exposes summary values for
 * binding (date range text, value range, min, max and total), announcing changes through
 * PropertyChanged. The constructor subscribes to the trace's BoundsChanged event, then computes
 * metrics and runs the bounds handler once, so the text and metrics are filled before any chart
 * event arrives. ParseLoggingFunction rebuilds the trace's point blocks from readings and adopts
 * the new logging function. CalculateMetrics walks the readings inside the visible X range, and
 * the static helpers derive a type key and an event block type by following a function's
 * DerivedDataOrigin chain.
 */
using System;
using System.ComponentModel;

using PrimeWorks.CommonData;
using Valmebex.Graph;
using Valmebex.Graph.DataModel;
using Valmebex.Graph.DataModel.AxisCalculation;

namespace Valmebex.GraphPlugin
{
    public class TraceData : INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Backing delegate for the explicit event accessors; setters raise it directly or through
        /// NotifyPropertyChanged, and each raise checks it for null first.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedHandler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedHandler += value; }
            remove { PropertyChangedHandler -= value; }
        }
        #endregion

        public bool NeedsSaving { get; set; }
        /// <summary>
        /// The value range and the two date strings are written only by the bounds handler, which
        /// raises change events for the dates but not for this range.
        /// </summary>
        private Range m_ValueRange = new Range();
        private string m_DateStart = "";
        private string m_DateEnd = "";
        private string m_AdditionalInfo = "";

        private Trace m_Trace;
        private LoggingFunction m_LoggedData;

        /// <summary>
        /// Units the readings are read in; FRACTION until ParseLoggingFunction assigns the units it
        /// parsed with.
        /// </summary>
        private DataUnitsType m_Units = new DataUnitsType(DataUnitsEnum.FRACTION);
        private DataUnitsEnum m_TotalUnits = DataUnitsEnum.SECs;
        /// <summary>
        /// Results of the last CalculateMetrics run; Total becomes NaN when the data cannot be
        /// totalled.
        /// </summary>
        private double m_Total, m_Min, m_Max;
        private bool m_IsTotalable;

        public LoggingFunction LoggedData
        {
            get 
            { 
                return m_LoggedData; 
            }
        }


        public DataUnitsType Units
        {
            get 
            {
                return m_Units; 
            }
            set
            {
                m_Units = value;
                if (PropertyChangedHandler != null)
                    PropertyChangedHandler(this, new PropertyChangedEventArgs("Units"));
            }
        }

        public string DataTypeKey
        {
            get 
            { 
                return GetDataTypeKey(m_LoggedData); 
            }
        }

        public string AdditionalInfo
        {
            get
            {
                return m_AdditionalInfo;
            }
            set
            {
                m_AdditionalInfo = value;
                NotifyPropertyChanged("AdditionalInfo");
            }
        }

        public Trace Trace
        {
            get { return m_Trace; }
        }

        public string DateStart
        {
            get { return m_DateStart; }
        }

        public string DateEnd
        {
            get { return m_DateEnd; }
        }

        public Range ValueRange
        {
            get { return m_ValueRange; }
        }

        public double Total
        {
            get { return m_Total; }
            set
            {
                m_Total = value;
                if (PropertyChangedHandler != null)
                    PropertyChangedHandler(this, new PropertyChangedEventArgs("Total"));
            }
        }

        public double Min
        {
            get { return m_Min; }
            set
            {
                m_Min = value;
                if (PropertyChangedHandler != null)
                    PropertyChangedHandler(this, new PropertyChangedEventArgs("Min"));
            }
        }

        public double Max
        {
            get { return m_Max; }
            set
            {
                m_Max = value;
                if (PropertyChangedHandler != null)
                    PropertyChangedHandler(this, new PropertyChangedEventArgs("Max"));
            }
        }

        public DataUnitsEnum TotalUnits
        {
            get { return m_TotalUnits; }
            // CalculateMetrics runs before the change event, so listeners already see Total
            // expressed in the new units.
            set
            {
                m_TotalUnits = value;
                CalculateMetrics();
                if (PropertyChangedHandler != null)
                    PropertyChangedHandler(this, new PropertyChangedEventArgs("TotalUnits"));
            }
        }

        public bool IsTotalable
        {
            get
            {
                return m_IsTotalable;
            }
            set
            {
                m_IsTotalable = value;
                if (PropertyChangedHandler != null)
                    PropertyChangedHandler(this, new PropertyChangedEventArgs("IsTotalable"));
            }
        }

        /// <summary>
        /// Order matters: the handler is attached before InitialiseData calls it by hand, and
        /// NeedsSaving is cleared last so the setup work leaves it false.
        /// </summary>
        public TraceData(Trace a_Trace, LoggingFunction a_LoggedData)
        {
            m_Trace = a_Trace;
            m_LoggedData = a_LoggedData;
            m_Trace.BoundsChanged += new Trace.BoundsChangedDelegate(m_Trace_BoundsChanged);

            // Goes through the setter, which already recalculates metrics; CalculateMetrics then
            // runs again, and InitialiseData runs it a third time through the bounds handler.
            this.TotalUnits = DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.FLOW, DataUnitsEnum.SECs);
            CalculateMetrics();

            InitialiseData();
            NeedsSaving = false;
        }

        /// <summary>
        /// Rebuilds the points from the current logging function, for example to show it in
        /// different units.
        /// </summary>
        public void ReparseExistingLoggingFunction(DateTimeAxisCalculator a_AxisCalc, DataUnitsType a_UnitsToParse)
        {
            this.ParseLoggingFunction(this.m_LoggedData, a_AxisCalc, a_UnitsToParse);
        }

        /// <summary>
        /// Replaces the trace's point blocks with the readings from a_LoggedData. A NO_VALUE
        /// reading is a gap that ends the current block, so the line is broken there.
        /// </summary>
        public void ParseLoggingFunction(LoggingFunction a_LoggedData, DateTimeAxisCalculator a_AxisCalc, DataUnitsType a_UnitsToParse)
        {
            System.Collections.Generic.List<PointBlock> pointBlocks = new System.Collections.Generic.List<PointBlock>();
            PointBlock pointBlock = new PointBlock();
            double value = 0;
            // DateTime.Now only gives the out variable a starting value; the first reading
            // overwrites it.
            DateTime time = DateTime.Now;

            bool valueIsRead = a_LoggedData.GetFirstReading(out value, out time, a_UnitsToParse.DataUnitsEnum);

            // The first reading starts the first block only if it is real; a NO_VALUE first
            // reading leaves the block empty.
            if (valueIsRead && value != LoggingFunction.NO_VALUE)
                pointBlock.PointList.Add(new System.Windows.Point(a_AxisCalc.DateTimeToDouble(time), value));
            while (valueIsRead)
            {
                valueIsRead = a_LoggedData.GetNextReading(out value, out time);

                // A gap is checked before valueIsRead, so a failed read that reports NO_VALUE
                // still closes the block. Trace: readings 5, 6, gap, 7, then end give blocks [5,
                // 6] and [7]. An empty block is never stored, so back-to-back gaps make only one
                // break.
                if (value == LoggingFunction.NO_VALUE)
                {
                    if (pointBlock.PointList.Count > 0)
                        pointBlocks.Add(pointBlock);
                    pointBlock = new PointBlock();
                }
                else if (valueIsRead)
                    pointBlock.PointList.Add(new System.Windows.Point(a_AxisCalc.DateTimeToDouble(time), value));
            }
            // Stores the last open block, which has not met a gap.
            if (pointBlock.PointList.Count > 0)
                pointBlocks.Add(pointBlock);

            this.Units = a_UnitsToParse;
            NotifyPropertyChanged("Units");

            Trace.SuspendRedraw();
            Trace.PointBlockList.Clear();
            foreach (PointBlock v in pointBlocks)
                Trace.PointBlockList.Add(v);
            Trace.ResumeRedraw();

            //Our actual data has changed
            m_LoggedData = a_LoggedData;
        }

        /// <summary>
        /// Cumulative functions (SumRdg or SummationReading) get the string forms of ReadingsType
        /// and Type joined together, while all others get only Type's string form. EnabledDisabled
        /// event data then adds that type's name as a suffix.
        /// </summary>
        public static string GetDataTypeKey(LoggingFunction loggingFunction)
        {
            bool cumulative = loggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.SumRdg || loggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.SummationReading;

            string functionKey = string.Format((cumulative ? "{0}" : string.Empty) + "{1}", loggingFunction.ReadingsType, loggingFunction.Type);
            EventDataBlockTypes eventType = GetEventBlockType(loggingFunction);
            switch (eventType)
            {
                case EventDataBlockTypes.EnabledDisabled:
                    return functionKey + EventDataBlockTypes.EnabledDisabled.ToString();
                default:
                    return functionKey;
            }
        }

        /// <summary>
        /// Instance form of the static lookup below, applied to this object's logging function.
        /// </summary>
        public EventDataBlockTypes GetEventBlockType()
        {
            return GetEventBlockType(this.LoggedData);
        }

        /// <summary>
        /// Walks from the given function through DerivedDataOrigin links while each link is a
        /// LoggingFunction, and the first DerivedEventDataBlock found decides the type. A null
        /// start, or a chain with no such block, yields NormalRealValue.
        /// </summary>
        public static EventDataBlockTypes GetEventBlockType(LoggingFunction loggingFunction)
        {
            EventDataBlockTypes eventType = EventDataBlockTypes.NormalRealValue;
            for (LoggingFunction currentLoggingFunction = loggingFunction; currentLoggingFunction is LoggingFunction; currentLoggingFunction = currentLoggingFunction.DerivedDataOrigin as LoggingFunction)
            {
                if (currentLoggingFunction.DerivedEventDataBlock != null)
                {
                    eventType = currentLoggingFunction.DerivedEventDataBlock.Type;
                    break;
                }
            }

            return eventType;
        }

        /// <summary>
        /// Recomputes min, max and total over the X axis range now shown, while the trace is on a
        /// chart with a date X axis. Min, max and total use only readings inside start..end
        /// inclusive, rounded to 3 places. If no such reading exists, min and max stay 0.
        /// </summary>
        public void CalculateMetrics()
        {
            // With no parent chart, or with an X axis that is not date-based, nothing is
            // recalculated and the previous values stay.
            if (m_Trace.ParentChart != null && m_Trace.XAxis.AxisCalculator is DateTimeAxisCalculator)
            {
                double total = 0, min = 0, max = 0;
                int dataPrecision = 3;
                DateTimeAxisCalculator dtAxis = m_Trace.XAxis.AxisCalculator as DateTimeAxisCalculator;
                Range range = m_Trace.XAxis.GetCurrentRange();
                DateTime start = dtAxis.DoubleToDateTime(range.Start);
                DateTime end = dtAxis.DoubleToDateTime(range.End);

                double value = 0;
                DateTime time = start;
                double r;
                // Totalling needs VOLUME data of the SpotRdg or SummationReading kind whose units
                // convert to the default volume units. Only the success of the conversion matters,
                // and its result r is ignored.
                this.IsTotalable = this.LoggedData.Type == LoggingFunctionEnum.VOLUME &&
                    (this.LoggedData.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.SpotRdg || this.LoggedData.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.SummationReading) &&
                    DataUnitsType.TryConvertUnits(1, this.Units.DataUnitsEnum, DataUnitsType.GetDefaultUnits(LoggingFunctionEnum.VOLUME, DataUnitsEnum.FRACTION), out r);

                // The loop stops when GetNextReading returns false. Each reading is still checked
                // against start and end, so only readings inside the range affect the results.
                if (m_LoggedData.GetFirstReading(out value, out time, start, Units, true))
                {
                    bool first = true;
                    do
                    {
                        if (value != LoggingFunction.NO_VALUE)
                        {
                            if (time >= start && time <= end)
                            {
                                // The first real reading in range sets both min and max; first
                                // stays true until such a reading appears.
                                if (first)
                                {
                                    min = Math.Round(value, dataPrecision);
                                    max = Math.Round(value, dataPrecision);
                                }
                                else
                                {
                                    // The raw value is compared with the rounded min or max, and
                                    // only the stored value is rounded.
                                    if (value < min)
                                        min = Math.Round(value, dataPrecision);
                                    if (value > max)
                                        max = Math.Round(value, dataPrecision);
                                }
                                first = false;
                            }

                            if (IsTotalable && time >= start && time <= end)
                            {
                                value = DataUnitsType.ConvertUnits(value, this.Units.DataUnitsEnum, DataUnitsEnum.LITERS_PER_SEC);
                                // Each reading counts as a rate held for one data interval. For
                                // example, 2 L/s over a 60 s interval adds 120 litres before
                                // conversion to TotalUnits.
                                total += DataUnitsType.ConvertUnits(value * this.LoggedData.DataInterval.TotalSeconds, DataUnitsEnum.Litre, this.TotalUnits);
                            }
                        }

                    } while (m_LoggedData.GetNextReading(out value, out time, end));
                }

                // Total, Min and Max go through their setters, so each raises its own change
                // event.
                if (IsTotalable)
                    this.Total = Math.Round(total, dataPrecision);
                else
                    this.Total = double.NaN;
                this.Min = min; this.Max = max;
            }
        }

        /// <summary>
        /// Uses the trace's full data bounds as the changed range, so the date text and value range
        /// show all the data at construction.
        /// </summary>
        private void InitialiseData()
        {
            this.m_Trace_BoundsChanged(m_Trace, new Valmebex.Graph.DataModel.EventArgs.RangeChangedEventArgs(m_Trace.DataBounds));
        }

        private void m_Trace_BoundsChanged(Trace a_ModfiedTrace, Valmebex.Graph.DataModel.EventArgs.RangeChangedEventArgs e)
        {
            // If the X axis is not date-based, both dates fall back to the current time.
            DateTimeAxisCalculator dtAxis = m_Trace.XAxis.AxisCalculator as DateTimeAxisCalculator;
            DateTime dControlStart = DateTime.Now, dControlEnd = DateTime.Now;
            if (dtAxis != null)
            {
                dControlStart = dtAxis.DoubleToDateTime(e.X.Start);
                dControlEnd = dtAxis.DoubleToDateTime(e.X.End);
            }

            // Date and time use the current culture's short formats, joined by a space.
            m_DateStart = string.Format("{0} {1}", dControlStart.ToShortDateString(), dControlStart.ToShortTimeString());
            m_DateEnd = string.Format("{0} {1}", dControlEnd.ToShortDateString(), dControlEnd.ToShortTimeString());
            // Rounded to two places, for example 12.3456 becomes 12.35.
            m_ValueRange.Start = Math.Round(e.Y.Start, 2);
            m_ValueRange.End = Math.Round(e.Y.End, 2);

            // Metrics are recalculated on every bounds change, which keeps them in step with the
            // visible range.
            CalculateMetrics();

            if (PropertyChangedHandler != null)
            {
                PropertyChangedHandler(this, new PropertyChangedEventArgs("DateStart"));
                PropertyChangedHandler(this, new PropertyChangedEventArgs("DateEnd"));
            }
        }

        /// <summary>
        /// Shared helper that raises PropertyChanged only when someone has subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string a_Property)
        {
            if (PropertyChangedHandler != null)
                PropertyChangedHandler(this, new PropertyChangedEventArgs(a_Property));
        }
    }
}
