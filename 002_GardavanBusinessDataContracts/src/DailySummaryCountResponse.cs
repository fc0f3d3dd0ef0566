/*
 * Returns a count of daily summaries along with the shared status fields.
 */
namespace Gardavan.Business.DataContracts
{
    public class DailySummaryCountResponse : Response
    {
        public int DailySummaryCount { get; set; }
    }
}
