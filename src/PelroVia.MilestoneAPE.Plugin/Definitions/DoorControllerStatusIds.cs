/*
 * Two status identifier strings for a door controller: connected, or connection failed.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    internal static class DoorControllerStatusId
    {

        internal const string Connected = "DoorControllerConnected";
        internal const string ConnectionFailed = "DoorControllerConnectionFailed";
    }
}
