/*
 * Bundles a device's information, its settings and the patient details with logged totals of
 * nights, events and hours and a compliance figure. The device summary response carries the
 * result.
 */
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "DeviceSummary")]
    public class DeviceSummary
    {
        [DataMember]
        public DeviceInformation DeviceInformation { get; set; }

        [DataMember]
        public DeviceSettings DeviceSettings { get; set; }

        [DataMember]
        public PatientInformation PatientInformation { get; set; }

        [DataMember]
        public int NightsLogged { get; set; }

        [DataMember]
        public double CompliancePercent { get; set; }

        [DataMember]
        public int EventsLogged { get; set; }

        [DataMember]
        public int HoursLogged { get; set; }

        /// <summary>
        /// Creates the three nested parts so their members can be set at once. The data contract
        /// serializer skips constructors, so an instance that is read back holds only what the data
        /// held.
        /// </summary>
        public DeviceSummary()
        {
            this.DeviceInformation = new DeviceInformation();
            this.DeviceSettings = new DeviceSettings();
            this.PatientInformation = new PatientInformation();
        }
    }
}
