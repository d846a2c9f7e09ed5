/*
 * Two reader status identifier strings: online and offline.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class ReaderStatusId {
        internal const string Online = "ReaderOnline";
        internal const string Offline = "ReaderOffline";
    }
}
