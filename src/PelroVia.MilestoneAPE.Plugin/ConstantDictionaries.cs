/*
 * Four shared static tables that map string keys to integer values; the fields are mutable and not
 * readonly, so any plugin code can add entries or swap a table.
 */
using System.Collections.Generic;

namespace PelroVia.MilestoneAPE.Plugin {

    internal class ConstantDictionaries {
        internal static Dictionary<string, int> DelaySeconds = new Dictionary<string, int> { };
        internal static Dictionary<string, int> LowerThanSeconds = new Dictionary<string, int> {
        };
        internal static Dictionary<string, int> AperolTimes = new Dictionary<string, int> {
        };
        internal static Dictionary<string, int> ReaderInputTypeNo = new Dictionary<string, int> {
        };

    }
}
