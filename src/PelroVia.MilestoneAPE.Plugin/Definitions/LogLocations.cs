/*
 * Log source labels, one per manager; each value equals its constant's name, and the six match the
 * managers exposed by ISystem.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class LogLocation {
        public const string CommandManager = "CommandManager";
        public const string ConfigurationManager = "ConfigurationManager";
        public const string ConnectionManager = "ConnectionManager";
        public const string EventManager = "EventManager";
        public const string StateManager = "StateManager";
        public const string CredentialHolderManager = "CredentialHolderManager";
    }
}
