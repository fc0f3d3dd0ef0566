namespace Gardavan.Business.DataContracts
{
    /// <summary>
    /// File name or contents for syncing; the type does not say which.
    /// </summary>
    public class FileSyncRequest
    {
        public string File { get; set; }
    }
}
