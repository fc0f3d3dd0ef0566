/*
 * Outcome codes, each sent by its EnumMember string. SystemError is zero, so a status never set
 * reads as SystemError, and the others follow as 1 to 5 in order.
 */
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "StatusType", Namespace = "http://www.vendor.example/rca/data")]
    public enum StatusType
    {
        [EnumMember(Value = "SystemError")]
        SystemError = 0,

        [EnumMember(Value = "AuthorizationError")]
        AuthorizationError,

        [EnumMember(Value = "ValidationError")]
        ValidationError,

        [EnumMember(Value = "Success")]
        Success,

        [EnumMember(Value = "ConnectionError")]
        ConnectionError,

        [EnumMember(Value = "NoRecords")]
        NoRecords
    }
}
