/*
 * Holds a treatment summary for a period: event counts, treatment and leak durations, optional
 * pressure totals and a list of child summaries. Ahi, EventCount and the two compliance members
 * are worked out on each read. A summary can be built from a service response, a data-layer
 * record, another summary, or a text line in the format ToString writes, so ToString and the
 * string constructor must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


using Gardavan.Common;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventSummary"), Serializable]
    public class EventSummary : IComparable<EventSummary>
    {
        /// <summary>
        /// SummaryDate and TotalTreatmentTime are not data members, so they don't cross the wire.
        /// SummaryDate picks the month for CompliancePercentage, and each child's
        /// TotalTreatmentTime decides whether that child counts as compliant.
        /// </summary>
        public DateTime SummaryDate { get; set; }
        public TimeSpan TotalTreatmentTime { get; set; }

        [DataMember]
        public TimeSpan TreatmentTime { get; set; }

        [DataMember]
        public int ApneaCount { get; set; }

        [DataMember]
        public int HypopneaCount { get; set; }

        [DataMember]
        public int LeakCount { get; set; }

        /// <summary>
        /// PressureSum and PressureCount are null when no pressure data was given. ToString writes
        /// them only when both are set.
        /// </summary>
        [DataMember]
        public double? PressureSum { get; set; }

        [DataMember]
        public int? PressureCount { get; set; }

        [DataMember]
        public TimeSpan LeakTime { get; set; }

        public int Threshold { get; set; }

        private double _compliancePercentage;

        [DataMember]
        public double CompliancePercentage
        {

            // Counts the children whose TotalTreatmentTime reaches Config.ComplianceThreshold
            // hours and divides by the days in SummaryDate's month. The result is a fraction, not
            // a percentage: 20 such children in a 30-day month give 20 / 30 ≈ 0.667. With no
            // children it is 0.
            get
            {
                if (this.Summaries == null || this.Summaries.Count == 0)
                {
                    return 0.0;
                }
                else
                {
                    return ((double)(this.Summaries.Where(s => s.TotalTreatmentTime.TotalHours >= Gardavan.Common.Config.ComplianceThreshold).Count()) / DateTime.DaysInMonth(this.SummaryDate.Year, this.SummaryDate.Month));
                }
            }
            // The derived members take no value from the contract serializer.
            private set { }
        }

        [DataMember]
        public double Compliance
        {
            // Returns the same count of compliant children, as a number instead of a fraction.
            get
            {
                if (this.Summaries == null || this.Summaries.Count == 0)
                {
                    return 0.0;
                }
                else
                {
                    return this.Summaries.Where(s => s.TotalTreatmentTime.TotalHours >= Gardavan.Common.Config.ComplianceThreshold).Count();
                }
            }
            private set { }
        }

        [DataMember]
        public List<EventSummary> Summaries { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public double Ahi
        {
            get
            {
                // Gives events per treatment hour, rounded to two places: 3 apneas and 4 hypopneas
                // over 3.5 hours give 2.0. With no events or no treatment time it is zero.
                if ((ApneaCount == 0 && HypopneaCount == 0) || TreatmentTime.TotalHours <= 0)
                {
                    return 0.0;
                }
                else
                {
                    return Math.Round((ApneaCount + HypopneaCount) / TreatmentTime.TotalHours, 2);
                }
            }
            private set { }
        }

        [DataMember]
        public int EventCount
        {
            get
            {
                // Adds PressureCount to the total when it is set: 2 apneas, 3 hypopneas, 1 leak
                // and a PressureCount of 10 give 16.
                int eventCount = this.ApneaCount + this.HypopneaCount + this.LeakCount;
                if (this.PressureCount.HasValue)
                    eventCount += this.PressureCount.Value;
                return eventCount;
            }
            private set { }
        }
        /// <summary>
        /// Starts with an empty child list so callers can add children at once.
        /// </summary>
        public EventSummary()
        {
            this.Summaries = new List<EventSummary>();
        }

        /// <summary>
        /// Takes both TreatmentTime and TotalTreatmentTime from the same treatment duration and
        /// maps Leaks to LeakCount. SummaryDate and Title keep their defaults, and the pressure
        /// values are always set, never null.
        /// </summary>
        public EventSummary(EventTreatmentTimeLeakTimeResponse summary)
        {
            this.Summaries = new List<EventSummary>();
            this.TreatmentTime = summary.DurationTreatment;
            this.TotalTreatmentTime = summary.DurationTreatment;
            this.LeakCount = summary.Leaks;
            this.HypopneaCount = summary.Hypopneas;
            this.ApneaCount = summary.Apneas;
            this.StartTime = summary.FirstTreatmentStart;
            this.EndTime = summary.LastTreatmentStop;
            this.LeakTime = summary.DurationLeak;
            this.PressureSum = summary.PressureSum;
            this.PressureCount = summary.PressureCount;
        }

        /// <summary>
        /// Makes a deep copy: each child is copied through this constructor in turn, and a null
        /// child list becomes an empty one.
        /// </summary>
        public EventSummary(EventSummary summary)
        {
            if (summary.Summaries != null)
            {
                this.Summaries = new List<EventSummary>(summary.Summaries.Select(x => new EventSummary(x)));
            }
            else
            {
                this.Summaries = new List<EventSummary>();
            }

            this.TreatmentTime = summary.TreatmentTime;
            this.LeakCount = summary.LeakCount;
            this.StartTime = summary.StartTime;
            this.EndTime = summary.EndTime;
            this.ApneaCount = summary.ApneaCount;
            this.HypopneaCount = summary.HypopneaCount;
            this.LeakTime = summary.LeakTime;
            this.SummaryDate = summary.SummaryDate;
            this.TotalTreatmentTime = summary.TotalTreatmentTime;
            this.PressureSum = summary.PressureSum;
            this.PressureCount = summary.PressureCount;
            this.Title = summary.Title;
        }

        /// <summary>
        /// Copies the stored values of a data-layer summary. Title is not set and the child list
        /// starts empty.
        /// </summary>
        public EventSummary(Gardavan.Data.DataObjects.EventSummary summary)
        {
            this.Summaries = new List<EventSummary>();
            this.TreatmentTime = summary.TreatmentTime;
            this.LeakCount = summary.LeakCount;
            this.StartTime = summary.StartTime;
            this.EndTime = summary.EndTime;
            this.ApneaCount = summary.ApneaCount;
            this.HypopneaCount = summary.HypopneaCount;
            this.LeakTime = summary.LeakTime;
            this.SummaryDate = summary.SummaryDate;
            this.TotalTreatmentTime = summary.TotalTreatmentTime;
            this.PressureSum = summary.PressureSum;
            this.PressureCount = summary.PressureCount;
        }

        public EventSummary(string importString)
        {
            // Splits on a comma followed by a space. The fields come in this order: summary date,
            // start, end, leak, apnea and hypopnea counts, Ahi, leak time, treatment time, total
            // treatment time, then optionally pressure sum and count.
            string[] values = importString.Split(new string[] { ", " }, StringSplitOptions.None);
            bool includePressure = false;
            // Ten fields mean no pressure values and twelve mean both are present. Any other count
            // is read as having none, and fewer than ten fields throw when indexed.
            if (values.Length == 10)
            {
                includePressure = false;
            }
            else if (values.Length == 12)
            {
                includePressure = true;
            }


            // Parses with the current culture, so a line must be read under the culture that wrote
            // it.
            this.SummaryDate = DateTime.Parse(values[0]);
            this.StartTime = DateTime.Parse(values[1]);
            this.EndTime = DateTime.Parse(values[2]);

            this.LeakCount = int.Parse(values[3]);
            this.ApneaCount = int.Parse(values[4]);
            this.HypopneaCount = int.Parse(values[5]);

            // Skips index 6, which holds Ahi, because the property works Ahi out from the counts
            // and the treatment time.
            this.LeakTime = TimeSpan.Parse(values[7]);
            this.TreatmentTime = TimeSpan.Parse(values[8]);

            this.TotalTreatmentTime = TimeSpan.Parse(values[9]);

            if (includePressure)
            {
                this.PressureSum = double.Parse(values[10]);
                this.PressureCount = int.Parse(values[11]);
            } else
            {
                this.PressureSum = null;
                this.PressureCount = null;
            }

            this.Summaries = new List<EventSummary>();
        }

        int IComparable<EventSummary>.CompareTo(EventSummary other)
        {
            // Orders summaries by StartTime alone.
            return this.StartTime.CompareTo(other.StartTime);
        }

        public override String ToString()
        {
            // Writes the ten base fields and adds pressure sum and count only when both are set,
            // giving the ten or twelve fields the string constructor expects.
            string rval = this.SummaryDate.ToString() + ", " + this.StartTime.ToString() + ", " + this.EndTime.ToString() + ", "
                    + this.LeakCount.ToString() + ", " + this.ApneaCount.ToString() + ", " + this.HypopneaCount.ToString() + ", "
                    + this.Ahi.ToString() + ", " + this.LeakTime.ToString() + ", " + this.TreatmentTime.ToString() + ", "
                    + this.TotalTreatmentTime.ToString();

            if (this.PressureSum != null)
            {
                if (this.PressureCount != null)
                {
                    rval += ", " + PressureSum.ToString();
                    rval += ", " + PressureCount.ToString();
                }
            }

            return rval;
        }

        public void Clear()
        {
            // Zeroes the counts and durations and clears the pressure values. Dates, Title and the
            // child list stay as they are.
            ApneaCount = 0;
            HypopneaCount = 0;
            LeakCount = 0;

            PressureSum = null;
            PressureCount = null;

            LeakTime = new TimeSpan();
            TreatmentTime = new TimeSpan();
            TotalTreatmentTime = new TimeSpan();
        }
      
    }
}
