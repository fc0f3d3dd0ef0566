/*
 * Returns one device summary along with the shared status of the call.
 */
using System;
using System.Runtime.Serialization;


namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "DeviceSummaryResponse"), Serializable]
    public class DeviceSummaryResponse : Response
    {
        [DataMember]
        public DeviceSummary DeviceSummary { get; set; }
    }
}
