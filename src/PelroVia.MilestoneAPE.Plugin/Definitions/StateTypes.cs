/*
 * Shared empty string sequence for places that need no state type ids.
 */
using System.Collections.Generic;

namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    static class StateTypeIds
    {
        public static IEnumerable<string> Empty = new string[] { };
    }
}
