/*
 * Request that carries data-layer events together with treatment and leak start and stop records,
 * each as a member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "GenerateSummaryFullRequest"), Serializable]
    public class GenerateSummaryFullRequest : Request
    {

        /// <summary>
        /// Starts only Events as an empty list; both start and stop lists stay null until set.
        /// </summary>
        public GenerateSummaryFullRequest()
        {
            this.Events = new List<Gardavan.Data.DataObjects.Event>();
        }

        /// <summary>
        /// Stores the given lists themselves, not copies, so later changes by the caller show
        /// through.
        /// </summary>
        public GenerateSummaryFullRequest(List<Gardavan.Data.DataObjects.Event> events, List<Gardavan.Data.DataObjects.EventTreatmentStartStop> treatmentStartStops, List<Gardavan.Data.DataObjects.EventLeakStartStop> leakStartStops)
        {
            this.Events = events;
            this.TreatmentStartStops = treatmentStartStops;
            this.LeakStartStops = leakStartStops;
        }

        [DataMember]
        public List<Gardavan.Data.DataObjects.Event> Events
        {
            get;
            set;
        }

        [DataMember]
        public List<Gardavan.Data.DataObjects.EventTreatmentStartStop> TreatmentStartStops;

        [DataMember]
        public List<Gardavan.Data.DataObjects.EventLeakStartStop> LeakStartStops;
    }
}
