/*
 * A reader as IAPEConfigService.GetReaders returns it. Like Door, it has an Id, LacNo, RcpNo, a
 * number (here ReaderNo) and an IsActive flag.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class Reader
    {
        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public int LacNo { get; set; }

        [DataMember]
        public int RcpNo { get; set; }

        [DataMember]
        public int ReaderNo { get; set; }

        [DataMember]
        public Boolean IsActive { get; set; }
    }
}
