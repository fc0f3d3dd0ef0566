/*
 * Request that carries only a list of data-layer treatment events, with no dates or device number.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventTreatmentTimeLeakTimeOnlyRequest"), Serializable]
    public class EventTreatmentTimeLeakTimeOnlyRequest : Request
    {
        [DataMember]
        public List<Gardavan.Data.DataObjects.Event> TreatmentEvents;
    }
}
