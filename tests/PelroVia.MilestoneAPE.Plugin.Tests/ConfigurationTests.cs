/*
 * Fetch runs against a Site given null instead of a configuration and yields a sequence of steps:
 * progress reports, then a last step with either the ACConfiguration or an error message. The
 * fetched configuration is checked in two parts: type elements (event, unit and command types),
 * and a tree of server, controllers, doors and readers linked by ParentUnitId. Applying uses the
 * static Site.Configuration and then queries StateManager, so the states checked are those the
 * plugin derives before and after connecting. WaitFor waits until a condition holds, which lets
 * the tests observe work the plugin finishes after a call has returned.
 */
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;
using Xunit;

namespace PelroVia.MilestoneAPE.Plugin.Tests
{
    // Fetching and applying the configuration, and states, against the APE stand-in.
    public class ConfigurationTests
    {
        [Fact]
        public void FetchReportsProgressThenTypesAndTheDeviceTreeOfApe()
        {
            using (var site = new Site(null))
            {
                // Steps whose Configuration is null are taken as progress reports. Only the last
                // step is expected to carry the configuration.
                var steps = site.Fetch();

                var progress = steps.Where(e => e.Configuration == null).Select(e => e.Progress).ToList();
                // There must be exactly ten progress reports, the last equal to 1.0 to three
                // decimal places (the third argument of Assert.Equal for doubles is the
                // precision).
                Assert.Equal(10, progress.Count);
                Assert.Equal(1.0, progress.Last(), 3);
                ACConfiguration configuration = steps.Last().Configuration;
                var elements = configuration.ACElements.ToList();

                var eventTypes = elements.OfType<ACEventType>().ToDictionary(e => e.Id);
                var unitTypes = elements.OfType<ACUnitType>().ToDictionary(e => e.Id, e => e.EventTypeIds);
                // Event type ids per unit type are compared in order, so reordering them breaks
                // these checks.
                Assert.Equal(new[] { "40", "41", "42", "44", "62" }, unitTypes["Door"]);
                Assert.Equal(new[] { "100", "101", "102", "VideoVerificationRequest" }, unitTypes["AccessPoint"]);
                Assert.Equal(new[] { "8", "9", "200", "300" }, unitTypes["DoorController"]);
                Assert.Equal(new[] { "CredentialHolderAccessGranted" }, eventTypes["101"].Categories);
                Assert.Equal(new[] { "CredentialHolderAccessDenied" }, eventTypes["102"].Categories);
                // The name keeps its trailing space. EventTests shows it followed by the holder's
                // name, giving "Access granted to Meier, Anna ".
                Assert.Equal("Access granted to ", eventTypes["100"].Name);
                // Types 8, 200 and 40 must be the only ones in the Alarm category, and they must
                // come in this order.
                Assert.Equal(new[] { "8", "200", "40" }, eventTypes.Values.Where(e => e.Categories.Contains("Alarm")).Select(e => e.Id));
                Assert.Contains(elements, e => e is ACCommandType && e.Id == "GrantAccess");

                // Assert.Single returns the one ACServer element, which must be the very instance
                // the configuration exposes as its server.
                Assert.Same(configuration.ACServer, Assert.Single(elements.OfType<ACServer>()));
                var units = elements.OfType<ACUnit>().ToList();
                // Units with an empty ParentUnitId are the top of the unit tree, the door
                // controllers. There is one per entrance, named after it with " (Peripheral)"
                // added.
                var controllers = units.Where(e => e.ParentUnitId == "").ToList();
                Assert.Equal(new[] { "Main entrance (Peripheral)", "Garage (Peripheral)" }, controllers.Select(e => e.Name));
                Assert.All(controllers, e => Assert.Equal("DoorController", e.InstanceTypeId));
                Assert.Equal("1", controllers[0].Properties.Single(e => e.Key == "Lac No").Value);
                // Doors are the children of those controllers and readers are the children of
                // doors. The Main entrance door has an entry and an exit reader; the Garage door
                // has only an entry reader.
                var doors = units.Where(e => controllers.Any(c => c.Id == e.ParentUnitId)).ToList();
                Assert.Equal(new[] { "DOOR000100010001", "DOOR000100020001" }, doors.Select(e => e.Id));
                var readers = units.Where(e => doors.Any(d => d.Id == e.ParentUnitId)).ToList();
                Assert.Equal(new[] { "Entry Reader 1", "Exit Reader 1", "Entry Reader 1" }, readers.Select(e => e.Name));
                // Neither a Garage exit reader nor a controller ENTR____00000003 is built from
                // what APE reports.
                Assert.DoesNotContain(units, e => e.Id == "RDR_000100020002" || e.Id == "ENTR____00000003");
            }
        }

        [Fact]
        public void FetchGivesAnErrorAndNoConfigurationWhenApeIsUnreachableOrTheFetchIsCanceled()
        {
            using (var site = new Site(null, startApe: false))
            {
                var unreachable = site.Fetch().Last();
                Assert.Null(unreachable.Configuration);
                Assert.Equal("configuration failed due to unknown error.", unreachable.ErrorMessage);
            }

            using (var site = new Site(null))
            {
                // The action handed to Fetch waits until a first step is recorded before
                // canceling, so the cancel arrives while the fetch is under way. The fetch then
                // ends with the termination message instead of a configuration.
                var canceled = site.Fetch(() =>
                {
                    site.WaitFor(() => site.FetchSteps.Any());
                    site.System.ConfigurationManager.CancelFetchConfiguration();
                }).Last();
                Assert.Null(canceled.Configuration);
                Assert.Equal("Configuration was terminated.", canceled.ErrorMessage);
            }
        }

        [Fact]
        public void ApplyBuildsTheItemsWhoseStatesAreReportedAndReconnectsWhenConnected()
        {
            using (var site = new Site(null))
            {
                // Site.Configuration is applied while the plugin is not connected, so the first
                // states checked below are those of a disconnected system.
                ACConfiguration configuration = Site.Configuration;
                site.System.ConfigurationManager.ApplyConfiguration(configuration);
                var ids = configuration.ACElements.Where(e => e is ACServer || e is ACUnit).Select(e => e.Id).ToList();

                // One of the ids asked for is not in the configuration. The comparison below shows
                // that states come back only for known ids, in the order they were asked.
                var states = site.System.StateManager.GetStates(ids.Concat(new[] { "UNKNOWN" })).ToList();

                // the door of the entrance without a LAC comes without its controller, and is skipped like UNKNOWN
                Assert.Equal(ids.Where(e => e != "DOOR000000030001"), states.Select(e => e.SourceId));
                // Each reported item must carry exactly one state type id, or Single throws.
                var byId = states.ToDictionary(e => e.SourceId, e => e.StateTypeIds.Single());
                // Before connecting, the server is ServerConnectionFailed, controllers are
                // DoorControllerConnectionFailed, doors are DoorUnknown and readers are
                // ReaderOffline.
                Assert.Equal("ServerConnectionFailed", byId[site.ServerId]);
                Assert.Equal("DoorControllerConnectionFailed", byId["ENTR____00010001"]);
                Assert.Equal("DoorUnknown", byId["DOOR000100010001"]);
                Assert.Equal("ReaderOffline", byId["RDR_000100010002"]);

                // Connect completes later, so the test waits until a server state has been
                // reported before applying again.
                site.System.ConnectionManager.Connect();
                site.WaitFor(() => site.LastStates().ContainsKey(site.ServerId));
                site.System.ConfigurationManager.ApplyConfiguration(configuration);

                // Applying while connected makes the plugin unregister and start event
                // notification anew, so the log must reach two StartEventNotification lines.
                site.WaitFor(() => site.ApeLog.ToString().Split('\n').Count(e => e.Contains("StartEventNotification")) == 2);
                Assert.Contains("UnregisterMilestoneClient(127.0.0.1)", site.ApeLog.ToString());
            }
        }
    }
}
