/*
 * Parent identifier constants; Empty is the only one declared.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class ParentId {
        internal const string Empty = "";
    }
}
