/*
 * Header of an EventMessage: its MessageType and the LacNo, Gid, Did, DoorNo and DestinationNo it
 * concerns. These are all plain ints, and no range is set here.
 */
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class HeaderInfo
    {
        [DataMember]
        public MessageType MessageType { get; set; }

        [DataMember]
        public int LacNo { get; set; }

        [DataMember]
        public int Gid { get; set; }

        [DataMember]
        public int Did { get; set; }

        [DataMember]
        public int DoorNo { get; set; }

        [DataMember]
        public int DestinationNo { get; set; }
    }
}
