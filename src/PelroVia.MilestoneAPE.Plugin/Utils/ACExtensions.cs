/*
 * Adds lookups of a unit's named properties by exact key, returning the first match as a string or
 * as a parsed integer in the TryGet style.
 */
using System.Linq;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Utils
{
    public static class ACExtensions
    {
        public static bool TryGetValue(this ACUnit unit, string key, out string value)
        {
            var property = unit.Properties.FirstOrDefault(e => e.Key == key);
            if (property == null)
            {
                value = null;
                return false;
            }

            value = property.Value;
            return true;
        }

        public static bool TryGetValue(this ACUnit unit, string key, out int value)
        {
            var property = unit.Properties.FirstOrDefault(e => e.Key == key);
            // A missing key and a value that fails to parse, such as "abc", both return false with
            // value set to zero.
            if (property != null && int.TryParse(property.Value, out value))
            {
                return true;
            }

            value = default(int);
            return false;
        }
    }
}
