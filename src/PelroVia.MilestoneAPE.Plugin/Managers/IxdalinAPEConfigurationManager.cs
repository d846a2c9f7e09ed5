/*
 * Keeps an in-memory index of the server, door controller, door and access point items built from
 * an applied ACConfiguration, and fetches a fresh configuration from the remote service on a
 * background task. WriteConfiguration rebuilds the index under the write lock, and the lookup
 * members read it under read locks. StartFetchConfiguration runs BuildConfiguration, which asks
 * each config provider in turn for elements, reports progress through OnWorkDone and ends by
 * raising a status event with either the new configuration or an error message.
 * CancelFetchConfiguration signals the per-fetch token source, which is guarded by its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelroVia.MilestoneAPE.Client.Contracts;
using PelroVia.MilestoneAPE.Plugin.Configurations;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Managers.ConfigProviders;
using PelroVia.MilestoneAPE.Plugin.Properties;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Managers
{
    /// <summary>
    /// Builds the configuration for the Ixdalin APE Plugin
    /// </summary>
    public class IxdalinAPEConfigurationManager : ACConfigurationManager
    {
        /// <summary>
        /// Configuration
        /// </summary>
        private readonly ReaderWriterLockSlim m_ConfigRwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Index of every loaded item keyed by its Id, across all item kinds. Dictionary.Add throws
        /// on a repeated Id, so Ids must be unique across server, controllers, doors and access
        /// points.
        /// </summary>
        private readonly Dictionary<string, ConfigurationItem> m_ConfigItems = new Dictionary<string, ConfigurationItem>();
        /// <summary>
        /// Null before the first configuration and after WriteConfiguration(null). After
        /// UnloadConfiguration it holds a placeholder item instead.
        /// </summary>
        private ServerItem m_ServerItem;

        private readonly ISystem m_System;

        /// <summary>
        /// Replaced for each fetch and nulled when the fetch ends. m_CancelLock orders Cancel
        /// against its disposal.
        /// </summary>
        private CancellationTokenSource m_CancelTokenSource;
        private readonly object m_CancelLock = new object();
        private readonly List<ConfigProvider> m_ConfigProviders;
        private readonly DeviceConfigProvider m_DeviceConfigProvider;
        private readonly TypeConfigProvider m_TypeConfigProvider;
        /// <summary>
        /// Running total of reported work for the current fetch. It is reset at the start of
        /// BuildConfiguration.
        /// </summary>
        private int m_WorkDone;
        private readonly int m_TotalWork;
        /// <summary>
        /// Volatile so that the reset made on the background thread is seen by threads calling
        /// Start or Cancel.
        /// </summary>
        private volatile bool m_IsFetching;

        /// <summary>
        /// IP Address of the Remote Server
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// Port number used to communicate with the Remote Server
        /// </summary>
        public int ServerPort { get; set; }

        /// <summary>
        /// User name needed to connect to the Remote Server
        /// </summary>
        public string RemoteUserName { get; set; }

        /// <summary>
        /// Password of the user account on Remote Server
        /// </summary>
        public string RemotePassword { get; set; }

        /// <summary>
        /// Domain of the user account on Remote Server
        /// </summary>
        public string RemoteDomain { get; set; }

        /// <summary>
        /// IP address on which to listen for traffic from Remote Server.
        /// </summary>
        public string PluginAddress { get; set; }

        /// <summary>
        /// Port number on which to listen for traffic from Remote Server.
        /// </summary>
        public int PluginPort { get; set; }

        /// <summary>
        /// User name needed for authentication to connect to the APE Service on behalf of Remote Server
        /// </summary>
        public string LocalUserName { get; set; }

        /// <summary>
        /// Password associated with user name needed to connect to the APE Service
        /// </summary>
        public string LocalPassword { get; set; }

        /// <summary>
        /// Domain of the user account on APE Service.
        /// </summary>
        public string LocalDomain { get; set; }

        /// <summary>
        /// C'tor
        /// </summary>
        internal IxdalinAPEConfigurationManager(ISystem system, ACConfiguration configuration)
        {
            m_System = system;

            // Create config providers
            m_DeviceConfigProvider = new DeviceConfigProvider();
            // Both providers report to the same handler, so progress is one combined figure over
            // all providers.
            m_DeviceConfigProvider.WorkDone += OnWorkDone;

            m_TypeConfigProvider = new TypeConfigProvider();
            m_TypeConfigProvider.WorkDone += OnWorkDone;

            // The order matters: GetConfiguration queries providers in list order, so type
            // elements come before device elements in the result.
            m_ConfigProviders = new List<ConfigProvider>
            {
                m_TypeConfigProvider,
                m_DeviceConfigProvider
            };
            // Fixed at construction. For example, provider totals of 2 and 8 give 10, so reported
            // progress runs from 0.0 to 1.0 across both providers.
            m_TotalWork = m_ConfigProviders.Sum(e => e.TotalWork);

            // A null configuration leaves the index empty and ServerItem null.
            WriteConfiguration(configuration);
        }

        public override void ApplyConfiguration(ACConfiguration configuration)
        {
            // The index is rebuilt whatever the connection state. Only an existing connection is
            // dropped and re-established; a disconnected system stays disconnected.
            WriteConfiguration(configuration);

            if (m_System.ConnectionManager.ConnectionState == ConnectionState.NotConnected)
            {
                return;
            }
            // Reconnect to the server
            m_System.ConnectionManager.Disconnect();
            m_System.ConnectionManager.Connect();
        }

        /// <summary>
        /// Start building configuration from the Ixdalin APE network
        /// </summary>
        public override void StartFetchConfiguration()
        {
            // A call made while a fetch is running returns without starting another. The flag is
            // cleared at the very end of BuildConfiguration.
            if (m_IsFetching)
            {
                return;
            }
            m_IsFetching = true;
            // Created before the task starts so that BuildConfiguration can read its token.
            m_CancelTokenSource = new CancellationTokenSource();

            // The caller returns at once and learns the outcome only through
            // FireFetchConfigurationStatusChanged.
            Task.Run(() =>
            {
                BuildConfiguration();
            });
        }

        /// <summary>
        /// Cancel building configuration
        /// </summary>
        public override void CancelFetchConfiguration()
        {
            lock (m_CancelLock)
            {
                // Does nothing when no fetch is running or when the source has already been
                // disposed and nulled at the end of a fetch.
                if (m_IsFetching && m_CancelTokenSource != null)
                {
                    m_CancelTokenSource.Cancel();
                }
            }
        }

        internal ServerItem ServerItem
        {
            get
            {
                m_ConfigRwLock.EnterReadLock();
                try
                {
                    return m_ServerItem;
                }
                finally
                {
                    m_ConfigRwLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Returns null when the id is absent or when the stored item is not a T. For example,
        /// LookupItem&lt;DoorItem&gt; with a controller's id gives null.
        /// </summary>
        internal T LookupItem<T>(string id) where T : ConfigurationItem
        {
            m_ConfigRwLock.EnterReadLock();
            try
            {
                ConfigurationItem item;
                if (m_ConfigItems.TryGetValue(id, out item))
                {
                    return item as T;
                }
                return null;
            }
            finally
            {
                m_ConfigRwLock.ExitReadLock();
            }
        }

        internal void UnloadConfiguration()
        {
            m_ConfigRwLock.EnterWriteLock();
            try
            {
                // Sets a new placeholder rather than null, so ServerItem stays non-null after
                // unloading. The placeholder is not added to m_ConfigItems, so LookupItem cannot
                // find it.
                m_ServerItem = new ServerItem("", "");
                m_ConfigItems.Clear();
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Configuration unloaded");
            }
            finally
            {
                m_ConfigRwLock.ExitWriteLock();
            }
        }

        internal DoorControllerItem[] GetEntrances()
        {
            m_ConfigRwLock.EnterReadLock();
            try
            {
                // The array is copied while the read lock is held, so callers can iterate it after
                // release. The items themselves are shared, not copied.
                return m_ConfigItems.Values.OfType<DoorControllerItem>().ToArray();
            }
            finally
            {
                m_ConfigRwLock.ExitReadLock();
            }
        }

        internal DoorControllerItem[] GetEntrancesOfLac(int lacNo)
        {
            m_ConfigRwLock.EnterReadLock();
            try
            {
                // Gives an empty array when no controller has the given LacNo.
                return m_ConfigItems.Values
                    .OfType<DoorControllerItem>()
                    .Where( e => e.LacNo == lacNo)
                    .ToArray();
            }
            finally
            {
                m_ConfigRwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Async building of configuration.
        /// </summary>
        private void BuildConfiguration()
        {
            try
            {
                // Starts progress at zero for this fetch. Without the reset, a second fetch would
                // report more than 100 percent.
                m_WorkDone = 0;

                var items = GetConfiguration(m_CancelTokenSource.Token);
                var acConfig = ACConfiguration.CreateACConfiguration(DateTime.UtcNow, items);
                // Only reports the fetched configuration. The local index changes only when that
                // configuration comes back through ApplyConfiguration.
                FireFetchConfigurationStatusChanged(new ACFetchConfigurationStatusChangedEventArgs(acConfig));
            }
            catch (OperationCanceledException)
            {
                // Cancellation comes from the providers or from the final
                // ThrowIfCancellationRequested check. The specific WCF exceptions are caught
                // before the general handler so each gets its own message.
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Building configuration canceled by user");
                FireFetchConfigurationStatusChanged(new ACFetchConfigurationStatusChangedEventArgs(Resources.ConfigOperationCanceled));
            }
            catch (System.ServiceModel.Security.SecurityNegotiationException ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, "Bad username and password: " + ex);
                FireFetchConfigurationStatusChanged(new ACFetchConfigurationStatusChangedEventArgs(Resources.ConfigInvalidLogin));
            }
            catch (System.ServiceModel.EndpointNotFoundException ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, "Failed to connect: " + ex);
                FireFetchConfigurationStatusChanged(new ACFetchConfigurationStatusChangedEventArgs(Resources.ConfigEndpointNotFound));
            }
            catch (Exception ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, "Building configuration failed: " + ex);
                // The whole exception text is inserted into the localized message template.
                var message = string.Format(Resources.ConfigUnknownError, ex);
                FireFetchConfigurationStatusChanged(new ACFetchConfigurationStatusChangedEventArgs(message));
            }
            // Runs after every outcome that is handled above. The lock keeps a concurrent
            // CancelFetchConfiguration from calling Cancel on a disposed source.
            lock (m_CancelLock)
            {
                m_CancelTokenSource.Dispose();
                m_CancelTokenSource = null;
            }
            // Cleared last, after the source is gone, so a new StartFetchConfiguration creates a
            // fresh source.
            m_IsFetching = false;
        }

        private IEnumerable<ACElement> GetConfiguration(CancellationToken cancellationToken)
        {
            ACUtil.Log(false, LogLocation.ConfigurationManager, "Building configuration");

            if (m_System == null)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, "System is not set!");
                // Caught by the general handler in BuildConfiguration and reported as an unknown
                // error.
                throw new InvalidOperationException("System is not set!");
            }

            // One service instance is obtained per fetch and shared by all providers.
            IAPEConfigService connection = m_System.ConnectionManager.ServiceClient.GetConfigService();

            var acElements = new List<ACElement>();
            foreach (var configProvider in m_ConfigProviders)
            {
                var items = configProvider.GetACElements(connection, cancellationToken);
                // Null elements from a provider are dropped rather than passed into the
                // ACConfiguration.
                acElements.AddRange(items.Where(e => e != null));
            }
            // Catches a cancel that was requested after the last provider returned.
            cancellationToken.ThrowIfCancellationRequested();

            // Let's not be too eager, just in case the FireFetchConfigurationStatusChanged comes too quickly.
            Thread.Sleep(500);

            return acElements;
        }

        private void OnWorkDone(int workAmount, string workDescription)
        {
            // Called on the fetching thread through provider events. For example, with a total of
            // 10, reports of 4 and then 3 give 0.4 and then 0.7.
            m_WorkDone += workAmount;
            // The cast makes the division real-valued, so 7 of 10 gives 0.7 rather than 0.
            double workDonePercent = (double)m_WorkDone / m_TotalWork;
            FireFetchConfigurationStatusChanged(new ACFetchConfigurationStatusChangedEventArgs(workDonePercent, workDescription));
        }

        private void WriteConfiguration(ACConfiguration configuration)
        {
            m_ConfigRwLock.EnterWriteLock();
            try
            {
                // Cleared first so that nothing from the previous configuration survives, even
                // when the new configuration is null.
                m_ServerItem = null;
                m_ConfigItems.Clear();

                if (configuration != null)
                {
                    var serverACElement = configuration.ACServer;
                    var serverId = serverACElement.Id;
                    // Materialized once because the units are scanned three times below.
                    var allUnits = configuration.ACElements.OfType<ACUnit>().ToArray();

                    m_ServerItem = new ServerItem(serverId, serverACElement.Name);
                    m_ConfigItems.Add(m_ServerItem.Id, m_ServerItem);

                    // Items are built in parent-before-child passes: controllers, then doors under
                    // known controllers, then access points under known doors. A unit skipped in
                    // one pass makes all its descendants skipped too.
                    foreach (var doorControllerUnit in allUnits.Where(u => u.InstanceTypeId == TypeId.DoorController))
                    {
                        var lacNoProp = doorControllerUnit.Properties.FirstOrDefault(e => e.Key == Resources.LacNoProperty);
                        if (lacNoProp == null)
                        {
                            var message = $"LacNo property for RCP {doorControllerUnit.Id} is not set";
                            ACUtil.Log(false, LogLocation.ConnectionManager, message);
                            continue;
                        }
                        // The property value must be an integer string. int.Parse throws
                        // otherwise, which ends the rebuild with only the items added so far in
                        // the index.
                        var lacNo = int.Parse(lacNoProp.Value);

                        var doorControllerItem = new DoorControllerItem(doorControllerUnit.Id, doorControllerUnit.Name, lacNo, m_ServerItem);
                        m_ConfigItems.Add(doorControllerItem.Id, doorControllerItem);
                        m_ServerItem.Children.Add(doorControllerItem);
                    }

                    foreach (var doorUnit in allUnits.Where(u => u.InstanceTypeId == TypeId.Door))
                    {
                        ConfigurationItem parentItem;
                        // If the parent is missing or is not a controller, parentItem ends up null
                        // or the cast fails, and the door is skipped without a log entry.
                        m_ConfigItems.TryGetValue(doorUnit.ParentUnitId, out parentItem);
                        var doorControllerItem = parentItem as DoorControllerItem;
                        if (doorControllerItem == null)
                        {
                            continue;
                        }

                        var doorNoProp = doorUnit.Properties.FirstOrDefault(e => e.Key == Resources.DoorNoProperty);
                        if (doorNoProp == null)
                        {
                            var message = $"DoorNo property for door {doorUnit.Id} is not set";
                            ACUtil.Log(false, LogLocation.ConnectionManager, message);
                            continue;
                        }
                        var doorNo = int.Parse(doorNoProp.Value);

                        var doorItem = new DoorItem(doorUnit.Id, doorUnit.Name, doorNo, doorControllerItem);
                        m_ConfigItems.Add(doorItem.Id, doorItem);
                        doorControllerItem.Children.Add(doorItem);
                    }

                    foreach (var accessPointUnit in allUnits.Where(u => u.InstanceTypeId == TypeId.AccessPoint))
                    {
                        ConfigurationItem parentItem;
                        m_ConfigItems.TryGetValue(accessPointUnit.ParentUnitId, out parentItem);
                        // Access points attach only to doors. A parent of any other type is
                        // skipped silently.
                        var doorItem = parentItem as DoorItem;
                        if (doorItem == null)
                        {
                            continue;
                        }

                        var readerNoProp = accessPointUnit.Properties.FirstOrDefault(e => e.Key == Resources.ReaderNoProperty);
                        if (readerNoProp == null)
                        {
                            var message = $"ReaderNo property for reader {accessPointUnit.Id} is not set";
                            ACUtil.Log(false, LogLocation.ConnectionManager, message);
                            continue;
                        }
                        var readerNo = int.Parse(readerNoProp.Value);

                        var accessPointItem = new AccessPointItem(accessPointUnit.Id, accessPointUnit.Name, readerNo, doorItem);
                        m_ConfigItems.Add(accessPointItem.Id, accessPointItem);
                        doorItem.Children.Add(accessPointItem);
                    }
                }
            }
            finally
            {
                m_ConfigRwLock.ExitWriteLock();
            }

            // Logged after the write lock is released, including when the configuration was null.
            ACUtil.Log(false, LogLocation.ConfigurationManager, "Configuration applied");
        }
    }
}
