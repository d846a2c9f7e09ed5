using System.Linq;
using PelroVia.MilestoneAPE.Client.Contracts.Data;
using VideoOS.Platform.AccessControl.Plugin;
using Xunit;

namespace PelroVia.MilestoneAPE.Plugin.Tests
{
    // Door commands and video verification, between the connected plugin and the APE stand-in.
    public class CommandTests
    {
        [Fact]
        public void DoorCommandsGoToApeWhoseRefusalComesBackAndOtherIdsAreUnsupported()
        {
            using (var site = Site.Connected())
            {
                ACCommandResult opened = site.System.CommandManager.ExecuteCommand("DOOR000100010001", "OpenOnce");
                Assert.True(opened.Success);
                Assert.Contains("SendCommand(OpenOnce, DOOR000100010001)", site.ApeLog.ToString());

                ACCommandResult refused = site.System.CommandManager.ExecuteCommand("DOOR000900010001", "Lock");
                Assert.False(refused.Success);
                Assert.Equal("Unknown door DOOR000900010001", refused.ErrorMessage);

                ACCommandResult unsupported = site.System.CommandManager.ExecuteCommand("DOOR000100010001", "Fly");
                Assert.False(unsupported.Success);
                Assert.Equal("Unsupported operation, try again later!", unsupported.ErrorMessage);
            }
        }

        [Fact]
        public void VideoVerificationRequestsAreAnsweredAtTheirDoorUntilAnsweredOrCanceled()
        {
            using (var site = Site.Connected())
            {
                // The returned client id is the one the answer must carry later. Person 2 leaves
                // by the Main entrance, with a timeout of 60000 ms.
                int exit = site.Ape.PushVideoVerificationRequest(2, ViVAccessDirection.Exit, 60000, "Main entrance");

                // Single shows that the request is the only event since the site connected. For
                // the Exit direction the request is raised at the door's second reader,
                // RDR_000100010002, with person 2 as holder and the direction as its only
                // property.
                ACEvent request = site.Events.Single();
                Assert.Equal("VideoVerificationRequest", request.EventTypeId);
                Assert.Equal("RDR_000100010002", request.SourceId);
                Assert.Equal(new[] { "2" }, request.CredentialHolderIds);
                Assert.Equal("Exit direction", request.Properties.Single().Value);

                // The answer is given on the door, not on the reader that raised the request. It
                // reaches APE with the client id and "granted".
                Assert.True(site.System.CommandManager.ExecuteCommand("DOOR000100010001", "GrantAccess").Success);
                Assert.Contains($"AnswerVideoVerificationRequest({exit}, granted)", site.ApeLog.ToString());

                // Answering removed the pending request, so a second answer at the same door
                // fails.
                ACCommandResult answered = site.System.CommandManager.ExecuteCommand("DOOR000100010001", "DenyAccess");
                Assert.False(answered.Success);
                Assert.Equal("there is no active viv request for this access point", answered.ErrorMessage);

                // With Enter at the Garage, the request comes from that door's first reader,
                // RDR_000100020001. So the direction picks the reader and the entrance name picks
                // the door.
                int enter = site.Ape.PushVideoVerificationRequest(3, ViVAccessDirection.Enter, 60000, "Garage");
                Assert.Equal("RDR_000100020001", site.Events.Last().SourceId);
                // A cancel from APE drops the pending request. The DoesNotContain check then shows
                // that the later DenyAccess sent no answer for this client id.
                site.Ape.PushVideoVerificationCancel(enter);

                ACCommandResult canceled = site.System.CommandManager.ExecuteCommand("DOOR000100020001", "DenyAccess");
                Assert.False(canceled.Success);
                Assert.Equal("there is no active viv request for this access point", canceled.ErrorMessage);
                Assert.DoesNotContain("AnswerVideoVerificationRequest(" + enter, site.ApeLog.ToString());
            }
        }
    }
}
