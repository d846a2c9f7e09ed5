/*
 * Pairs a local APE server with a plugin system wired to it the way XProtect does, and records
 * everything the system reports. Each Site takes a fresh pair of ports from a shared counter,
 * starts the server, creates and initializes the system, points it at the server, and subscribes
 * to its event, state, credential-holder and fetch-status notifications. The handlers append to
 * lists under a lock on each list, and tests read copies of those lists while polling with
 * WaitFor. The Configuration property fetches once through a throwaway Site and caches the result,
 * and Connected passes it to new Sites before connecting them. Dispose disconnects if needed,
 * closes the system, then disposes the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using VideoOS.Platform.AccessControl.Plugin;
using Xunit;

// The tests share the port range and the console: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelroVia.MilestoneAPE.Plugin.Tests
{
    /// <summary>
    /// The APE stand-in on 127.0.0.1 and a system of the plugin, joined as XProtect joins them, with what it reports.
    /// </summary>
    internal sealed class Site : IDisposable
    {
        public const string Address = "127.0.0.1";
        /// <summary>
        /// Each Site adds 2, so the first gets 18802 for the server and 18803 for the plugin, and
        /// no two Sites share a port.
        /// </summary>
        private static int s_NextPort = 18800;
        /// <summary>
        /// Filled on first read of Configuration and reused by every later Site.
        /// </summary>
        private static ACConfiguration s_Configuration;

        public readonly int ApePort;
        public readonly int PluginPort;
        public readonly StringWriter ApeLog = new StringWriter();
        /// <summary>
        /// Null when startApe is false, which is why Dispose uses ?..
        /// </summary>
        public ApeServer.ApeServer Ape;
        public readonly ACSystem System;

        /// <summary>
        /// These lists are written by the manager callbacks and read by tests, so every access
        /// locks the list itself, in Add, Copy and Clear.
        /// </summary>
        private readonly List<ACEvent> m_Events = new List<ACEvent>();
        private readonly List<ACState> m_States = new List<ACState>();
        private readonly List<ACCredentialHolder> m_Holders = new List<ACCredentialHolder>();
        private readonly List<ACFetchConfigurationStatusChangedEventArgs> m_FetchSteps = new List<ACFetchConfigurationStatusChangedEventArgs>();

        /// <summary>
        /// Starts the stand-in, unless told not to, and a system initialized with the given configuration.
        /// </summary>
        public Site(ACConfiguration configuration, bool startApe = true)
        {
            // Interlocked.Add returns the new value, so the increment and the read happen as one
            // step.
            ApePort = Interlocked.Add(ref s_NextPort, 2);
            PluginPort = ApePort + 1;
            if (startApe)
            {
                Ape = new ApeServer.ApeServer(Address, ApePort, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.txt"), ApeLog);
            }

            var definition = new IxdalinAPEPluginDefinition();
            definition.Init();
            ACPlugin plugin = definition.ACPlugins.Single();
            plugin.Init();
            System = plugin.GenerateAccessControlSystem();
            // Init runs before SetProperties, and the properties give the server's address and
            // port and the address and port the plugin itself uses.
            System.Init(configuration);
            System.SetProperties(new[]
            {
                new ACProperty("ServerAddress", Address), new ACProperty("ServerPort", ApePort.ToString()),
                new ACProperty("PluginAddress", Address), new ACProperty("PluginPort", PluginPort.ToString())
            });
            System.EventManager.EventsOccurred += e => Add(m_Events, e);
            System.StateManager.StatesChanged += e => Add(m_States, e);
            System.CredentialHolderManager.CredentialHoldersChanged += e => Add(m_Holders, e);
            // A fetch-status callback delivers one args object, so it is wrapped in an array to
            // reuse Add.
            System.ConfigurationManager.FetchConfigurationStatusChanged += e => Add(m_FetchSteps, new[] { e });
        }

        /// <summary>
        /// The configuration fetched once from the stand-in, as XProtect stores it.
        /// </summary>
        public static ACConfiguration Configuration
        {
            get
            {
                if (s_Configuration == null)
                {
                    // The first call builds a Site with no configuration, fetches, keeps the
                    // Configuration of the last reported step, and disposes that Site.
                    using (var site = new Site(null))
                    {
                        s_Configuration = site.Fetch().Last().Configuration;
                    }
                }
                return s_Configuration;
            }
        }

        /// <summary>
        /// A site whose system is connected to the stand-in.
        /// </summary>
        public static Site Connected()
        {
            var site = new Site(Configuration);
            site.System.ConnectionManager.Connect();
            // Clearing afterwards leaves only what is reported after connecting. Clear does not
            // empty the fetch steps.
            site.WaitFor(() => site.Events.Any(e => e.EventTypeId == "SystemConnected"));
            site.Clear();
            return site;
        }

        public List<ACEvent> Events => Copy(m_Events);

        public List<ACState> States => Copy(m_States);

        public List<ACCredentialHolder> Holders => Copy(m_Holders);

        public List<ACFetchConfigurationStatusChangedEventArgs> FetchSteps => Copy(m_FetchSteps);

        /// <summary>
        /// Reading this triggers the one-time fetch if it has not happened yet.
        /// </summary>
        public string ServerId => Configuration.ACServer.Id;

        /// <summary>
        /// Fetches the configuration; returns each step reported, the last the configuration or the error.
        /// </summary>
        public List<ACFetchConfigurationStatusChangedEventArgs> Fetch(Action whileFetching = null)
        {
            System.ConfigurationManager.StartFetchConfiguration();
            // whileFetching runs after the fetch starts and before the wait, so a test can act
            // while the fetch is in progress.
            whileFetching?.Invoke();
            // The wait ends at the first step that carries either a configuration or an error. The
            // returned copy holds every step recorded by this Site, including steps from earlier
            // fetches.
            WaitFor(() => FetchSteps.Any(e => e.Configuration != null || e.ErrorMessage != null));
            return FetchSteps;
        }

        /// <summary>
        /// The state types last reported for each item, by its id.
        /// </summary>
        public Dictionary<string, string> LastStates()
        {
            var states = new Dictionary<string, string>();
            foreach (ACState state in States)
            {
                // A later state for the same SourceId overwrites an earlier one, and the ids are
                // comma-joined, so ["A","B"] becomes "A,B".
                states[state.SourceId] = string.Join(",", state.StateTypeIds);
            }
            return states;
        }

        public void Clear()
        {
            lock (m_Events) m_Events.Clear();
            lock (m_States) m_States.Clear();
            lock (m_Holders) m_Holders.Clear();
        }

        public void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before any sleep, so an already-true condition returns at
            // once. Otherwise it polls every 50 ms until the limit, 15000 ms by default, and then
            // the assert fails with "timed out".
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // Disconnect is called only when the system is not already NotConnected.
            if (((ISystem)System).ConnectionManager.ConnectionState != ConnectionState.NotConnected)
            {
                System.ConnectionManager.Disconnect();
            }
            System.Close();
            Ape?.Dispose();
        }

        private static void Add<T>(List<T> list, IEnumerable<T> items)
        {
            lock (list) list.AddRange(items);
        }

        private static List<T> Copy<T>(List<T> list)
        {
            // Copying under the lock lets callers iterate without holding it while callbacks keep
            // appending.
            lock (list) return list.ToList();
        }
    }
}
