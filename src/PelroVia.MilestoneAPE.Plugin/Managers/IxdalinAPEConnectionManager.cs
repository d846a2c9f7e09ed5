/*
 * Keeps the plugin connected to the APE server and reports whether it is online. Connect hosts a
 * local net.tcp WCF endpoint that receives APE events, then starts one background task. That task
 * registers with APE, retrying every 5 seconds, and then renews the subscription every 60 seconds
 * until a renewal fails, when it starts again. Disconnect cancels and waits for that task,
 * unregisters and closes the host. Online/offline changes go to the event and state managers only
 * when the state differs from the last report.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using PelroVia.MilestoneAPE.Client.Contracts;
using PelroVia.MilestoneAPE.Client.WCF;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Implementations;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Managers
{
  public class IxdalinAPEConnectionManager : ACConnectionManager
  {
    #region Members

    private readonly ISystem m_System;

    private ServiceHost m_Host;
    private MilestoneServiceClient m_MilestoneServiceClient;

    private bool m_IsSubscribed;
    /// <summary>
    /// Null until the first report, so the first call to ReportServerOnlineOffline always fires;
    /// after that only real changes do.
    /// </summary>
    private bool? m_LastOnlineState;

    private ConnectionState m_ConnectionState;
    private Task m_ConnectTask;
    private CancellationTokenSource m_CancelTokenSource;

    #endregion

    #region Properties

    public ConnectionState ConnectionState => m_ConnectionState;

    /// <summary>
    /// Builds a client from the current configuration when none exists. ConnectAPE replaces it on
    /// each attempt, and DisconnectAPE and HandleMilestoneClientUnregistered set it to null so the
    /// next use rebuilds it.
    /// </summary>
    public MilestoneServiceClient ServiceClient =>
      m_MilestoneServiceClient ??
      ( m_MilestoneServiceClient = new MilestoneServiceClient( m_System.ConfigurationManager.ServerAddress,
                                                               m_System.ConfigurationManager.ServerPort,
                                                               m_System.ConfigurationManager.RemoteDomain,
                                                               m_System.ConfigurationManager.RemoteUserName,
                                                               m_System.ConfigurationManager.RemotePassword ) );

    #endregion

    #region Constructors

    internal IxdalinAPEConnectionManager( ISystem system )
    {
      m_System = system;
    }

    #endregion

    #region Override Methods

    public override void Connect()
    {
      ACUtil.Log( false, LogLocation.ConnectionManager, "Connecting to APE..." );

      m_ConnectionState = ConnectionState.Connecting;

      // If the receiver cannot be hosted, no connect task is started, so APE is never asked to
      // call back to an endpoint that is not listening.
      if ( !StartEventReceiver() )
      {
        ReportServerOnlineOffline( false );
        return;
      }

      StartConnectTask();
    }

    public override void Disconnect()
    {
      ACUtil.Log( false, LogLocation.ConnectionManager, "Disconnecting from APE..." );

      // The task is cancelled and awaited first, so a running loop cannot register again after
      // DisconnectAPE has unregistered.
      StopConnectTask();
      DisconnectAPE();
      StopEventReceiver();

      m_ConnectionState = ConnectionState.NotConnected;
    }

    #endregion

    #region Public methods

    public void HandleMilestoneClientUnregistered()
    {
      ACUtil.Log( false, LogLocation.ConnectionManager, "Received Milestone client deregistration..." );

      // APE has already dropped this client, so clearing the flag stops the next ConnectAPE from
      // trying to unregister it.
      m_IsSubscribed           = false;
      m_MilestoneServiceClient = null;

      ReportServerOnlineOffline( false );

      StopConnectTask();
      // Delayed start: TryConnectAPE waits 5 seconds before its first attempt.
      StartConnectTask( true );
    }

    #endregion

    #region Private methods

    #region Connect Task

    private void StartConnectTask( bool delayed = false )
    {
      // Allows only one connect task at a time; a finished or faulted task may be replaced.
      if ( m_ConnectTask != null && !m_ConnectTask.IsCompleted )
      {
        ACUtil.Log( false, LogLocation.ConnectionManager, "Connect task is already running..." );
        return;
      }

      m_CancelTokenSource = new CancellationTokenSource();
      // StartNew with an async lambda yields Task<Task>. Unwrap returns a task that ends only when
      // TryConnectAPE ends, so StopConnectTask waits for the whole loop and not just its first
      // await.
      m_ConnectTask       = Task.Factory.StartNew( async () => await TryConnectAPE( delayed, m_CancelTokenSource.Token ), m_CancelTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default ).Unwrap();
    }

    private void StopConnectTask()
    {
      // This is true only if no task was ever started. Later calls cancel the last source and wait
      // on the last task, which returns at once if it has already ended.
      if ( m_CancelTokenSource == null )
      {
        ACUtil.Log( false, LogLocation.ConnectionManager, "No connect task is running..." );
        return;
      }

      ACUtil.Log( false, LogLocation.ConnectionManager, "Stopping connect task..." );
      m_CancelTokenSource.Cancel();

      try
      {
        // Blocks the caller until the loop exits. Cancellation surfaces here as an
        // OperationCanceledException thrown by a cancelled Task.Delay.
        m_ConnectTask.GetAwaiter().GetResult();
      }
      catch ( OperationCanceledException e )
      {
        ACUtil.Log( false, LogLocation.ConnectionManager, $"Connect task canceled: {e}" );
      }
      catch ( Exception e )
      {
        ACUtil.Log( true, LogLocation.ConnectionManager, $"Connect task threw: {e}" );
      }
    }

    #endregion

    #region APE connection

    private async Task TryConnectAPE( bool delayed, CancellationToken cancelToken )
    {
      ACUtil.Log( false, LogLocation.ConnectionManager, "Starting connect task..." );

      if ( delayed )
      {
        // This delay ignores the token, so the check below stops the task if it was cancelled
        // during the wait.
        await Task.Delay( 5000 );
      }

      if ( cancelToken.IsCancellationRequested ) return;

      while ( true )
      {
        // Retries every 5 seconds until registration succeeds. Cancellation takes effect only
        // during the delay, never in the middle of ConnectAPE.
        while ( !ConnectAPE() )
        {
          await Task.Delay( 5000, cancelToken );
        }

        m_ConnectionState = ConnectionState.Connected;

        // Keep-alive loop: any exception from the renewal ends it. The state then returns to
        // Connecting and, after 5 seconds, a full reconnect runs. Because m_IsSubscribed is still
        // true, that reconnect unregisters first.
        while ( true )
        {
          try
          {
            IAPEEventService apeEventService = ServiceClient.GetEventService();
            apeEventService.RenewSubscription( m_System.ConfigurationManager.PluginAddress, m_System.ConfigurationManager.PluginPort );
          }
          catch ( Exception e )
          {
            ACUtil.Log( false, LogLocation.ConnectionManager, $"Failed pinging APE: {e}" );
            break;
          }

          await Task.Delay( 60000, cancelToken );
        }

        m_ConnectionState = ConnectionState.Connecting;

        await Task.Delay( 5000, cancelToken );
      }
    }

    private bool ConnectAPE()
    {
      try
      {
        // Removes a stale registration before building a new client. DisconnectAPE also reports
        // offline, which is deduplicated if a failed attempt reports offline again.
        if ( m_IsSubscribed )
        {
          DisconnectAPE();
        }

        // A new client on every attempt picks up any change to the server address or credentials.
        m_MilestoneServiceClient = new MilestoneServiceClient( m_System.ConfigurationManager.ServerAddress,
                                                               m_System.ConfigurationManager.ServerPort,
                                                               m_System.ConfigurationManager.RemoteDomain,
                                                               m_System.ConfigurationManager.RemoteUserName,
                                                               m_System.ConfigurationManager.RemotePassword );

        if ( !RegisterMilestoneClient() )
        {
          ReportServerOnlineOffline( false );
          return false;
        }

        m_IsSubscribed = true;
        ReportServerOnlineOffline( true );
        return true;
      }
      catch ( Exception ex )
      {
        ACUtil.Log( true, LogLocation.ConnectionManager, $"Failed to connect to APE: {ex}" );
        ReportServerOnlineOffline( false );

        m_IsSubscribed = false;
        return false;
      }
    }

    private void DisconnectAPE()
    {
      if ( m_IsSubscribed )
      {
        UnregisterMilestoneClient();

        m_IsSubscribed = false;
      }

      m_MilestoneServiceClient = null;

      ReportServerOnlineOffline( false );
    }

    #endregion

    #region Event Receiver

    private bool StartEventReceiver()
    {
      try
      {
        // Closes a host left from an earlier Connect so the same address and port can be bound
        // again.
        if ( m_Host != null )
        {
          m_Host.Close();
        }

        APEEventReceiver receiver = new APEEventReceiver( m_System );

        NetTcpBinding binding         = new NetTcpBinding( SecurityMode.Transport );
        // Uses the same plugin address and port that RegisterMilestoneClient and RenewSubscription
        // send to APE, so APE calls back to this host.
        Uri           plugInReceiverUri = new Uri( $"net.tcp://{m_System.ConfigurationManager.PluginAddress}:{m_System.ConfigurationManager.PluginPort}/PelroVia/MilestoneAPE/APEEventReceiver" );

        // Hosts a single receiver instance, so every incoming call is handled by this one object.
        m_Host = new ServiceHost( receiver, plugInReceiverUri );
        m_Host.AddServiceEndpoint( typeof( Client.Contracts.IAPEEventReceiver ), binding, plugInReceiverUri );
        m_Host.Open();

        ACUtil.Log( false, LogLocation.ConnectionManager, "Event receiver started" );
        return true;
      }
      catch ( Exception e )
      {
        ACUtil.Log( true, LogLocation.ConnectionManager, $"Failed to start event receiver: {e}" );
        return false;
      }
    }

    private void StopEventReceiver()
    {
      try
      {
        if ( m_Host != null )
        {
          m_Host.Close();
        }
      }
      catch ( Exception e )
      {
        ACUtil.Log( true, LogLocation.ConnectionManager, $"Failed to stop event receiver: {e}" );
      }
    }

    #endregion

    #region Event Subscription

    private bool RegisterMilestoneClient()
    {
      try
      {
        IAPEEventService apeEventService = ServiceClient.GetEventService();

        // Event notification starts only after APE accepts the registration. A false reply makes
        // ConnectAPE report offline and retry.
        if ( apeEventService.RegisterMilestoneClient( m_System.ConfigurationManager.PluginAddress, m_System.ConfigurationManager.PluginPort ) )
        {
          apeEventService.StartEventNotification( m_System.ConfigurationManager.PluginAddress );
          
          ACUtil.Log( false, LogLocation.ConnectionManager, "Milestone client registered at APE..." );
          return true;
        }

        ACUtil.Log( true, LogLocation.ConnectionManager, "Milestone client failed to register at APE..." );
        return false;
      }
      catch ( Exception e )
      {
        ACUtil.Log( true, LogLocation.ConnectionManager, $"Failed to start event subscription: {e}" );
        return false;
      }
    }

    private void UnregisterMilestoneClient()
    {
      try
      {
        IAPEEventService apeEventService = ServiceClient.GetEventService();
        // Errors are only logged, so DisconnectAPE still clears the subscription flag and the
        // client.
        apeEventService.UnregisterMilestoneClient( m_System.ConfigurationManager.PluginAddress );
      }
      catch ( Exception e )
      {
        ACUtil.Log( true, LogLocation.ConnectionManager, $"Failed to unregister event subscription: {e}" );
      }
    }

    #endregion

    #region Utils

    private void ReportServerOnlineOffline( bool online )
    {
      // Skips repeats: for example, after a report of false, further false reports do nothing
      // until a true arrives.
      if ( m_LastOnlineState != null && m_LastOnlineState.Value == online ) return;

      m_LastOnlineState = online;

      m_System.EventManager.FireServerOnlineOfflineEvent( online );
      m_System.StateManager.SetServerOnlineOfflineState( online );
    }

    #endregion

    #endregion
  }
}
