/*
 * Locates and creates the plug-in's folders on disk, installs default resource files, reads
 * embedded manifest resources, opens paths in the OS shell and watches single files for changes.
 * Folder properties cache their path in static fields on first access and create missing
 * directories through EnsureFolder, and they return paths ending in the directory separator so
 * callers can append file names directly. EnsureDefaultResources first compares a version file in
 * the resources folder with ResourceVersion and wipes that folder on a mismatch, then writes each
 * default file only where none exists. Watchers live in a shared list guarded by a lock, and the
 * disposer returned by WatchFile removes its own entry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Eto.Forms;
using Eto.Drawing;

using Rhino.Runtime;
using System.Reflection;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.UI;

namespace Grasshopper
{
    public static class Folders
    {
        #region fields

        /// <summary>
        /// Kept as a string so it works with EndsWith(string) and plain concatenation when building
        /// paths.
        /// </summary>
        private static readonly string Slash = Path.DirectorySeparatorChar.ToString();
        /// <summary>
        /// Each cached path stays null until its property is first read, after which the stored
        /// value is returned unchanged.
        /// </summary>
        private static string _grasshopperDll;
        private static string _grasshopperRhp;
        private static string _grasshopperPluginFolder;
        private static string _grasshopperStylingFolder;
        private static string _grasshopperSettingsFolder;
        private static string _grasshopperResourcesFolder;
        private static string _grasshopperDiagnosticsFolder;
        private static string _grasshopperLocalAppDataFolder;
        private static string _grasshopperRoamingAppDataFolder;
        /// <summary>
        /// Written to the "version" file in the resources folder; any other number found there,
        /// including 0 for a missing or unreadable file, makes ValidateResources wipe the folder.
        /// Example: the file holds "1", 1 != 2, so everything is deleted and "2" is written back.
        /// </summary>
        private const int ResourceVersion = 2;
        /// <summary>
        /// Also used as the lock object in WatchFile and WatcherDisposer.Dispose, so all additions
        /// and removals are serialised.
        /// </summary>
        private static readonly List<WatcherPair> _watchers = new List<WatcherPair>();

        #endregion

        #region locations

        /// <summary>
        /// Returns root + name with a separator after each part and creates both levels if needed.
        /// Example with a backslash separator: root "C:\a" and name "Styles" become "C:\a\" and
        /// "Styles\", giving "C:\a\Styles\".
        /// </summary>
        private static string EnsureFolder(string root, string name)
        {
            if (!root.EndsWith(Slash))
            {
                root += Slash;
            }

            // A trailing separator on name makes the returned folder end in one too, which the
            // callers rely on when they concatenate file names.
            if (!name.EndsWith(Slash))
            {
                name += Slash;
            }

            if (!Directory.Exists(root))
                Directory.CreateDirectory(root);

            var folder = root + name;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return folder;
        }

        /// <summary>
        /// Gets the exact path where Grasshopper plugin assembly is located.
        /// </summary>
        public static string PluginFolder
        {
            get
            {
                if (_grasshopperPluginFolder == null)
                {
                    // Assembly.Location is an empty string for an assembly loaded from memory, so
                    // the directory comes back empty and the exception below is thrown instead of
                    // caching a useless path.
                    var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (string.IsNullOrWhiteSpace(path))
                    {
                        throw new InvalidOperationException("Grasshopper.dll was not loaded from the disk.");
                    }

                    if (!path.EndsWith(Slash))
                    {
                        path += Slash;
                    }

                    _grasshopperPluginFolder = path;
                }

                return _grasshopperPluginFolder;
            }
        }

        internal static bool IsInSourceFolder
        {
            get
            {
                var fld = PluginFolder.ToLowerInvariant();
                // The path is lowercased first, and the result is true only when all three
                // substrings appear somewhere in it.
                return fld.Contains("dev") && fld.Contains("teltera") && fld.Contains("bin");
            }
        }

        /// <summary>
        /// Gets the exact path to Grasshopper.dll's location.
        /// </summary>
        public static string DllAssembly
        {
            get
            {
                if (_grasshopperDll == null)
                {
                    _grasshopperDll = Assembly.GetExecutingAssembly().Location;
                }

                return _grasshopperDll;
            }
        }

        /// <summary>
        /// Gets the exact path to Grasshopper plugin assembly.
        /// </summary>
        public static string RhpAssembly
        {
            get
            {
                if (_grasshopperRhp == null)
                {
                    // The .rhp file is expected in the same folder as the executing assembly. If
                    // it is missing, the exception leaves the cache null, so every later read
                    // repeats the check.
                    var path = PluginFolder + "Grasshopper2Plugin.rhp";
                    if (!File.Exists(path))
                    {
                        throw new FileNotFoundException("The grasshopper plugin assembly wasn't where it was supposed to be.");
                    }

                    _grasshopperRhp = path;
                }

                return _grasshopperRhp;
            }
        }

        /// <summary>
        /// Gets the id of the Grasshopper plugin.
        /// </summary>
        public static Guid GrasshopperPluginId
        {
            // A new Guid is built on each read, but always from the same string, so every call
            // returns an equal value.
            get { return new Guid("8307876d-a461-4daa-bb77-eb3715925513"); }
        }

        /// <summary>
        /// Root of the user's local application data directory, typically not user visible.
        /// Files in this folder will typically not move with the user across machines, but
        /// will persist as long as the user's Windows account does persist on a single machine.
        /// </summary>
        public static string LocalAppDataFolder
        {
            get
            {
                if (_grasshopperLocalAppDataFolder == null)
                {
                    // SpecialFolderOption.Create makes the system folder if it is missing;
                    // EnsureFolder then adds the "Grasshopper2" subfolder.
                    _grasshopperLocalAppDataFolder = EnsureFolder(
                      Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                        Environment.SpecialFolderOption.Create),
                      "Grasshopper2"
                    );
                }

                return _grasshopperLocalAppDataFolder;
            }
        }

        /// <summary>
        /// Root of the user's roaming application data directory, typically not user visible 
        /// but may move with the user across machines.
        /// 
        /// This is where user settings and config go, Styles, Resources and such.
        /// </summary>
        public static string RoamingAppDataFolder
        {
            get
            {
                if (_grasshopperRoamingAppDataFolder == null)
                {
                    // Settings, Styles, Diagnostics and Resources are all nested under this
                    // roaming folder.
                    _grasshopperRoamingAppDataFolder = EnsureFolder(
                      Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                        Environment.SpecialFolderOption.Create),

                      "Grasshopper2"
                    );
                }

                return _grasshopperRoamingAppDataFolder;
            }
        }

        /// <summary>
        /// Gets the user settings folder available on this machine.
        /// </summary>
        public static string SettingsFolder
        {
            get
            {
                if (_grasshopperSettingsFolder == null)
                {
                    // The subfolder is created only on the first read; if it is deleted later in
                    // the session, the cached path is still returned without being recreated.
                    _grasshopperSettingsFolder = EnsureFolder(RoamingAppDataFolder, "Settings");
                }

                return _grasshopperSettingsFolder;
            }
        }

        /// <summary>
        /// Gets the location on disk where custom styles can be installed in order to skin the Grasshopper UI.
        /// </summary>
        public static string StylesFolder
        {
            get
            {
                if (_grasshopperStylingFolder == null)
                {
                    _grasshopperStylingFolder = EnsureFolder(RoamingAppDataFolder, "Styles");
                }

                return _grasshopperStylingFolder;
            }
        }

        /// <summary>
        /// Gets the location on disk where diagnostics are stored.
        /// </summary>
        public static string DiagnosticsFolder
        {
            get
            {
                if (_grasshopperDiagnosticsFolder == null)
                {
                    _grasshopperDiagnosticsFolder = EnsureFolder(RoamingAppDataFolder, "Diagnostics");
                }

                return _grasshopperDiagnosticsFolder;
            }
        }

        /// <summary>
        /// Gets the location on disk where Grasshopper caches all shared resources.
        /// Subfolders of this directory are defined in the <see cref="Grasshopper.ResourceFolder"/> enum.
        /// </summary>
        public static string ResourcesFolder
        {
            get
            {
                if (_grasshopperResourcesFolder == null)
                {
                    _grasshopperResourcesFolder = EnsureFolder(RoamingAppDataFolder, "Resources");
                }

                return _grasshopperResourcesFolder;
            }
        }

        /// <summary>
        /// Gets the location of a specific resource folder on disk.
        /// </summary>
        public static string ResourceFolder(ResourceFolder folder)
        {
            // Not cached: every call goes through EnsureFolder, so a deleted subfolder is created
            // again. An enum value without a case here reaches the ArgumentOutOfRangeException
            // below.
            switch (folder)
            {
                case Grasshopper.ResourceFolder.Fonts:
                    return EnsureFolder(ResourcesFolder, "Fonts");
                case Grasshopper.ResourceFolder.Skins:
                    return EnsureFolder(ResourcesFolder, "Skins");
                case Grasshopper.ResourceFolder.Crystals:
                    return EnsureFolder(ResourcesFolder, "Crystals");
                case Grasshopper.ResourceFolder.Colours:
                    return EnsureFolder(ResourcesFolder, "Colours");
                case Grasshopper.ResourceFolder.Templates:
                    return EnsureFolder(ResourcesFolder, "Templates");
                case Grasshopper.ResourceFolder.Documentation:
                    return EnsureFolder(ResourcesFolder, "Documentation");
            }

            throw new ArgumentOutOfRangeException(nameof(folder), folder, null);
        }

        /// <summary>
        /// Points into the plugin folder and, unlike the other locations, is neither cached nor
        /// created.
        /// </summary>
        public static string DocumentationFolder =>
            PluginFolder + $"Documentation{Slash}";

        /// <summary>
        /// Tries three sources in order: the "WorkingFolder" setting, then an English subfolder of
        /// "Grasshopper2DocumentationUnfinished" in the parent of the plugin folder, then, only
        /// when askIfMissing is true, a folder picked by the user.
        /// </summary>
        internal static string DocumentationWipFolder(bool askIfMissing)
        {
            var settings = SettingsFile.InDefaultFolder("DocumentationEditor");
            var wd = settings.Get("WorkingFolder", string.Empty);

            if (string.IsNullOrWhiteSpace(wd))
            {
                // Look for the unfinished documentation folder next to the plugin folder.

                var dir = new DirectoryInfo(PluginFolder);
                // This fallback runs only when the setting is blank, and a folder found here is
                // returned without being saved to the settings.
                var docInReview = dir.Parent.GetDirectories("Grasshopper2DocumentationUnfinished").FirstOrDefault();
                if (docInReview != null)
                {
                    var lang = docInReview.GetDirectories("English").FirstOrDefault();
                    if (lang != null) return lang.FullName + Slash;
                }
            }

            // Otherwise we await user input.
            if (askIfMissing)
            {
                // A stored path that no longer exists also triggers the dialog, not only an empty
                // setting.
                if (string.IsNullOrWhiteSpace(wd) || !Directory.Exists(wd))
                {
                    var dialog = new SelectFolderDialog { Title = "Documentation Work-In-Progress folder" };
                    if (dialog.ShowDialog(Editor.ThisOrRhino) != DialogResult.Ok)
                    {
                        // Cancelling, or picking a blank or non-existent folder below, returns
                        // null and leaves the setting unchanged.
                        return null;
                    }

                    wd = dialog.Directory;
                    if (string.IsNullOrWhiteSpace(wd) || !Directory.Exists(wd))
                        return null;

                    settings.Set("WorkingFolder", wd);
                }
            }

            // Without askIfMissing the setting's value is returned as read, without checking that
            // the directory exists.
            return wd;
        }

        /// <summary>
        /// Rebuilt through EnsureFolder on every read, so it creates a "Components" folder beside
        /// the assembly if none is there.
        /// </summary>
        public static string CoreComponentsFolder => EnsureFolder(PluginFolder, "Components");
        #endregion

        #region installation

        /// <summary>
        /// Call this method in order to instate default resources to the Grasshopper resources location.
        /// </summary>
        public static string[] EnsureDefaultResources()
        {
            // Must run before the Instate calls so a wiped folder is refilled in the same call.
            ValidateResources();

            // Collects the full paths of files written by this call only. Existing files are never
            // overwritten, so a second call right after a successful first one contributes no
            // paths from the methods that skip existing files.
            var instated = new List<string>();
            instated.AddRange(InstateFonts());
            instated.AddRange(InstateDisplaySkins());
            instated.AddRange(InstatePreviewCrystals());
            instated.AddRange(InstateDocumentTemplates());
            instated.AddRange(InstateDocumentationFiles());
            instated.AddRange(InstateFontPreviewPangrams());

            return instated.ToArray();
        }

        private static void ValidateResources()
        {
            if (CurrentResourcesVersion() != ResourceVersion)
                WipeResourcesDirectory();
        }

        private static int CurrentResourcesVersion()
        {
            try
            {
                // A file whose trimmed text Maths.Parse rejects counts as version 0 and so forces
                // a wipe.
                var x = File.ReadAllText(ResourcesFolder + "version").Trim();
                if (Maths.Parse(x, out int value))
                    return value;
                return 0;
            }
            catch (Exception e)
            {
                // On a first run the version file does not exist, so reading it throws; the
                // failure is logged and 0 is returned, which triggers a wipe that creates the
                // file.
                Logger.Add(Level.Exception, $"Resources version check failed.");
                Logger.Add(e);
                return 0;
            }
        }

        private static void WipeResourcesDirectory()
        {
            try
            {
                var dir = ResourcesFolder;
                // Subfolders are deleted recursively and then every file, including the old
                // version file, so nothing from the previous layout survives.
                foreach (var subdir in Directory.GetDirectories(dir))
                {
                    var di = new DirectoryInfo(subdir);
                    di.Delete(true);
                }

                foreach (var file in Directory.GetFiles(dir))
                {
                    File.Delete(file);
                }

                // Written last, so the new version exists only after cleaning succeeded. If a
                // delete throws first, the mismatch remains and the next validation wipes again.
                File.WriteAllText(dir + "version", ResourceVersion.ToString());
            }
            catch (Exception e)
            {
                Logger.Add(Level.Exception, $"Resources directory cleaning failed.");
                Logger.Add(e);
            }
        }

        private static IEnumerable<string> InstateFontPreviewPangrams()
        {
            return new List<string>();
        }

        private static IEnumerable<string> InstateDocumentTemplates()
        {
            return new List<string>();
        }

        private static IEnumerable<string> InstatePreviewCrystals()
        {
            // The file name is taken from the last two dot-separated parts of the resource name.
            // Example: "A.Resources.Crystals.Glass.3dm" splits to [..., "Glass", "3dm"] and is
            // written as "Glass.3dm".
            var resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            var folder = ResourceFolder(Grasshopper.ResourceFolder.Crystals);
            var pushed = new List<string>();

            foreach (var key in resources)
            {
                if (key.WildcardMatch("*.Crystals.*.3dm"))
                {
                    var token = key.Split('.');
                    var file = token[token.Length - 2] + ".3dm";
                    try
                    {
                        var loc = folder + file;
                        // Existing files are left alone, so edits made on disk survive; only a
                        // version-triggered wipe replaces them.
                        if (File.Exists(loc))
                            continue;

                        // GetResourceAsBytes has already logged a null result, so the resource is
                        // simply skipped.
                        var content = GetResourceAsBytes(null, key);
                        if (content == null)
                            continue;

                        File.WriteAllBytes(loc, content);
                        pushed.Add(loc);
                    }
                    catch (Exception e)
                    {
                        // Each resource's failure is logged and the loop continues with the next
                        // one.
                        Logger.Add(Level.Exception, $"Crystal factory default write failed: {key}");
                        Logger.Add(e);
                    }
                }
            }

            return pushed;
        }

        /// <summary>
        /// Reads a comma-separated family list written by InstateFonts and appends a generic
        /// family. Example: a file holding "A, B" gives "A, B, sans-serif". Any failure, such as a
        /// missing file, yields the generic name alone. The three methods below follow the same
        /// pattern.
        /// </summary>
        internal static string TypefaceSansSerifCascade()
        {
            try
            {
                return File.ReadAllText(ResourceFolder(Grasshopper.ResourceFolder.Fonts) + "SansSerif.txt").Trim() + ", sans-serif";
            }
            catch
            {
                return "sans-serif";
            }
        }

        internal static string TypefaceSerifCascade()
        {
            try
            {
                return File.ReadAllText(ResourceFolder(Grasshopper.ResourceFolder.Fonts) + "Serif.txt").Trim() + ", serif";
            }
            catch
            {
                return "serif";
            }
        }

        internal static string TypefaceMonospaceCascade()
        {
            try
            {
                return File.ReadAllText(ResourceFolder(Grasshopper.ResourceFolder.Fonts) + "Monospace.txt").Trim() + ", monospace";
            }
            catch
            {
                return "monospace";
            }
        }

        internal static string TypefaceScriptCascade()
        {
            try
            {
                return File.ReadAllText(ResourceFolder(Grasshopper.ResourceFolder.Fonts) + "Script.txt").Trim() + ", cursive";
            }
            catch
            {
                return "cursive";
            }
        }

        private static IEnumerable<string> InstateDisplaySkins()
        {
            return new List<string>();
        }

        private static IEnumerable<string> InstateDocumentationFiles()
        {
            var resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            var folder = ResourceFolder(Grasshopper.ResourceFolder.Documentation);
            var dumped = new List<string>();

            foreach (var key in resources)
            {
                if (key.WildcardMatch("*.Documentation.*.css"))
                {
                    // Same naming rule as for crystals, but the resource is read as text and
                    // written with a ".css" extension.
                    var token = key.Split('.');
                    var file = token[token.Length - 2] + ".css";
                    try
                    {
                        var loc = folder + file;
                        if (File.Exists(loc))
                            continue;

                        var cont = GetResourceAsString(null, key);
                        if (cont == null)
                            continue;

                        File.WriteAllText(loc, cont);
                        dumped.Add(loc);
                    }
                    catch (Exception e)
                    {
                        Logger.Add(Level.Exception, $"Documentation CSS factory default write failed: {key}");
                        Logger.Add(e);
                    }
                }
            }

            return dumped;
        }

        private static IEnumerable<string> InstateFonts()
        {
            // These four files are what the Typeface*Cascade methods read back, and each is
            // written only if missing.
            var folder = ResourceFolder(Grasshopper.ResourceFolder.Fonts);

            var f0 = folder + "SansSerif.txt";
            var f1 = folder + "Serif.txt";
            var f2 = folder + "Monospace.txt";
            var f3 = folder + "Script.txt";

            var names = new List<string>(4);
            // A single try covers all four writes, so a failure stops the remaining ones; the
            // paths written before it are still returned.
            try
            {
                if (!File.Exists(f0))
                {
                    File.WriteAllText(f0, "Segoe UI, Bahnschrift, Helvetica Neue, Lucida Grande");
                    names.Add(f0);
                }

                if (!File.Exists(f1))
                {
                    File.WriteAllText(f1, "Palatino, Constantia, Cambria, Times New Roman");
                    names.Add(f1);
                }

                if (!File.Exists(f2))
                {
                    File.WriteAllText(f2, "Consolas, Lucida Console, Menlo, Andale Mono");
                    names.Add(f2);
                }

                if (!File.Exists(f3))
                {
                    File.WriteAllText(f3, "Segoe Print, Noteworthy Bold, Comic Neue");
                    names.Add(f3);
                }

            }
            catch (Exception e)
            {
                Logger.Add(Level.Exception, $"Typeface cascade write failed: {e.Message}");
                Logger.Add(e);
            }

            return names;
        }
        #endregion

        #region resources

        /// <summary>
        /// Finds the manifest resource name which best matches the hint.
        /// </summary>
        public static string TryFindResourceUri(Assembly assembly, string hint)
        {
            // A null assembly means the executing assembly, here and in every resource helper
            // below.
            if (assembly == null)
                assembly = Assembly.GetExecutingAssembly();

            var uris = assembly.GetManifestResourceNames();
            foreach (var uri in uris)
            {
                // First pass: an exact, case-sensitive match returns immediately.
                if (string.Equals(hint, uri, StringComparison.Ordinal))
                    return uri;
            }

            string caseMatch = null;
            string dotMatch = null;
            string endMatch = null;
            // Second pass ranks an exact match ignoring case, then a name ending in "." + hint,
            // then any name ending in hint. Within a rank, a later name overwrites an earlier one.
            // Example: hint "icon.png" with "A.Icon.png" and "A.bigicon.png" gives "A.Icon.png" as
            // the dot match.
            foreach (var uri in uris)
            {
                if (string.Equals(hint, uri, StringComparison.OrdinalIgnoreCase))
                    caseMatch = uri;
                else if (uri.EndsWith("." + hint, StringComparison.OrdinalIgnoreCase))
                    dotMatch = uri;
                else if (uri.EndsWith(hint, StringComparison.OrdinalIgnoreCase))
                    endMatch = uri;
            }

            // Null when no name matches at all.
            return caseMatch ?? dotMatch ?? endMatch;
        }

        /// <summary>
        /// Finds all manifest resource names which match the wildcard pattern.
        /// </summary>
        public static IEnumerable<string> TryFindResourceUris(Assembly assembly, string pattern)
        {
            if (assembly == null)
                assembly = Assembly.GetExecutingAssembly();

            var uris = assembly.GetManifestResourceNames();
            // Being an iterator, nothing runs, not even the null-assembly substitution, until the
            // result is enumerated.
            foreach (var uri in uris)
            {
                if (uri.WildcardMatch(pattern))
                    yield return uri;
            }
        }

        public static string GetResourceAsString(Assembly assembly, string location)
        {
            if (assembly == null)
                assembly = Assembly.GetExecutingAssembly();

            try
            {
                // GetManifestResourceStream returns null for an unknown name, and the StreamReader
                // constructor then throws, which is caught, logged and returned as null.
                using (var stream = assembly.GetManifestResourceStream(location))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.Add(e, "Resource could not be accessed: " + assembly.FullName + "→" + location);
                return null;
            }
        }

        public static Bitmap GetResourceAsBitmap(Assembly assembly, string location)
        {
            if (assembly == null)
                assembly = Assembly.GetExecutingAssembly();

            try
            {
                // Bytes that don't form an image make the constructor throw, which is logged here,
                // and null is returned.
                return new Bitmap(GetResourceAsBytes(assembly, location));
            }
            catch (Exception e)
            {
                Logger.Add(e, "Resource does not represent a valid image: " + assembly.FullName + "→" + location);
                return null;
            }
        }

        public static byte[] GetResourceAsBytes(Assembly assembly, string location)
        {
            if (assembly == null)
                assembly = Assembly.GetExecutingAssembly();

            try
            {
                using (var stream = assembly.GetManifestResourceStream(location))
                using (var reader = new BinaryReader(stream))
                {
                    // Reads the whole resource in one call, using the stream's length cast to int
                    // as the byte count.
                    return reader.ReadBytes((int)stream.Length);
                }
            }
            catch (Exception e)
            {
                Logger.Add(e, "Resource could not be accessed: " + assembly.FullName + "→" + location);
                return null;
            }
        }

        public static Stream GetResourceAsStream(Assembly assembly, string location)
        {
            if (assembly == null)
                assembly = Assembly.GetExecutingAssembly();

            try
            {
                // The caller owns the returned stream and must dispose it; an unknown name returns
                // null without throwing.
                return assembly.GetManifestResourceStream(location);
            }
            catch (Exception e)
            {
                Logger.Add(e, "Resource could not be accessed: " + assembly.FullName + "→" + location);
                return null;
            }
        }
        #endregion

        #region os shell

        /// <summary>
        /// Wraps an argument in quotes following Windows command-line rules: backslashes before a
        /// quote are doubled and the quote is escaped, and trailing backslashes are doubled so they
        /// don't escape the closing quote. Example: C:\dir\ becomes "C:\dir\\".
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            var escaped = Regex.Replace(argument, @"(\\*)""", "$1$1\\\"");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        public static void ShowUrlInOsBrowser(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            try
            {
                // On macOS the system "open" command is used; elsewhere the URL is passed to the
                // shell. Any exception is ignored.
                if (HostUtils.RunningOnOSX)
                    System.Diagnostics.Process.Start("open", QuoteArgument(url));
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { UseShellExecute = true, FileName = url });
            }
            catch
            {
            }
        }

        public static void ShowFileInOsFileViewer(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            try
            {
                // "-R" reveals the file in its folder on macOS; on other systems explorer's
                // /select selects it.
                if (HostUtils.RunningOnOSX)
                    System.Diagnostics.Process.Start("open", "-R " + QuoteArgument(filePath));
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = "explorer",
                        Arguments = "/e, /select, \"" + filePath + "\""
                    });
            }
            catch
            {
            }
        }

        public static void ShowDirectoryInOsFileViewer(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
                return;

            try
            {
                if (HostUtils.RunningOnOSX)
                    System.Diagnostics.Process.Start("open", QuoteArgument(directory));
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = "explorer",
                        Arguments = "/e, \"" + directory + "\""
                    });
            }
            catch (Exception e)
            {
                // Unlike the two methods above, a failure here is logged instead of ignored.
                Logger.Add(e, "ShowDirectoryInOsFileViewer()");
            }
        }
        #endregion

        #region file watching

        /// <summary>
        /// Watch a single file for changes. Dispose of the returned object to stop watching.
        /// </summary>
        public static IDisposable WatchFile(string filePath, Action<string> changed, Action<string> created, Action<string> deleted, Action<string> renamed)
        {
            try
            {
                // The watcher covers the file's directory, filtered to the file name and excluding
                // subdirectories, so only that one file raises events.
                var directory = Path.GetDirectoryName(filePath);
                var name = Path.GetFileName(filePath);
                var filters = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
                // FileSystemWatcher throws if the directory does not exist; that and any other
                // failure end in the catch below, which returns null.
                var watcher = new FileSystemWatcher(directory, name) { NotifyFilter = filters, IncludeSubdirectories = false };

                if (changed != null)
                    watcher.Changed += (sender, e) => changed(e.FullPath);
                if (created != null)
                    watcher.Created += (sender, e) => created(e.FullPath);
                if (deleted != null)
                    watcher.Deleted += (sender, e) => deleted(e.FullPath);
                if (renamed != null)
                    watcher.Renamed += (sender, e) => renamed(e.FullPath);

                // The watcher is registered before events are enabled. The list keeps it
                // referenced, while the disposer holds only the id.
                var pair = new WatcherPair(watcher);
                lock (_watchers)
                {
                    _watchers.Add(pair);
                }

                // Callbacks run on the watcher's background threads, not on the UI thread.
                watcher.EnableRaisingEvents = true;
                return new WatcherDisposer(pair._id);
            }
            catch
            {
                // Callers must check for null, since any failure returns no disposer.
                return null;
            }
        }

        /// <summary>
        /// A struct, so copies in and out of the list share the same watcher reference and are
        /// matched only by _id.
        /// </summary>
        private struct WatcherPair
        {
            public readonly Guid _id;
            public readonly FileSystemWatcher _watcher;

            public WatcherPair(FileSystemWatcher watcher)
            {
                _watcher = watcher;
                _id = Guid.NewGuid();
            }
        }

        private sealed class WatcherDisposer : IDisposable
        {
            private readonly Guid _id;

            public WatcherDisposer(Guid id)
            {
                _id = id;
            }

            /// <summary>
            /// Looks up the entry by id, disposes its watcher and removes it. A second Dispose
            /// finds no entry and does nothing.
            /// </summary>
            public void Dispose()
            {
                lock (_watchers)
                {
                    for (int i = 0; i < _watchers.Count; i++)
                    {
                        if (_watchers[i]._id == _id)
                        {
                            _watchers[i]._watcher.Dispose();
                            _watchers[i]._watcher.EnableRaisingEvents = false;
                            _watchers.RemoveAt(i);
                            return;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
