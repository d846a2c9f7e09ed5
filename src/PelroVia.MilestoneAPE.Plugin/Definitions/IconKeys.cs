/*
 * Icon key constants; Missing is the single key declared.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions {
    internal static class IconKey {
        public const string Missing = "";
    }
}
