/*
 * Request that names a device and a start time. It carries no data contract attributes.
 */
using System;
using Gardavan.Data;

namespace Gardavan.Business.DataContracts
{
    public class DeviceSynchRequest : Request
    {
        public DateTime StartDateTime { get; set; }

        public DeviceBase Device { get; set; }
    }
}
