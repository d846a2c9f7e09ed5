/*
 * Shared empty string sequence for places that need no event type ids.
 */
using System.Collections.Generic;

namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    static class EventTypeIds
    {
        public static IEnumerable<string> Empty = new string[] { };
    }
}
