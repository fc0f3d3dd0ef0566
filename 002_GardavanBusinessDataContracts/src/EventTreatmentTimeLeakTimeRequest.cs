/*
 * Request bounded by start and end dates. It carries data-layer treatment events together with
 * treatment and leak start and stop records, and nothing here checks that they fall inside the
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Gardavan.Data;
using Gardavan.Data.DataObjects;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventTreatmentTimeLeakTimeRequest"), Serializable]
    public class EventTreatmentTimeLeakTimeRequest : Request
    {
        [DataMember]
        public DateTime StartDate;

        [DataMember]
        public DateTime EndDate;

        [DataMember]
        public List<Gardavan.Data.DataObjects.Event> TreatmentEvents;

        [DataMember]
        public List<Gardavan.Data.DataObjects.EventTreatmentStartStop> TreatmentStartStops;

        [DataMember]
        public List<Gardavan.Data.DataObjects.EventLeakStartStop> LeakStartStops;
    }
}
