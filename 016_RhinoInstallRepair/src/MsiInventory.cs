/*
 * Builds an inventory of Windows Installer products, uninstall entries and reboot-required markers
 * from the 64-bit view of the local machine registry. GetProducts caches one list in a static
 * field until Invalidate clears it. ReadProducts first reads per-user install records under
 * UserData, then adds products that MsiRegistration reports as advertised but have no such record.
 * It fills names and source lists from the Classes installer key, attaches upgrade codes, and
 * finally hands the list to MsiRegistration.Attribute. Each MsiProduct checks its package files
 * lazily through MsiDatabase.Validate. GUID helpers convert between braced product codes and the
 * packed, digit-reversed form used as registry key names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace RhinoInstallRepair
{
    /// <summary>
    /// One installed or advertised product; fields stay null when the registry lacks the
    /// corresponding value, and products found only through advertising have no UserSid,
    /// LocalPackage or InstallSource.
    /// </summary>
    internal sealed class MsiProduct
    {
        public string ProductCode;
        public string UserSid;
        public string DisplayName;
        public string DisplayVersion;
        public string Publisher;
        public string LocalPackage;
        public string InstallSource;
        public string PackageName;
        public string SourceDir;
        public bool   HasSourceList;
        public string UpgradeCode;      // null unless the product tagged it
        public string OwnershipEvidence;// why it counts as ours
        public bool   HasInstallProperties; // a UserData InstallProperties key existed

        public bool IsOurs         { get { return OwnershipEvidence != null; } }
        /// <summary>
        /// Broader than IsOurs: it also accepts a Publisher containing the vendor string, a
        /// DisplayName passing LooksLikeOurs, or any PackageName containing "LanguagePack".
        /// IsLanguagePack below needs an exact file name instead.
        /// </summary>
        public bool IsTelteRa       { get { return IsOurs
                                                || (Publisher ?? "").IndexOf("TelteRa", StringComparison.OrdinalIgnoreCase) >= 0
                                                || MsiRegistration.LooksLikeOurs(DisplayName)
                                                || (PackageName ?? "").IndexOf("LanguagePack", StringComparison.OrdinalIgnoreCase) >= 0; } }
        public bool IsLanguagePack { get { return string.Equals(PackageName, "LanguagePack.msi", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>
        /// Each status is computed on first access and then kept for the life of this object, so a
        /// file repaired later is not re-checked until a fresh product list is read.
        /// </summary>
        private MsiPackageStatus _localStatus, _sourceStatus;
        public MsiPackageStatus LocalPackageStatus  { get { return _localStatus  ?? (_localStatus  = MsiDatabase.Validate(LocalPackage,       ProductCode)); } }
        public MsiPackageStatus SourcePackageStatus { get { return _sourceStatus ?? (_sourceStatus = MsiDatabase.Validate(SourcePackagePath,  ProductCode)); } }

        public bool LocalPackageCorrupt  { get { return LocalPackageStatus.IsBroken;  } }
        public bool SourcePackageCorrupt { get { return SourcePackageStatus.IsBroken; } }
        /// <summary>
        /// True only when neither the cached local copy nor the source-list copy is usable.
        /// </summary>
        public bool NoUsablePackage      { get { return !LocalPackageStatus.IsUsable && !SourcePackageStatus.IsUsable; } }

        public SourceListState SourceListStatus
        {
            get
            {
                // Checks run in order, so a product with no SourceList key reports NoSourceList
                // even though PackageName is also missing.
                if (!HasSourceList) return SourceListState.NoSourceList;
                if (string.IsNullOrWhiteSpace(PackageName)) return SourceListState.NoPackageName;
                return SourceListState.Ok;
            }
        }
        public bool SourceListBroken { get { return SourceListStatus != SourceListState.Ok; } }

        public string SourcePackagePath
        {
            get
            {
                // SourceDir, taken from LastUsedSource, wins over InstallSource; Path.Combine
                // throws on illegal path characters, which is reported here as no path.
                string src = !string.IsNullOrEmpty(SourceDir) ? SourceDir : InstallSource;
                if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(PackageName)) return null;
                try { return System.IO.Path.Combine(src, PackageName); } catch { return null; }
            }
        }

        public string Locale
        {
            get
            {
                // Example: SourceDir "D:\Media\redist\de-DE\" gives "de-de";
                // "D:\Media\redist\de-DE\setup" fails the first pattern because the tag must end
                // the path, so a DisplayName ending "(de-DE)" is tried next.
                string src = !string.IsNullOrEmpty(SourceDir) ? SourceDir : (InstallSource ?? "");
                // The redist tree puts the language in the path (...\redist\en-US\);
                // otherwise the DisplayName may name it, e.g. "(en-US)".
                Match m = Regex.Match(src, @"[\\/]redist[\\/]([A-Za-z]{2}-[A-Za-z]{2})[\\/]?\s*$");
                if (m.Success) return m.Groups[1].Value.ToLowerInvariant();
                m = Regex.Match(DisplayName ?? "", @"\(([A-Za-z]{2}-[A-Za-z]{2})\)");
                return m.Success ? m.Groups[1].Value.ToLowerInvariant() : null;
            }
        }
    }

    /// <summary>
    /// One Add/Remove Programs entry that passed the ownership filter; Root records the hive prefix
    /// and uninstall path where KeyName lives.
    /// </summary>
    internal sealed class ArpEntry
    {
        public string KeyName;
        public string Root;
        public string DisplayName;
        public string DisplayVersion;
        public string Publisher;
        public string BundleCachePath;
        public string UninstallString;
    }

    internal static class MsiInventory
    {
        private const string UserDataRoot =
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData";

        /// <summary>
        /// Null until GetProducts first runs and again after Invalidate.
        /// </summary>
        private static List<MsiProduct> _products;
        /// <summary>
        /// Reboot-required markers come in two forms: a sibling key named "&lt;bundle
        /// id&gt;.RebootRequired", or a value of this name on the bundle's own key.
        /// </summary>
        private const string RebootRequiredSuffix = ".RebootRequired";
        private const string RebootRequiredValue  = "RebootRequired";

        /// <summary>
        /// Both the native and the WOW6432Node paths are listed explicitly because the keys are
        /// opened through the 64-bit view, where no redirection happens.
        /// </summary>
        private static readonly string[] UninstallRoots =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        // True once at least one UserData install record has been read.
        public static bool InstallRecordsReadable { get; private set; }

        /// <summary>
        /// Only drops the cached list; InstallRecordsReadable keeps its value, and MsiProduct
        /// objects already handed out keep their cached package statuses.
        /// </summary>
        public static void Invalidate() { _products = null; }

        public static List<MsiProduct> GetProducts()
        {
            return _products ?? (_products = ReadProducts());
        }

        private static List<MsiProduct> ReadProducts()
        {
            var list = new List<MsiProduct>();
            // The 64-bit view is forced so that a 32-bit process sees the same keys as 64-bit
            // installers.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey userData = hklm.OpenSubKey(UserDataRoot))
                {
                    if (userData != null)
                    {
                        // Each SID subkey may hold its own Products tree, so the same product can
                        // appear once per SID; SIDs without Products are skipped.
                        foreach (string sid in userData.GetSubKeyNames())
                        {
                            using (RegistryKey prods = userData.OpenSubKey(sid + @"\Products"))
                            {
                                if (prods == null) continue;
                                foreach (string packed in prods.GetSubKeyNames())
                                {
                                    using (RegistryKey installProps = prods.OpenSubKey(packed + @"\InstallProperties"))
                                    {
                                        // Product keys without InstallProperties are skipped here;
                                        // they can still be added below if MsiRegistration lists
                                        // them as advertised.
                                        if (installProps == null) continue;
                                        var p = new MsiProduct
                                        {
                                            ProductCode            = UnpackGuid(packed),
                                            UserSid                = sid,
                                            HasInstallProperties   = true,
                                            DisplayName            = installProps.GetValue("DisplayName")    as string,
                                            DisplayVersion         = installProps.GetValue("DisplayVersion") as string,
                                            Publisher              = installProps.GetValue("Publisher")      as string,
                                            LocalPackage           = installProps.GetValue("LocalPackage")   as string,
                                            InstallSource          = installProps.GetValue("InstallSource")  as string
                                        };
                                        ReadProductKey(hklm, packed, p);
                                        list.Add(p);
                                        // Set only when an install record was actually read, so an
                                        // empty or unreadable UserData tree leaves it false.
                                        InstallRecordsReadable = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Products that are registered but have no UserData install record.
                var have = new System.Collections.Generic.HashSet<string>(
                    list.Select(x => PackGuid(x.ProductCode)).Where(x => x != null),
                    StringComparer.OrdinalIgnoreCase);
                // HashSet.Add returns false for a packed code already seen, case-insensitively, so
                // advertised products that already had a UserData record are not added twice.
                foreach (string packed in MsiRegistration.GetAdvertisedProducts())
                {
                    if (!have.Add(packed)) continue;
                    string guid = UnpackGuid(packed);
                    if (guid == null) continue;
                    // These entries keep HasInstallProperties false and no LocalPackage, so their
                    // local package status is PathNotRecorded.
                    var p = new MsiProduct { ProductCode = guid };
                    ReadProductKey(hklm, packed, p);
                    list.Add(p);
                }

                // UpgradeCode for the products that carry one.
                Dictionary<string, string> upg = MsiRegistration.GetUpgradeCodes();
                // Upgrade codes are keyed by packed product code; products absent from the map
                // keep UpgradeCode null.
                foreach (MsiProduct p in list)
                {
                    string packed = PackGuid(p.ProductCode), uc;
                    if (packed != null && upg.TryGetValue(packed, out uc)) p.UpgradeCode = uc;
                }
            }
            // Attribution runs only after the list is complete, upgrade codes included.
            MsiRegistration.Attribute(list);
            return list;
        }

        // Fills display name / source list from the machine registries for one
        // packed product code, so the off-UserData entries are usable as MsiProduct.
        private static void ReadProductKey(RegistryKey hklm, string packed, MsiProduct p)
        {
            // Null comes from a UserData key name that UnpackGuid rejected.
            if (packed == null) return;
            using (RegistryKey k = hklm.OpenSubKey(
                @"SOFTWARE\Classes\Installer\Products\" + packed))
            {
                if (k == null) return;
                // Values from InstallProperties take precedence; the Classes key only fills names
                // and versions that are still empty.
                if (string.IsNullOrEmpty(p.DisplayName))
                    p.DisplayName = k.GetValue("ProductName") as string;
                if (string.IsNullOrEmpty(p.DisplayVersion))
                    p.DisplayVersion = UnpackVersion(k.GetValue("Version"));
                using (RegistryKey sl = k.OpenSubKey("SourceList"))
                {
                    // Without a SourceList key, HasSourceList stays false and PackageName and
                    // SourceDir stay null.
                    if (sl == null) return;
                    p.HasSourceList = true;
                    p.PackageName   = sl.GetValue("PackageName") as string;
                    p.SourceDir     = CleanSource(sl.GetValue("LastUsedSource") as string);
                }
            }
        }

        // Installer\Products\<guid>\Version is a packed DWORD: A.BBB.CCCCC.
        private static string UnpackVersion(object value)
        {
            // Only DWORD values, which the registry returns as int, are decoded; anything else
            // gives null.
            if (!(value is int)) return null;
            // The unchecked cast keeps the bits, so a major version of 128 or more does not turn
            // negative; 0x07020005 becomes "7.2.5".
            uint v = unchecked((uint)(int)value);
            return string.Format("{0}.{1}.{2}", v >> 24, (v >> 16) & 0xFF, v & 0xFFFF);
        }

        private static string CleanSource(string raw)
        {
            // LastUsedSource is often stored prefixed with a source-type code
            // followed by ';' - e.g. "n;1;D:\".
            if (string.IsNullOrEmpty(raw)) return raw;
            // Only a leading single letter, ';', digits, ';' is removed; a value without that
            // prefix comes back unchanged.
            return Regex.Replace(raw, @"^[A-Za-z];\d+;", "");
        }

        public static List<MsiProduct> GetTelteRaProducts()
        {
            return GetProducts().Where(p => p.IsTelteRa).ToList();
        }

        // ----- ARP -------------------------------------------------

        public static List<ArpEntry> GetArpEntries()
        {
            var list = new List<ArpEntry>();
            // Both machine uninstall roots plus the current user's native root are scanned; the
            // current user is read only at the path without WOW6432Node.
            var roots = new[]
            {
                Tuple.Create(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
                Tuple.Create(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"),
                Tuple.Create(RegistryHive.CurrentUser,  @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall")
            };
            foreach (var root in roots)
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(root.Item1, RegistryView.Registry64))
                using (RegistryKey uninstall = baseKey.OpenSubKey(root.Item2))
                {
                    if (uninstall == null) continue;
                    foreach (string subKeyName in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = uninstall.OpenSubKey(subKeyName))
                        {
                            if (subKey == null) continue;

                            // Publisher may be absent; then the name alone must look like ours.
                            string publisher = subKey.GetValue("Publisher")   as string;
                            string name      = subKey.GetValue("DisplayName") as string;
                            // Entries without a DisplayName are skipped before the publisher test.
                            if (name == null) continue;
                            bool mentionsTelteRa = publisher != null
                                && publisher.IndexOf("TelteRa", StringComparison.OrdinalIgnoreCase) >= 0;
                            // A non-blank publisher that doesn't mention the vendor rejects the
                            // entry outright; a vendor publisher then requires the product word in
                            // the name, and a blank or missing publisher falls back to
                            // LooksLikeOurs on the name.
                            if (!string.IsNullOrWhiteSpace(publisher) && !mentionsTelteRa) continue;
                            if (mentionsTelteRa ? name.IndexOf("Rhino", StringComparison.OrdinalIgnoreCase) < 0
                                               : !MsiRegistration.LooksLikeOurs(name)) continue;

                            list.Add(new ArpEntry
                            {
                                KeyName          = subKeyName,
                                Root             = (root.Item1 == RegistryHive.LocalMachine ? @"HKLM\" : @"HKCU\") + root.Item2,
                                DisplayName      = name,
                                DisplayVersion   = subKey.GetValue("DisplayVersion") as string,
                                Publisher        = publisher,
                                BundleCachePath  = subKey.GetValue("BundleCachePath") as string,
                                UninstallString  = subKey.GetValue("UninstallString") as string
                            });
                        }
                    }
                }
            }
            return list;
        }

        // Returns where a reboot-required marker for the bundle is recorded, or null.
        public static string FindPendingRebootFlag(string bundleId)
        {
            // Roots are checked in order, the suffixed key before the value form, and the first
            // hit is returned; e.g. bundle id "{X}" may yield
            // "HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{X}.RebootRequired".
            if (string.IsNullOrEmpty(bundleId)) return null;
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(
                        RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                foreach (string root in UninstallRoots)
                {
                    string withSuffix = root + @"\" + bundleId + RebootRequiredSuffix;
                    using (RegistryKey k = hklm.OpenSubKey(withSuffix))
                        if (k != null) return @"HKLM\" + withSuffix;
                    string plain = root + @"\" + bundleId;
                    using (RegistryKey k = hklm.OpenSubKey(plain))
                        if (k != null && k.GetValue(RebootRequiredValue) != null)
                            return @"HKLM\" + plain + " [" + RebootRequiredValue + "]";
                }
            }
            return null;
        }

        // Reports every reboot-required marker under either uninstall root.
        public static List<string> FindAllPendingRebootFlags()
        {
            var list = new List<string>();
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(
                        RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                foreach (string root in UninstallRoots)
                {
                    using (RegistryKey parent = hklm.OpenSubKey(root))
                    {
                        if (parent == null) continue;
                        foreach (string subName in parent.GetSubKeyNames())
                        {
                            // Suffixed keys are reported by name without opening them; every other
                            // subkey is opened read-only to look for the marker value.
                            if (subName.EndsWith(RebootRequiredSuffix, StringComparison.OrdinalIgnoreCase))
                            { list.Add(@"HKLM\" + root + @"\" + subName); continue; }
                            using (RegistryKey k = parent.OpenSubKey(subName))
                                if (k != null && k.GetValue(RebootRequiredValue) != null)
                                { list.Add(@"HKLM\" + root + @"\" + subName + " [" + RebootRequiredValue + "]"); }
                        }
                    }
                }
            }
            return list;
        }

        // Clears the bundle's reboot-required marker under both uninstall roots.
        public static bool ClearPendingRebootFlag(string bundleId)
        {
            if (string.IsNullOrEmpty(bundleId)) return false;
            bool cleared = false;
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(
                        RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                foreach (string root in UninstallRoots)
                {
                    // The parent is opened writable so the suffixed subkey can be deleted; if
                    // either root is absent it is skipped.
                    using (RegistryKey parent = hklm.OpenSubKey(root, true))
                    {
                        if (parent == null) continue;

                        string suffixed = bundleId + RebootRequiredSuffix;
                        bool   suffixedExists;
                        using (RegistryKey k = parent.OpenSubKey(suffixed))
                            suffixedExists = k != null;
                        if (suffixedExists)
                        {
                            // throwOnMissingSubKey is false, so a key removed between the probe
                            // and the delete does not raise.
                            parent.DeleteSubKeyTree(suffixed, false);
                            cleared = true;
                        }

                        using (RegistryKey bundleKey = parent.OpenSubKey(bundleId, true))
                        {
                            if (bundleKey != null && bundleKey.GetValue(RebootRequiredValue) != null)
                            {
                                // Only the marker value is removed; the bundle's uninstall key
                                // itself stays.
                                bundleKey.DeleteValue(RebootRequiredValue, false);
                                cleared = true;
                            }
                        }
                    }
                }
            }
            // True if a marker of either form was removed under either root.
            return cleared;
        }

        // ----- GUID packing (Installer stores GUIDs with per-field digit reversal) ---

        public static string UnpackGuid(string packed)
        {
            // Only exactly 32 hex digits are accepted. Example: "87654321CBA90FED21436587A9CBED0F"
            // reverses the first three groups and swaps pairs in the rest, giving
            // "{12345678-9ABC-DEF0-1234-56789ABCDEF0}".
            if (packed == null || !System.Text.RegularExpressions.Regex.IsMatch(packed, @"^[0-9A-Fa-f]{32}$"))
                return null;
            var sb = new System.Text.StringBuilder(38);
            sb.Append('{');
            sb.Append(Reverse(packed.Substring(0, 8))).Append('-');
            sb.Append(Reverse(packed.Substring(8, 4))).Append('-');
            sb.Append(Reverse(packed.Substring(12, 4))).Append('-');
            sb.Append(SwapPairs(packed.Substring(16, 4))).Append('-');
            sb.Append(SwapPairs(packed.Substring(20, 12)));
            sb.Append('}');
            return sb.ToString().ToUpperInvariant();
        }

        public static string PackGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return null;
            // Inverse of UnpackGuid for the same example; braces and whitespace are optional, and
            // only the count of five dash-separated parts is checked, not their lengths.
            string[] p = guid.Trim().Trim('{', '}').Split('-');
            if (p.Length != 5) return null;
            var sb = new System.Text.StringBuilder(32);
            sb.Append(Reverse(p[0])); sb.Append(Reverse(p[1])); sb.Append(Reverse(p[2]));
            sb.Append(SwapPairs(p[3])); sb.Append(SwapPairs(p[4]));
            return sb.ToString().ToUpperInvariant();
        }

        private static string Reverse(string s) { var a = s.ToCharArray(); Array.Reverse(a); return new string(a); }
        private static string SwapPairs(string s)
        {
            var sb = new System.Text.StringBuilder(s.Length);
            // Swaps each adjacent character pair, so "1234" becomes "2143"; an odd final character
            // is not appended.
            for (int i = 0; i + 1 < s.Length; i += 2) { sb.Append(s[i + 1]); sb.Append(s[i]); }
            return sb.ToString();
        }
    }
}
