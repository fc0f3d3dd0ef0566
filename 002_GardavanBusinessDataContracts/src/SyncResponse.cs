/*
 * Returns data-layer events and summaries, both started empty, with a device number held as a
 * string, unlike the integer device numbers of the requests.
 */
using System.Collections.Generic;

namespace Gardavan.Business.DataContracts
{
    public class SyncResponse : Response
    {
        public SyncResponse()
        {
            this.Events = new List<Gardavan.Data.DataObjects.Event>();
            this.Summaries = new List<EventSummary>();
        }

        public string DeviceId { get; set; }

        public List<Gardavan.Data.DataObjects.Event> Events { get; set; }
        public List<EventSummary> Summaries { get; set; }
    }
}
