/*
 * Returns treatment and leak periods as start and stop pairs that can be sorted by start, plus the
 * first treatment start and the last treatment stop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Gardavan.Data.DataObjects;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventTreatmentTimeLeakTimeOnlyResponse"), Serializable]
    public class EventTreatmentTimeLeakTimeOnlyResponse : Response
    {
        [DataMember]
        public List<EventStartStop> TreatmentStartStops;

        [DataMember]
        public List<EventStartStop> LeakStartStops;

        [DataMember]
        public DateTime FirstTreatmentStart;

        [DataMember]
        public DateTime LastTreatmentStop;
    }
}
