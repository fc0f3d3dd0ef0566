/*
 * Empty base contract for the request types that derive from it.
 */
using System;
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "Request"), Serializable]
    public class Request
    {
    }
}
