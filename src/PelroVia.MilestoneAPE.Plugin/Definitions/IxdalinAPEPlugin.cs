/*
 * Defines the access-control plugin's entry point. It reports a fixed identity and version,
 * declares six editable connection settings with defaults, checks entered values, and creates the
 * system object that later receives those values. Init fills the definition list that
 * GetPropertyDefinitions exposes and that ValidateProperties looks keys up in, so before Init
 * every incoming property is skipped as unknown. Icons and categories are only ever cleared here,
 * so their getters yield empty views, and Close empties all three lists.
 */
namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Linq;
    using PelroVia.Common;
    using PelroVia.MilestoneAPE.Client.WCF;
    using PelroVia.MilestoneAPE.Plugin.Properties;
    using VideoOS.Platform.AccessControl.Plugin;

    public class IxdalinAPEPlugin : ACPlugin
    {
        /// <summary>
        /// Not readonly because Init replaces it with a fresh list, so a read-only view taken
        /// before Init keeps wrapping the earlier empty list.
        /// </summary>
        private List<ACPropertyDefinition> m_PropertyDefinitions = new List<ACPropertyDefinition>();
        private readonly List<ACCategoryInfo> m_Categories = new List<ACCategoryInfo>();
        private readonly List<ACIconInfo> m_Icons = new List<ACIconInfo>();

        public override Guid Id
        {
            // A new Guid is built on each read, but from a constant string, so every call returns
            // the same identifier.
            get { return new Guid("355d9145-75fd-4d22-b6f6-a3c79388f2a0"); }
        }

        public override string Name
        {
            get { return Resources.AssemblyShortName; }
        }

        public override Version Version
        {
            // The Version constructor parses the product version text, so a value not in dotted
            // numeric form, such as one with a suffix, throws when this is read.
            get { return new Version(ProductInformation.ProductVersion); }
        }

        public override string VersionText
        {
            get { return ProductInformation.ProductVersion; }
        }

        public override Image Icon
        {
            get { return null; }
        }

        public override void Init()
        {
            // Falls back to "localhost" when no host IP is found, and the result seeds the default
            // for both the server and the plugin address.
            string hostip = MilestoneServiceClient.GetHostIp() ?? "localhost";

            // Server address, port, user and password pass 0 as the fourth argument, while plugin
            // address and port pass 1. Ports default to 808 and 809, and user and password start
            // empty.
            m_PropertyDefinitions = new List<ACPropertyDefinition>
            {
                new ACPropertyDefinition(
                    PropertyKeys.ServerAddress,
                    Resources.PropertyServerAddress,
                    hostip,
                    0,
                    false,
                    Resources.PropertyServerAddressToolTip,
                    "StringType",
                    new List<ACProperty>()),
                new ACPropertyDefinition(
                    PropertyKeys.ServerPort,
                    Resources.PropertyServerPort,
                    "808",
                    0,
                    false,
                    Resources.PropertyPortToolTip,
                    "IntType",
                    new List<ACProperty>()),
                new ACPropertyDefinition(
                    PropertyKeys.RemoteUser,
                    Resources.PropertyRemoteUserName,
                    string.Empty,
                    0,
                    false,
                    Resources.PropertyRemoteUserNameToolTip,
                    "StringType",
                    new List<ACProperty>()),
                new ACPropertyDefinition(
                    PropertyKeys.RemotePassword,
                    Resources.PropertyRemotePassword,
                    string.Empty,
                    0,
                    false,
                    Resources.PropertyRemotePasswordToolTip,
                    "PasswordStringType",
                    new List<ACProperty>()),
                new ACPropertyDefinition(
                    PropertyKeys.PluginAddress,
                    Resources.PropertyPluginAddress,
                    hostip,
                    1,
                    false,
                    Resources.PropertyPluginAddressToolTip,
                    "StringType",
                    new List<ACProperty>()),
                new ACPropertyDefinition(
                    PropertyKeys.PluginPort,
                    Resources.PropertyPluginPort,
                    "809",
                    1,
                    false,
                    string.Format(Resources.PropertyPluginPortToolTip, "809"),
                    "IntType",
                    new List<ACProperty>())
            };
        }

        /// <summary>
        /// Clears in place rather than reassigning, so read-only views already handed out by the
        /// getters also become empty.
        /// </summary>
        public override void Close()
        {
            m_PropertyDefinitions.Clear();
            m_Categories.Clear();
            m_Icons.Clear();
        }

        /// <summary>
        /// ReadOnlyCollection wraps the list without copying, so callers see later changes but
        /// cannot modify it.
        /// </summary>
        public override IEnumerable<ACIconInfo> GetIcons()
        {
            return new ReadOnlyCollection<ACIconInfo>(m_Icons);
        }

        public override IEnumerable<ACCategoryInfo> GetCategories()
        {
            return new ReadOnlyCollection<ACCategoryInfo>(m_Categories);
        }

        public override IEnumerable<ACPropertyDefinition> GetPropertyDefinitions()
        {
            return new ReadOnlyCollection<ACPropertyDefinition>(m_PropertyDefinitions);
        }

        public override ACPropertyValidationResult ValidateProperties(IEnumerable<ACProperty> properties)
        {
            // Checks each property in turn and returns on the first failure, so at most one error
            // is reported. An empty sequence or all-passing values yield the default result.
            foreach (ACProperty property in properties)
            {
                var definition = m_PropertyDefinitions.FirstOrDefault(e => e.Key.Equals(property.Key));

                // Keys with no matching definition are skipped without error.
                if (definition == null)
                {
                    continue;
                }

                switch (property.Key)
                {
                    case PropertyKeys.RemoteUser:
                    case PropertyKeys.LocalUser:
                        // Rejects a name whose first backslash is its last character, so a domain
                        // with no user such as "CORP\" fails, while "CORP\jdoe" and "jdoe" pass.
                        if(property.Value.IndexOf('\\') != -1 && property.Value.IndexOf('\\') == property.Value.Length-1)
                        {
                            string message = string.Format(Resources.ErrorInvalidUsername, property.Value);
                            return new ACPropertyValidationResult(property.Key, message);
                        }
                        break;
                    case PropertyKeys.ServerAddress:
                    case PropertyKeys.PluginAddress:
                        // Null and empty are rejected, but whitespace-only text passes this check.
                        if (string.IsNullOrEmpty(property.Value))
                        {
                            string message = string.Format(Resources.ErrorInputEmpty, definition.DisplayName);
                            return new ACPropertyValidationResult(property.Key, message);
                        }
                        break;
                    case PropertyKeys.ServerPort:
                    case PropertyKeys.PluginPort:
                        int testPort;
                        // Non-numeric text such as "80a" fails here. "70000" parses but fails the
                        // range check below, and "0" fails it too, since valid ports are 1 to
                        // 65535.
                        if (!int.TryParse(property.Value, out testPort))
                        {
                            string message = string.Format(Resources.ErrorInputNaN, definition.DisplayName);
                            return new ACPropertyValidationResult(property.Key, message);
                        }

                        if (testPort < 1 || testPort > 65535)
                        {
                            string message = string.Format(Resources.ErrorInputOutOfRange, definition.DisplayName);
                            return new ACPropertyValidationResult(property.Key, message);
                        }
                        break;
                }
            }

            return new ACPropertyValidationResult();
        }

        /// <summary>
        /// Each call returns a new system object, and its managers are built only when its Init is
        /// called.
        /// </summary>
        public override ACSystem GenerateAccessControlSystem()
        {
            return new IxdalinAPESystem();
        }
    }
}
