/*
 * Shared empty string sequence for places that need no command type ids.
 */
using System.Collections.Generic;

namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    static class CommandTypeIds
    {
        public static IEnumerable<string> Empty = new string[] { };
    }
}
