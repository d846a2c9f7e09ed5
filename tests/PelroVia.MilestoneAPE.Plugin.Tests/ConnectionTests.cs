using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PelroVia.MilestoneAPE.Plugin.Tests
{
    // Connecting and disconnecting, and the ping, against the APE stand-in.
    public class ConnectionTests
    {
        [Fact]
        public void ConnectRegistersAtApeWhichPingsTheReceiverAndDisconnectUnregisters()
        {
            using (var site = new Site(Site.Configuration))
            {
                site.System.ConnectionManager.Connect();
                site.WaitFor(() => site.Events.Any(e => e.EventTypeId == "SystemConnected"));

                Assert.Equal("ServerConnected", site.LastStates()[site.ServerId]);
                string log = site.ApeLog.ToString();
                // Registration passes the loopback address with site.PluginPort, the port where
                // the plugin receives what APE pushes, such as the ping below.
                Assert.Contains($"RegisterMilestoneClient(127.0.0.1, {site.PluginPort})", log);
                Assert.Contains("StartEventNotification(127.0.0.1)", log);

                // Console.Error is swapped for a StringWriter to capture the plugin's log line. It
                // is restored in finally so that a failing Ping does not leave later tests writing
                // into this writer.
                TextWriter error = Console.Error;
                var pluginLog = new StringWriter();
                Console.SetError(pluginLog);
                try
                {
                    site.Ape.Ping();
                }
                finally
                {
                    Console.SetError(error);
                }
                // No wait is used here, so the ping must reach the plugin and be logged before
                // site.Ape.Ping returns.
                Assert.Contains("[EventManager] Received ping", pluginLog.ToString());

                // These checks run at once after Disconnect, so unregistering, the event and the
                // state change must all happen before it returns.
                site.System.ConnectionManager.Disconnect();
                Assert.Contains("UnregisterMilestoneClient(127.0.0.1)", site.ApeLog.ToString());
                Assert.Equal("SystemDisconnected", site.Events.Last().EventTypeId);
                Assert.Equal("ServerConnectionFailed", site.LastStates()[site.ServerId]);
            }
        }

        [Fact]
        public void ConnectToAnUnreachableApeReportsTheServerDisconnected()
        {
            using (var site = new Site(Site.Configuration, startApe: false))
            {
                site.System.ConnectionManager.Connect();
                site.WaitFor(() => site.Events.Any());

                Assert.Equal("SystemDisconnected", site.Events.Single().EventTypeId);
                Assert.Equal("ServerConnectionFailed", site.LastStates()[site.ServerId]);
                Assert.Equal("DoorControllerConnectionFailed", site.LastStates()["ENTR____00010001"]);
            }
        }

        [Fact]
        public void ApeUnregisteringThePluginDisconnectsItUntilItRegistersAgain()
        {
            using (var site = Site.Connected())
            {
                // Single shows that the connect events of Site.Connected are not in site.Events.
                // The unregister from APE is reported as a disconnect before UnregisterClients
                // returns.
                site.Ape.UnregisterClients();

                Assert.Equal("SystemDisconnected", site.Events.Single().EventTypeId);
                Assert.Equal("ServerConnectionFailed", site.LastStates()[site.ServerId]);

                // The plugin then reconnects by itself, which gives a second event. Contains is
                // case-sensitive, so counting RegisterMilestoneClient skips
                // UnregisterMilestoneClient lines; the count of 2 is the first registration plus
                // the new one.
                site.WaitFor(() => site.Events.Count == 2);
                Assert.Equal("SystemConnected", site.Events.Last().EventTypeId);
                Assert.Equal(2, site.ApeLog.ToString().Split('\n').Count(e => e.Contains("RegisterMilestoneClient")));
            }
        }
    }
}
