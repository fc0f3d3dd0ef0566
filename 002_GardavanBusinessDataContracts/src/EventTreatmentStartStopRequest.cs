/*
 * Asks for a device's treatment start and stop times between two dates.
 */
using System;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventTreatmentStartStopRequest"), Serializable]
    public class EventTreatmentStartStopRequest : Request
    {
        [DataMember]
        public int DeviceId;
        [DataMember]
        public DateTime StartDate;
        [DataMember]
        public DateTime EndDate;

        /// <summary>
        /// Takes the dates first and the device number last.
        /// </summary>
        public EventTreatmentStartStopRequest(DateTime startDate, DateTime endDate, int deviceId)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.DeviceId = deviceId;
        }

        /// <summary>
        /// Leaves the dates at DateTime.MinValue and the device number at zero.
        /// </summary>
        public EventTreatmentStartStopRequest()
        {
        }

    }
}
