/*
 * Holds per-session data records: GNSS validity counters that derive percentages and a duration
 * from a sample count, IMU time-series points, labelled event times, and two parallel stroke
 * records with the enums they use. Only the GNSS validity item computes anything, and all of that
 * is scaled from countTotal and SamplingPeriod; the other types carry no logic and are filled and
 * read by their callers.
 */
using System;

namespace NX_Session
{
    /// <summary>
    /// Tallies of samples meeting each GNSS condition. Every derived member divides or multiplies
    /// countTotal, so it must be set before the percentages or durations mean anything.
    /// </summary>
    class NXSESSION_GNSS_VALIDITY_ITEM
    {

        public int countTotal { get; set; }
        public int countFullyResolved { get; set; }

        public int countValidTime { get; set; }
        public int countValidDate { get; set; }
        public int countFixType { get; set; }

        public int countPDOP_LT_2 { get; set; }
        public int countPDOP_GTEQ_2_LT_10;
        public int countNumSV_EQ_0 { get; set; }

        public int countPDOP_GTEQ_1_LT_6 { get; set; }
        public int countNumSV_GT_6_LT_10 { get; set; }
        public int countNumSV_GT_EQ_10_LT_12 { get; set; }
        public int countNumSV_GT_12 { get; set; }

        public int countTAcc_LT_EQ_30 { get; set; }
        public int countTAcc_GT_30 { get; set; }

        /// <summary>
        /// Division is in double, so a countTotal of zero yields NaN or infinity instead of
        /// throwing. Example: 450 valid of 600 total gives 75.0.
        /// </summary>
        public double nxValidTimePercent { get { return 100.0 * countValidTime / countTotal; } }
        public double nxValidDatePercent { get { return 100.0 * countValidDate / countTotal; } }
        public double nxValidFixTypePercent { get { return 100.0 * countFixType / countTotal; } }

        /// <summary>
        /// The default of 0.05 seconds per sample means 20 samples per second, and changing it
        /// rescales all three duration members below.
        /// </summary>
        public double SamplingPeriod { get; set; } = 0.05; // 50 milliseconds

        /// <summary>
        /// Example: 1200 samples times 0.05 gives 60.0 seconds.
        /// </summary>
        public double nxSampleCountAsTimeSeconds { get { return this.countTotal * SamplingPeriod; } }
        /// <summary>
        /// The int cast truncates any fractional millisecond, so 60.0 seconds becomes 60000 and
        /// 0.0504 seconds becomes 50.
        /// </summary>
        public int nxTime_Milliseconds() { return (int)(this.nxSampleCountAsTimeSeconds * 1000.0);  } 
        /// <summary>
        /// Built from the truncated millisecond count, so 60000 gives a span of exactly one minute.
        /// </summary>
        public TimeSpan nxSampleCountAsTimeSpan { get { return new TimeSpan(0,0,0,0,nxTime_Milliseconds()); } }

    }

    public class NXIMU_Vector_Item
    {

        public int row { get; set; }
        public double xTime {get;set;}
        public double xTimeDiff { get; set; }
        public double yValue { get; set; }

    }


    public class NX_Termporal_Event_Item
    {
        public double EventTime { get; set; }
        public string Label { get; set; }
    }


    /// <summary>
    /// A new item starts as Auto-created and valid, so it counts as an automatic, accepted event
    /// until a caller changes either flag.
    /// </summary>
    public class NX_Stroke_EventDetector_Item
    {

        public NX_TemporalEventCreationType nX_TemporalEventCreationType = NX_TemporalEventCreationType.Auto;
        public bool isValidStrokeEvent { get; set; } = true;
        
        public int TemporalEventNo { get; set; }
        public double time_IMU_Start { get; set; }
        public double time_IMU_End { get; set; }
        public double EventPeriod { get; set; }
        public double EventRate { get; set; }

        public double gnssSpeedSlope_ForwardOf { get; set; }
        public double gnssSpeedSlope_BackwardOf { get; set; }

        public int closestIndex_IMU_NegativeToZero_Bwd { get; set; }
        public double time_IMU_NegativeToZero_Bwd { get; set; }
        public double time_IMU_HullActiveRecoveryPeriod { get; set; }

        public double minAccelerationValue { get; set; }
        public int minAccelerartionValueIndex { get; set; }

        public int closestIndex_IMU_FirstApprox { get; set; }
        public int closestIndex_IMU_Start { get; set; }
        public int closestIndex_IMU_End { get; set; }
        public int closestIndex_GNSS_Start_100HZ { get; set; }
        public int closestIndex_GNSS_End_100HZ { get; set; }

        public double meanSpeed { get; set; }
        public double meanSpeed_Start { get; set; }
        public double meanSpeed_End { get; set; }

        public double countIMU_Positive { get; set; }
        public double sumIMU_Positive { get; set; }

        public double countIMU_Negative { get; set; }
        public double sumIMU_Negative { get; set; }

        public double slopLeftOfStart { get; set; }
        public double slopRightOfStart { get; set; }


    }


    /// <summary>
    /// None is listed first, so it is the value 0 that an unset field of this type holds.
    /// </summary>
    public enum NX_TemporalEventType
    {
        None,
        StokeStart,
        StrokeEnd,
        Catch,
        Finish
    }


    /// <summary>
    /// Both item classes set their field to Auto explicitly, so an item never starts at the zero
    /// value None.
    /// </summary>
    public enum NX_TemporalEventCreationType
    {
        None,
        Auto,
        Manual
    }


    /// <summary>
    /// Matches the event detector item member for member, except that StrokeNo takes the place of
    /// TemporalEventNo. The two classes share no base type, so moving data between them means
    /// copying each member.
    /// </summary>
    public class NX_Stroke_Item
    {
        public NX_TemporalEventCreationType nX_TemporalEventCreationType = NX_TemporalEventCreationType.Auto;
        public bool isValidStrokeEvent { get; set; } = true;

        public int StrokeNo { get; set; }
        public double time_IMU_Start { get; set; }
        public double time_IMU_End { get; set; }
        public double EventPeriod { get; set; }
        public double EventRate { get; set; }

        public double gnssSpeedSlope_ForwardOf { get; set; }
        public double gnssSpeedSlope_BackwardOf { get; set; }

        public int closestIndex_IMU_NegativeToZero_Bwd { get; set; }
        public double time_IMU_NegativeToZero_Bwd { get; set; }
        public double time_IMU_HullActiveRecoveryPeriod { get; set; }

        public double minAccelerationValue { get; set; }
        public int minAccelerartionValueIndex { get; set; }

        public int closestIndex_IMU_FirstApprox { get; set; }
        public int closestIndex_IMU_Start { get; set; }
        public int closestIndex_IMU_End { get; set; }
        public int closestIndex_GNSS_Start_100HZ { get; set; }
        public int closestIndex_GNSS_End_100HZ { get; set; }

        public double meanSpeed { get; set; }
        public double meanSpeed_Start { get; set; }
        public double meanSpeed_End { get; set; }

        public double countIMU_Positive { get; set; }
        public double sumIMU_Positive { get; set; }

        public double countIMU_Negative { get; set; }
        public double sumIMU_Negative { get; set; }

        public double slopLeftOfStart { get; set; }
        public double slopRightOfStart { get; set; }


    }



}
