/*
 * Asks for a device summary and names the device either by its number or by a data-layer device
 * object. Both members are sent.
 */
using System;
using System.Runtime.Serialization;
using Gardavan.Data;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "DeviceSummaryRequest"), Serializable]
    public class DeviceSummaryRequest : Request
    {
        [DataMember]
        public int DeviceId { get; set; }

        [DataMember]
        public DeviceBase Device { get; set; }
    }
}
