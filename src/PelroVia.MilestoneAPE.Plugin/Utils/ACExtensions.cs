using System.Linq;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Utils
{
    public static class ACExtensions
    {
        public static bool TryGetValue(this ACUnit unit, string key, out string value)
        {
            var propertry = unit.Properties.FirstOrDefault(e => e.Key == key);
            if (propertry == null)
            {
                value = null;
                return false;
            }

            value = propertry.Value;
            return true;
        }

        public static bool TryGetValue(this ACUnit unit, string key, out int value)
        {
            var propertry = unit.Properties.FirstOrDefault(e => e.Key == key);
            if (propertry != null && int.TryParse(propertry.Value, out value))
            {
                return true;
            }

            value = default(int);
            return false;
        }
    }
}
