/*
 * Request that carries a list of summaries, started as an empty list.
 */
using Gardavan.Common;
using System.Collections.Generic;

namespace Gardavan.Business.DataContracts
{
    public class SaveSummariesRequest : Request
    {
        public SaveSummariesRequest()
        {            
            this.Summaries = new List<EventSummary>();
        }

        public List<EventSummary> Summaries { get; set; }
    }
}
