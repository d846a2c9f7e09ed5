/*
 * Shared empty string sequence for places that need no category names.
 */
using System.Collections.Generic;

namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    internal static class Categories
    {
        public static IEnumerable<string> Empty = new string[] { };
    }
}
