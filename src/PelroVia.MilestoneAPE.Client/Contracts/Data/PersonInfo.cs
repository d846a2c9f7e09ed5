/*
 * Person part of an EventMessage: a PersonId and a free-text ExtendedData string.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class PersonInfo
    {
        [DataMember]
        public int PersonId { get; set; }

        [DataMember]
        public String ExtendedData { get; set; }
    }
}
