/*
 * Data contract that holds a device's settings as flat values: flags, pressures, times and mode
 * numbers, each sent as a member. Nothing here checks ranges or ties one value to another.
 */
using System;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "DeviceSettings"), Serializable]
    public class DeviceSettings
    {
        /// <summary>
        /// The ramp values come in two sets, one plain and one prefixed Patient. The class keeps
        /// the sets apart and never copies one into the other.
        /// </summary>
        [DataMember]
        public bool RampOn { get; set; }

        [DataMember]
        public byte RampTime { get; set; }

        [DataMember]
        public double RampMinPressure { get; set; }

        [DataMember]
        public double Pressure { get; set; }

        [DataMember]
        public double APAPMaxPressure { get; set; }

        [DataMember]
        public double APAPMinPressure { get; set; }

        [DataMember]
        public byte TreatmentMode { get; set; }

        [DataMember]
        public byte BreatheMode { get; set; }

        [DataMember]
        public bool Altitude { get; set; }

        [DataMember]
        public double Tilt { get; set; }

        [DataMember]
        public byte PatientRampTime { get; set; }

        [DataMember]
        public double PatientRampMinPressure { get; set; }

    }
}
