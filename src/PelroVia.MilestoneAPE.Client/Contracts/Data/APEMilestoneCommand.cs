/*
 * The door commands a client can pass to IAPECommandService.SendCommand. EnumMember without a
 * Value serializes each command by its member name, so renaming a member changes the wire
 * contract.
 */
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public enum APEMilestoneCommand
    {
        [EnumMember]
        OpenOnce,

        [EnumMember]
        SetPermanentOpen,

        [EnumMember]
        SetNormalMode,

        [EnumMember]
        Lock,

        [EnumMember]
        Unlock
    }
}
