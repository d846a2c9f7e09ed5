/*
 * Payload of IAPEEventReceiver.VideoVerificationRequest: an id, a person, an entrance name, a
 * direction and a time stamp. RequestTimeout is a plain int whose unit is not set here.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class VideoVerificationRequest
    {
        [DataMember]
        public int ViVClientId { get; set; }

        [DataMember]
        public int PersonId { get; set; }

        [DataMember]
        public String EntranceName { get; set; }

        [DataMember]
        public ViVAccessDirection AccessDirection { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public int RequestTimeout { get; set; }
    }
}
