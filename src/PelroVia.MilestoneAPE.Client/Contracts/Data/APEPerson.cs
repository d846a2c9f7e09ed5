/*
 * Person record returned by IAPEPersonService lookups. Each of its five properties is a
 * DataMember, so each is part of the serialized contract.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class APEPerson
    {
        [DataMember]
        public int PersonId { get; set; }

        [DataMember]
        public int PersonNo { get; set; }

        [DataMember]
        public long CardNo { get; set; }

        [DataMember]
        public String DisplayName { get; set; }

        [DataMember]
        public String Company { get; set; }
    }
}
