/*
 * Message passed to IAPEEventReceiver.PublishEvent. A HeaderInfo gives its type and device
 * numbers, alongside a message number, a time stamp, text, person data and a raw Telegram string.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class EventMessage
    {
        [DataMember]
        public HeaderInfo HeaderInfo { get; set; }

        [DataMember]
        public int MessageNo { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public String EventText { get; set; }

        [DataMember]
        public PersonInfo PersonInfo { get; set; }

        [DataMember]
        public String Telegram { get; set; }
    }
}
