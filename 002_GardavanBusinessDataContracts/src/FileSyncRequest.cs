namespace Gardavan.Business.DataContracts
{
    /// <summary>
    /// File name or contents for syncing; the type does not say which.
    /// </summary>
    public class FileSyncRequest
    {
        public string File { get; set; }

        /// <summary>
        /// The device whose log the file holds; its events are stored under it.
        /// </summary>
        public int DeviceId { get; set; }
    }
}
