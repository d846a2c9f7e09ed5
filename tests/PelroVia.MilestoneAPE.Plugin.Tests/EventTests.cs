using System.Linq;
using VideoOS.Platform.AccessControl.Plugin;
using Xunit;

namespace PelroVia.MilestoneAPE.Plugin.Tests
{
    // Events and status telegrams, pushed by the APE stand-in to the connected plugin.
    public class EventTests
    {
        [Fact]
        public void EventMessagesBecomeEventsAndChangeControllerAndDoorStates()
        {
            using (var site = Site.Connected())
            {
                // LAC 1, gid 1, did 1, door 0 with message 100 for person 1 comes from reader
                // RDR_000100010001. The message is the type name "Access granted to" followed by
                // the holder's name and a space.
                site.Ape.PushEvent(1, 1, 1, 0, 100, 1);

                ACEvent granted = site.Events.Single();
                Assert.Equal("100", granted.EventTypeId);
                Assert.Equal("RDR_000100010001", granted.SourceId);
                Assert.Equal("Access granted to Meier, Anna ", granted.Message);
                Assert.Equal(new[] { "1" }, granted.CredentialHolderIds);
                Assert.Equal("1", granted.Properties.Single(e => e.Key == "Lac No").Value);
                // This event from LAC 1 also marks the controller ENTR____00010001 connected.
                Assert.Equal("DoorControllerConnected", site.LastStates()["ENTR____00010001"]);

                // With did 0 and door 1, the source is the door itself, and without a person the
                // event names no holder. Message 62 opens the door and brings its exit reader
                // online.
                site.Ape.PushEvent(1, 1, 0, 1, 62);
                Assert.Equal("DOOR000100010001", site.Events.Last().SourceId);
                Assert.Empty(site.Events.Last().CredentialHolderIds);
                Assert.Equal("DoorOpen", site.LastStates()["DOOR000100010001"]);
                Assert.Equal("ReaderOnline", site.LastStates()["RDR_000100010002"]);

                // Clear empties what was recorded, so the next checks see only message 8. With
                // gid, did and door all 0, the message's source is the server. It fails both
                // controllers of LAC 1, makes the door unknown and takes the reader offline.
                site.Clear();
                site.Ape.PushEvent(1, 0, 0, 0, 8);
                Assert.Equal(site.ServerId, site.Events.Single().SourceId);
                var states = site.LastStates();
                Assert.Equal("DoorControllerConnectionFailed", states["ENTR____00010001"]);
                Assert.Equal("DoorControllerConnectionFailed", states["ENTR____00010002"]);
                Assert.Equal("DoorUnknown", states["DOOR000100010001"]);
                Assert.Equal("ReaderOffline", states["RDR_000100010001"]);

                // Message 9 brings the controllers of LAC 1 back to connected.
                site.Ape.PushEvent(1, 0, 0, 0, 9);
                Assert.Equal("DoorControllerConnected", site.LastStates()["ENTR____00010002"]);
            }
        }

        [Fact]
        public void StatusTelegramsSetTheLacsControllersAndTheDoorsOfEachRcp()
        {
            using (var site = Site.Connected())
            {
                // Flag U marks the controllers of LAC 1 connected.
                site.Ape.PushLacStatus(1, 'U');
                Assert.Equal("DoorControllerConnected", site.LastStates()["ENTR____00010002"]);

                // The code string gives one character per RCP in order. Z for the first door sets
                // DoorClosed, and S for the second sets DoorPermanentLocked, while that door's
                // reader comes online.
                site.Ape.PushEntranceStatus(1, "ZS");
                var states = site.LastStates();
                Assert.Equal("DoorClosed", states["DOOR000100010001"]);
                Assert.Equal("DoorPermanentLocked", states["DOOR000100020001"]);
                Assert.Equal("ReaderOnline", states["RDR_000100020001"]);

                // Flag D fails both controllers and resets the doors to unknown. None of these
                // telegrams raised an event.
                site.Ape.PushLacStatus(1, 'D');
                states = site.LastStates();
                Assert.Equal("DoorControllerConnectionFailed", states["ENTR____00010001"]);
                Assert.Equal("DoorControllerConnectionFailed", states["ENTR____00010002"]);
                Assert.Equal("DoorUnknown", states["DOOR000100020001"]);
                Assert.Empty(site.Events);
            }
        }
    }
}
