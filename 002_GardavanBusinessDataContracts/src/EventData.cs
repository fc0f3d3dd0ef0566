/*
 * Contract for a span of device events. It holds apnea, hypopnea and leak counts, treatment, off
 * and leak durations, and the raw events, and works out Ahi from them on each read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Gardavan.Common;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventData")]
    public class EventData
    {
        [DataMember]
        public DateTime EventTime;

        [DataMember]
        public int EventCount;

        [DataMember]
        public DateTime EventTimeStart;

        [DataMember]
        public DateTime EventTimeEnd;

        [DataMember]
        public TimeSpan DurationTreatment;

        [DataMember]
        public TimeSpan DurationOff;

        [DataMember]
        public TimeSpan DurationLeak;

        [DataMember]
        public int Apneas;

        [DataMember]
        public int Hypopneas;

        [DataMember]
        public int LeakNumber;

        [DataMember]
        public double Ahi
        {
            // Sums apneas and hypopneas, divides by the treatment hours and rounds to two places:
            // 10 apneas and 5 hypopneas over 6 hours give 15 / 6 = 2.5. With no treatment time it
            // returns 0 instead of dividing by zero.
            get
            {
                if (this.DurationTreatment.TotalHours > 0)
                {
                    return Math.Round((Apneas + Hypopneas) / this.DurationTreatment.TotalHours, 2);
                }
                else
                {
                    return 0f;
                }
            }
            // Derived, so a value read back by the contract serializer is dropped.
            private set { }
        }

        [DataMember]
        public List<Event> RawEvents;
    }
}
