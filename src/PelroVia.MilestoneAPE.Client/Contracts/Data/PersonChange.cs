/*
 * Payload of IAPEEventReceiver.PersonChanged, which carries only a PersonId.
 */
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class PersonChange
    {
        [DataMember]
        public int PersonId { get; set; }
    }
}
