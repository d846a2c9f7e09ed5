/*
 * Carries the outcome of an IAPECommandService call: a Success flag and an ErrorMessage string.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class APECommandResult
    {
        [DataMember]
        public Boolean Success { get; set; }

        [DataMember]
        public String ErrorMessage { get; set; }
    }
}
