/*
 * Server status identifier strings for a successful or a failed server connection.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    internal static class ServerStatusId
    {
        internal const string Connected = "ServerConnected";
        internal const string ConnectionFailed = "ServerConnectionFailed";
    }
}
