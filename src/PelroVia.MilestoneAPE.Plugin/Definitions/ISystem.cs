/*
 * Interface exposing six managers, for command, configuration, connection, credential holder,
 * event and state, as read-only properties, so callers reach every manager through one object.
 */
using PelroVia.MilestoneAPE.Plugin.Managers;

namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    public interface ISystem {

        IxdalinAPECommandManager CommandManager { get; }
        IxdalinAPEConfigurationManager ConfigurationManager { get; }
        IxdalinAPEConnectionManager ConnectionManager { get; }
        IxdalinAPECredentialHolderManager CredentialHolderManager { get; }
        IxdalinAPEEventManager EventManager { get; }
        IxdalinAPEStateManager StateManager { get; }
    }
}
