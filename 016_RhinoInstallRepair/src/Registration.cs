/*
 * Holds the registry key paths and upgrade-code entries gathered for a bundle, and exposes them
 * together as one key sequence.
 */
using System.Collections.Generic;

namespace RhinoInstallRepair
{
    // Installer registry keys and upgrade-code values recorded for a bundle's products.
    internal sealed class Registration
    {
        public readonly List<string> Keys = new List<string>();
        public readonly List<KeyValuePair<string, string>> UpgradeValues = new List<KeyValuePair<string, string>>();

        public bool Any { get { return Keys.Count > 0 || UpgradeValues.Count > 0; } }

        /// <summary>
        /// Yields lazily, the plain key paths first and then each upgrade value's key, so the same
        /// path can appear twice.
        /// </summary>
        public IEnumerable<string> AllKeys
        {
            get
            {
                foreach (string k in Keys) yield return k;
                foreach (var v in UpgradeValues) yield return v.Key;
            }
        }
    }
}
