/*
 * Marks one pair of start and stop times, either of which may be missing, and lets lists of pairs
 * be sorted by start time alone.
 */
using System;
using System.Runtime.Serialization;


namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventStartStop"), Serializable]
    public class EventStartStop : IComparable<EventStartStop>
    {
        [DataMember]
        public DateTime? StartDate;

        [DataMember]
        public DateTime? StopDate;

        public EventStartStop(DateTime startDate, DateTime stopDate)
        {
            this.StartDate = startDate;
            this.StopDate = stopDate;
        }

        public EventStartStop()
        {
        }

        /// <summary>
        /// Orders by start, and an item without a start sorts first; two without a start are
        /// equal.
        /// </summary>
        int IComparable<EventStartStop>.CompareTo(EventStartStop other)
        {
            // This is an explicit interface member, so it is reached through IComparable, as
            // List.Sort does by default. The stop time plays no part in the order.
            if (!other.StartDate.HasValue)
                return this.StartDate.HasValue ? 1 : 0;
            if (!this.StartDate.HasValue)
                return -1;

            return this.StartDate.Value.CompareTo(other.StartDate.Value);
        }
    }
}
