/*
 * Contract that holds a patient's name, address lines, city, state and email as strings. With no
 * Name given, the contract takes the class name.
 */
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract]
    public class PatientInformation
    {
        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string Address1 { get; set; }

        [DataMember]
        public string Address2 { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string Email { get; set; }
    }
}
