/*
 * Shared empty ACProperty sequence for states that carry no extra properties.
 */
using System.Collections.Generic;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    static class ACProperties
    {
        public static IEnumerable<ACProperty> Empty = new ACProperty[] { };
    }
}
