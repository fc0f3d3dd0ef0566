/*
 * Base of each response. Status must be present when read back, while the message and exception
 * may be missing. A new response starts at SystemError, the zero value.
 */
using System;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "Response"), Serializable]
    public class Response
    {
        [DataMember(IsRequired = true)]
        public StatusType Status { get; set; }

        [DataMember(IsRequired = false)]
        public string StatusMessage { get; set; }

        [DataMember(IsRequired = false)]
        public Exception Exception { get; set; }
    }
}
