/*
 * Request that pairs a date range with lists of summaries keyed by chart type and a ComplianceOnly
 * flag. It carries no contract attributes.
 */
using Gardavan.Common;
using System;
using System.Collections.Generic;

namespace Gardavan.Business.DataContracts
{
    public class ExportSummariesRequest
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public Dictionary<Gardavan.Common.Enums.ChartType, List<EventSummary>> ExportData { get; set; }

        public bool ComplianceOnly { get; set; }
    }
}
