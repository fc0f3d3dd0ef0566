/*
 * Data contract that describes one registered device: its model, serial number, firmware, display
 * name and the time it was registered, each sent as a member.
 */
using System;
using System.Runtime.Serialization;
using Gardavan.Data;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "DeviceInformation"), Serializable]
    public class DeviceInformation
    {
        [DataMember]
        public string ModelName { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string Firmware { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime RegisteredOn { get; set; }
    }
}
