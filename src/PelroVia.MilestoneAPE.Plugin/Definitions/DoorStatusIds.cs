/*
 * Seven door status identifier strings, from unknown through forced open and opened too long;
 * names and values differ, for example Opened maps to "DoorOpen".
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class DoorStatusId {
        internal const string Unknown = "DoorUnknown";
        internal const string Opened = "DoorOpen";
        internal const string Closed = "DoorClosed";
        internal const string PermanentLock = "DoorPermanentLocked";
        internal const string PermanentOpen = "DoorPermanentOpen";
        internal const string ForcedOpen = "DoorForcedOpen";
        internal const string OpenedTooLong = "DoorOpenedTooLong";
    }
}
