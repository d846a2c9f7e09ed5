/*
 * Holds one input signal's identity, its numeric position (LacNo, BoardNo, SignalNo) and its
 * status flags as a plain data contract with no logic.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    /// <summary>
    /// No Name or Namespace is given, so the contract takes the class name, and only the members
    /// marked DataMember are serialized.
    /// </summary>
    [DataContract]
    public class InputSignal
    {
        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public int LacNo { get; set; }

        [DataMember]
        public int BoardNo { get; set; }

        [DataMember]
        public int SignalNo { get; set; }

        [DataMember]
        public String SignalName { get; set; }

        [DataMember]
        public Boolean IsReportingStatus { get; set; }

        [DataMember]
        public Boolean IsActive { get; set; }

        [DataMember]
        public String InUseBy { get; set; }
    }
}
