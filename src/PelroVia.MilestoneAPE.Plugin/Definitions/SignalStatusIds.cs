/*
 * Status id strings for input and output signals; the separate prefixes keep input and output
 * states distinct when both sets are reported.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    internal static class InputSignalStatusId
    {
        internal const string On = "InputSignalOn";
        internal const string Off = "InputSignalOff";
        internal const string Unknown = "InputSignalUnknown";
    }

    internal static class OutputSignalStatusId
    {
        internal const string On = "OutputSignalOn";
        internal const string Off = "OutputSignalOff";
        internal const string Unknown = "OutputSignalUnknown";
    }
}
