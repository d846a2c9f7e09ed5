/*
 * Models an access-control controller as a configuration node under a server, holding its
 * connection flag and number and turning that flag into one of two controller states with matching
 * icons.
 */
using PelroVia.MilestoneAPE.Plugin.Definitions;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Configurations
{
    public class ControllerItem : ConfigurationItem<ServerItem, ConfigurationItem>
    {
        public bool Connected { get; set; }
        public int LacNo { get; set; }

        public override ACState Status
        {
            get
            {
                if (Connected)
                {
                    return new ACState(Id, new[] { DoorControllerStatusId.Connected }, ACBuiltInIconKeys.ControllerConnected);
                }
                else
                {
                    return new ACState(Id, new[] { DoorControllerStatusId.ConnectionFailed }, ACBuiltInIconKeys.ControllerDisconnected);
                }
            }
        }

        public ControllerItem(string id, string name, int lacNo, ServerItem parent) : base(id, name, parent)
        {
            // Starts disconnected, so Status reports ConnectionFailed until other code sets
            // Connected to true.
            Connected = false;
            LacNo = lacNo;
        }
    }
}
