/*
 * Contract for one raw event, holding a time and a type string. Both are private fields that the
 * serializer still reads and writes.
 */
using System;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "Event")]
    public class Event
    {
        [DataMember]
        private DateTime Timestamp;

        [DataMember]
        private string EventType;
    }
}
