/*
 * Asks for a device's leak start and stop times between two dates.
 */
using System;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventLeakStartStopRequest"), Serializable]
    public class EventLeakStartStopRequest : Request
    {
        [DataMember]
        public int DeviceId;
        [DataMember]
        public DateTime StartDate;
        [DataMember]
        public DateTime EndDate;

        /// <summary>
        /// Takes the dates first and the device number last, unlike the order of the fields.
        /// </summary>
        public EventLeakStartStopRequest(DateTime startDate, DateTime endDate, int deviceId)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.DeviceId = deviceId;
        }

        /// <summary>
        /// Leaves both dates at DateTime.MinValue and the device number at zero until they are set.
        /// </summary>
        public EventLeakStartStopRequest()
        {
        }

    }
}
