/*
 * Plain data holders for devices, their logged events, per-date summaries, settings, recipes, sync
 * runs and a report model, all with public mutable members and no shared state. Device checks its
 * identifiers against a character whitelist, and APAPDevice reads its model name. Event,
 * EventLeakStartStop and EventTreatmentStartStop each compare by a nullable date, so List.Sort or
 * Array.Sort orders them by that date with undated items placed ahead of dated ones. EventSummary
 * holds a list of Event objects with counts and durations and computes Ahi from those on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gardavan.Data.DataObjects
{
    public class Device
    {
        public int DeviceId { get; set; }
        public string SerialNumber { get; set; }
        public string ModelName { get; set; }
        public string Name { get; set; }
        public string Firmware { get; set; }
        public DateTime RegisteredOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }

        /// <summary>
        /// True only when ModelName contains the exact, case-sensitive substring "APAP"; a null
        /// model returns false instead of throwing, and a model of "apap-x" also returns false.
        /// </summary>
        public bool APAPDevice()
        {
            bool deviceIsAPAP = ModelName != null && ModelName.Contains("APAP");
            return deviceIsAPAP;
        }

        /// <summary>
        /// Serial number and model name are required, while Name is optional but is held to the
        /// same pattern when set. The * quantifier lets the pattern match an empty string, so ""
        /// passes where null fails. Example: "AB-123" is valid, while "AB 123" and "AB_123" are
        /// not.
        /// </summary>
        public bool IsValidDevice()
        {
            //A device must have a Serial number and Model name to be valid
            if (SerialNumber == null || ModelName == null)
            {
                return false;
            }

            //These properities must contain only a-z, A-Z, 0-9 and -
            Regex regex = new Regex(@"^[a-zA-Z0-9-]*$");

            if ((!regex.IsMatch(SerialNumber)) || (!regex.IsMatch(ModelName)) || (Name != null && (!regex.IsMatch(Name))))
            {
                return false;
            }
            return true;
        }
    }

    public class Event : IComparable<Event>
    {
        /// <summary>
        /// May hold an alias such as Event or A, which is the same numeric value as the code it
        /// points at.
        /// </summary>
        public DatabaseRecordType EventType;

        public byte[] RawData;

        /// <summary>
        /// Null means the record carried no value, which stays distinct from a value of 0.
        /// </summary>
        public Int32? Value;

        public int EventNumber;

        public DateTime? EventDateTime;

        public bool RampOn;

        public int RampTime;

        public double RampMinPressure;

        public double RampMaxPressure;

        public int SyncId;

        /// <summary>
        /// Explicit interface implementation, reached through IComparable&lt;Event&gt; as the
        /// default comparer used by List.Sort does. An undated event sorts ahead of any dated one;
        /// two dated events compare by EventDateTime.
        /// </summary>
        int IComparable<Event>.CompareTo(Event other)
        {
            if (other.EventDateTime == null)
            {
                return 1;
            }
            else if (this.EventDateTime == null)
            {
                return -1;
            }
            else
            {
                return this.EventDateTime.Value.CompareTo(other.EventDateTime.Value);
            }
        }
    }

    public class EventLeakStartStop : IComparable<EventLeakStartStop>
    {
        public Int32? DeviceId;

        public DateTime? LeakStartDate;

        public DateTime? LeakStopDate;

        public EventLeakStartStop(Int32? deviceId, DateTime leakStart, DateTime leakStop)
        {
            this.DeviceId = deviceId;
            this.LeakStartDate = leakStart;
            this.LeakStopDate = leakStop;
        }

        /// <summary>
        /// The constructor always sets both dates, so the null branches apply only after a caller
        /// clears LeakStartDate. Ordering uses the start date alone; LeakStopDate never affects it.
        /// </summary>
        int IComparable<EventLeakStartStop>.CompareTo(EventLeakStartStop other)
        {
            if (other.LeakStartDate == null)
            {
                return 1;
            }
            else if (this.LeakStartDate == null)
            {
                return -1;
            }
            else
            {
                return this.LeakStartDate.Value.CompareTo(other.LeakStartDate.Value);
            }
        }
    }

    public class EventSummary
    {
        public int? DeviceId { get; set; }

        public DateTime SummaryDate { get; set; }

        public TimeSpan TotalTreatmentTime { get; set; }

        public TimeSpan TreatmentTime { get; set; }

        public TimeSpan LeakTime { get; set; }

        public int ApneaCount { get; set; }

        public int HypopneaCount { get; set; }

        public int LeakCount { get; set; }

        public double? PressureSum { get; set; }

        public int? PressureCount { get; set; }

        /// <summary>
        /// Events per hour of TreatmentTime, not TotalTreatmentTime, rounded to two decimals. Zero
        /// counts or a non-positive duration return 0 rather than dividing by zero. Example: 10
        /// apneas and 4 hypopneas over 7 hours give 14 / 7 = 2.00, and 10 events over 7 hours give
        /// 1.428… rounded to 1.43.
        /// </summary>
        public double Ahi
        {
            get
            {
                if ((ApneaCount == 0 && HypopneaCount == 0) || this.TreatmentTime.TotalHours <= 0.0)
                {
                    return 0;
                }
                else
                {
                    return Math.Round((ApneaCount + HypopneaCount) / this.TreatmentTime.TotalHours, 2);
                }
            }
        }

        public double CompliancePercentage { get; set; }

        public List<Event> Events { get; set; }

        public string Title { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }

    public class EventTreatmentStartStop : IComparable<EventTreatmentStartStop>
    {
        public Int32? DeviceId;

        public DateTime? TreatmentStartDate;

        public DateTime? TreatmentStopDate;

        public EventTreatmentStartStop(Int32? deviceId, DateTime treatmentStart, DateTime treatmentStop)
        {
            this.DeviceId = deviceId;
            this.TreatmentStartDate = treatmentStart;
            this.TreatmentStopDate = treatmentStop;
        }

        /// <summary>
        /// Same ordering rule as the leak class: TreatmentStartDate only, undated first; the
        /// constructor never leaves it null.
        /// </summary>
        int IComparable<EventTreatmentStartStop>.CompareTo(EventTreatmentStartStop other)
        {
            if (other.TreatmentStartDate == null)
            {
                return 1;
            }
            else if (this.TreatmentStartDate == null)
            {
                return -1;
            }
            else
            {
                return this.TreatmentStartDate.Value.CompareTo(other.TreatmentStartDate.Value);
            }
        }
    }

    /// <summary>
    /// Every setting is nullable, so an absent value stays distinct from zero.
    /// </summary>
    public class DeviceSettings
    {
        public int DeviceId { get; set; }

        public double? CPAPTreatmentPressure { get; set; }

        public double? APAPMinPressure { get; set; }

        public double? APAPMaxPressure { get; set; }

        public int? RampTime { get; set; }

        public double? StartPressure { get; set; }

        public int? ZBreath { get; set; }
    }

    /// <summary>
    /// Unlike DeviceSettings, the pressures and times here are non-nullable; only EndDate may be
    /// null.
    /// </summary>
    public class Recipe
    {
        public int DeviceId { get; set; }

        public bool RampOn { get; set; }

        public int RampTime { get; set; }

        public double RampPressure { get; set; }

        public double CPAPTreatmentPressure { get; set; }

        public double APAPMaxPressure { get; set; }

        public double APAPMinPressure { get; set; }

        public byte TreatmentMode { get; set; }

        public byte BreatheMode { get; set; }

        public int PatientRampTime { get; set; }

        public double PatientRampMinPressure { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }

    public class Report
    {
        public string surName { get; set; }

        public string firstName { get; set; }

        public DateTime? dateOfBirth { get; set; }

        public string patientId { get; set; }

        public decimal minHrPerNight { get; set; }

        public decimal minPercentOfNights { get; set; }

        public DateTime startDateRange { get; set; }

        public DateTime endDateRange { get; set; }

        public int usageDays { get; set; }

        public int usageNights { get; set; }

        public double usageNightsPercent { get; set; }

        public double usageNightsCompliance { get; set; }

        public double usageNightsCompliancePercent { get; set; }

        public double? pressureValue { get; set; }

        public double? pressureValueP95 { get; set; }

        public double leaksValue { get; set; }

        public double? ahValue { get; set; }

        public double? ahiValue { get; set; }

        public string sn { get; set; }

        public string mode { get; set; }

        public double? minPressure { get; set; }

        public double? maxPressure { get; set; }

        public int? rampTime { get; set; }

        public double? startPressure { get; set; }

        public int? zBreath { get; set; }

        /// <summary>
        /// Bitmap implements IDisposable, so these hold GDI+ image resources until whoever owns the
        /// Report disposes them.
        /// </summary>
        public Bitmap usageGraphBitmap { get; set; }

        public Bitmap pressureGraphBitmap { get; set; }
    }

    public class Sync
    {
        public int SyncId { get; set; }

        public DateTime SyncDate { get; set; }

        public int DeviceId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
