/*
 * Returns totals for a span: treatment, off and leak durations, the first start and last stop,
 * apnea, hypopnea and leak counts, a pressure sum and count, P95 and roll counts.
 */
using System;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventTreatmentTimeLeakTimeResponse"), Serializable]
    public class EventTreatmentTimeLeakTimeResponse : Response
    {
        [DataMember]
        public DateTime StartDate;

        [DataMember]
        public DateTime EndDate;

        /// <summary>
        /// EventSummary's constructor copies the durations, first start, last stop, counts and
        /// pressure values. DurationOff, P95, the roll counts and both dates are not carried over.
        /// </summary>
        [DataMember]
        public TimeSpan DurationTreatment;

        [DataMember]
        public TimeSpan DurationOff;

        [DataMember]
        public TimeSpan DurationLeak;

        [DataMember]
        public DateTime FirstTreatmentStart;

        [DataMember]
        public DateTime LastTreatmentStop;

        [DataMember]
        public int Apneas;

        [DataMember]
        public int Hypopneas;

        [DataMember]
        public int Leaks;

        [DataMember]
        public double PressureSum;

        [DataMember]
        public int PressureCount;

        [DataMember]
        public double P95;

        [DataMember]
        public int RollToBack;

        [DataMember]
        public int RollToLeft;

        [DataMember]
        public int RollToRight;
    }
}
