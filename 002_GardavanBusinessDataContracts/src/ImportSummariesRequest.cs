/*
 * Request that names a single file by FileName and has no other members.
 */
namespace Gardavan.Business.DataContracts
{
    public class ImportSummariesRequest
    {
        public string FileName { get; set; }
    }
}
