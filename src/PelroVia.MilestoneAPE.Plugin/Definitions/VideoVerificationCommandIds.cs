/*
 * Two video verification command identifiers: grant access and deny access.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class VideoVerificationCommandId {
        internal const string GrantAccess = "GrantAccess";
        internal const string DenyAccess = "DenyAccess";
    }
}
