/*
 * The kinds of EventMessage, set in HeaderInfo.MessageType. They are serialized by member name, so
 * renaming a member changes the contract.
 */
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public enum MessageType
    {
        [EnumMember]
        DeviceStatus,

        [EnumMember]
        EntranceStatus,

        [EnumMember]
        EventMessage,

        [EnumMember]
        ClientMessage
    }
}
