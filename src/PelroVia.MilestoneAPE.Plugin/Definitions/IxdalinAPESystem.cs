namespace PelroVia.MilestoneAPE.Plugin.Definitions
{
    using System.Collections.Generic;
    using PelroVia.MilestoneAPE.Plugin.Managers;
    using VideoOS.Platform.AccessControl.Plugin;

    public class IxdalinAPESystem : ACSystem, ISystem
    {
        /// <summary>
        /// Only ever cleared in this code, so ExternalCommands yields an empty sequence.
        /// </summary>
        private readonly List<ACExternalCommand> m_ExternalCommands = new List<ACExternalCommand>();

        /// <summary>
        /// Assigned in Init, so each getter below returns null before that.
        /// </summary>
        private IxdalinAPEConnectionManager m_ConnectionManager;
        private IxdalinAPEConfigurationManager m_ConfigurationManager;
        private IxdalinAPECredentialHolderManager m_CredentialHolderManager;
        private IxdalinAPECommandManager m_CommandManager;
        private IxdalinAPEStateManager m_StateManager;
        private IxdalinAPEEventManager m_EventManager;

        public override ACConnectionManager ConnectionManager
        {
            get { return m_ConnectionManager; }
        }

        public override ACConfigurationManager ConfigurationManager
        {
            get { return m_ConfigurationManager; }
        }

        public override ACCredentialHolderManager CredentialHolderManager
        {
            get { return m_CredentialHolderManager; }
        }

        public override ACCommandManager CommandManager
        {
            get { return m_CommandManager; }
        }

        public override ACStateManager StateManager
        {
            get { return m_StateManager; }
        }

        public override ACEventManager EventManager
        {
            get { return m_EventManager; }
        }

        public override IEnumerable<ACExternalCommand> ExternalCommands
        {
            get { return m_ExternalCommands; }
        }

        /// <summary>
        /// Explicit ISystem members return the same instances as the overrides above, but typed as
        /// the concrete managers.
        /// </summary>
        IxdalinAPEConnectionManager ISystem.ConnectionManager
        {
            get { return m_ConnectionManager; }
        }

        IxdalinAPEConfigurationManager ISystem.ConfigurationManager
        {
            get { return m_ConfigurationManager; }
        }

        IxdalinAPECredentialHolderManager ISystem.CredentialHolderManager
        {
            get { return m_CredentialHolderManager; }
        }

        IxdalinAPECommandManager ISystem.CommandManager
        {
            get { return m_CommandManager; }
        }

        IxdalinAPEStateManager ISystem.StateManager
        {
            get { return m_StateManager; }
        }

        IxdalinAPEEventManager ISystem.EventManager
        {
            get { return m_EventManager; }
        }

        public override void Init(ACConfiguration configuration)
        {
            // The configuration manager is the only one handed the host configuration, while the
            // others receive just this system.
            m_ConnectionManager = new IxdalinAPEConnectionManager(this);
            m_ConfigurationManager = new IxdalinAPEConfigurationManager(this, configuration);
            m_CredentialHolderManager = new IxdalinAPECredentialHolderManager(this);
            m_CommandManager = new IxdalinAPECommandManager(this);
            m_StateManager = new IxdalinAPEStateManager(this);
            m_EventManager = new IxdalinAPEEventManager(this);
        }

        public override void Close()
        {
            // Only the configuration manager is released here, and the other managers are left as
            // they are.
            m_ConfigurationManager.UnloadConfiguration();
        }

        public override void SetProperties(IEnumerable<ACProperty> properties)
        {
            // Keys not listed in the switch are ignored, and a key that appears twice ends with
            // its last value.
            foreach (ACProperty property in properties)
            {
                switch (property.Key)
                {
                    case PropertyKeys.ServerAddress:
                        m_ConfigurationManager.ServerAddress = property.Value;
                        break;
                    case PropertyKeys.ServerPort:
                        int serverPort;
                        // The TryParse result is ignored, so text that does not parse, such as
                        // "abc", leaves the port at 0.
                        int.TryParse(property.Value, out serverPort);
                        m_ConfigurationManager.ServerPort = serverPort;
                        break;
                    case PropertyKeys.PluginAddress:
                        m_ConfigurationManager.PluginAddress = property.Value;
                        break;
                    case PropertyKeys.PluginPort:
                        int pluginPort;
                        int.TryParse(property.Value, out pluginPort);
                        m_ConfigurationManager.PluginPort = pluginPort;
                        break;
                    case PropertyKeys.RemoteUser:
                        string remoteUser;
                        string remoteDomain;
                        // Splits at the first backslash, so "CORP\jdoe" stores user "jdoe" and
                        // domain "CORP", while plain "jdoe" stores a null domain.
                        GetUserAndDomain(property.Value, out remoteUser, out remoteDomain);
                        m_ConfigurationManager.RemoteUserName = remoteUser;
                        m_ConfigurationManager.RemoteDomain = remoteDomain;
                        break;
                    case PropertyKeys.RemotePassword:
                        m_ConfigurationManager.RemotePassword = property.Value;
                        break;
                    case PropertyKeys.LocalUser:
                        string localUser;
                        string localDomain;
                        GetUserAndDomain(property.Value, out localUser, out localDomain);
                        m_ConfigurationManager.LocalUserName = localUser;
                        m_ConfigurationManager.LocalDomain = localDomain;
                        break;
                    case PropertyKeys.LocalPassword:
                        m_ConfigurationManager.LocalPassword = property.Value;
                        break;
                }
            }

            // Runs after every call, even one with no properties, so external commands never
            // survive a settings update.
            m_ExternalCommands.Clear();
        }

        /// <summary>
        /// Either output can be null: no backslash gives a null domain, and a trailing backslash,
        /// as in "CORP\", gives a null user. Because the split is at the first backslash, "A\B\C"
        /// yields domain "A" and user "B\C".
        /// </summary>
        private static void GetUserAndDomain(string entry, out string username, out string domain)
        {
            username = null;
            domain = null;
            int i = entry.IndexOf('\\');

            if (i != -1)
            {
                domain = entry.Substring(0, i);
                if (i != entry.Length - 1)
                {
                    username = entry.Substring(i + 1);
                }
            }
            else
            {
                username = entry;
            }
        }
    }
}
