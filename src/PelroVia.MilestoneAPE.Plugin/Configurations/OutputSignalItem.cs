/*
 * Represents an output signal under a controller; it mirrors the input signal item but reports
 * output-signal state ids, so the two kinds of signal stay distinguishable.
 */
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Properties;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Configurations
{
    public class OutputSignalItem : SignalItem
    {
        public OutputSignalItem(string id, string name, int lacNo, int boardNo, int signalNo,
            ControllerItem parent) : base(id, name, lacNo, boardNo, signalNo, parent)
        {
        }

        public override ACState Status
        {
            get
            {
                // Checked before IsOn.Value, which would throw on null; unknown, off and on pick
                // the unknown, disconnected and connected controller icons.
                if (!IsOn.HasValue)
                {
                    return new ACState(Id, new[] { OutputSignalStatusId.Unknown }, ACBuiltInIconKeys.ControllerUnknown);
                }

                if (!IsOn.Value)
                {
                    return new ACState(Id, new[] { OutputSignalStatusId.Off }, ACBuiltInIconKeys.ControllerDisconnected);
                }

                return new ACState(Id, new[] { OutputSignalStatusId.On }, ACBuiltInIconKeys.ControllerConnected);
            }
        }
    }
}
