using System.Collections.Generic;

namespace PelroVia.MilestoneAPE.Plugin {

    internal class ContantDictionaries {
        internal static Dictionary<string, int> DelaySeconds = new Dictionary<string, int> { };
        internal static Dictionary<string, int> LowerThenSeconds = new Dictionary<string, int> {
        };
        internal static Dictionary<string, int> AperolTimes = new Dictionary<string, int> {
        };
        internal static Dictionary<string, int> ReaderInputTypeNo = new Dictionary<string, int> {
        };

    }
}
