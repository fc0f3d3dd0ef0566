/*
 * Returns the treatment start and stop records, in the data layer's own type, along with the
 * shared status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Gardavan.Data.DataObjects;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventTreatmentStartStopResponse"), Serializable]
    public class EventTreatmentStartStopResponse : Response
    {
        [DataMember]
        public List<EventTreatmentStartStop> EventTreatmentStartStops;
    }
}
