/*
 * The access direction carried by VideoVerificationRequest.AccessDirection.
 */
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public enum ViVAccessDirection
    {
        [EnumMember]
        Enter,

        [EnumMember]
        Exit
    }
}
