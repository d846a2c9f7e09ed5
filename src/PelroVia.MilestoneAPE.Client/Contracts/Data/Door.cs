/*
 * A door as IAPEConfigService.GetDoors returns it: an Id, its LacNo, RcpNo and DoorNo numbers, and
 * an IsActive flag.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class Door
    {
        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public int LacNo { get; set; }

        [DataMember]
        public int RcpNo { get; set; }

        [DataMember]
        public int DoorNo { get; set; }

        [DataMember]
        public Boolean IsActive { get; set; }
    }
}
