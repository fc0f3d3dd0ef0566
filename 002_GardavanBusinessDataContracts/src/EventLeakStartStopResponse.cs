/*
 * Returns the leak start and stop records, in the data layer's own type, along with the shared
 * status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Gardavan.Data.DataObjects;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventLeakStartStopResponse"), Serializable]
    public class EventLeakStartStopResponse : Response
    {
        [DataMember]
        public List<EventLeakStartStop> EventLeakStartStops;
    }
}
