/*
 * Represents an input signal under a controller and turns its three-way IsOn value into an
 * input-signal state with a matching built-in icon.
 */
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Properties;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Configurations
{
    public class InputSignalItem : SignalItem
    {
        public InputSignalItem(string id, string name, int lacNo, int boardNo, int signalNo, ControllerItem parent) : base(id, name, lacNo, boardNo, signalNo, parent)
        {
        }

        public override ACState Status
        {
            get
            {
                // A null IsOn means no state is known, so it reports Unknown rather than Off;
                // false then maps to Off and true to On.
                if (!IsOn.HasValue)
                {
                    return new ACState(Id, new[] { InputSignalStatusId.Unknown }, ACBuiltInIconKeys.ControllerUnknown);
                }

                if (!IsOn.Value)
                {
                    return new ACState(Id, new[] { InputSignalStatusId.Off }, ACBuiltInIconKeys.ControllerDisconnected);
                }

                return new ACState(Id, new[] { InputSignalStatusId.On }, ACBuiltInIconKeys.ControllerConnected);
            }
        }
    }
}
