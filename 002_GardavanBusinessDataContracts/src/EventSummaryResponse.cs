/*
 * Returns one event summary along with the shared status.
 */
using System.Runtime.Serialization;

namespace Gardavan.Business.DataContracts
{
    [DataContract(Name = "EventSummaryResponse")]
    public class EventSummaryResponse : Response 
    {
        [DataMember]
        public EventSummary EventSummary;
    }
}
