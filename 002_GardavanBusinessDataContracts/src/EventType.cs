/*
 * Event kinds numbered 1 to 3, so zero names none of them. Each kind is sent by its EnumMember
 * string.
 */
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventType")]
    public enum EventType
    {
        [EnumMember(Value = "Apnea")]
        Apnea = 1,

        [EnumMember(Value = "Hyponea")]
        Hyponea = 2,

        [EnumMember(Value = "Leak")]
        Leak = 3
    }
}
