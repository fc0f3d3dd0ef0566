/*
 * Request that carries data-layer events and a sync number, with Events started as an empty list.
 * It has no contract attributes.
 */
using System.Collections.Generic;


namespace Gardavan.Business.DataContracts
{
    public class GenerateSummaryRequest : Request
    {
        public GenerateSummaryRequest()
        {
            this.Events = new List<Gardavan.Data.DataObjects.Event>();
        }

        public List<Gardavan.Data.DataObjects.Event> Events
        {
            get;
            set;
        }
        public int SyncId { get; set; }
    }
}
