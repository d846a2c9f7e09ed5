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
                    return new ACState(Id, new[] { "DoorControllerConnected" }, ACBuiltInIconKeys.ControllerConnected);
                }
                else
                {
                    return new ACState(Id, new[] { "DoorControllerConnectionFailed" }, ACBuiltInIconKeys.ControllerDisconnected);
                }
            }
        }

        public ControllerItem(string id, string name, int lacNo, ServerItem parent) : base(id, name, parent)
        {
            Connected = false;
            LacNo = lacNo;
        }
    }
}
