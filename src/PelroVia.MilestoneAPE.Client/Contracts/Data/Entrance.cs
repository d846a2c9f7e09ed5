/*
 * An entrance as IAPEConfigService.GetEntrances returns it: an Id and a Name, placed by LacNo and
 * RcpNo.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class Entrance
    {
        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public int LacNo { get; set; }

        [DataMember]
        public int RcpNo { get; set; }
    }
}
