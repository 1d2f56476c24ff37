/*
 * Decides which Windows Installer products on the machine belong to us, judges whether Windows
 * Installer could still act on them, and removes a product's machine registration with an undo
 * file. Attribute assigns ownership evidence in passes of decreasing certainty. It consults a
 * fixed upgrade-code list and, only when needed, .msi files in the Package Cache; the results of
 * those lookups are cached in static fields for the life of the process. Purge has Describe
 * collect the registry locations, writes them to a .reg file through WriteKey, Format and Hex, and
 * deletes nothing unless that file was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace RhinoInstallRepair
{
    /// <summary>
    /// What Windows Installer records about a product in the machine registry, and how to remove it.
    ///
    /// registration: Installer\Products and Installer\Features under the packed product code.
    ///   Installer\UpgradeCodes lists the packed product codes per upgrade code; a product's entries
    ///   there are removed along with its keys.
    /// userdata:      Installer\UserData\{sid}\Products holds the per-user copy of the same entry.
    /// Uninstall:     the productcode Uninstall entry at both the native and the WOW6432Node root.
    /// advertised:    Classes\Installer\Products lists every packed GUID Windows Installer registered.
    /// </summary>
    internal static class MsiRegistration
    {
        /// <summary>
        /// Relative to HKLM and opened through the 64-bit view, so a 32-bit process still reaches
        /// the native keys rather than the WOW6432Node copies.
        /// </summary>
        private const string ClassesRoot = "SOFTWARE\\Classes\\Installer";
        private const string ProductsRoot = "SOFTWARE\\Classes\\Installer\\Products";
        private const string UpgradeCodesRoot = "SOFTWARE\\Classes\\Installer\\UpgradeCodes";
        private const string UserDataRoot = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData";
        /// <summary>
        /// Matched as a case-insensitive substring of a Publisher or a package Manufacturer, not as
        /// an exact value.
        /// </summary>
        private const string Manufacturer = "TelteRa";

        /// <summary>
        /// Records for each product why it is considered ours: its publisher, an upgrade code shared
        /// with a product already attributed, a known or learned upgrade code, or finally its name.
        /// </summary>
        public static void Attribute(List<MsiProduct> products)
        {
            // Pass 1, the strongest evidence. Later passes only fill products still without
            // evidence, so a publisher match is never overwritten.
            foreach (var p in products)
                if (HasOurPublisher(p))
                    p.OwnershipEvidence = "publisher '" + p.Publisher.Trim() + "'";

            // Built once from pass-1 results only, so evidence does not chain within pass 2. A
            // product attributed in pass 2 does not make a third product with the same code ours
            // here. When several attributed products share a code, the first in list order is
            // named as owner.
            var byUpgradeCode = products
                .Where(p => p.OwnershipEvidence != null && !string.IsNullOrEmpty(p.UpgradeCode))
                .GroupBy(p => p.UpgradeCode, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            foreach (var p in products)
            {
                MsiProduct owner;
                // Upgrade codes are compared case-insensitively but not normalized here, so a
                // braced and an unbraced form of the same code do not match in this pass.
                if (p.OwnershipEvidence == null && !string.IsNullOrEmpty(p.UpgradeCode) &&
                    byUpgradeCode.TryGetValue(p.UpgradeCode, out owner))
                    p.OwnershipEvidence = "shares upgrade code " + p.UpgradeCode + " with '" +
                        (owner.DisplayName ?? owner.ProductCode) + "'";
            }

            // Products that record some other publisher are excluded. Only products with a blank
            // publisher can be claimed by upgrade code or, in the last pass, by name.
            var unattributed = products
                .Where(p => p.OwnershipEvidence == null)
                .Where(p => !string.IsNullOrEmpty(p.UpgradeCode))
                .Where(p => string.IsNullOrWhiteSpace(p.Publisher))
                .ToList();
            // Normalizing first lets both braced and bare codes, in any case, match the braced
            // upper-case entries of KnownUpgradeCodes.
            var unknown = new HashSet<string>(unattributed.Select(p => Normalize(p.UpgradeCode)), StringComparer.OrdinalIgnoreCase);
            // Codes already known need no Package Cache search, so only the rest are handed to
            // LearnUpgradeCodes.
            unknown.ExceptWith(KnownUpgradeCodeSet);
            // The returned dictionary holds everything learned so far in this process, not only
            // the codes asked for now.
            var learned = LearnUpgradeCodes(unknown);
            foreach (var p in unattributed)
            {
                var code = Normalize(p.UpgradeCode);
                string declaredBy;
                // A fixed known code takes precedence over a learned one in the recorded evidence.
                if (KnownUpgradeCodeSet.Contains(code))
                    p.OwnershipEvidence = "upgrade code " + code + " is one of Rhino's own";
                else if (learned.TryGetValue(code, out declaredBy))
                    p.OwnershipEvidence = "upgrade code " + code + " is declared by " + declaredBy;
            }

            // Weakest evidence, applied last and only when no publisher is recorded at all.
            foreach (var p in products)
                if (p.OwnershipEvidence == null && string.IsNullOrWhiteSpace(p.Publisher) && LooksLikeOurs(p.DisplayName))
                    p.OwnershipEvidence = "product name '" + p.DisplayName + "', no publisher recorded";
        }

        /// <summary>True when the name starts with a Rhino product name as a whole word.</summary>
        public static bool LooksLikeOurs(string name)
        {
            // Null, empty and blank names never match.
            if (string.IsNullOrWhiteSpace(name)) return false;
            // Each label is tried in turn. For a 5-letter label, a name whose sixth character is a
            // space or digit matches, while one whose sixth character is a letter does not, though
            // a longer label may still match that name.
            foreach (var label in ProductNames)
                if (name.StartsWith(label, StringComparison.OrdinalIgnoreCase) &&
                    // whole-word: reject "Rhinoceros Tire Cleaner" style products that merely share a prefix
                    (name.Length == label.Length || !char.IsLetter(name[label.Length])))
                    return true;
            return false;
        }

        private static string Normalize(string guid)
        {
            // Null and empty pass through unchanged, so callers must still treat them as absent.
            if (string.IsNullOrEmpty(guid)) return guid;
            // Example: "  {abcd-12ef " becomes "{ABCD-12EF}". Only braces at the ends are
            // stripped, after the surrounding whitespace.
            return "{" + guid.Trim().Trim('{', '}').ToUpperInvariant() + "}";
        }

        /// <summary>Finds the Manufacturer of each unknown upgrade code among the machine's own packages.
        /// Only packages whose Manufacturer names us are learned.</summary>
        private static Dictionary<string, string> LearnUpgradeCodes(HashSet<string> wanted)
        {
            // Do not search for the same codes twice.
            var unsearched = new HashSet<string>(wanted, StringComparer.OrdinalIgnoreCase);
            // _searchedFor persists across calls. A code that was searched for and not found is
            // never searched for again in this process.
            unsearched.ExceptWith(_searchedFor);
            // Returns the shared cache itself, so the caller must only read it.
            if (unsearched.Count == 0) return _learned;
            // Marked as searched before scanning, so a scan that ends without an answer still
            // counts as searched.
            _searchedFor.UnionWith(unsearched);
            // Bounded: the Package Cache holds hundreds of packages. Stop once our codes are answered.
            foreach (var msi in PackagesToLearnFrom())
            {
                // Each package's UpgradeCode is read first. The Manufacturer is read only for
                // packages whose code is still wanted.
                var code = MsiDatabase.ReadProperty(msi, "UpgradeCode");
                if (string.IsNullOrWhiteSpace(code)) continue;
                var guid = Normalize(code);
                if (!unsearched.Contains(guid)) continue;
                var maker = MsiDatabase.ReadProperty(msi, "Manufacturer");
                // A package declaring a wanted code but naming another manufacturer teaches
                // nothing, and its code stays unanswered.
                if (maker == null || maker.IndexOf(Manufacturer, StringComparison.OrdinalIgnoreCase) < 0) continue;

                // Stored as, for example, "setup.msi (Maker Inc.)", which Attribute shows after
                // "is declared by".
                _learned[guid] = Path.GetFileName(msi) + " (" + maker.Trim() + ")";
                unsearched.Remove(guid);
                // Leaving the loop stops the lazy iterator, so the remaining folders are never
                // listed.
                if (unsearched.Count == 0) break;
            }
            return _learned;
        }

        /// <summary>Up to 120 .msi files from the Package Cache, top-level folders first, then their subfolders.</summary>
        private static IEnumerable<string> PackagesToLearnFrom()
        {
            // The same Package Cache location that CanSearchPackageCache checks.
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Package Cache");
            string[] dirs;
            // A missing or unreadable cache yields no packages rather than failing the caller.
            try { dirs = Directory.GetDirectories(cache); }
            catch { yield break; }
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int scanned = 0;
            // The first pass takes files directly in each top-level folder; the second goes
            // recursively. Cheap, likely hits come first, and the second pass finds those same
            // files again.
            foreach (var option in new[] { SearchOption.TopDirectoryOnly, SearchOption.AllDirectories })
            {
                foreach (var dir in dirs)
                {
                    string[] msis;
                    try
                    { msis = Directory.GetFiles(dir, "*.msi", option); }
                    catch { continue; }
                    foreach (var msi in msis)
                    {
                        // Checked before counting, so files listed again by the recursive pass do
                        // not use up the limit.
                        if (!seen.Add(msi)) continue;
                        // Pre-increment makes the 121st new file end the iteration, so at most 120
                        // are yielded.
                        if (++scanned > 120) yield break;
                        yield return msi;
                    }
                }
            }
        }

        /// <summary>True when the product's Publisher names us.</summary>
        private static bool HasOurPublisher(MsiProduct p)
        {
            // Null Publisher is treated as empty and never matches.
            return (p.Publisher ?? "").IndexOf(Manufacturer, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Why this product's records cannot be repaired from the records alone, or null.</summary>
        public static string WhyUnremovable(MsiProduct p)
        {
            // Absence of InstallProperties is trusted only when MsiInventory reports that install
            // records could be read; otherwise an unreadable record would look like a missing one.
            if (!p.HasInstallProperties && MsiInventory.InstallRecordsReadable)
                return "Windows Installer has no install record for it (no InstallProperties under any user), so it does "
                     + "not consider this product installed and will not repair, modify or uninstall it - but an upgrade still "
                     + "finds it through the upgrade code and still fails trying to remove it";
            // Short-circuit order keeps the package search last. A usable local or source package,
            // or a cache that cannot be searched, already rules out concluding that no package
            // exists.
            if (p.LocalPackageStatus.IsUsable || p.SourcePackageStatus.IsUsable || !CanSearchPackageCache() ||
                MsiSourceList.FindPackage(p) != null)
                return null;
            return "no package for this product code is present anywhere on this computer, so Windows Installer "
                 + "can neither repair, modify nor uninstall it, and no download can supply one - every Rhino "
                 + "build has its own product code";
        }

        /// <summary>True when WhyUnremovable gives a reason.</summary>
        public static bool IsUnremovable(MsiProduct p)
        {
            // Runs the full check, including a possible package search, on every call.
            return WhyUnremovable(p) != null;
        }

        /// <summary>
        /// False only when the Package Cache has folders but none of them could be read, so a missing
        /// package cannot be concluded from it.
        /// </summary>
        public static bool CanSearchPackageCache()
        {
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Package Cache");
            try
            {
                // No cache folder, or an empty one, is a conclusive answer: there is simply
                // nothing there, so searching is considered possible.
                if (!Directory.Exists(cache)) return true;
                var dirs = Directory.GetDirectories(cache);
                if (dirs.Length == 0) return true;
                foreach (var d in dirs)
                {
                    // One readable folder is enough; only when every folder throws does this
                    // return false.
                    try { Directory.GetFiles(d); return true; }   // one readable package proves our access works
                    catch { }
                }
                return false;
            }
            catch { return false; }
        }

        /// <summary>Maps each packed product code listed in HKLM\Installer\UpgradeCodes to its upgrade code.</summary>
        public static Dictionary<string, string> GetUpgradeCodes()
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Failures anywhere in the enumeration are swallowed, and whatever was mapped up
                // to that point is returned.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var codes = hklm.OpenSubKey(UpgradeCodesRoot))
                {
                    if (codes == null) return map;
                    // Subkey names are packed upgrade codes, and each value name under one is a
                    // packed product code.
                    foreach (var packed in codes.GetSubKeyNames())
                    {
                        using (var sub = codes.OpenSubKey(packed))
                        {
                            if (sub == null) continue;
                            var guid = MsiInventory.UnpackGuid(packed);
                            // Subkeys whose names MsiInventory cannot unpack are skipped.
                            if (guid == null) continue;
                            // Keys are the packed product codes as value names, and values are
                            // unpacked upgrade codes. A product listed under two upgrade codes
                            // keeps the one enumerated last.
                            foreach (var value in sub.GetValueNames()) map[value] = guid;
                        }
                    }
                }
            }
            catch { }
            return map;
        }

        /// <summary>The packed GUIDs under HKLM\Classes\Installer\Products.</summary>
        public static List<string> GetAdvertisedProducts()
        {
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = hklm.OpenSubKey(ProductsRoot))
                {
                    // Names are returned still packed; a missing key or any error gives an empty
                    // list.
                    return key == null ? new List<string>() : key.GetSubKeyNames().ToList();
                }
            }
            catch { return new List<string>(); }
        }

        /// <summary>Writes a .reg undo file, then deletes exactly the keys and values Describe() listed.</summary>
        public static bool Purge(MsiProduct p, string backupDir, out string backupFile, out string detail)
        {
            // Cleared first so every failure path leaves both outputs defined.
            backupFile = null; detail = null;
            var packed = MsiInventory.PackGuid(p.ProductCode);
            if (packed == null) { detail = "cannot pack ProductCode " + p.ProductCode; return false; }

            Registration reg;
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    reg = Describe(hklm, packed, p.ProductCode);
            }
            catch (Exception e) { detail = "could not read the registration: " + e.Message; return false; }
            // Nothing found to remove counts as a failure, with detail explaining why.
            if (!reg.Any) { detail = "nothing is registered under " + p.ProductCode + " any more"; return false; }

            // The packed code and a local timestamp make each undo file distinct per product and
            // per run.
            var path = Path.Combine(backupDir, "RhinoRepair_registration_" + packed + "_" +
                DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".reg");
            string error;
            // Any failure to write the backup stops here, before anything is deleted.
            if (!WriteBackup(reg.AllKeys, path, out error))
            {
                detail = "could not write the undo file " + path + " (" + error + "), so nothing was removed";
                return false;
            }
            // Set as soon as the file exists, so a later deletion failure still reports where the
            // undo file is.
            backupFile = path;

            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    foreach (var key in reg.Keys)
                    {
                        // Keys collected by Describe always contain a backslash, which splits each
                        // into the parent to open writable and the child to delete.
                        var cut = key.LastIndexOf('\\');
                        // throwOnMissingSubKey false tolerates keys that vanished after Describe.
                        // An exception part-way leaves earlier deletions in place and returns
                        // false with the message.
                        using (var parent = hklm.OpenSubKey(key.Substring(0, cut), true))
                            if (parent != null) parent.DeleteSubKeyTree(key.Substring(cut + 1), false);
                    }
                    // Only the product's value is deleted; the upgrade-code key remains even if it
                    // is left empty.
                    foreach (var v in reg.UpgradeValues)
                        using (var codes = hklm.OpenSubKey(v.Key, true))
                            if (codes != null) codes.DeleteValue(v.Value, false);
                }
            }
            catch (Exception e) { detail = e.Message; return false; }

            detail = reg.Keys.Count + " key(s), " + reg.UpgradeValues.Count + " upgrade-code entry(ies)";
            return true;
        }

        /// <summary>
        /// Only reads the registry. It lists just the locations that exist now, which are what
        /// Purge backs up and then deletes.
        /// </summary>
        private static Registration Describe(RegistryKey hklm, string packed, string productCode)
        {
            var reg = new Registration();

            // Products and Features are keyed by the packed product code.
            foreach (var root in new[] { "Products", "Features" })
            {
                var path = ClassesRoot + @"\" + root + @"\" + packed;
                using (var key = hklm.OpenSubKey(path))
                    if (key != null) reg.Keys.Add(path);
            }
            // Uninstall entries are keyed by the product code as given, not packed, and are
            // checked under both roots in ArpRoots.
            if (!string.IsNullOrEmpty(productCode))
                foreach (var root in ArpRoots)
                {
                    var path = root + @"\" + productCode;
                    using (var key = hklm.OpenSubKey(path))
                        if (key != null) reg.Keys.Add(path);
                }
            // One Products entry may exist per user SID, and each that exists is collected.
            using (var users = hklm.OpenSubKey(UserDataRoot))
                if (users != null)
                    foreach (var sid in users.GetSubKeyNames())
                    {
                        var path = UserDataRoot + @"\" + sid + @"\Products\" + packed;
                        using (var key = hklm.OpenSubKey(path))
                            if (key != null) reg.Keys.Add(path);
                    }
            // Value names under each upgrade-code key are compared case-insensitively with the
            // packed product code.
            using (var codes = hklm.OpenSubKey(UpgradeCodesRoot))
                if (codes != null)
                    foreach (var code in codes.GetSubKeyNames())
                    {
                        using (var sub = codes.OpenSubKey(code))
                            if (sub != null && sub.GetValueNames().Contains(packed, StringComparer.OrdinalIgnoreCase))
                                reg.UpgradeValues.Add(new KeyValuePair<string, string>(
                                    UpgradeCodesRoot + @"\" + code, packed));
                    }
            return reg;
        }

        // ---- the .reg undo file, double-clickable -----

        private static bool WriteBackup(IEnumerable<string> keys, string file, out string error)
        {
            try
            {
                var sb = new StringBuilder();
                // This header line must come first for the file to be importable as a .reg file.
                sb.Append("Windows Registry Editor Version 5.00\r\n");
                sb.Append("\r\n; Written by Rhino Install Repair (RH-98726) on ")
                    .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append("\r\n");
                sb.Append(@"; Double-click this file, or run `reg import """ + file + "\"` elevated, to put these keys back.\r\n");
                // Keys that no longer exist are skipped, so the file may hold fewer sections than
                // the keys passed in.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    foreach (var path in keys)
                        using (var key = hklm.OpenSubKey(path))
                            if (key != null) WriteKey(sb, @"HKEY_LOCAL_MACHINE\" + path, key);

                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // UTF-16 little-endian with a byte-order mark, the encoding this header version
                // expects.
                File.WriteAllText(file, sb.ToString(), new UnicodeEncoding(false, true));
                error = null;
                return true;
            }
            catch (Exception e) { error = e.Message; return false; }
        }

        /// <summary>
        /// Writes the key's values, then recurses so every subkey gets its own section under its
        /// full path, which keeps the whole tree restorable.
        /// </summary>
        private static void WriteKey(StringBuilder sb, string path, RegistryKey key)
        {
            sb.Append("\r\n[").Append(path).Append("]\r\n");
            foreach (var name in key.GetValueNames())
            {
                // Raw REG_EXPAND_SZ text keeps %VAR% references unexpanded, so restoring
                // reproduces the stored value.
                var value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (value == null) continue;
                // The unnamed default value is written as @; other names are quoted and escaped.
                sb.Append(name.Length == 0 ? "@" : "\"" + Escape(name) + "\"").Append('=')
                  .Append(Format(key.GetValueKind(name), value)).Append("\r\n");
            }
            foreach (var name in key.GetSubKeyNames())
            {
                using (var sub = key.OpenSubKey(name))
                    if (sub != null) WriteKey(sb, path + @"\" + name, sub);
            }
        }

        private static string Format(RegistryValueKind kind, object value)
        {
            switch (kind)
            {
                case RegistryValueKind.String:
                    // A null value is written as an empty string.
                    return "\"" + Escape(value == null ? "" : value.ToString()) + "\"";
                case RegistryValueKind.DWord:
                    // Through Int64 and then uint, a stored -1 is written as dword:ffffffff.
                    return "dword:" + ((uint)Convert.ToInt64(value)).ToString("x8");
                case RegistryValueKind.ExpandString:
                    // Written as hex(2) UTF-16 bytes with a terminating null: "A" becomes
                    // hex(2):41,00,00,00.
                    return Hex(2, Utf16((value == null ? "" : value.ToString()) + "\0"));
                case RegistryValueKind.MultiString:
                    // Strings are joined by nulls and end with a double null: {"a","b"} gives
                    // a\0b\0\0 before encoding.
                    return Hex(7, Utf16(string.Join("\0", (string[])value) + "\0\0"));
                case RegistryValueKind.QWord:
                    // The eight bytes come from BitConverter in machine byte order, written as
                    // hex(b).
                    return Hex(11, BitConverter.GetBytes(Convert.ToInt64(value)));
                case RegistryValueKind.Binary:
                    return Hex(-1, (byte[])value);
                default:
                    // Other kinds are written as hex(n) from their numeric kind, with the bytes if
                    // the value is a byte array and no bytes otherwise.
                    return Hex((int)kind, value as byte[] ?? new byte[0]);
            }
        }

        private static byte[] Utf16(string s) { return Encoding.Unicode.GetBytes(s); }

        private static string Hex(int type, byte[] bytes)
        {
            // A negative type gives plain "hex:"; otherwise the type is written in lower-case hex,
            // so 11 becomes "hex(b):".
            var sb = new StringBuilder(type < 0 ? "hex:" : "hex(" + type.ToString("x") + "):");
            // col tracks the width of the current output line, starting after the prefix.
            int col = sb.Length;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i > 0) { sb.Append(','); col++; }
                // Past column 74 the line ends with a backslash continuation and the next begins
                // with a two-space indent, matching how the format wraps long binary data.
                if (col > 74) { sb.Append("\\\r\n  "); col = 2; }
                sb.Append(bytes[i].ToString("x2")); col += 2;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added before a quote
        /// is not doubled: a"b\c becomes a\"b\\c.
        /// </summary>
        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\"", "\\\""); }

        /// <summary>
        /// Both the native and the WOW6432Node Uninstall roots are checked, since the entry may sit
        /// under either.
        /// </summary>
        private static readonly string[] ArpRoots =
        {
            "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall",
            "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall"
        };

        /// <summary>
        /// Each label is checked against a name by LooksLikeOurs, so their order does not change
        /// the result.
        /// </summary>
        private static readonly string[] ProductNames = { "Rhino", "Rhinoceros" };

        /// <summary>
        /// Stored braced and upper-case, the same form Normalize produces.
        /// </summary>
        private static readonly string[] KnownUpgradeCodes =
        {
            "{1EAB0147-B309-466C-BC08-F5516D498BCE}", "{8D0FDD91-9CD5-49F0-8BAB-7A0BD490C948}",
            "{24A92863-39B0-480E-A41E-68D1C671D15A}", "{5883648E-314E-4FC1-8B2C-B528FED675DF}",
            "{7550C922-E935-40BC-910D-13065BF6C8AC}", "{B7E9830C-7102-4828-826C-12F95FA00D4B}",
            "{65B32E22-AF5B-4782-8FE1-D78BA3E23DCB}", "{16E1D561-6546-416E-9527-F8C9A78FBAAC}",
            "{CA45FD70-4533-4C5E-A2B8-418F8CC4CA18}", "{8A02BBBF-A412-4D7C-89D7-4760F7461FF3}",
            "{5ACC8640-1E3C-4FBB-B893-14C32F2888E4}", "{847CA9CE-5FA8-4531-968B-A39BD8FCAB29}",
            "{190FF5AA-E6FB-4E1B-9DCF-7A069572D40F}", "{055AC76B-5D9F-438F-AC11-891D0770D1A0}",
            "{360FA95B-43AC-4141-A32E-5C86A85590D2}", "{80412A36-2460-4342-AEDF-CAD49AA5CC03}",
            "{22A801C1-D3D8-4E4C-A44C-8D80A96D345E}", "{94C30149-4299-44C4-BBC4-7B5DCC462F9E}",
            "{11846684-A849-447E-B1CA-895F625F8F5A}", "{5B156A6D-1B79-479F-889B-1176632BE5EB}",
            "{04B3F8F5-EB31-469C-BF19-6767D65E7D57}", "{0798071D-409E-4DDC-9485-BF0E1FFD9A22}",
            "{20E61731-C2C6-4F91-89F9-3B6ADE2515E4}", "{471A19E2-19EA-4166-9C2C-B994E728798D}",
            "{49CFA4DB-56BB-46C7-8B85-9AB2EE77E4DC}", "{96153454-1222-462E-A506-FBC40370988E}",
            "{34E79C48-61BB-47FF-9BCC-8EE4B387901F}", "{5EDEB303-575D-4796-8E1A-030DD0C843F1}",
            "{BAE69517-58D6-420D-93FA-0CA95C6DEDBC}", "{F81133D5-E58F-4A05-B3C7-236FC78A661F}",
            "{6E38E0FC-5715-4450-8A77-0434FECE0BB5}", "{BB0470CB-83F2-4E94-8DAB-7300BB4EBA88}",
            "{AFE8CAD3-6910-4924-850C-D13E19201BA2}", "{9BE791A5-5AF6-4D32-BB4F-0C48A0DF06F2}",
            "{B9B3248D-2F18-4BE2-9646-2ECFE16C1D82}", "{65F8B133-B89C-4A66-A15B-1B08320F285E}",
            "{EB21FEF9-EF96-4084-83F6-73F02456AA25}", "{BEEFE240-9DE3-4B92-8627-FE914CFDA04F}",
            "{F55B7B53-25C5-4B22-8F78-69F15D023BED}", "{9E4B7A73-20B6-4BDB-8BB7-0EA3B20588CC}",
            "{3BA2097C-D45D-4FC7-B578-FC4C9CEDE2D2}", "{173F6727-8C04-4747-B986-71A35ECC33E3}",
            "{879A8254-7E80-41D4-A0CA-56F6461397BC}", "{180C5E0D-3918-491D-81AD-46D1BAFB29B4}",
            "{4E1BCF35-48DF-45F2-BB2F-F118F2A7FA68}"
        };

        private static readonly HashSet<string> KnownUpgradeCodeSet =
            new HashSet<string>(KnownUpgradeCodes, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Process-wide cache of upgrade code to the package that declared it, shared by every
        /// Attribute call.
        /// </summary>
        private static readonly Dictionary<string, string> _learned =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every code ever searched for, found or not, so the Package Cache is not rescanned for
        /// it.
        /// </summary>
        private static readonly HashSet<string> _searchedFor =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>A package file's folder and name.</summary>
    internal sealed class PackageLocation
    {
        /// <summary>
        /// Inside this class the field name hides System.IO.Directory.
        /// </summary>
        public string Directory;
        public string FileName;
        /// <summary>
        /// Combined on each access, so it follows later changes to either field.
        /// </summary>
        public string FullPath { get { return Path.Combine(Directory, FileName); } }
    }
}
