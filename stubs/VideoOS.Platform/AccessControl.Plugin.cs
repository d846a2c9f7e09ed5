// Stand-in for Milestone XProtect's MIP SDK (VideoOS.Platform.AccessControl.Plugin): the base classes XProtect's
// Event Server drives an access-control plugin through, and the values passed between them. Only the members this
// project and its host call; each Fire... method raises an event that the host subscribes to.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VideoOS.Platform.AccessControl.Elements;

namespace VideoOS.Platform.AccessControl.Plugin
{
    #region Plugin and system

    public abstract class ACPluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract string Manufacturer { get; }
        public abstract string VersionString { get; }
        public abstract List<ACPlugin> ACPlugins { get; }
        public abstract void Init();
        public abstract void Close();
    }

    public abstract class ACPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract Version Version { get; }
        public abstract string VersionText { get; }
        public abstract Image Icon { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract IEnumerable<ACIconInfo> GetIcons();
        public abstract IEnumerable<ACCategoryInfo> GetCategories();
        public abstract IEnumerable<ACPropertyDefinition> GetPropertyDefinitions();
        public abstract ACPropertyValidationResult ValidateProperties(IEnumerable<ACProperty> properties);
        public abstract ACSystem GenerateAccessControlSystem();
    }

    public abstract class ACSystem
    {
        public abstract ACConnectionManager ConnectionManager { get; }
        public abstract ACConfigurationManager ConfigurationManager { get; }
        public abstract ACCredentialHolderManager CredentialHolderManager { get; }
        public abstract ACCommandManager CommandManager { get; }
        public abstract ACStateManager StateManager { get; }
        public abstract ACEventManager EventManager { get; }
        public abstract IEnumerable<ACExternalCommand> ExternalCommands { get; }
        public abstract void Init(ACConfiguration configuration);
        public abstract void Close();
        public abstract void SetProperties(IEnumerable<ACProperty> properties);
    }

    public class ACIconInfo
    {
    }

    public class ACCategoryInfo
    {
    }

    public class ACExternalCommand
    {
    }

    #endregion

    #region Managers

    public abstract class ACConnectionManager
    {
        public abstract void Connect();
        public abstract void Disconnect();
    }

    public abstract class ACConfigurationManager
    {
        public event Action<ACFetchConfigurationStatusChangedEventArgs> FetchConfigurationStatusChanged;

        public abstract void ApplyConfiguration(ACConfiguration configuration);
        public abstract void StartFetchConfiguration();
        public abstract void CancelFetchConfiguration();

        protected void FireFetchConfigurationStatusChanged(ACFetchConfigurationStatusChangedEventArgs args)
        {
            FetchConfigurationStatusChanged?.Invoke(args);
        }
    }

    public abstract class ACCredentialHolderManager
    {
        public event Action<IEnumerable<ACCredentialHolder>> CredentialHoldersChanged;

        public abstract bool CredentialHolderImageOverrideEnabled { get; }
        public abstract bool CredentialHolderSearchSupported { get; }
        public abstract ACCredentialHolder GetCredentialHolder(string credentialHolderId);
        public abstract ACCredentialHolderSearchResults SearchCredentialHolders(string searchString, int searchLimit);

        protected void FireCredentialHoldersChanged(IEnumerable<ACCredentialHolder> credentialHolders)
        {
            CredentialHoldersChanged?.Invoke(credentialHolders);
        }
    }

    public abstract class ACCommandManager
    {
        public abstract ACCommandResult ExecuteCommand(string deviceId, string commandTypeId);
    }

    public abstract class ACStateManager
    {
        public event Action<IEnumerable<ACState>> StatesChanged;

        public abstract IEnumerable<ACState> GetStates(IEnumerable<string> operationableInstanceIds);

        protected void FireStatesChanged(IEnumerable<ACState> states)
        {
            StatesChanged?.Invoke(states);
        }
    }

    public abstract class ACEventManager
    {
        public event Action<IEnumerable<ACEvent>> EventsOccurred;

        protected void FireEventsOccurred(IEnumerable<ACEvent> events)
        {
            EventsOccurred?.Invoke(events);
        }
    }

    #endregion

    #region Configuration

    public class ACConfiguration
    {
        private ACConfiguration(List<ACElement> elements, ACServer server)
        {
            ACElements = elements;
            ACServer = server;
        }

        public IEnumerable<ACElement> ACElements { get; private set; }

        public ACServer ACServer { get; private set; }

        public static ACConfiguration CreateACConfiguration(DateTime created, IEnumerable<ACElement> elements)
        {
            var list = elements.ToList();
            var servers = list.OfType<ACServer>().ToList();
            if (servers.Count != 1)
            {
                throw new ArgumentException("A configuration holds exactly one server", nameof(elements));
            }

            return new ACConfiguration(list, servers[0]);
        }
    }

    public class ACFetchConfigurationStatusChangedEventArgs : EventArgs
    {
        public ACFetchConfigurationStatusChangedEventArgs(ACConfiguration configuration)
        {
            Configuration = configuration;
        }

        public ACFetchConfigurationStatusChangedEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public ACFetchConfigurationStatusChangedEventArgs(double progress, string description)
        {
            Progress = progress;
            Description = description;
        }

        public ACConfiguration Configuration { get; private set; }

        public string ErrorMessage { get; private set; }

        public double Progress { get; private set; }

        public string Description { get; private set; }
    }

    #endregion

    #region Properties

    public class ACProperty
    {
        public ACProperty(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        public string Value { get; private set; }
    }

    public class ACPropertyDefinition
    {
        /// <summary>
        /// Only key, display name and default value are kept in this stub; group, read-only flag,
        /// tooltip, value type and value options are dropped, although the SDK's definition carries
        /// them to the property editor.
        /// </summary>
        public ACPropertyDefinition(string key, string displayName, string defaultValue, int group, bool readOnly,
                                    string toolTip, string valueType, List<ACProperty> valueOptions)
        {
            Key = key;
            DisplayName = displayName;
            DefaultValue = defaultValue;
        }

        public string Key { get; private set; }

        public string DisplayName { get; private set; }

        public string DefaultValue { get; private set; }
    }

    public class ACPropertyValidationResult
    {
        public ACPropertyValidationResult()
        {
        }

        public ACPropertyValidationResult(string key, string errorMessage)
        {
            Key = key;
            ErrorMessage = errorMessage;
        }

        public bool IsValid => Key == null;

        public string Key { get; private set; }

        public string ErrorMessage { get; private set; }
    }

    #endregion

    #region States, events, commands and credential holders

    public class ACState
    {
        /// <summary>
        /// The icon key and properties are dropped in this stub, unlike the SDK's ACState, which
        /// keeps them.
        /// </summary>
        public ACState(string sourceId, IEnumerable<string> stateTypeIds, string iconKey, IEnumerable<ACProperty> properties = null)
        {
            SourceId = sourceId;
            StateTypeIds = stateTypeIds.ToList();
        }

        public string SourceId { get; private set; }

        public IEnumerable<string> StateTypeIds { get; private set; }
    }

    public class ACEvent
    {
        /// <summary>
        /// The event id, timestamp, display message and related source ids are dropped in this
        /// stub, unlike the SDK's ACEvent, which keeps them all.
        /// </summary>
        public ACEvent(string id, string eventTypeId, string sourceId, DateTime timestamp, string message, string displayMessage,
                       IEnumerable<string> credentialHolderIds, IEnumerable<string> relatedSourceIds, IEnumerable<ACProperty> properties)
        {
            EventTypeId = eventTypeId;
            SourceId = sourceId;
            Message = message;
            CredentialHolderIds = credentialHolderIds.ToList();
            Properties = properties.ToList();
        }

        public string EventTypeId { get; private set; }

        public string SourceId { get; private set; }

        public string Message { get; private set; }

        public IEnumerable<string> CredentialHolderIds { get; private set; }

        public IEnumerable<ACProperty> Properties { get; private set; }
    }

    public class ACCommandResult
    {
        public ACCommandResult(bool success, string errorMessage = null)
        {
            Success = success;
            ErrorMessage = errorMessage;
        }

        public bool Success { get; private set; }

        public string ErrorMessage { get; private set; }
    }

    public class ACCredentialHolder
    {
        public ACCredentialHolder(string id, string name, IEnumerable<string> description, Image picture, IEnumerable<ACProperty> properties)
        {
            Id = id;
            Name = name;
            Description = description.ToList();
            Picture = picture;
            Properties = properties.ToList();
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<string> Description { get; private set; }

        public Image Picture { get; private set; }

        public IEnumerable<ACProperty> Properties { get; private set; }
    }

    public class ACCredentialHolderSearchResult
    {
        public ACCredentialHolderSearchResult(string id, string name, IEnumerable<string> description)
        {
            Id = id;
            Name = name;
            Description = description.ToList();
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<string> Description { get; private set; }
    }

    public class ACCredentialHolderSearchResults
    {
        public ACCredentialHolderSearchResults(IEnumerable<ACCredentialHolderSearchResult> results, bool moreResultsAvailable)
        {
            Results = results.ToList();
            MoreResultsAvailable = moreResultsAvailable;
        }

        public IEnumerable<ACCredentialHolderSearchResult> Results { get; private set; }

        public bool MoreResultsAvailable { get; private set; }
    }

    public static class ACUtil
    {
        public static void Log(bool forceLog, string location, string message)
        {
            // Lines go to standard error with a local time stamp, and a forced call only adds a "
            // !" marker; the SDK's ACUtil.Log writes to the Event Server's own log instead.
            Console.Error.WriteLine("{0:HH:mm:ss.fff} [{1}]{2} {3}", DateTime.Now, location, forceLog ? " !" : string.Empty, message);
        }
    }

    #endregion
}
