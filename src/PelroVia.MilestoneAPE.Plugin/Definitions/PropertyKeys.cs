/*
 * Key names for configuration properties, in two parallel sets of address, port, user and
 * password: one for the remote server connection and one for the plugin's own endpoint.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class PropertyKeys {
        public const string ServerAddress = "ServerAddress";
        public const string ServerPort = "ServerPort";
        public const string RemoteUser = "RemoteUser"; // Remote/server credentials
        public const string RemotePassword = "RemotePassword"; // Remote/server credentials
        public const string PluginAddress = "PluginAddress";
        public const string PluginPort = "PluginPort";
        public const string LocalUser = "LocalUser"; // Local/plugin credentials
        public const string LocalPassword = "LocalPassword"; // Local/plugin credentials
    }
}
