/*
 * Shared base for input and output signals under a controller, storing the controller, board and
 * signal numbers that identify a signal and a nullable on/off state.
 */
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Plugin;
using PelroVia.MilestoneAPE.Plugin.Properties;

namespace PelroVia.MilestoneAPE.Plugin.Configurations
{
    public abstract class SignalItem : ConfigurationItem<ControllerItem, NullItem>
    {
        protected SignalItem(string id, string name, int lacNo, int boardNo, int signalNo, ControllerItem parent) : base(id, name, parent)
        {
            LacNo = lacNo;
            BoardNo = boardNo;
            SignalNo = signalNo;
        }

        public int LacNo { get; set; }
        public int BoardNo { get; set; }
        public int SignalNo { get; set; }
        /// <summary>
        /// Starts null, which both subclasses report as Unknown.
        /// </summary>
        public bool? IsOn { get; set; }
    }
}
