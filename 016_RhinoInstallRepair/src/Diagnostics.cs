/*
 * Builds a read-only text report of the machine's Rhino install state and packs it, with recent
 * installer logs, into a zip. Run creates the output folder and calls BuildReport with a fresh
 * problem list. It writes the report text under a timestamp, then passes the report and the tool
 * log to CollectLogs as extra files. BuildReport invalidates the MsiInventory cache, then queries
 * MsiInventory, MsiRegistration and MsiSourceList and writes one section per registry or disk
 * location. For each fault it sees, it adds a sentence to the caller's list, which is printed
 * deduplicated and numbered at the end. The Safe* helpers turn file-system errors into empty or -1
 * results, so one unreadable folder does not stop the report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace RhinoInstallRepair
{
    /// <summary>
    /// Reports exactly what Windows Installer thinks is installed.
    /// </summary>
    internal static class Diagnostics
    {
        /// <summary>
        /// Hard caps on what gets bundled.
        /// </summary>
        private const int LogMaxAgeDays = 30;
        /// <summary>
        /// A log stops being added once 400 files are chosen.
        /// </summary>
        private const int LogMaxFiles = 400;
        /// <summary>
        /// 200 MB, which is 209,715,200 bytes, counted over the chosen log files only; the report
        /// and the tool log added as extras are not counted.
        /// </summary>
        private const long LogMaxTotalBytes = 200L * 1024 * 1024;

        /// <summary>
        /// Both out values start as null and are filled as each step succeeds. If the zip step
        /// throws, reportPath still points at the written report. No exception leaves this method;
        /// a failure is only logged through Program.Log.
        /// </summary>
        public static void Run(string outputDir, string toolLogPath, out string reportPath, out string zipPath)
        {
            // Clearing the out values first lets a caller tell a failed run from a partial one by
            // checking which paths are null.
            reportPath = null;
            zipPath = null;
            try
            {
                Directory.CreateDirectory(outputDir);
                // One stamp is shared by the report and the zip, so the two files from one run can
                // be paired by name.
                string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

                // Only the report text is kept here; the problem sentences also appear at the end
                // of that text, so the list itself is not needed afterwards.
                string report = BuildReport(new List<string>());

                reportPath = Path.Combine(outputDir, "RhinoInstallState_" + stamp + ".txt");
                File.WriteAllText(reportPath, report, Encoding.UTF8);

                zipPath = Path.Combine(outputDir, "RhinoInstallLogs_" + stamp + ".zip");
                // CollectLogs returns false when there was nothing to bundle or the zip was not
                // created, and zipPath is then reported as null.
                if (!CollectLogs(zipPath, new[] { reportPath, toolLogPath }))
                    zipPath = null;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, prefixed with two spaces to match the
                // indentation of the tool's other log lines.
                Program.Log("  (diagnostics failed: " + ex.Message + ")");
            }
        }

        // ------------------------------------------------------------------
        // The report
        // ------------------------------------------------------------------

        public static string BuildReport(List<string> problems)
        {
            // Always a fresh query.
            MsiInventory.Invalidate();

            // Every section below appends to this one builder; nothing is written to disk until
            // Run saves the returned string.
            var sb = new StringBuilder();
            // W appends one line; H writes a blank line, a 78-character rule of '=', the title and
            // a second rule, so every section looks the same.
            Action<string> W = s => sb.AppendLine(s);
            Action<string> H = t => { W(""); W(new string('=', 78)); W(t); W(new string('=', 78)); };

            W("Rhino install-state report");
            W("Generated : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  (read-only, nothing was changed)");
            W("Tool      : " + Program.VersionBanner());
            W("Computer  : " + Environment.MachineName);
            W("User      : " + Environment.UserDomainName + "\\" + Environment.UserName + "   (elevated: " + IsElevated() + ")");
            W("OS        : " + OsDescription() + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
            // The 64-bit registry view is opened explicitly, so a 32-bit build of this tool reads
            // the same keys as a 64-bit one.
            H("HKLM\\SOFTWARE\\TelteRa\\Rhinoceros  (installed Rhino versions)");
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var rhino = hklm.OpenSubKey(@"SOFTWARE\TelteRa\Rhinoceros"))
            {
                if (rhino == null) { W("  (key not present)"); }
                else
                {
                    // Each version subkey gets one row. When its Install subkey is absent, inst is
                    // null, and each value shows as (none) through the null-conditional calls and
                    // Show.
                    foreach (var ver in rhino.GetSubKeyNames())
                    using (var inst = rhino.OpenSubKey(ver + "\\Install"))
                        W(string.Format("  {0,-8} Version={1,-22} BuildType={2,-12} InstallPath={3}",
                            ver, Show(inst?.GetValue("Version")), Show(inst?.GetValue("BuildType")), Show(inst?.GetValue("InstallPath"))));
                }
            }

            H("Add/Remove Programs rows for Rhino / TelteRa");
            // Each Add/Remove Programs row is printed in full; only those with a bundle cache path
            // get the file checks below.
            var arp = MsiInventory.GetArpEntries();
            foreach (var a in arp)
            {
                W("");
                W("  Key             : " + a.KeyName + "   [" + a.Root + "]");
                W("  DisplayName     : " + Show(a.DisplayName));
                W("  DisplayVersion  : " + Show(a.DisplayVersion));
                W("  UninstallString : " + Show(a.UninstallString));
                if (!string.IsNullOrEmpty(a.BundleCachePath))
                {
                    // A missing bootstrapper is added as a problem. The state.rsm check next to it
                    // is only shown in the report and never becomes a problem.
                    bool ok = File.Exists(a.BundleCachePath);
                    W("  BundleCachePath : " + a.BundleCachePath + "   ==> " + (ok ? "PRESENT" : "*** MISSING ***"));
                    // When GetDirectoryName yields null, the empty string makes this a bare
                    // relative name, checked against the current directory.
                    string rsm = Path.Combine(Path.GetDirectoryName(a.BundleCachePath) ?? "", "state.rsm");
                    W("  state.rsm       : " + (File.Exists(rsm) ? "present" : "missing"));
                    if (!ok)
                        problems.Add("Bundle bootstrapper MISSING for '" + a.DisplayName + "' - expected at " + a.BundleCachePath);
                }
                // A null result means no pending-restart flag was found for this row's key.
                string pending = MsiInventory.FindPendingRebootFlag(a.KeyName);
                if (pending != null) W("  Pending reboot  : YES  (" + pending + ")");
            }

            H("Pending restart flags (any Burn bundle)");
            var reboots = new List<string>();
            // When the lookup throws, reboots stays the empty list created above, so the None line
            // is written after the unavailable note.
            try { reboots = MsiInventory.FindAllPendingRebootFlags(); }
            catch (Exception ex) { W("  (unavailable: " + ex.Message + ")"); }
            if (reboots.Count == 0)
                W("  None. No bundle is waiting on a restart.");
            else foreach (var r in reboots)
            {
                W("  " + r);
                // Every flag found adds its own problem sentence, so two flagged bundles give two
                // numbered problems.
                problems.Add("A restart is pending (" + r + "). Until this machine reboots the installer declines to change anything and exits 350 (ERROR_FAIL_NOACTION_REBOOT).");
            }

            H("HKLM\\SOFTWARE\\Classes\\Installer\\UpgradeCodes  (products a Rhino install will find)");
            // Products are indexed by ProductCode, ignoring case. When the same code is registered
            // more than once, for example under two user SIDs, only the first is kept for the
            // lookups below.
            var byProductCode = MsiInventory.GetProducts().Where(p => !string.IsNullOrEmpty(p.ProductCode))
                .GroupBy(p => p.ProductCode, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            // Entries are grouped by Value, which holds the upgrade code, and each Key is unpacked
            // into a ProductCode. A key that UnpackGuid cannot unpack is kept raw, so it will not
            // be found in byProductCode and will be shown as not registered.
            var upgrade = MsiRegistration.GetUpgradeCodes().GroupBy(e => e.Value, StringComparer.OrdinalIgnoreCase)
                .Select(g => new { UpgradeCode = g.Key, Products = g.Select(e => MsiInventory.UnpackGuid(e.Key) ?? e.Key).ToList() })
                .OrderBy(x => x.UpgradeCode, StringComparer.OrdinalIgnoreCase).ToList();
            // An upgrade code is listed if any product under it is unregistered, ours, TelteRa, or
            // has lost its InstallProperties. Any of these can be picked up and acted on by a
            // Rhino install.
            var dangerous = upgrade.Where(x => x.Products.Any(productCode =>
                !byProductCode.TryGetValue(productCode, out var p) || p.IsOurs || p.IsTelteRa || !p.HasInstallProperties)).ToList();
            // Three outcomes: no upgrade codes at all, upgrade codes that are all unremarkable
            // (only their count is printed), or a listing of the upgrade codes judged dangerous
            // above.
            if (upgrade.Count == 0) W("  (key not present, or it lists no products)");
            else if (dangerous.Count == 0) W("  None of the " + upgrade.Count + " upgrade code(s) here is ours or names a product with a damaged registration.");
            else foreach (var uc in dangerous)
            {
                W("  upgrade code " + uc.UpgradeCode);
                foreach (var productCode in uc.Products.OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                {
                    // A ProductCode with no entry in byProductCode is printed with a warning;
                    // otherwise its name, ownership evidence and a missing-InstallProperties note
                    // are shown.
                    if (!byProductCode.TryGetValue(productCode, out var po)) W("    " + productCode + "  *** no Products key - this upgrade code names a product that is not registered ***");
                    else W("    " + productCode + "  " + Show(po.DisplayName) + (po.IsOurs ? "   [ours: " + po.OwnershipEvidence + "]" : "   [not recognised as ours]") + (po.HasInstallProperties ? "" : "   (no InstallProperties)"));
                }
            }

            H("Windows Installer products (TelteRa/Rhino, plus ANY product with a broken cache)");
            var products = MsiInventory.GetProducts();
            var broken = new List<MsiProduct>();
            foreach (var p in products)
            {
                // A product qualifies if it is TelteRa, if its own cached package is unusable, or if its registration is incomplete.
                if (!p.IsTelteRa && p.LocalPackageStatus.IsUsable && !IsIncomplete(p)) continue;
                // Products kept here are reused in the Package Cache section to match folders and
                // to mark folders as known.
                broken.Add(p);

                var lp = p.LocalPackageStatus;
                var sp = p.SourcePackageStatus;

                W("");
                W("  ProductCode  : " + Show(p.ProductCode) + "   [" + Show(p.UserSid) + "]");
                W("  DisplayName  : " + Show(p.DisplayName));
                W("  UpgradeCode  : " + Show(p.UpgradeCode) + (p.HasInstallProperties ? "" : "   (no InstallProperties - install record gone)"));
                if (p.IsOurs) W("  Ours because : " + p.OwnershipEvidence);
                W("  Publisher    : " + Show(p.Publisher));
                W("  Version      : " + Show(p.DisplayVersion));
                W("  PackageName  : " + Show(p.PackageName) + "   ==> " + MsiSourceList.Label(p.SourceListStatus));
                W("  LocalPackage : " + Show(p.LocalPackage) + "   ==> " + Verdict(lp));
                W("  InstallSource: " + Show(p.InstallSource));
                W("  LastUsedSrc  : " + Show(p.SourceDir));
                if (p.SourcePackagePath != null)
                    W("  Source pkg   : " + p.SourcePackagePath + "   ==> " + Verdict(sp));

                // Missing and broken are separate states (see MsiPackageStatus), so at most one of
                // these two local-package problems is added per product.
                if (lp.State == MsiPackageState.Missing)
                    problems.Add("Windows Installer cache copy MISSING for '" + Name(p) + "' (" + p.ProductCode + ") - expected at " + p.LocalPackage);
                if (lp.IsBroken)
                    problems.Add("Windows Installer cache copy DAMAGED for '" + Name(p) + "' (" + p.ProductCode + ") at " + p.LocalPackage
                        + " - " + lp.Detail + ". Repair, modify and uninstall all run from this file, so every one of them fails with error 1620"
                        + " (\"Invalid Installer database format\") no matter how healthy the Package Cache copy is. Recovery moves the file aside"
                        + " so Windows Installer re-caches it from the installer.");
                // The source package is only judged when a path was recorded. For a product
                // without one, sp is shown nowhere, and only its IsBroken flag is checked below.
                if (p.SourcePackagePath != null && sp.State == MsiPackageState.Missing)
                    problems.Add("Recorded source package MISSING for '" + Name(p) + "' (" + p.ProductCode + ") - expected at " + p.SourcePackagePath);
                if (sp.IsBroken)
                    problems.Add("Recorded source package DAMAGED for '" + Name(p) + "' (" + p.ProductCode + ") at " + p.SourcePackagePath + " - " + sp.Detail);

                // A corrupt source registration is only raised as a problem for TelteRa products.
                // For other products it shows only on the PackageName line.
                if (p.SourceListBroken && p.IsTelteRa)
                {
                    // The result decides the last sentence of the problem. With null, the file
                    // name cannot be proven; otherwise located supplies the FileName and Directory
                    // quoted in the message.
                    var located = MsiSourceList.FindPackage(p);
                    problems.Add("Installer source registration CORRUPT for '" + Name(p) + "' (" + p.ProductCode + "): " + MsiSourceList.Label(p.SourceListStatus) + " under HKLM\\SOFTWARE\\Classes\\Installer\\Products\\<packed>\\SourceList. " +
                        "Every package file may be perfectly healthy - Windows Installer still calls the registration corrupt and refuses to repair, modify or uninstall" +
                        " this product (error 1610), so an upgrade cannot remove the old version (1714) and rolls back (1603). " +
                        (located == null
                            ? "No package for this product is present on this computer, so recovery cannot prove what its file name should be; support will have to supply it."
                            : "Recovery restores PackageName = '" + located.FileName + "' from " + located.Directory + "."));
                }
                // Added independently of the missing or damaged checks above, so one product can
                // produce several problems.
                if (p.NoUsablePackage)
                    problems.Add("NO usable package source for '" + Name(p) + "' (" + p.ProductCode + ")."
                        + " This is what produces Windows Installer error 1612/1706 (\"the feature you are trying to use is on a network resource that is unavailable\").");
                // WhyUnremovable is only asked for products judged ours; a null reason means no
                // orphan problem. The reason's first letter is upper-cased so it can start a
                // sentence inside the message.
                var orphanReason = p.IsOurs ? MsiRegistration.WhyUnremovable(p) : null;
                if (orphanReason != null)
                    problems.Add("ORPHANED registration for '" + Name(p) + "' (" + p.ProductCode + "), taken to be ours because " + p.OwnershipEvidence + ". " + char.ToUpperInvariant(orphanReason[0]) + orphanReason.Substring(1)
                        + ". Installing Rhino finds this registration through the upgrade code, fails to remove it (1610, then 1714) and rolls back (1603). Recovery deletes the registration after saving it to a .reg undo file.");
            }

            H("C:\\Windows\\Installer  (Windows Installer package cache)");
            // The path is built from the Windows folder rather than fixed, although the headings
            // and messages quote C:\Windows.
            string instDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Installer");
            if (!Directory.Exists(instDir))
            {
                W("  *** C:\\Windows\\Installer DOES NOT EXIST ***");
                problems.Add("C:\\Windows\\Installer does not exist.");
            }
            else
            {
                // SafeCount returns -1 when the folder cannot be listed. A -1 is printed as is but
                // does not match the zero test, so an unreadable cache is not reported as wiped.
                int msiCount = SafeCount(instDir, "*.msi");
                int mspCount = SafeCount(instDir, "*.msp");
                W(string.Format("  .msi files: {0}    .msp files: {1}", msiCount, mspCount));
                if (msiCount == 0)
                    problems.Add("C:\\Windows\\Installer holds no .msi files - the cache was wiped (CCleaner-style tools do this).");
            }

            H("C:\\ProgramData\\Package Cache  (Burn bundle + per-package cache)");
            // CommonApplicationData is normally C:\ProgramData, which is the path the messages
            // quote.
            string pkgCache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Package Cache");
            if (!Directory.Exists(pkgCache))
            {
                W("  *** C:\\ProgramData\\Package Cache DOES NOT EXIST ***");
                problems.Add("C:\\ProgramData\\Package Cache does not exist.");
            }
            else
            {
                // An unreadable Package Cache gives an empty array here, so the folder count reads
                // 0 and neither listing finds anything.
                var folders = SafeDirs(pkgCache);
                W("  Top-level folders: " + folders.Length);
                W("");
                W("  --- folders whose ProductCode matches an installed TelteRa MSI ---");
                // Only TelteRa products already selected above are matched. The folder name only
                // has to contain the ProductCode without braces, so one product can match several
                // folders.
                foreach (var p in broken.Where(x => x.IsTelteRa && x.ProductCode != null))
                {
                    // Package-cache folder names carry the code without braces, so {AB12-...} is
                    // searched for as AB12-... anywhere in the folder name.
                    string bare = p.ProductCode.Trim(new[] { '{', '}' });
                    var matches = folders.Where(d => Path.GetFileName(d).IndexOf(bare, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                    if (matches.Count == 0)
                    {
                        W("  " + p.ProductCode + "  (" + Show(p.PackageName) + ")  ==> NO package-cache folder");
                        // A missing folder is a problem only for these products; other broken
                        // products are not searched for here.
                        problems.Add("No Burn package-cache folder for '" + Name(p) + "' (" + p.ProductCode + ") - its '" + Show(p.PackageName) + "' cannot be re-sourced locally.");
                    }
                    foreach (var d in matches)
                    {
                        var files = SafeFiles(d);
                        W("  " + p.ProductCode + "  (" + Show(p.PackageName) + ")  ==> " + d + "   [" + files.Length + " file(s)]");
                        // Each file is shown relative to its folder by cutting off the folder path
                        // and the leading backslash, with its size from SafeLength.
                        foreach (var f in files) W("      " + f.Substring(d.Length).TrimStart('\\') + "  (" + SafeLength(f) + ")");
                        // SafeFiles also returns an empty array when the folder cannot be read, so
                        // an unreadable folder is reported as empty too.
                        if (files.Length == 0) problems.Add("Package-cache folder for '" + Name(p) + "' exists but is EMPTY: " + d);
                    }
                }

                W("");
                W("  --- other folders holding a Rhino payload (orphans from earlier installs) ---");
                // Known keys come from every product selected above, not only the IsTelteRa ones,
                // plus the folder name holding each bundle's cached bootstrapper. Folders matching
                // any of them are not counted as orphans.
                var knownKeys = new HashSet<string>(broken.Where(x => x.ProductCode != null).Select(x => x.ProductCode.Trim(new[] { '{', '}' })), StringComparer.OrdinalIgnoreCase);
                foreach (var a in MsiInventory.GetArpEntries())
                {
                    if (string.IsNullOrEmpty(a.BundleCachePath)) continue;
                    // The folder is the parent of BundleCachePath. For ...\Package
                    // Cache\{X}\setup.exe the key is {X}, trimmed to X.
                    var key = Path.GetFileName(Path.GetDirectoryName(a.BundleCachePath) ?? "");
                    if (!string.IsNullOrEmpty(key)) knownKeys.Add(key.Trim(new[] { '{', '}' }));
                }
                int orphans = 0;
                foreach (var d in folders)
                {
                    string leaf = Path.GetFileName(d);
                    // A substring test, like the matching above, so a folder whose name contains
                    // any known key is skipped.
                    if (knownKeys.Any(k => leaf.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                    // Only files whose exact name is in RhinoPayloadNames, in any subfolder, make
                    // a folder an orphan; folders holding other files are passed over silently.
                    var payload = SafeFiles(d).Where(f => RhinoPayloadNames.Contains(Path.GetFileName(f), StringComparer.OrdinalIgnoreCase)).ToList();
                    if (payload.Count == 0) continue;
                    orphans++;
                    W("  " + d);
                    foreach (var f in payload) W("      " + f.Substring(d.Length).TrimStart('\\') + "  (" + SafeLength(f) + ")");
                }
                if (orphans == 0) W("  (none)");
            }

            H("PROBLEMS FOUND");
            // Distinct drops sentences that are exactly the same text. Entries already in the list
            // passed in by the caller are kept, and appear first in the numbering.
            var list = problems.Distinct().ToList();
            if (list.Count == 0) W("  None detected - every TelteRa package has a usable source.");
            else for (int i = 0; i < list.Count; i++) W("  " + (i + 1) + ". " + list[i]);

            return sb.ToString();
        }

        // ------------------------------------------------------------------
        // Log bundling
        // ------------------------------------------------------------------

        private static bool CollectLogs(string zipPath, IEnumerable<string> extraFiles)
        {
            // The two temp roots are deduplicated ignoring case, because the user temp path can be
            // the Windows Temp folder itself, for example when running as SYSTEM.
            var roots = new[]
            {
                Path.GetTempPath(),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp"),
            }.Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase);

            // Age is judged by last write time against local now minus 30 days.
            var cutoff = DateTime.Now.AddDays(-LogMaxAgeDays);
            // The patterns overlap (RhinoRepair*.log also matches Rhino*.log), so the full-path
            // set makes each file count once.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var found = new List<FileInfo>();
            foreach (var r in roots)
                foreach (var pattern in LogPatterns)
                    foreach (var f in SafeEnumerate(r, pattern))
                        if (f.LastWriteTime >= cutoff && seen.Add(f.FullName)) found.Add(f);

            // Newest first, then stop at whichever cap is hit first.
            var chosen = new List<FileInfo>();
            long totalBytes = 0;
            int dropped = 0;
            foreach (var f in found.OrderByDescending(f => f.LastWriteTime))
            {
                // A file that would pass the byte cap is skipped, but the loop goes on, so a
                // smaller, older file can still fit. For example, with 190 MB chosen, a 15 MB log
                // is dropped and a later 5 MB log is taken. Once 400 files are chosen, every
                // remaining file is dropped.
                if (chosen.Count >= LogMaxFiles || totalBytes + f.Length > LogMaxTotalBytes) { dropped++; continue; }
                chosen.Add(f); totalBytes += f.Length;
            }
            // The cap is printed in whole megabytes: 209,715,200 / 1,048,576 = 200.
            if (dropped > 0) Program.Log(string.Format("  Note: {0} older log file(s) left out of the zip (cap: {1} files / {2:N0} MB).", dropped, LogMaxFiles, LogMaxTotalBytes / 1048576));

            // Extra paths that are null, empty or absent are skipped instead of failing the copy.
            var extras = (extraFiles ?? Enumerable.Empty<string>()).Where(p => !string.IsNullOrEmpty(p) && File.Exists(p)).ToList();
            // Returning false here means no zip is created and no staging folder is made.
            if (chosen.Count == 0 && extras.Count == 0) return false;

            // The timestamp plus six hex characters of a new GUID keep two runs in the same second
            // from sharing a staging folder.
            string staging = Path.Combine(Path.GetTempPath(), "RhinoLogs_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Guid.NewGuid().ToString("N").Substring(0, 6));
            try
            {
                Directory.CreateDirectory(staging);
                foreach (var src in chosen.Select(f => f.FullName).Concat(extras))
                {
                    // Files are copied flat by name with overwrite. When two chosen files share a
                    // name, the one copied later, which is the older log or an extra, replaces the
                    // earlier one in the zip.
                    try { File.Copy(src, Path.Combine(staging, Path.GetFileName(src)), true); }
                    catch { /* held open by another process - skip it */ }
                }
                // ZipFile.CreateFromDirectory throws if the destination file exists, so an earlier
                // zip of the same name is removed first.
                if (File.Exists(zipPath)) File.Delete(zipPath);
                // Passing false leaves out the staging folder's own name, so the files sit at the
                // root of the zip.
                ZipFile.CreateFromDirectory(staging, zipPath, CompressionLevel.Optimal, false);
                return File.Exists(zipPath);
            }
            finally
            {
                // The staging copies are removed whether zipping succeeded or threw; a failure to
                // delete them is ignored.
                try { Directory.Delete(staging, true); } catch { }
            }
        }

        // ------------------------------------------------------------------
        // Small helpers
        // ------------------------------------------------------------------

        private static string OsDescription()
        {
            // Reads the product name, display version, build and update revision from the
            // registry; any exception or a missing key falls back to OSVersion.VersionString.
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var k = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    if (k != null)
                    {
                        var product = k.GetValue("ProductName") as string;
                        var display = k.GetValue("DisplayVersion") as string;
                        var build = k.GetValue("CurrentBuild") as string;
                        var ubr = k.GetValue("UBR");
                        // When DisplayVersion is absent, the format leaves two spaces, for example
                        // "Windows 10 Pro  (build 19045.1)", and the Replace collapses them to
                        // one. UBR is a DWORD, so it is formatted as a number.
                        return string.Format("{0} {1} (build {2}.{3})", product, display, build, ubr).Replace("  ", " ");
                    }
            }
            catch { }
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// Under UAC, a filtered administrator token is not in the Administrator role, so this
        /// reports whether the process actually runs elevated. Any failure counts as not elevated.
        /// </summary>
        private static bool IsElevated()
        {
            try
            {
                using (var id = WindowsIdentity.GetCurrent())
                    return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch { return false; }
        }

        /// <summary>
        /// Null, empty strings, and values whose ToString is empty all print as (none). Other
        /// objects, such as registry DWORDs, print through ToString.
        /// </summary>
        private static string Show(object v)
        {
            var s = v as string ?? v?.ToString();
            return string.IsNullOrEmpty(s) ? "(none)" : s;
        }

        private static string Name(MsiProduct p)
        {
            // The first name that is not blank wins: DisplayName, then PackageName, then a fixed
            // fallback, so problem messages always name something.
            return new[] { p.DisplayName, p.PackageName }.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? "unnamed registration";
        }

        private static bool IsIncomplete(MsiProduct p)
        {
            // Registration is judged incomplete only by a missing InstallProperties key.
            return !p.HasInstallProperties;
        }

        private static string Verdict(MsiPackageStatus st)
        {
            switch (st.State)
            {
                case MsiPackageState.Ok:
                    return "OK (opens, ProductCode matches)";
                case MsiPackageState.Missing:
                    return "*** MISSING ***";
                case MsiPackageState.PathNotRecorded:
                    return "(no path registered)";
                default:
                    // Covers Unreadable, WrongProduct and Unknown. The byte count is shown only
                    // when Length is not the -1 default that marks an unknown size.
                    return "*** " + st.Label + " *** " + st.Detail + (st.Length >= 0 ? "  [" + st.Length.ToString("N0") + " bytes]" : "");
            }
        }

        private static int SafeCount(string dir, string pattern)
        {
            // -1 on any listing error lets callers tell an unreadable folder from an empty one.
            try { return Directory.GetFiles(dir, pattern, SearchOption.TopDirectoryOnly).Length; } catch { return -1; }
        }

        private static string[] SafeDirs(string dir)
        {
            // Lists only the immediate subfolders; an unreadable folder yields an empty array.
            try { return Directory.GetDirectories(dir); } catch { return new string[0]; }
        }

        private static string SafeLength(string file)
        {
            // Failures are shown in the report line instead of thrown, so one locked file does not
            // stop the listing.
            try { return new FileInfo(file).Length.ToString("N0") + " bytes"; }
            catch (Exception ex) { return "size unavailable: " + ex.Message; }
        }

        private static string[] SafeFiles(string dir)
        {
            // Searches every subfolder; a single access error anywhere in the tree makes the whole
            // result empty.
            try { return Directory.GetFiles(dir, "*", SearchOption.AllDirectories); } catch { return new string[0]; }
        }

        private static IEnumerable<FileInfo> SafeEnumerate(string dir, string pattern)
        {
            string[] files;
            // The listing is taken before any yield, because C# does not allow yield return inside
            // a try that has a catch. A failed listing simply ends the sequence.
            try { files = Directory.GetFiles(dir, pattern, SearchOption.TopDirectoryOnly); }
            catch { yield break; }
            // A path for which FileInfo cannot be built is skipped; the others are still yielded.
            foreach (var f in files) { FileInfo fi = null; try { fi = new FileInfo(f); } catch { } if (fi != null) yield return fi; }
        }

        /// <summary>
        /// Searched only at the top level of each temp root; matched by Directory.GetFiles
        /// wildcards.
        /// </summary>
        private static readonly string[] LogPatterns = new[]
        {
            "RhinoRepair*.log", "Rhino*.log", "dd_*.log", "MSI*.log"
        };

        /// <summary>
        /// Compared as whole file names, ignoring case, against every file found under a Package
        /// Cache folder.
        /// </summary>
        private static readonly string[] RhinoPayloadNames = new[]
        {
            "LanguagePack.msi", "rhino.msi", "rhiexec.msi", "RhinoSetup.msi", "Bootstrapper.exe"
        };
    }
}
