// Does XProtect Event Server's part for the Ixdalin APE plugin at a console: loads the plugin definition, validates
// the settings, fetches and applies the configuration, connects, prints what the plugin reports and runs what is typed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PelroVia.MilestoneAPE.Plugin;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace PluginHost
{
    /// <summary>
    /// Drives the plugin from the console. Main sets it up, waits for the first fetch and runs a
    /// command loop, while OnFetchStatus and the lambdas subscribed in Main print what the plugin
    /// reports.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed after the first fetch ends and for any line the switch does not accept. A known
        /// command with the wrong number of words also reaches default, because its when guard
        /// fails.
        /// </summary>
        private const string Help = @"Commands:
  states                              every configured item's state
  command <deviceId> <commandTypeId>  e.g. command DOOR000100010001 OpenOnce
  search <text> [limit]               card holders by last name
  holder <id>                         a card holder
  fetch                               fetches and applies the configuration again
  cancel                              cancels the fetch
  quit";

        /// <summary>
        /// Set once in Main after validation; the handlers and the command loop all reach the
        /// plugin through it.
        /// </summary>
        private static ACSystem s_System;
        /// <summary>
        /// The last configuration OnFetchStatus applied. It stays null until a fetch succeeds,
        /// which tells OnFetchStatus whether to connect and Main whether to disconnect.
        /// </summary>
        private static ACConfiguration s_Configuration;
        /// <summary>
        /// Set by OnFetchStatus when a fetch ends with a configuration or an error, and waited on
        /// once by Main. An AutoResetEvent stays set until a wait consumes it, so the wait also
        /// returns if the fetch ends before WaitOne is reached.
        /// </summary>
        private static readonly AutoResetEvent s_Fetched = new AutoResetEvent(false);

        public static int Main(string[] args)
        {
            // Each argument is split at its first '=' only: "Key=a=b" gives Key with "a=b", and a
            // bare "Key" gives an empty value. The same key given twice makes ToDictionary throw.
            var settings = args.Select(e => e.Split(new[] { '=' }, 2)).ToDictionary(e => e[0], e => e.Length > 1 ? e[1] : string.Empty);

            var definition = new IxdalinAPEPluginDefinition();
            definition.Init();
            // Single throws unless the definition exposes exactly one plugin.
            ACPlugin plugin = definition.ACPlugins.Single();
            Console.WriteLine($"Plugin {plugin.Name} {plugin.VersionText} by {definition.Manufacturer}");

            plugin.Init();
            // Each property the plugin defines takes the command-line value for its key, otherwise
            // its default. Arguments whose key the plugin does not define are dropped.
            var properties = plugin.GetPropertyDefinitions()
                                   .Select(e => new ACProperty(e.Key, settings.TryGetValue(e.Key, out string value) ? value : e.DefaultValue))
                                   .ToList();
            foreach (var property in properties)
            {
                Console.WriteLine($"  {property.Key}={(property.Key == "RemotePassword" ? "***" : property.Value)}");
            }

            // On an invalid result, Main prints the reported key and message and exits with 1
            // before GenerateAccessControlSystem is called.
            ACPropertyValidationResult validation = plugin.ValidateProperties(properties);
            if (!validation.IsValid)
            {
                Console.WriteLine($"Invalid {validation.Key}: {validation.ErrorMessage}");
                return 1;
            }

            // Every handler is attached before the first fetch starts, since OnFetchStatus is the
            // only code that sets the event waited on below.
            s_System = plugin.GenerateAccessControlSystem();
            s_System.Init(null);
            s_System.SetProperties(properties);
            s_System.ConfigurationManager.FetchConfigurationStatusChanged += OnFetchStatus;
            s_System.EventManager.EventsOccurred += events => { foreach (var e in events) PrintEvent(e); };
            s_System.StateManager.StatesChanged += states => { foreach (var e in states) PrintState("State changed", e); };
            s_System.CredentialHolderManager.CredentialHoldersChanged += holders => { foreach (var e in holders) PrintHolder("Card holder changed", e); };

            s_System.ConfigurationManager.StartFetchConfiguration();
            // Progress reports do not end this wait; only a configuration or an error does, so a
            // fetch that never ends blocks here.
            s_Fetched.WaitOne();
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // Empty entries are removed, so a blank or all-space line gives an empty array;
                // FirstOrDefault then returns null, and case null ignores it.
                string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (a.FirstOrDefault())
                {
                    case null:
                        break;
                    case "states":
                        // Asks for the states of the server and units of the last applied
                        // configuration; with no configuration yet, an empty id list is passed.
                        var ids = s_Configuration?.ACElements.Where(e => e is ACServer || e is ACUnit).Select(e => e.Id) ?? new string[0];
                        foreach (var state in s_System.StateManager.GetStates(ids))
                        {
                            PrintState("State", state);
                        }
                        break;
                    // Needs exactly a device id and a command type id. An exception from the
                    // plugin is printed rather than ending the loop.
                    case "command" when a.Length == 3:
                        try
                        {
                            ACCommandResult result = s_System.CommandManager.ExecuteCommand(a[1], a[2]);
                            Console.WriteLine(result.Success ? "Command done" : $"Command failed: {result.ErrorMessage}");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Command failed: {ex.Message}");
                        }
                        break;
                    // The guard checks the length before reading a[2]. So "search" means empty
                    // text and limit 10, "search Sm 5" means text Sm and limit 5, "search Sm x"
                    // falls to default, and a fourth word is ignored. The Parse below cannot fail
                    // once the guard has passed.
                    case "search" when a.Length < 3 || int.TryParse(a[2], out _):
                        int limit = a.Length > 2 ? int.Parse(a[2]) : 10;
                        ACCredentialHolderSearchResults found = s_System.CredentialHolderManager.SearchCredentialHolders(a.Length > 1 ? a[1] : string.Empty, limit);
                        // A null result is reported as a failed search, unlike an empty result
                        // list, which prints a count of 0.
                        if (found == null)
                        {
                            Console.WriteLine("Search failed");
                            break;
                        }
                        Console.WriteLine($"{found.Results.Count()} card holder(s){(found.MoreResultsAvailable ? ", more may exist" : string.Empty)}");
                        foreach (var e in found.Results)
                        {
                            Console.WriteLine($"  {e.Id} {e.Name} ({string.Join(", ", e.Description)})");
                        }
                        break;
                    case "holder" when a.Length == 2:
                        ACCredentialHolder holder = s_System.CredentialHolderManager.GetCredentialHolder(a[1]);
                        if (holder == null)
                        {
                            Console.WriteLine($"No card holder {a[1]}");
                        }
                        else
                        {
                            PrintHolder("Card holder", holder);
                        }
                        break;
                    case "fetch":
                        // Only starts the fetch; the loop goes on, and OnFetchStatus prints and
                        // applies the result when it arrives.
                        s_System.ConfigurationManager.StartFetchConfiguration();
                        break;
                    case "cancel":
                        s_System.ConfigurationManager.CancelFetchConfiguration();
                        break;
                    default:
                        Console.WriteLine(Help);
                        break;
                }
            }

            // Disconnect is called only when a configuration was applied, since OnFetchStatus
            // calls Connect only then. The system, plugin and definition then close in reverse
            // order of setup.
            if (s_Configuration != null)
            {
                s_System.ConnectionManager.Disconnect();
            }
            s_System.Close();
            plugin.Close();
            definition.Close();
            return 0;
        }

        /// <summary>
        /// A configuration is printed, applied, connected to on the first one only, kept, and sets
        /// s_Fetched. An error is printed and sets s_Fetched. Anything else is progress, where P0
        /// turns 0.5 into a whole percentage such as 50 %.
        /// </summary>
        private static void OnFetchStatus(ACFetchConfigurationStatusChangedEventArgs args)
        {
            if (args.Configuration != null)
            {
                PrintConfiguration(args.Configuration);
                s_System.ConfigurationManager.ApplyConfiguration(args.Configuration);
                // s_Configuration is assigned after this check, so Connect runs for the first
                // configuration only, and later fetches are applied without connecting again.
                if (s_Configuration == null)
                {
                    s_System.ConnectionManager.Connect();
                }
                s_Configuration = args.Configuration;
                s_Fetched.Set();
            }
            else if (args.ErrorMessage != null)
            {
                Console.WriteLine($"Fetch failed: {args.ErrorMessage}");
                s_Fetched.Set();
            }
            else
            {
                Console.WriteLine($"Fetch {args.Progress:P0}: {args.Description}");
            }
        }

        private static void PrintConfiguration(ACConfiguration configuration)
        {
            // The list is built once so the several OfType passes do not enumerate ACElements
            // again.
            var elements = configuration.ACElements.ToList();
            Console.WriteLine($"Configuration: {elements.OfType<ACStateType>().Count()} state types, {elements.OfType<ACEventType>().Count()} event types, " +
                              $"{elements.OfType<ACCommandType>().Count()} command types");
            foreach (var type in elements.OfType<ACEventType>())
            {
                Console.WriteLine($"  event type {type.Id} '{type.Name}' [{string.Join(", ", type.Categories)}]");
            }
            foreach (var type in elements.OfType<ACUnitType>())
            {
                Console.WriteLine($"  {type.Id} events: {string.Join(" ", type.EventTypeIds)}");
            }

            Console.WriteLine($"  Server {configuration.ACServer.Id} '{configuration.ACServer.Name}'");
            // Top-level units are those whose ParentUnitId is the empty string.
            PrintUnits(elements.OfType<ACUnit>().ToList(), string.Empty, "    ");
        }

        /// <summary>
        /// Prints each unit whose parent is parentId, then its children two spaces deeper, scanning
        /// the whole list again at each level. A unit whose non-empty ParentUnitId matches no
        /// printed unit never appears.
        /// </summary>
        private static void PrintUnits(List<ACUnit> units, string parentId, string indent)
        {
            foreach (var unit in units.Where(e => e.ParentUnitId == parentId))
            {
                string properties = string.Join(", ", unit.Properties.Select(e => $"{e.Key}={e.Value}"));
                Console.WriteLine($"{indent}{unit.InstanceTypeId} {unit.Id} '{unit.Name}' {properties}");
                PrintUnits(units, unit.Id, indent + "  ");
            }
        }

        private static void PrintEvent(ACEvent e)
        {
            string properties = string.Join(", ", e.Properties.Select(p => $"{p.Key}={p.Value}"));
            Console.WriteLine($"Event {e.EventTypeId} at {e.SourceId}: '{e.Message}' persons [{string.Join(", ", e.CredentialHolderIds)}] {properties}");
        }

        private static void PrintState(string what, ACState state)
        {
            Console.WriteLine($"{what} {state.SourceId}: {string.Join(", ", state.StateTypeIds)}");
        }

        private static void PrintHolder(string what, ACCredentialHolder holder)
        {
            string properties = string.Join(", ", holder.Properties.Select(e => $"{e.Key}={e.Value}"));
            string picture = holder.Picture == null ? "no picture" : $"picture {holder.Picture.Width}x{holder.Picture.Height}";
            Console.WriteLine($"{what} {holder.Id}: {holder.Name} ({string.Join(", ", holder.Description)}) {properties}, {picture}");
        }
    }
}
