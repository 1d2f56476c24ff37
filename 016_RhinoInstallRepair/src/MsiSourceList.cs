using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RhinoInstallRepair
{
    /// <summary>
    /// Restores a product's Windows Installer source list - the installer service's pointer to
    /// where the original package lives - so that repair and uninstall can find the package again.
    /// </summary>
    static class MsiSourceList
    {
        // ---- the MSI Source List API (msi.dll) -------------------------------------------
        //
        // The documented way to edit a source list. The registry is written directly only when
        // the API itself refuses.

        const uint MSIINSTALLCONTEXT_MACHINE = 4;          // all users
        const uint MSICODE_PRODUCT = 0x00000000;
        const uint MSISOURCETYPE_NETWORK = 1;
        const uint ERROR_SUCCESS = 0;

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        static extern uint MsiSourceListSetInfoW(string szProductCodeOrPatchCode, string szUserSid,
                                                 uint dwContext, uint dwOptions,
                                                 string szProperty, string szValue);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        static extern uint MsiSourceListAddSourceExW(string szProductCodeOrPatchCode, string szUserSid,
                                                     uint dwContext, uint dwOptions,
                                                     string szSource, uint dwIndex);

        const string ClassesProducts = @"SOFTWARE\Classes\Installer\Products";

        // ---- finding the package ---------------------------------------------------------

        public static string Label(SourceListState s)
        {
            // Every state other than the two named ones is labelled as having no source list.
            switch (s)
            {
                case SourceListState.Ok: return "ok";
                case SourceListState.NoPackageName: return "NO PKG NAME";
                default: return "NO SOURCELIST";
            }
        }

        /// <summary>
        /// Where the original package actually is, judged by what is on disk. The candidates are
        /// searched in order: the recorded source directory, the install source, and then the
        /// package cache.
        /// </summary>
        public static PackageLocation FindPackage(MsiProduct p)
        {
            // Candidates are lazy, so the package cache is listed only when the recorded locations
            // yield no valid package.
            foreach (var dir in CandidateDirectories(p))
            {
                var hit = SearchDirectory(dir, p.ProductCode);
                if (hit != null)
                    return hit;
            }
            // Null means no candidate held a package validating for this product code.
            return null;
        }

        static IEnumerable<string> CandidateDirectories(MsiProduct p)
        {
            if (!string.IsNullOrEmpty(p.SourceDir))
                yield return p.SourceDir;
            if (!string.IsNullOrEmpty(p.InstallSource))
                yield return p.InstallSource;

            string cache = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData), "Package Cache");

            // The cache directory named "{GUID}v<version>".
            if (!string.IsNullOrEmpty(p.ProductCode))
            {
                if (!string.IsNullOrEmpty(p.DisplayVersion))
                    yield return Path.Combine(cache, p.ProductCode + "v" + p.DisplayVersion);

                // Then any cache directory whose name carries the product code.
                string bare = p.ProductCode.Trim('{', '}');
                string[] dirs;
                // A missing or unreadable package cache ends the enumeration, but the candidates
                // already yielded above have still been searched.
                try { dirs = Directory.GetDirectories(cache); }
                catch { yield break; }
                foreach (var d in dirs)
                    if (Path.GetFileName(d).IndexOf(bare, StringComparison.OrdinalIgnoreCase) >= 0)
                        yield return d;
            }
        }

        /// <summary>
        /// Looks first at the top level of the directory, then in all its subdirectories. Only a
        /// package that validates for this exact product code is taken.
        /// </summary>
        static PackageLocation SearchDirectory(string dir, string productCode)
        {
            if (string.IsNullOrEmpty(dir))
                return null;
            // The top level is searched first so a package sitting directly in the directory wins
            // over one nested deeper; the second pass rescans the top level as well.
            foreach (var depth in new[] { SearchOption.TopDirectoryOnly, SearchOption.AllDirectories })
            {
                string[] msis;
                try
                {
                    if (!Directory.Exists(dir))
                        return null;
                    msis = Directory.GetFiles(dir, "*.msi", depth);
                }
                catch { return null; }
                foreach (var msi in msis)
                    if (MsiDatabase.Validate(msi, productCode).State == MsiPackageState.Ok)
                        return new PackageLocation { Directory = Path.GetDirectoryName(msi),
                                                     FileName = Path.GetFileName(msi) };
            }
            return null;
        }

        // ---- restoring the pointer --------------------------------------------------------

        /// <summary>
        /// Reattaches the product to the package where it is: through the MSI API, or, if that
        /// refuses, by writing the source list to the registry directly.
        /// </summary>
        public static bool Restore(MsiProduct p, PackageLocation pkg, out string detail)
        {
            // The API and the registry fallback both receive the directory with exactly one
            // trailing backslash, e.g. "C:\Pkg\\" and "C:\Pkg" both become "C:\Pkg\".
            string dir = pkg.Directory.TrimEnd('\\') + "\\";

            uint rc = MsiSourceListSetInfoW(p.ProductCode, null, MSIINSTALLCONTEXT_MACHINE,
                                            MSICODE_PRODUCT, "PackageName", pkg.FileName);
            if (rc == ERROR_SUCCESS)
            {
                // If the directory is not listed as a network source, add it first in the list.
                // Existing entries are left as they are.
                if (!NetSourceListed(p, dir))
                    MsiSourceListAddSourceExW(p.ProductCode, null, MSIINSTALLCONTEXT_MACHINE,
                                              MSISOURCETYPE_NETWORK, dir, 1);
                // LastUsedSource is set only when the product had no recorded source directory, so
                // a directory it already knew is not replaced.
                if (string.IsNullOrEmpty(p.SourceDir))
                    MsiSourceListSetInfoW(p.ProductCode, null, MSIINSTALLCONTEXT_MACHINE,
                                          MSISOURCETYPE_NETWORK, "LastUsedSource", dir);
                detail = "via MsiSourceListSetInfo";
                return true;
            }

            string apiDetail = "MsiSourceListSetInfo returned " + rc;
            // Fall back to writing the same values to the registry directly.
            if (WriteRegistry(p, pkg.FileName, dir, out detail))
            {
                detail = "written directly to the registry (" + apiDetail + ")";
                return true;
            }
            detail = apiDetail + "; " + detail;
            return false;
        }

        static bool NetSourceListed(MsiProduct p, string dir)
        {
            // Without a packable product code the Net key cannot be located, so the directory
            // counts as unlisted and is added.
            string guid = MsiInventory.PackGuid(p.ProductCode);
            if (guid == null)
                return false;
            try
            {
                // The 64-bit view is opened explicitly so a 32-bit process reads the same
                // Installer keys the service uses, not the redirected ones.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var net = hklm.OpenSubKey(ClassesProducts + "\\" + guid + "\\SourceList\\Net"))
                {
                    if (net == null) return false;
                    // Compared without trailing backslashes.
                    foreach (var name in net.GetValueNames())
                    {
                        string v = net.GetValue(name) as string;
                        // Entries that are not strings are skipped; the comparison ignores case
                        // and trailing backslashes.
                        if (v != null && string.Equals(v.TrimEnd('\\'), dir.TrimEnd('\\'),
                                                       StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                    return false;
                }
            }
            catch { return false; }
        }

        static bool WriteRegistry(MsiProduct p, string packageName, string dir, out string detail)
        {
            detail = null;
            string guid = MsiInventory.PackGuid(p.ProductCode);
            if (guid == null)
            {
                detail = "cannot pack ProductCode " + p.ProductCode;
                return false;
            }
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // CreateSubKey creates the SourceList key when it is missing, so a product
                    // with no source list at all gets one.
                    using (var key = hklm.CreateSubKey(ClassesProducts + "\\" + guid + "\\SourceList"))
                    {
                        if (key == null)
                        {
                            detail = "could not open " + ClassesProducts + "\\" + guid;
                            return false;
                        }
                        key.SetValue("PackageName", packageName, RegistryValueKind.String);
                        // The "n;1;" prefix marks the last used source as network entry 1, the
                        // value written under Net just below.
                        key.SetValue("LastUsedSource", "n;1;" + dir, RegistryValueKind.ExpandString);
                        using (var net = key.CreateSubKey("Net"))
                            net.SetValue("1", dir, RegistryValueKind.ExpandString);
                        using (var media = key.CreateSubKey("Media"))
                            if (media.GetValue("1") == null)
                                media.SetValue("1", ";", RegistryValueKind.String);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                detail = ex.Message;
                return false;
            }
        }
    }
}
