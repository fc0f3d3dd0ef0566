/*
 * Holds a list of summaries. With no access modifier the class is internal to its assembly.
 */
using Gardavan.Common;
using System.Collections.Generic;

namespace Gardavan.Business.DataContracts
{
    class ExportSummariesResponse
    {
        public List<EventSummary> Summaries { get; set; }
    }
}
