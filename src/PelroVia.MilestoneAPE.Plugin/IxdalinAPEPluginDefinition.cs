/*
 * Registers the access control plugin with the VideoOS platform. The definition reports a fixed
 * plugin Id, a name, a manufacturer and a version. It exposes a plugin list that Init fills with
 * one IxdalinAPEPlugin and Close empties.
 */
using PelroVia.Common;
using PelroVia.MilestoneAPE.Plugin.Properties;
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin
{
    public class IxdalinAPEPluginDefinition : ACPluginDefinition
    {
        private readonly List<ACPlugin> m_AccessControlPlugins = new List<ACPlugin>();

        public override Guid Id => new Guid("44edd70c-64c5-45f2-bc72-5d14d25bd747");

        public override string Name => Resources.AssemblyShortName;

        public override string Manufacturer => ProductInformation.Company;

        public override string VersionString => ProductInformation.ProductVersion;

        public override List<ACPlugin> ACPlugins => m_AccessControlPlugins;

        /// <summary>
        /// Until Init runs, ACPlugins returns an empty list. After Init it holds the single plugin
        /// instance.
        /// </summary>
        public override void Init()
        {
            m_AccessControlPlugins.Add(new Definitions.IxdalinAPEPlugin());
        }

        public override void Close()
        {
            m_AccessControlPlugins.Clear();
        }
    }
}
