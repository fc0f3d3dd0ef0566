/*
 * Asks for one device's event summary between two dates by time period and request kind, with a
 * threshold. Aliased enum values such as Month and Usage arrive as one value.
 */
using System;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventSummaryRequest"), Serializable]
    public class EventSummaryRequest : Request
    {
        [DataMember]
        public DateTime StartDate;

        [DataMember]
        public DateTime EndDate;

        [DataMember]
        public Enums.TimePeriod TimePeriod;

        [DataMember]
        public Enums.RequestType RequestType;

        [DataMember]
        public int Threshold;

        [DataMember]
        public int DeviceId;
    }
}
