/*
 * String identifiers for door commands; some constant names differ from their values, for example
 * SetNormal is "SetNormalMode", so compare against the constants.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class DoorCommandId {
        internal const string OpenOnce = "OpenOnce";
        internal const string SetPermanentOpenMode = "SetPermanentOpen";
        internal const string SetNormal = "SetNormalMode";
        internal const string Lock = "Lock";
        internal const string Unlock = "Unlock";
    }
}
