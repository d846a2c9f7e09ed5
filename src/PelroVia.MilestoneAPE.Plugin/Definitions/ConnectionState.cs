/*
 * Three connection states, with NotConnected as the enum's default value zero.
 */
using PelroVia.MilestoneAPE.Client;

namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    public enum ConnectionState {
        NotConnected,
        Connecting,
        Connected
    }
}
