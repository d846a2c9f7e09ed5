using System.Linq;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using VideoOS.Platform.AccessControl.Plugin;
using Xunit;

namespace PelroVia.MilestoneAPE.Plugin.Tests
{
    // Plugin registration and the connection settings, as XProtect calls them.
    public class PluginDefinitionTests
    {
        /// <summary>
        /// Single throws unless the definition lists exactly one plugin, so any test using this
        /// helper also fails on a wrong plugin count.
        /// </summary>
        private static ACPlugin InitPlugin()
        {
            var definition = new IxdalinAPEPluginDefinition();
            definition.Init();
            ACPlugin plugin = definition.ACPlugins.Single();
            plugin.Init();
            return plugin;
        }

        [Fact]
        public void InitListsOneIxdalinPluginNamedFromTheResources()
        {
            var definition = new IxdalinAPEPluginDefinition();
            definition.Init();

            // Assert.Single both checks the count and returns the element, so the later type and
            // name checks apply to that one plugin.
            ACPlugin plugin = Assert.Single(definition.ACPlugins);
            Assert.IsType<IxdalinAPEPlugin>(plugin);
            Assert.Equal("SAMPLE", definition.Name);
            Assert.Equal("SAMPLE", plugin.Name);
        }

        [Fact]
        public void DefaultsPassAndEachWrongValueIsRefusedWithItsField()
        {
            ACPlugin plugin = InitPlugin();
            var defaults = plugin.GetPropertyDefinitions().ToDictionary(e => e.Key, e => e.DefaultValue);
            // This compares the key sequence against a fixed array, so it checks the six names in
            // this order.
            Assert.Equal(new[] { "ServerAddress", "ServerPort", "RemoteUser", "RemotePassword", "PluginAddress", "PluginPort" }, defaults.Keys);
            Assert.Equal("808", defaults["ServerPort"]);
            Assert.Equal("809", defaults["PluginPort"]);
            Assert.False(string.IsNullOrEmpty(defaults["ServerAddress"]));
            // All defaults are validated together as one set; the next line validates a single
            // property on its own, which shows that validation does not require every key to be
            // present.
            Assert.True(plugin.ValidateProperties(defaults.Select(e => new ACProperty(e.Key, e.Value))).IsValid);
            Assert.True(plugin.ValidateProperties(new[] { new ACProperty("RemoteUser", @"DOMAIN\user") }).IsValid);

            // Each case is validated alone. 0 and 65536 are both refused while 808, 809 and 8808
            // are accepted, so both ends of the port range are covered.
            var wrong = new[]
            {
                new { Key = "ServerAddress", Value = "", Message = "Value can't be empty." },
                new { Key = "PluginAddress", Value = "", Message = "Value can't be empty." },
                new { Key = "ServerPort", Value = "80a", Message = "Value must be a number." },
                new { Key = "PluginPort", Value = "0", Message = "Value is out of range." },
                new { Key = "ServerPort", Value = "65536", Message = "Value is out of range." },
                new { Key = "RemoteUser", Value = @"DOMAIN\", Message = "Username can't be the Administrator." },
            };
            foreach (var entry in wrong)
            {
                ACPropertyValidationResult result = plugin.ValidateProperties(new[] { new ACProperty(entry.Key, entry.Value) });
                // The failure text names the key and value, so a failing case can be identified
                // inside the loop.
                Assert.False(result.IsValid, entry.Key + "=" + entry.Value);
                Assert.Equal(entry.Key, result.Key);
                Assert.Equal(entry.Message, result.ErrorMessage);
            }
        }

        [Fact]
        public void SetPropertiesSplitsDomainAndUser()
        {
            ACSystem system = InitPlugin().GenerateAccessControlSystem();
            // The system is initialized with no stored configuration; SetProperties still has to
            // work in that state.
            system.Init(null);

            system.SetProperties(new[] { new ACProperty("RemoteUser", @"DOMAIN\user"), new ACProperty("ServerPort", "8808") });

            var configuration = ((ISystem)system).ConfigurationManager;
            Assert.Equal("DOMAIN", configuration.RemoteDomain);
            Assert.Equal("user", configuration.RemoteUserName);
            Assert.Equal(8808, configuration.ServerPort);
        }
    }
}
