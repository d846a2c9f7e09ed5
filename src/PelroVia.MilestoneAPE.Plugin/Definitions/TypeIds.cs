/*
 * Four object type identifier strings: server, door controller, door and access point; each value
 * matches its name.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class TypeId {
        internal const string Server = "Server";
        internal const string DoorController = "DoorController";
        internal const string Door = "Door";
        internal const string AccessPoint = "AccessPoint";
    }
}
