/*
 * Returns a list of summaries, started empty, along with the shared status fields.
 */
using System.Collections.Generic;

namespace Gardavan.Business.DataContracts
{
    public class GenerateSummaryResponse : Response
    {
        public GenerateSummaryResponse()
        {            
            this.Summaries = new List<EventSummary>();
        }

        public List<EventSummary> Summaries { get; set; }
    }
}
