/*
 * Builds the access control type elements (state, event, command and device types) that the plugin
 * reports, using event definitions read from a configuration service. GetACElements first calls
 * ReadConfiguration, which stores the service's event list in EventDefinitions and sets the
 * initialized flag. It then indexes the definitions by event number and appends the state, event,
 * command and device-type mappings in that order. After each of those steps it reports one unit of
 * progress, five in all, matching TotalWork, and returns an empty array as soon as
 * SimulateProgress reports false. Device types refer to the other elements only by id, so the ids
 * the builders produce must match the ones the device types list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using PelroVia.MilestoneAPE.Client.Contracts;
using PelroVia.MilestoneAPE.Client.Contracts.Data;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Properties;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;
using VideoOS.Platform.AccessControl.TypeCategories;

namespace PelroVia.MilestoneAPE.Plugin.Managers.ConfigProviders
{
    /// <summary>
    /// This class represents a specialized ConfigProvider for ACElements.
    /// </summary>
    public class TypeConfigProvider : ConfigProvider
    {
        /// <summary>
        /// Volatile, so a thread reading Initialized sees the latest value written by
        /// ReadConfiguration or ClearConfiguration.
        /// </summary>
        private volatile bool m_Initialized;

        public bool Initialized => m_Initialized;

        /// <summary>
        /// Stays null until a read through GetEventDefinitions succeeds, and ClearConfiguration
        /// sets it back to null. A read that returns early leaves the previous list in place.
        /// </summary>
        public List<EventDefinition> EventDefinitions { get; private set; }

        /// <summary>
        /// Gets the total work.
        /// </summary>
        public override int TotalWork => 5;

        /// <summary>
        /// Gets all ACElements that describe the state, event, command and unit mapping for Milestone.
        /// </summary>
        /// <param name="configService">The selected configuration service.</param>
        /// <returns>Never <c>null</c>.</returns>
        public override IEnumerable<ACElement> GetACElements(
            IAPEConfigService configService,
            CancellationToken cancellationToken)
        {
            // Get configuration
            ReadConfiguration(configService, cancellationToken);

            // Simulate progress
            if (!SimulateProgress(1, Resources.ConfigReadDefinitions, cancellationToken))
            {
                // On a stop, the caller gets an empty array rather than the elements built so far;
                // the same holds for every later progress check.
                return new ACElement[0];
            }

            // Keys use the invariant-culture text of EventNo, the same form that GetACEventType
            // uses for ids and that DoorEventNos is matched against. For example, EventNo 1024
            // becomes "1024", with no group separator under any culture.
            Dictionary<string, EventDefinition> definitions = new Dictionary<string, EventDefinition>();
            // A null list, for example after ClearConfiguration or a failed read, is treated as
            // empty. The fixed server, controller, door and reader types are still produced, and
            // the definition-based event types are left out.
            foreach ( EventDefinition definition in EventDefinitions ?? new List<EventDefinition>() )
            {
                string key = definition.EventNo.ToString( CultureInfo.InvariantCulture );
                // The first definition with a given number wins; each later duplicate is logged
                // and dropped, so the mapping methods never see two definitions with the same key.
                if ( definitions.ContainsKey( key ) )
                {
                    string err = $"Multiple event definitions with the no.: {key}";
                    ACUtil.Log( forceLog: false, LogLocation.ConfigurationManager, err );
                }
                else
                {
                    definitions.Add( key, definition );
                }
            }

            // Build result list

            List<ACElement> ret = new List<ACElement>(); 
            // The state types do not depend on the definitions, so they can be built before any
            // event work.
            ret.AddRange( GetStateMapping() );

            if (!SimulateProgress(1, Resources.ConfigBuildStates, cancellationToken))
            {
                return new ACElement[0];
            }

            // The server, controller, door and reader event lists are built here from the same
            // dictionary that GetDeviceTypeMapping uses later, so the ids listed by the device
            // types match the event types added here.
            ret.AddRange(GetEventMapping(definitions));

            if (!SimulateProgress(1, Resources.ConfigBuildEvents, cancellationToken))
            {
                return new ACElement[0];
            }

            ret.AddRange(GetCommandMapping());

            if (!SimulateProgress(1, Resources.ConfigBuildCommands, cancellationToken))
            {
                return new ACElement[0];
            }

            // Runs last, so the states, events and commands it refers to by id are already in the
            // result.
            ret.AddRange(GetDeviceTypeMapping(definitions));

            if (!SimulateProgress(1, Resources.ConfigProcessDeviceTypes, cancellationToken))
            {
                return new ACElement[0];
            }

            return ret;
        }

        /// <summary>
        /// Reads the current configuration from the server and import definitions.
        /// <para>Use this method at least once before adding any plugin-related configuration items.</para>
        /// </summary>
        public void ReadConfiguration(IAPEConfigService service, CancellationToken cancellationToken)
        {
            // Replaces EventDefinitions only when the service returns a list; see
            // ReadEventDefinitions for the cases that leave it unchanged.
            ReadEventDefinitions(service, cancellationToken);

            // The flag depends only on cancellation. It becomes true even when the service was
            // null or returned no definitions.
            m_Initialized = !cancellationToken.IsCancellationRequested;
        }

        public void ClearConfiguration()
        {
            // After this call GetACElements treats the definitions as empty until
            // ReadConfiguration runs again.
            EventDefinitions = null;

            m_Initialized = false;
        }

        #region Type mapping

        /// <summary>
        /// Gets all state types related to the server type.
        /// </summary>
        /// <remarks>The state type ids must not change!</remarks>
        public static List<ACStateType> GetServerStateTypes()
        {
            List<ACStateType> states = new List<ACStateType>();

            states.Add(new ACStateType(
                ServerStatusId.Connected,
                Resources.StateServerConnected,
                ACBuiltInIconKeys.ServerConnected,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.ServerStatusConnectionConnected }));

            // The failed state carries both the not-connected category and Warning.
            states.Add(new ACStateType(
                ServerStatusId.ConnectionFailed,
                Resources.StateServerNotConnected,
                ACBuiltInIconKeys.ServerDisconnected,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.ServerStatusConnectionNotConnected, ACBuiltInStateTypeCategories.Warning }));

            return states;
        }

        /// <summary>
        /// Gets all state types related to the door controller unit type.
        /// </summary>
        /// <remarks>The state type ids must not change!</remarks>
        public static List<ACStateType> GetControllerStateTypes()
        {
            List<ACStateType> states = new List<ACStateType>();

            states.Add(new ACStateType(
                DoorControllerStatusId.Connected,
                Resources.StateControllerConnected,
                ACBuiltInIconKeys.ControllerConnected,
                ACProperties.Empty,
                Categories.Empty));

            // Only the failed state carries a category (Warning); the connected state has none.
            states.Add(new ACStateType(
                DoorControllerStatusId.ConnectionFailed,
                Resources.StateControllerNotConnected,
                ACBuiltInIconKeys.ControllerDisconnected,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.Warning }));

            return states;
        }

        /// <summary>
        /// Gets all state types related to the door unit type.
        /// </summary>
        /// <remarks>The state type ids must not change!</remarks>
        public static List<ACStateType> GetDoorStateTypes()
        {
            List<ACStateType> states = new List<ACStateType>();

            states.Add(new ACStateType(
                DoorStatusId.Closed,
                Resources.StateDoorClosed,
                ACBuiltInIconKeys.DoorClosed,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.DoorStateClosed }));

            // Forced open uses the open-and-locked icon but is categorised as an open door, like
            // OpenedTooLong, PermanentOpen and Opened.
            states.Add(new ACStateType(
                DoorStatusId.ForcedOpen,
                Resources.StateDoorForcedOpen,
                ACBuiltInIconKeys.DoorOpenLocked,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.DoorStateOpen }));

            states.Add(new ACStateType(
                DoorStatusId.OpenedTooLong,
                Resources.StateDoorOpenedTooLong,
                ACBuiltInIconKeys.DoorOpen,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.DoorStateOpen }));

            states.Add(new ACStateType(
                DoorStatusId.PermanentLock,
                Resources.StateDoorPermanentLock,
                ACBuiltInIconKeys.DoorClosedLocked,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.DoorStateLocked }));

            states.Add(new ACStateType(
                DoorStatusId.PermanentOpen,
                Resources.StateDoorPermanentOpen,
                ACBuiltInIconKeys.DoorOpenUnlocked,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.DoorStateOpen }));

            // Unknown is the only door state without a category.
            states.Add(new ACStateType(
                DoorStatusId.Unknown,
                Resources.StateDoorUnknown,
                ACBuiltInIconKeys.DoorUnknown,
                ACProperties.Empty,
                Categories.Empty));

            states.Add(new ACStateType(
                DoorStatusId.Opened,
                Resources.StateDoorOpened,
                ACBuiltInIconKeys.DoorOpen,
                ACProperties.Empty,
                new[] { ACBuiltInStateTypeCategories.DoorStateOpen }));

            return states;
        }

        /// <summary>
        /// Gets all state types related to the reader unit type.
        /// </summary>
        /// <remarks>The state type ids must not change!</remarks>
        public static List<ACStateType> GetReaderStateTypes()
        {
            List<ACStateType> states = new List<ACStateType>();

            // Both reader states use the same access point icon and carry no categories, so only
            // the id and display name tell them apart.
            states.Add(new ACStateType(
                ReaderStatusId.Online,
                Resources.StateReaderOnline,
                ACBuiltInIconKeys.AccessPoint,
                ACProperties.Empty,
                Categories.Empty));

            states.Add(new ACStateType(
                ReaderStatusId.Offline,
                Resources.StateReaderOffline,
                ACBuiltInIconKeys.AccessPoint,
                ACProperties.Empty,
                Categories.Empty));

            return states;
        }

        /// <summary>
        /// Gets all event types related to the server type.
        /// </summary>
        /// <remarks>The event type ids must not change!</remarks>
        public static List<ACEventType> GetServerEventTypes(Dictionary<string, EventDefinition> definitions)
        {
            List<ACEventType> events = new List<ACEventType>();

            events.Add(new ACEventType(
                EventTypeId.ServerConnected,
                Resources.EventServerConnected,
                iconKey: string.Empty,
                properties: ACProperties.Empty,
                categories: Categories.Empty)); 

            events.Add(new ACEventType(
                EventTypeId.ServerDisconnected,
                Resources.EventServerDisconnected,
                iconKey: string.Empty,
                properties: ACProperties.Empty,
                categories: Categories.Empty));

            return events;
        }

        /// <summary>
        /// Gets all event types that are neither door nor reader event types.
        /// </summary>
        /// <remarks>The event type ids must not change!</remarks>
        public static List<ACEventType> GetControllerEventTypes(Dictionary<string, EventDefinition> definitions)
        {
            // Door and reader events are computed first so that their ids can be excluded. Calling
            // GetDoorEventTypes here also repeats its log entries for missing door definitions.
            List<ACEventType> doorEvents = GetDoorEventTypes(definitions);
            List<ACEventType> readerEvents = GetReaderEventTypes(definitions);
            HashSet<string> mappedEvents = new HashSet<string>();
            foreach ( ACEventType type in doorEvents )
            {
                mappedEvents.Add( type.Id );
            }
            foreach ( ACEventType type in readerEvents )
            {
                mappedEvents.Add( type.Id );
            }

            List<ACEventType> generatedEvents = new List<ACEventType>();
            // Every definition that is neither a door event nor a reader event becomes a
            // controller event. For example, with definitions 10, 20 and 30, where "10" is in
            // DoorEventNos and 20 has an access category, only 30 ends up here.
            foreach ( var def in definitions.Values )
            {
                string key = def.EventNo.ToString( CultureInfo.InvariantCulture );
                if ( mappedEvents.Contains( key ) == false )
                {
                    generatedEvents.Add( GetACEventType( def ) );
                }
            }
            return generatedEvents;
        }

        /// <summary>
        /// Gets all event types related to the door unit type.
        /// </summary>
        /// <remarks>The event type ids must not change!</remarks>
        public static List<ACEventType> GetDoorEventTypes( Dictionary<string, EventDefinition> definitions )
        {
            List<ACEventType> events = new List<ACEventType>();

            // The output follows the order of DoorEventNos, not the order of the definitions. A
            // number without a matching definition is logged and skipped.
            foreach ( string key in IxdalinAPEEventManager.DoorEventNos )
            {
                EventDefinition def;
                if ( definitions.TryGetValue(key, out def) == false )
                {
                    string err = $"Failed to find door event with the no.: {key}";
                    ACUtil.Log( forceLog: false, LogLocation.ConfigurationManager, err );
                }
                else
                {
                    events.Add(GetACEventType(def));
                }
            }

            return events;
        }

        /// <summary>
        /// Gets all event types related to the reader unit type.
        /// </summary>
        /// <remarks>The event type ids must not change!</remarks>
        public static List<ACEventType> GetReaderEventTypes( Dictionary<string, EventDefinition> definitions )
        {
            List<ACEventType> events = new List<ACEventType>();

            // Seeded from the whole DoorEventNos list, so a door event number is never reported as
            // a reader event, even when the door definition for it is missing.
            HashSet<string> mappedEvents = new HashSet<string>( IxdalinAPEEventManager.DoorEventNos );

            foreach ( EventDefinition def in definitions.Values )
            {
                string key = def.EventNo.ToString( CultureInfo.InvariantCulture );
                if ( mappedEvents.Contains( key ) == false )
                {
                    // Access categories are checked before denied categories, so a category found
                    // in both sets yields a granted event. Definitions matching neither set are
                    // left to GetControllerEventTypes.
                    if ( IxdalinAPEEventManager.AccessEventCategories.Contains( def.Category ) )
                    {
                        var categories = new[] 
                        {
                            ACBuiltInEventTypeCategories.CredentialHolderAccessGranted
                        };

                        events.Add( GetACEventType( def, categories: categories ) );
                        continue;
                    }

                    if ( IxdalinAPEEventManager.DeniedEventCategories.Contains( def.Category ) )
                    {
                        var categories = new[] 
                        {
                            ACBuiltInEventTypeCategories.CredentialHolderAccessDenied
                        };

                        events.Add( GetACEventType( def, categories: categories ) );
                        continue;
                    }
                }
            }
            // Added even when there are no definitions, so the reader type always has at least the
            // video verification request event.
            events.Add( new ACEventType(
                EventTypeId.VideoVerificationRequest,
                Resources.EventViVRequest,
                iconKey: string.Empty,
                properties: ACProperties.Empty,
                categories: new[] { ACBuiltInEventTypeCategories.AccessRequest } ) );

            return events;
        }

        /// <summary>
        /// Gets all command types related to the door unit type.
        /// </summary>
        /// <remarks>The command type ids must not change!</remarks>
        public static List<ACCommandType> GetDoorCommandTypes()
        {
            List<ACCommandType> commands = new List<ACCommandType>();

            // The trailing numbers run 1 to 5 here and continue with 6 and 7 in
            // GetViVCommandTypes, so all seven door commands carry distinct numbers.
            commands.Add(new ACCommandType(
                DoorCommandId.OpenOnce,
                Resources.CommandOpenOnce,
                ACBuiltInIconKeys.Command,
                ACProperties.Empty,
                Categories.Empty,
                1));

            commands.Add(new ACCommandType(
                DoorCommandId.SetPermanentOpenMode,
                Resources.CommandSetPermanentOpenMode,
                ACBuiltInIconKeys.Command,
                ACProperties.Empty,
                Categories.Empty,
                2));

            commands.Add(new ACCommandType(
                DoorCommandId.SetNormal,
                Resources.CommandSetNormalMode,
                ACBuiltInIconKeys.Command,
                ACProperties.Empty,
                Categories.Empty,
                3));

            commands.Add(new ACCommandType(
                DoorCommandId.Lock,
                Resources.CommandLockDoor,
                ACBuiltInIconKeys.Command,
                ACProperties.Empty,
                Categories.Empty,
                4));

            commands.Add(new ACCommandType(
                DoorCommandId.Unlock,
                Resources.CommandUnlockDoor,
                ACBuiltInIconKeys.Command,
                ACProperties.Empty,
                Categories.Empty,
                5));

            return commands;
        }

        /// <summary>
        /// Gets all video verification command types of the door unit type.
        /// </summary>
        /// <remarks>The command type ids must not change!</remarks>
        public static List<ACCommandType> GetViVCommandTypes()
        {
            List<ACCommandType> commands = new List<ACCommandType>();

            // Grant access carries both the access request and grant access categories; deny
            // access carries only the access request category.
            commands.Add(new ACCommandType(
                            VideoVerificationCommandId.GrantAccess,
                            Resources.CommandViVGrantAccess,
                            ACBuiltInIconKeys.Command,
                            properties: ACProperties.Empty,
                            categories: new[] { ACBuiltInCommandTypeCategories.AccessRequest, ACBuiltInCommandTypeCategories.GrantAccess },
                            id: 6));

            commands.Add(new ACCommandType(
                            VideoVerificationCommandId.DenyAccess,
                            Resources.CommandViVDenyAccess,
                            ACBuiltInIconKeys.Command,
                            properties: ACProperties.Empty,
                            categories: new[] { ACBuiltInCommandTypeCategories.AccessRequest },
                            id: 7));

            return commands;
        }

        /// <summary>
        /// Produces four device types (server, controller, door and reader), each listing the ids
        /// of the state, command and event types built by the methods above.
        /// </summary>
        public static List<ACElement> GetDeviceTypes( Dictionary<string, EventDefinition> definitions )
        {
            List<ACElement> deviceTypes = new List<ACElement>();

            List<ACEventType> controllerEvents;

            // Server
            {
                List<ACStateType> serverStates = GetServerStateTypes();
                List<ACEventType> serverEvents = GetServerEventTypes( definitions );

                // Computed once and used twice: the server lists the controller events together
                // with its own, and the controller type lists them alone.
                controllerEvents = GetControllerEventTypes( definitions );

                // The id lists are passed as LINQ queries over local lists that are not changed
                // afterwards, so evaluating them later gives the same ids.
                deviceTypes.Add( new ACServerType(
                    name: TypeId.Server,
                    displayName: Resources.ServerTypeName,
                    iconKey: ACBuiltInIconKeys.Server,
                    properties: ACProperties.Empty,
                    categories: Categories.Empty,
                    stateTypeIds: serverStates.Select( e => e.Id ),
                    commandTypeIds: CommandTypeIds.Empty,
                    eventTypeIds: serverEvents.Concat( controllerEvents ).Select( e => e.Id ) ) );
            }

            // Controller
            {
                List<ACStateType> controllerStates = GetControllerStateTypes();

                deviceTypes.Add( new ACUnitType(
                    name: TypeId.DoorController,
                    displayName: Resources.ControllerTypeName,
                    iconKey: ACBuiltInIconKeys.Controller,
                    properties: ACProperties.Empty,
                    categories: Categories.Empty,
                    stateTypeIds: controllerStates.Select( e => e.Id ).ToArray(),
                    commandTypeIds: CommandTypeIds.Empty,
                    eventTypeIds: controllerEvents.Select( e => e.Id ) ) );
            }

            // Door
            {
                List<ACStateType> doorStates = GetDoorStateTypes();
                List<ACEventType> doorEvents = GetDoorEventTypes( definitions );
                List<ACCommandType> doorCommands = GetDoorCommandTypes();
                // The door type offers both the plain door commands and the video verification
                // commands.
                List<ACCommandType> indirectCommands = GetViVCommandTypes();

                deviceTypes.Add( new ACUnitType(
                    name: TypeId.Door,
                    displayName: Resources.DoorTypeName,
                    iconKey: ACBuiltInIconKeys.Door,
                    properties: ACProperties.Empty,
                    categories: new[] { ACBuiltInUnitTypeCategories.Door },
                    stateTypeIds: doorStates.Select( e => e.Id ).ToArray(),
                    commandTypeIds: doorCommands.Concat( indirectCommands ).Select( e => e.Id ),
                    eventTypeIds: doorEvents.Select( e => e.Id ) ) );
            }

            // Reader
            {
                // The reader type lists the granted and denied reader events plus the video
                // verification request, but no commands.
                List<ACEventType> readerEvents = GetReaderEventTypes( definitions );
                List<ACStateType> readerStates = GetReaderStateTypes();

                deviceTypes.Add( new ACUnitType(
                    name: TypeId.AccessPoint,
                    displayName: Resources.ReaderTypeName,
                    iconKey: ACBuiltInIconKeys.AccessPoint,
                    properties: ACProperties.Empty,
                    categories: new[] { ACBuiltInUnitTypeCategories.AccessPoint },
                    stateTypeIds: readerStates.Select(e => e.Id).ToArray(),
                    commandTypeIds: CommandTypeIds.Empty,
                    eventTypeIds: readerEvents.Select(e => e.Id)));
            }

            return deviceTypes;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Returns without touching EventDefinitions when the service is null, cancellation is
        /// already requested, or GetEventDefinitions returns false.
        /// </summary>
        private void ReadEventDefinitions(IAPEConfigService service, CancellationToken cancellationToken)
        {
            if (service == null)
                return;

            if (cancellationToken.IsCancellationRequested)
                return ;

            List<EventDefinition> eventList;
            if (!service.GetEventDefinitions(out eventList))
                return ;

            EventDefinitions = eventList;
        }

        /// <summary>
        /// Gets all state types by different categories.
        /// </summary>
        private static IEnumerable<ACElement> GetStateMapping()
        {
            // Concatenates the server, controller, door and reader states in that order; no state
            // id appears in more than one of these lists.
            List<ACStateType> types = new List<ACStateType>();

            types.AddRange( GetServerStateTypes() );
            types.AddRange( GetControllerStateTypes() );
            types.AddRange( GetDoorStateTypes() );
            types.AddRange( GetReaderStateTypes() );

            return types;
        }

        /// <summary>
        /// Gets all event types by different categories.
        /// </summary>
        private static IEnumerable<ACElement> GetEventMapping(Dictionary<string, EventDefinition> definitions )
        {
            List<ACEventType> types = new List<ACEventType>();

            // Server, controller, door and reader events are concatenated. The controller list
            // excludes door and reader ids, so no definition-based id appears twice.
            types.AddRange(GetServerEventTypes( definitions ) );
            types.AddRange(GetControllerEventTypes( definitions ) );
            types.AddRange(GetDoorEventTypes( definitions ) );
            types.AddRange(GetReaderEventTypes( definitions ) );

            return types;
        }

        /// <summary>
        /// Gets all command types by different categories.
        /// </summary>
        private static IEnumerable<ACElement> GetCommandMapping()
        {
            List<ACCommandType> types = new List<ACCommandType>();

            // Door commands come first, then the two video verification commands.
            types.AddRange(GetDoorCommandTypes());
            types.AddRange(GetViVCommandTypes());

            return types;
        }

        /// <summary>
        /// Gets all device types, that is units, servers.
        /// </summary>
        private static IEnumerable<ACElement> GetDeviceTypeMapping( Dictionary<string, EventDefinition> definitions )
        {
            List<ACElement> types = new List<ACElement>();

            // Copies the device types into a new list so that the result has the same shape as the
            // other mapping methods.
            types.AddRange(GetDeviceTypes( definitions ) );

            return types;
        }

        /// <summary>
        /// Creates the event type recognized by the Milestone AC plugin framework for an event definition.
        /// </summary>
        /// <param name="definition">The event definition of the server.</param>
        /// <returns>Never <c>null</c>.</returns>
        private static ACEventType GetACEventType(
            EventDefinition definition,
            string iconKey = null,
            IEnumerable<ACProperty> properties = null,
            IEnumerable<string> categories = null )
        {
            // Copied into a new list so that adding Alarm below never changes the array the caller
            // passed in.
            List<string> cats = new List<string>();
            if ( categories != null )
            {
                cats.AddRange( categories );
            }

            // Alarm is added at most once. For example, a granted access definition with IsAlarm
            // set ends up with CredentialHolderAccessGranted followed by Alarm.
            if (definition.IsAlarm && cats.Contains(ACBuiltInEventTypeCategories.Alarm) == false)
            {
                cats.Add(ACBuiltInEventTypeCategories.Alarm);
            }

            // Every "@" is removed from the display name; for example, "@Door forced" becomes
            // "Door forced".
            string name = definition.Name.Replace( "@", string.Empty );

            // The id is the invariant-culture event number, the same string used as the dictionary
            // key, so device types and exclusion sets can match on it.
            return new ACEventType(
                id: definition.EventNo.ToString( CultureInfo.InvariantCulture ),
                displayName: name,
                iconKey: iconKey ?? string.Empty,
                properties: properties ?? ACProperties.Empty,
                categories: cats);
        }

        #endregion
    }
}
