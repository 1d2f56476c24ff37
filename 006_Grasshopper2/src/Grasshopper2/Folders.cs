/*
 * Resolves and creates the folders Grasshopper2 uses: the plugin folder and folders above it,
 * per-user roaming and local application data folders, and a resources tree, most of them cached
 * in static fields after the first lookup. Folder paths pass through SanitizeFolder so they end in
 * the platform separator and can be joined to file names by plain concatenation. A list of custom
 * documentation folders is loaded once from a text file in the settings folder and written back
 * after each edit. It also reads embedded manifest resources, writes default resource files, opens
 * URLs and paths in the operating system, and keeps file watchers in a locked list until their
 * returned disposer removes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Eto.Forms;
using Grasshopper2.Documentation;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Runtime;

namespace Grasshopper2
{
  public static class Folders
  {
    /// <summary>
    /// Separator for the current platform as a string, used both to test for a trailing separator
    /// and to join path segments.
    /// </summary>
    static readonly string Slash = Path.DirectorySeparatorChar.ToString();
    /// <summary>
    /// Lazily filled caches where null means not computed yet. No getter resets them, so a folder
    /// deleted after its first lookup is not recreated by that getter.
    /// </summary>
    static string _grasshopperDll;
    static string _grasshopperRhp;
    static string _grasshopperPluginFolder;
    static string _grasshopperSettingsFolder;
    static string _grasshopperSnippetsFolder;
    static string _grasshopperResourcesFolder;
    static string _grasshopperDiagnosticsFolder;
    static string _grasshopperLocalAppDataFolder;
    static string _grasshopperDisplayRulesFolder;
    static string _grasshopperDisplayStylesFolder;
    static string _grasshopperRoamingAppDataFolder;
    static string _sourceRepository;
    static string _grasshopperSkinsFolder;
    /// <summary>
    /// Null until LoadCustomDocFolders runs. After that it is the in-memory copy that every custom
    /// folder method reads and edits.
    /// </summary>
    static List<(string folder, bool enabled)> _customFolders;
    
    public const string DocumentationWipFolderName = "Documentation In Progress";
    /// <summary>
    /// Written into the resources version file by WipeResourcesDirectory.
    /// </summary>
    const int ResourceVersion = 2;

    /// <summary>
    /// Keeps each active watcher reachable and findable by id. Every access locks on the list
    /// itself.
    /// </summary>
    static readonly List<WatcherPair> _watchers = new();

    public static string SanitizeFolder(string folder)
    {
      // Appends the separator only when it is missing, so calling this twice is harmless. Null,
      // empty or whitespace input is returned unchanged. Example: "C:\Data" becomes "C:\Data\",
      // and "C:\Data\" stays as it is.
      return !string.IsNullOrWhiteSpace(folder) && !folder.EndsWith(Slash)
        ? folder + Slash
        : folder;
    }

    /// <summary>
    /// Creates the root and then root plus name if either is missing, and returns the combined path
    /// with a trailing separator. Example: root "/u/app" and name "Skins" give "/u/app/Skins/".
    /// Properties that call this without caching touch the disk on every read.
    /// </summary>
    static string EnsureFolder(string root, string name)
    {
      root = SanitizeFolder(root);
      name = SanitizeFolder(name);
      if (!Directory.Exists(root))
        Directory.CreateDirectory(root);
      string path = root + name;
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);
      return path;
    }

    /// <summary>
    /// The parent folder of Grasshopper2.dll. Since this folder is used a lot, it ends in a slash.
    /// </summary>
    /// <exception cref="InvalidOperationException">The assembly was not loaded from the disk.</exception>
    public static string PluginFolder
    {
      get
      {
        if (_grasshopperPluginFolder != null)
          return _grasshopperPluginFolder;
        // If no directory can be derived from the assembly location, the getter throws instead of
        // caching, so every later call tries again.
        string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (string.IsNullOrWhiteSpace(location))
          throw new InvalidOperationException("Grasshopper2.dll was not loaded from the disk.");
        _grasshopperPluginFolder = SanitizeFolder(location);
        return _grasshopperPluginFolder;
      }
    }

    /// <summary>
    /// This is a sub-folder of the Plugin where the Builtin components are defined.
    /// </summary>
    public static string CoreComponentsFolder => EnsureFolder(PluginFolder, "Components");

    public static string CoreSnippetsFolder => EnsureFolder(PluginFolder, "Snippets");

    /// <summary>
    /// Reading this runs the repository search the first time.
    /// </summary>
    internal static bool IsBuildFromSource => SourceRepositoryFolder != null;
    /// <summary>
    /// The parent repository folder. Ends in a slash. Walks upwards from the plugin folder for a
    /// developer environment with a separately located repository.
    /// Null if the plugin cannot be located inside a source repository.
    /// </summary>
    internal static string SourceRepositoryFolder
    {
      get
      {
        // An empty string caches a failed search so the upward walk is not repeated. The return
        // line maps that empty string back to null.
        if (_sourceRepository == null)
          _sourceRepository = FindSourceRepositoryFolder() ?? string.Empty;

        return _sourceRepository.Length > 0 ? _sourceRepository : null;
      }
    }

    static string FindSourceRepositoryFolder()
    {
      try
      {
        var dir = new DirectoryInfo(PluginFolder);
        // Checks the plugin folder and at most 11 ancestors for a
        // Grasshopper2Documentation/English subfolder. It returns the first folder that has one,
        // with a trailing separator. Example: a plugin in /src/repo/bin/Debug/ checks Debug, then
        // bin, then repo, and continues upward until a match, the root or the limit.
        for (int i = 0; i < 12 && dir != null; dir = dir.Parent, i++)
        {
          var candidate = SanitizeFolder(dir.FullName);
          if (System.IO.Directory.Exists(candidate + "Grasshopper2Documentation" + Slash + "English" + Slash))
            return candidate;
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and treated as not found.
        Diagnostics.Logger.Add(ex, nameof(Folders) + "." + nameof(FindSourceRepositoryFolder) + "()");
      }
      return null;
    }

    /// <summary>
    /// Nearest enclosing Documentation folder that has a repository folder between it and the plugin.
    /// Used to find the Strings folder for managed translations when running from source.
    /// </summary>
    internal static string StagedDocumentationFolder
    {
      get
      {
        string repo = SourceRepositoryFolder;
        if (repo == null) return null;

        // Walks up from the plugin folder while the candidate still starts with the repository
        // path, compared case-insensitively. It returns the nearest folder with a Documentation
        // subfolder, and stepping outside the repository ends the walk with null.
        for (var dir = new DirectoryInfo(PluginFolder); dir != null; dir = dir.Parent)
        {
          var cand = SanitizeFolder(dir.FullName);
          if (!cand.StartsWith(repo, StringComparison.InvariantCultureIgnoreCase))
            break;
          var path = cand + "Documentation" + Slash;
          if (Directory.Exists(path)) return path;
        }
        return null;
      }
    }

    public static string DllAssembly
    {
      get
      {
        // Caches the full path of the executing assembly file itself, not its folder.
        if (_grasshopperDll == null)
          _grasshopperDll = Assembly.GetExecutingAssembly().Location;

        return _grasshopperDll;
      }
    }

    public static string RhpAssembly
    {
      get
      {
        // The existence check happens only on the first successful call. After that the path is
        // cached and returned even if the file disappears. A missing file throws and leaves the
        // cache empty.
        if (_grasshopperRhp == null)
        {
          string dll = PluginFolder + "Grasshopper2Plugin.rhp";
          if (!File.Exists(dll))
            throw new FileNotFoundException(
              "The grasshopper plugin assembly wasn't where it was supposed to be.");
          _grasshopperRhp = dll;
        }

        return _grasshopperRhp;
      }
    }

    /// <summary>
    /// Builds a new Guid from a fixed string on each read.
    /// </summary>
    public static Guid GrasshopperPluginId => new("8307876D-A461-4DAA-BB77-EB3715925513");


    public static string LocalAppDataFolder
    {
      get
      {
        if (_grasshopperLocalAppDataFolder == null)
        {
          // The Create option asks the runtime to create the special folder if needed. The
          // Grasshopper2 subfolder is then ensured beneath it.
          var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create);
          _grasshopperLocalAppDataFolder = EnsureFolder(path, "Grasshopper2");
        }

        return _grasshopperLocalAppDataFolder;
      }
    }

    public static string RoamingAppDataFolder
    {
      get
      {
        if (_grasshopperRoamingAppDataFolder == null)
        {
          var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolderOption.Create);
          _grasshopperRoamingAppDataFolder = EnsureFolder(path, "Grasshopper2");
        }

        return _grasshopperRoamingAppDataFolder;
      }
    }

    public static string SettingsFolder
    {
      get
      {
        // Settings, snippets, styles, skins and display rules live under the roaming folder.
        // Unnamed files, diagnostics, resources and caches live under the local one.
        if (_grasshopperSettingsFolder == null)
          _grasshopperSettingsFolder = EnsureFolder(RoamingAppDataFolder, "Settings");

        return _grasshopperSettingsFolder;
      }
    }

    public static string UserSnippetsFolder
    {
      get
      {
        if (_grasshopperSnippetsFolder == null)
          _grasshopperSnippetsFolder = EnsureFolder(RoamingAppDataFolder, "Snippets");

        return _grasshopperSnippetsFolder;
      }
    }

    public static string DisplayStylesFolder
    {
      get
      {
        if (_grasshopperDisplayStylesFolder == null)
          _grasshopperDisplayStylesFolder = EnsureFolder(RoamingAppDataFolder, "Styles");

        return _grasshopperDisplayStylesFolder;
      }
    }

    public static string SkinsFolder
    {
      get
      {
        if (_grasshopperSkinsFolder == null)
          _grasshopperSkinsFolder = EnsureFolder(RoamingAppDataFolder, "Skins");

        return _grasshopperSkinsFolder;
      }
    }

    public static string DisplayRulesFolder
    {
      get
      {
        if (_grasshopperDisplayRulesFolder == null)
          _grasshopperDisplayRulesFolder = EnsureFolder(RoamingAppDataFolder, "Display Rules");

        return _grasshopperDisplayRulesFolder;
      }
    }
    
    /// <summary>
    /// Not cached, so the folder is recreated on every read if it was removed.
    /// </summary>
    public static string UnnamedFilesFolder => EnsureFolder(LocalAppDataFolder, "UnnamedFiles");

    public static string DiagnosticsFolder
    {
      get
      {
        if (_grasshopperDiagnosticsFolder == null)
          _grasshopperDiagnosticsFolder = EnsureFolder(LocalAppDataFolder, "Diagnostics");

        return _grasshopperDiagnosticsFolder;
      }
    }

    public static string ResourcesFolder
    {
      get
      {
        if (_grasshopperResourcesFolder == null)
          _grasshopperResourcesFolder = EnsureFolder(LocalAppDataFolder, "Resources");

        return _grasshopperResourcesFolder;
      }
    }

    public static string ResourceFolder(ResourceFolder folder)
    {
      // Each enum value maps to a subfolder of ResourcesFolder that is created on demand. Any
      // value other than the six listed throws.
      return folder switch
      {
        Grasshopper2.ResourceFolder.Fonts => EnsureFolder(ResourcesFolder, "Fonts"),
        Grasshopper2.ResourceFolder.Skins => EnsureFolder(ResourcesFolder, "Skins"),
        Grasshopper2.ResourceFolder.Crystals => EnsureFolder(ResourcesFolder, "Crystals"),
        Grasshopper2.ResourceFolder.Colours => EnsureFolder(ResourcesFolder, "Colours"),
        Grasshopper2.ResourceFolder.Templates => EnsureFolder(ResourcesFolder, "Templates"),
        Grasshopper2.ResourceFolder.Emaps => EnsureFolder(ResourcesFolder, "Emaps"),
        _ => throw new ArgumentOutOfRangeException(nameof(folder), folder, null)
      };
    }

    /// <summary>
    /// Finds the grasshopper documentation folder. When running from a source repository the
    /// repository documentation is used, otherwise the parent folders of the PluginFolder are
    /// searched for a Documentation\English folder.
    /// </summary>
    public static string DocumentationFolder
    {
      get
      {
        try
        {
          // A source repository takes precedence, and its path is returned without checking that
          // it exists.
          string repo = SourceRepositoryFolder;
          if (repo != null)
            return repo + "Grasshopper2Documentation" + Slash + "English" + Slash;

          // Otherwise walks from the plugin folder toward the root and returns the first ancestor
          // containing Documentation/English. Any exception during the walk becomes null.
          var candidate = new DirectoryInfo(PluginFolder);
          while (candidate.Exists)
          {
            var docs = candidate.FullName + Slash + "Documentation" + Slash + "English" + Slash;
            if (Directory.Exists(docs))
              return docs;

            candidate = candidate.Parent;
          }

          //just give up
          return null;
        }
        catch
        {
          return null;
        }
      }
    }

    public static string DocumentationAuthoringFolder
    {
      // Reads WorkingFolder from the DocumentationEditor settings, falling back to an empty string
      // when it is unset.
      get => SettingsFile.InDefaultFolder("DocumentationEditor")
                         .Get("WorkingFolder", string.Empty);
      set
      {
        var settings = SettingsFile.InDefaultFolder("DocumentationEditor");
        string oldFolder = settings.Get("WorkingFolder", string.Empty);
        // Blank or whitespace values clear the setting instead of being stored.
        if (string.IsNullOrWhiteSpace(value))
          settings.Set("WorkingFolder", (string)null);
        else
          settings.Set("WorkingFolder", value);
        settings.TrySaveSettingsToFile();
        // Both old and new values are read back from the settings. The change event fires only
        // when they differ by ordinal comparison, so assigning the current value again raises
        // nothing.
        string newFolder = settings.Get("WorkingFolder", string.Empty);
        if (!string.Equals(oldFolder, newFolder, StringComparison.Ordinal))
          DocumentationAuthoringFolderChanged?.Invoke(null, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Raised with a null sender, since the owning class is static.
    /// </summary>
    internal static event EventHandler DocumentationAuthoringFolderChanged;

    /// <summary>
    /// enumerates all of the documentation folders that are in the documentation tree
    /// </summary>
    public static IEnumerable<string> DocumentationCustomFolders
    {
      get
      {
        // Only enabled folders that exist are yielded, and a folder's English subfolder is
        // preferred when present. Example: "D:\Docs\" is trimmed to "D:\Docs" and tested as
        // "D:\Docs\English". If that subfolder is missing, "D:\Docs\" itself is returned.
        foreach ((string folder, bool enabled) in DocumentationCustomFolderSet)
        {
          if (!enabled || !Directory.Exists(folder))
            continue;
          string d = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "English";
          if (Directory.Exists(d))
            yield return d;
          else
            yield return folder;
        }
      }
    }

    /// <summary>
    /// enumerates all of the directories, whether or not they are enabled.
    /// </summary>
    public static IEnumerable<(string folder, bool enabled)> DocumentationCustomFolderSet
    {
      get
      {
        LoadCustomDocFolders();
        // Returns a copy so callers can keep enumerating while Add or Remove edits the underlying
        // list.
        return _customFolders.ToArray();
      }
    }

    /// <summary>
    /// Edits the custom documentation folder strings.
    /// </summary>
    /// <returns>true if the documentation was (possibly) modified</returns>
    public static bool EditCustomDocumentationFolders()
    {
      // The list control starts from a snapshot of the current set and writes back only through
      // UpdateSettings.
      var listControl = new CustomFolderList(DocumentationCustomFolderSet);

      var scrollable = new Scrollable
      {
        ExpandContentWidth = true,
        ExpandContentHeight = false,
        Content = listControl
      };

      var dialog = new Dialog<bool>()
      {
        Padding = 0,
        Title = "Custom Documentation Folders",
        Size = new(500, 200),
        MinimumSize = new(200, 200),
        Content = scrollable,
        Resizable = true,
        Minimizable = false,
        Maximizable = false,
        ShowInTaskbar = false
      };

      // Escape closes the dialog as cancelled and Enter as confirmed, and both mark the key as
      // handled.
      dialog.KeyDown += (_, e) =>
      {
        if (e.Key == Keys.Escape)
        {
          dialog.Close(false);
          e.Handled = true;
        }
        else if (e.Key == Keys.Enter)
        {
          dialog.Close(true);
          e.Handled = true;
        }
      };

      // Settings are updated only when the dialog result is true, but the method returns true in
      // every case.
      if (dialog.ShowModal())
        listControl.UpdateSettings();
      return true;
    }
    
    public static void AddCustomDocumentationFolder(string folder, bool enabled)
    {
      LoadCustomDocFolders();
      // Paths are matched case-insensitively. A match is replaced with the new spelling and flag
      // rather than duplicated, and every call rewrites the whole list to disk.
      for (int i = 0; i < _customFolders.Count; i++)
      {
        if (string.Equals(_customFolders[i].folder, folder, StringComparison.InvariantCultureIgnoreCase))
        {
          _customFolders[i] = (folder, enabled);    // update existing
          SaveCustomDocFolders();
          return;
        }
      }

      _customFolders.Add((folder, enabled));        // add new one
      SaveCustomDocFolders();
    }

    public static void RemoveCustomDocumentationFolder(string folder)
    {
      // Removes only the first case-insensitive match. An unknown folder leaves both the list and
      // the file untouched.
      LoadCustomDocFolders();
      for (int i = 0; i < _customFolders.Count; i++)
      {
        if (string.Equals(_customFolders[i].folder, folder, StringComparison.InvariantCultureIgnoreCase))
        {
          _customFolders.RemoveAt(i);
          SaveCustomDocFolders();
          return;
        }
      }
    }

    static void LoadCustomDocFolders()
    {
      // Loads at most once per process, so later edits to the file on disk are not picked up.
      if (_customFolders != null)
        return;
      try
      {
        // The list is assigned before reading starts. If reading fails, the partial or empty list
        // stays and no retry happens.
        _customFolders = new List<(string folder, bool enabled)>();
        string fileName = SettingsFolder + "CustomDocumentation.txt";
        if (File.Exists(fileName))
        {
          var lines = File.ReadAllLines(fileName);
          foreach (var line in lines)
          {
            if (string.IsNullOrWhiteSpace(line))
              continue;
            // Each line is one marker character followed by the path. The marker sets the enabled
            // flag, Substring(1) drops it, and Trim removes surrounding spaces. Lines starting
            // with anything else are ignored.
            if (line.StartsWith("✅"))
              _customFolders.Add((line.Substring(1).Trim(), true));
            else if (line.StartsWith("❎"))
              _customFolders.Add((line.Substring(1).Trim(), false));
          }
        }
      }
      catch
      {
      }
    }

    static void SaveCustomDocFolders()
    {
      // Does nothing before a load, so a list that was never loaded cannot overwrite the file.
      if (_customFolders == null)
        return;
      try
      {
        var fileName = SettingsFolder + "CustomDocumentation.txt";
        // An empty list deletes the file instead of writing an empty one. Failures are swallowed,
        // so the file can lag behind the in-memory list.
        if (_customFolders.Count == 0)
          File.Delete(fileName);
        else
        {
          var lines = new string[_customFolders.Count];
          for (int i = 0; i < lines.Length; i++)
            lines[i] = _customFolders[i].enabled ? "✅" + _customFolders[i].folder : "❎" + _customFolders[i].folder;
          File.WriteAllLines(fileName, lines);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Gets the file system path to the grasshopper documentation cache folder,
    /// ensuring its existence.
    /// </summary>
    public static string DocumentationCacheFolder => EnsureFolder(LocalAppDataFolder, "Documentation Caches");

    public static string[] EnsureDefaultResources()
    {
      // The version check may wipe the resources tree, so it must run before defaults are written
      // into that tree. The result lists only files newly written in this call.
      ValidateResources();

      var allWritten = new List<string>();
      RemoveTypefaceCascadeFiles();
      allWritten.AddRange(InstateDisplaySkins());
      allWritten.AddRange(InstatePreviewCrystals());
      allWritten.AddRange(InstateDocumentTemplates());
      allWritten.AddRange(InstateFontPreviewPangrams());
      return allWritten.ToArray();
    }

    static void ValidateResources()
    {
      // A version file that is missing or unreadable (read as 0), or that holds any number other
      // than 2, triggers a wipe.
      if (CurrentResourcesVersion() != 2)
        WipeResourcesDirectory();
    }

    static int CurrentResourcesVersion()
    {
      try
      {
        string versionFile = ResourcesFolder + "version";
        if (!File.Exists(versionFile))
          return 0;
        // The content is trimmed before parsing, and text that fails to parse yields 0.
        return Maths.Parse(File.ReadAllText(versionFile).Trim(), out int v) ? v : 0;
      }
      catch (Exception ex)
      {
        Diagnostics.Logger.Add(Diagnostics.Level.Exception, "Resources version check failed.");
        Diagnostics.Logger.Add(ex);
        return 0;
      }
    }

    static void WipeResourcesDirectory()
    {
      try
      {
        string root = ResourcesFolder;
        // Deletes every subfolder recursively, then every file, and only then writes the version
        // file. A failure partway skips the version write, so the next check wipes again.
        foreach (string dir in Directory.GetDirectories(root))
        {
          var fi = new DirectoryInfo(dir);
          fi.Delete(true);
        }

        foreach (string file in Directory.GetFiles(root))
          File.Delete(file);

        File.WriteAllText(root + "version", ResourceVersion.ToString());
      }
      catch (Exception ex)
      {
        Diagnostics.Logger.Add(Diagnostics.Level.Exception, "Resources directory cleaning failed.");
        Diagnostics.Logger.Add(ex);
      }
    }

    static IEnumerable<string> InstateFontPreviewPangrams()
    {
      return Array.Empty<string>();
    }

    static IEnumerable<string> InstateDocumentTemplates()
    {
      return Array.Empty<string>();
    }

    static IEnumerable<string> InstatePreviewCrystals()
    {
      // default Crystals .3dm files
      var resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
      string crystalFolder = ResourceFolder(Grasshopper2.ResourceFolder.Crystals);
      var written = new List<string>();

      foreach (string location in resources)
      {
        // Only resources whose names match *.Crystals.*.3dm are used, and the file name is the
        // segment before the extension. Example: "X.Resources.Crystals.Glass.3dm" becomes
        // "Glass.3dm".
        if (!location.WildcardMatch("*.Crystals.*.3dm"))
          continue;
        string[] parts = location.Split('.');
        string fileName = parts[parts.Length - 2] + ".3dm";
        try
        {
          string target = crystalFolder + fileName;
          // Existing files are never overwritten, so a user's changes to a crystal survive. A
          // failure on one resource is logged without stopping the rest.
          if (File.Exists(target))
            continue;
          byte[] data = GetResourceAsBytes(null, location);
          if (data == null)
            continue;
          File.WriteAllBytes(target, data);
          written.Add(target);
        }
        catch (Exception ex)
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Exception, $"Crystal factory default write failed: {location}");
          Diagnostics.Logger.Add(ex);
        }
      }

      return written;
    }

    static IEnumerable<string> InstateDisplaySkins()
    {
      return Array.Empty<string>();
    }

    /// <summary>
    /// Retires legacy Typeface.Cascade pref files that might still be hanging around in the
    /// resources\fonts folder. These are no longer used.
    /// </summary>
    static void RemoveTypefaceCascadeFiles()
    {
      // Requesting the Fonts folder creates it if needed before the four legacy names are checked.
      string folder = ResourceFolder(Grasshopper2.ResourceFolder.Fonts);

      foreach (string legacy in new[] { "SansSerif.txt", "Serif.txt", "Monospace.txt", "Script.txt" })
      {
        try
        {
          var path = folder + legacy;
          if (File.Exists(path))
            File.Delete(path);
        }
        catch (Exception ex)
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Exception, $"Typeface cascade file {legacy} could not be removed: {ex.Message}");
          Diagnostics.Logger.Add(ex);
        }
      }
    }

    public static string TryFindResourceUri(Assembly assembly, string hint)
    {
      assembly ??= Assembly.GetExecutingAssembly();
      var allResources = assembly.GetManifestResourceNames();

      // An exact, case-sensitive match wins outright.
      for (int i = 0; i < allResources.Length; i++)
      {
        if (string.Equals(hint, allResources[i], StringComparison.Ordinal))
          return allResources[i];
      }

      string matchAltCase = null, matchEndingsOnly = null;
      // Otherwise a case-insensitive full match is preferred over a name ending in "." plus the
      // hint. Within each category the last match in resource order wins. Example: hint "logo.png"
      // matches "App.Images.Logo.png" only by its ending.
      for (int i = 0; i < allResources.Length; i++)
      {
        if (string.Equals(hint, allResources[i], StringComparison.OrdinalIgnoreCase))
          matchAltCase = allResources[i];
        
        else if (allResources[i].EndsWith("." + hint, StringComparison.OrdinalIgnoreCase))
          matchEndingsOnly = allResources[i];
      }
      
      return matchAltCase ?? matchEndingsOnly;
    }

    /// <summary>
    /// This is a lazy iterator, so nothing runs until enumeration. Names are compared with the
    /// WildcardMatch extension.
    /// </summary>
    public static IEnumerable<string> TryFindResourceUris(Assembly assembly, string pattern)
    {
      assembly ??= Assembly.GetExecutingAssembly();
      var uris = assembly.GetManifestResourceNames();
      for (int i = 0; i < uris.Length; i++)
      {
        if (uris[i].WildcardMatch(pattern))
          yield return uris[i];
      }
    }

    public static string GetResourceAsString(Assembly assembly, string location)
    {
      assembly ??= Assembly.GetExecutingAssembly();
      // A missing resource yields a null stream, which makes the reader constructor throw. The
      // catch logs it and returns null.
      try
      {
        using Stream stream = assembly.GetManifestResourceStream(location);
        using StreamReader reader = new StreamReader(stream);
        return reader.ReadToEnd();
      }
      catch (Exception x)
      {
        Diagnostics.Logger.Add(x, $"Resource could not be accessed: {assembly.FullName}→{location}");
        return null;
      }
    }

    public static global::Eto.Drawing.Bitmap GetResourceAsBitmap(Assembly assembly, string location)
    {
      try
      {
        // Any failure, such as a missing resource or bytes that are not an image, is logged and
        // returns null. The log uses assembly?.FullName because the assembly may still be null
        // here.
        byte[] dataBytes = GetResourceAsBytes(assembly, location);
        return new global::Eto.Drawing.Bitmap(dataBytes);
      }
      catch (Exception x)
      {
        Diagnostics.Logger.Add(x, $"Resource does not represent a valid image: {assembly?.FullName}→{location}");
        return null;
      }
    }

    public static byte[] GetResourceAsBytes(Assembly assembly, string location)
    {
      assembly ??= Assembly.GetExecutingAssembly();
      try
      {
        using Stream stream = assembly.GetManifestResourceStream(location);
        using BinaryReader reader = new BinaryReader(stream);
        // Reads the whole resource in one call, with its length cast to int. A missing resource
        // lands in the catch and returns null.
        return reader.ReadBytes((int)stream.Length);
      }
      catch (Exception x)
      {
        Diagnostics.Logger.Add(x, $"Resource could not be accessed: {assembly.FullName}→{location}");
        return null;
      }
    }

    public static Stream GetResourceAsStream(Assembly assembly, string location)
    {
      assembly ??= Assembly.GetExecutingAssembly();
      try
      {
        // The caller owns the returned stream and must dispose it. A missing resource gives null
        // without an exception.
        return assembly.GetManifestResourceStream(location);
      }
      catch (Exception x)
      {
        Diagnostics.Logger.Add(x, $"Resource could not be accessed: {assembly.FullName}→{location}");
        return null;
      }
    }

    public static bool RequestInternetAccess()
    {
      // When Rhino disallows internet access, a message box is shown through the Eto application's
      // Invoke so it runs on the UI thread, and false is returned.
      if (!RhinoApp.IsInternetAccessAllowed)
      {
        Application.Instance.Invoke(() => MessageBox.Show(
            "Internet access has been disabled on this Rhino. Contact your IT department or TelteRa support if you believe this to be a mistake.",
            "No Internet For You"));
        return false;
      }

      return true;
    }

    /// <summary>
    /// Tries to safely open a connect via an internet browser.
    /// </summary>
    /// <param name="url">Website url. Can be null.</param>
    public static void ShowUrlInOsBrowser(string url)
    {
      // Blank URLs and denied access both return silently.
      if (string.IsNullOrWhiteSpace(url))
        return;

      if (!RequestInternetAccess())
        return;

      try
      {
        // On macOS the URL goes to the open command; elsewhere shell execution opens it with the
        // default handler. Launch failures are swallowed.
        if (HostUtils.RunningOnOSX)
          Process.Start("open", url);
        else
          Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = url });
      }
      catch
      {
      }
    }

    /// <summary>
    /// Opens the folder that holds the file and selects the file.
    /// </summary>
    /// <param name="filePath">The path to the file. Can be null.</param>
    public static void ShowFileInOsFileViewer(string filePath)
    {
      if (string.IsNullOrWhiteSpace(filePath))
        return;

      try
      {
        // On macOS, open -R reveals the file in Finder; elsewhere Explorer is started with /select
        // to highlight it. The path is quoted so spaces survive, and errors are ignored.
        if (HostUtils.RunningOnOSX)
          Process.Start("open", $"-R \"{filePath}\"");
        else
          Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = "explorer",
                                               Arguments = $"/e, /select, \"{filePath}\"" });
      }
      catch
      {        
      }
    }

    /// <summary>
    /// Opens a directory in the os file viewer and selects the files directory.
    /// </summary>
    /// <param name="directory">The path to the directory. Can be null.</param>
    public static void ShowDirectoryInOsFileViewer(string directory)
    {
      if (string.IsNullOrWhiteSpace(directory))
        return;

      try
      {
        // Unlike the file variant, failures here are logged.
        if (HostUtils.RunningOnOSX)
          Process.Start("open", $"\"{directory}\"");
        else
          Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = "explorer",
                                               Arguments = $"/e, \"{directory}\"" });
      }
      catch (Exception ex)
      {
        Diagnostics.Logger.Add(ex, nameof(ShowDirectoryInOsFileViewer) + "()");
      }
    }

    /// <summary>
    /// Monitor changes in a document file.
    /// </summary>
    /// <param name="filePath">Absolute path to the file to monitor.</param>
    /// <param name="changed">Invoked when the file is changed.</param>
    /// <param name="created">Invoked when the file is created.</param>
    /// <param name="deleted">Invoked when the file is deleted.</param>
    /// <param name="renamed">Invoked when the file gets renamed.</param>
    /// <returns>A non-null IDisposable if the file is being monitored.</returns>
    public static IDisposable WatchFile(string filePath, Action<string> changed, Action<string> created,
                                        Action<string> deleted, Action<string> renamed)
    {
      //unlikely error condition but the abort is the approach taken here
      try
      {
        //extract directory and filename components.
        string dir = Path.GetDirectoryName(filePath);
        // The watcher observes the containing folder, filtered to this one file name, without
        // subfolders.
        string filename = Path.GetFileName(filePath);
        var notifyFilters = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

        var watcher = new FileSystemWatcher(dir, filename)
        {
          NotifyFilter = notifyFilters,
          IncludeSubdirectories = false
        };

        // Only non-null callbacks are attached, and each receives the event's full path; for a
        // rename that is the new path. FileSystemWatcher raises these events on background
        // threads.
        if (changed != null)
          watcher.Changed += (sender, e) => changed(e.FullPath);

        if (created != null)
          watcher.Created += (sender, e) => created(e.FullPath);

        if (deleted != null)
          watcher.Deleted += (sender, e) => deleted(e.FullPath);

        if (renamed != null)
          watcher.Renamed += (sender, e) => renamed(e.FullPath);

        // The record is stored under the lock before events are enabled, so the watcher is already
        // held when the first event can arrive.
        var record = new WatcherPair(watcher);
        lock (_watchers)
        {
          _watchers.Add(record);
        }

        watcher.EnableRaisingEvents = true;

        //A disposer is returned instead, diposing the watcher when invoked.
        return new WatcherDisposer(record._id);
      }
      catch
      {
      }

      // Reached when anything above throws, such as a missing folder. The caller then gets null
      // and nothing is watched.
      return null;
    }

    /// <summary>
    /// Pairs a watcher with a fresh Guid so the disposer can find it by id.
    /// </summary>
    readonly struct WatcherPair
    {
      public readonly Guid _id;
      public readonly FileSystemWatcher _watcher;

      public WatcherPair(FileSystemWatcher watcher)
      {
        _watcher = watcher;
        _id = Guid.NewGuid();
      }
    }

    /// <summary>
    /// Holds only the id. Dispose removes and disposes the matching watcher under the list lock,
    /// and a second call finds nothing and does nothing.
    /// </summary>
    sealed class WatcherDisposer : IDisposable
    {
      readonly Guid _id;

      public WatcherDisposer(Guid id) => _id = id;

      public void Dispose()
      {
        lock (_watchers)
        {
          for (int i = 0; i < _watchers.Count; i++)
          {
            if (_watchers[i]._id != _id)
              continue;

            _watchers[i]._watcher.Dispose();
            _watchers[i]._watcher.EnableRaisingEvents = false;
            _watchers.RemoveAt(i);
            break;
          }
        }
      }
    }
  }
}
