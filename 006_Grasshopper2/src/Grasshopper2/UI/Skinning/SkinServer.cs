using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper2.Diagnostics;


namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Owns <c>.ghskin</c> files in the skins folder, the standard skins shipped as resources,
  /// and the lit and dim skins for the skin the user picked.
  /// </summary>
  public static class SkinServer
  {
    /// <summary>
    /// Resource names are this prefix, the skin name and the extension, so the name is recovered by
    /// cutting both ends off.
    /// </summary>
    const string ResourcePrefix = "Grasshopper.Resources.Skins.";

    /// <summary>File extension, including the dot.</summary>
    public const string Extension = ".ghskin";

    /// <summary>Name of the built-in skin that stands in when nothing else is picked.</summary>
    public const string DefaultName = "Default";

    /// <summary>
    /// Null means the real skins folder; only a folder set from outside makes this non-null, and
    /// seeding is skipped then.
    /// </summary>
    static string _folder;

    static Skin _lit;

    static Skin _dim;

    /// <summary>
    /// Guards the settings subscription so the change handler is attached only once for the life of
    /// the process.
    /// </summary>
    static bool _subscribed;

    /// <summary>Set once the standard skins have been copied into the real folder.</summary>
    static bool _seeded;

    /// <summary>Folder holding the files, created as needed.</summary>
    internal static string Folder
    {
      get { return _folder ?? Folders.SkinsFolder; }

      set
      {
        // The cached skins were built from the old folder, so both are dropped and rebuilt on next
        // use.
        _folder = value;
        _lit = null;
        _dim = null;
      }
    }

    /// <summary>Names of the standard skins shipped as resources, in alphabetical order.</summary>
    public static string[] StandardNames()
    {
      // A resource whose middle part is not a valid name, such as one called Default, is left out
      // of the list.
      return Folders
        .TryFindResourceUris(typeof(SkinServer).Assembly, ResourcePrefix + "*" + Extension)
        .Select(uri => uri.Substring(ResourcePrefix.Length, uri.Length - ResourcePrefix.Length - Extension.Length))
        .Where(IsValidName)
        .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
        .ToArray();
    }

    /// <summary>Contents of the standard skin with this name, or null when there is none.</summary>
    public static string StandardText(string name)
    {
      var assembly = typeof(SkinServer).Assembly;
      var uri = Folders.TryFindResourceUri(assembly, ResourcePrefix + name + Extension);
      return uri != null ? Folders.GetResourceAsString(assembly, uri) : null;
    }

    /// <summary>
    /// Copy each standard skin missing from the folder, run once while the folder is the real one.
    /// A skin the user has changed is left alone since its name is already taken.
    /// </summary>
    static void SeedStandardSkins()
    {
      // Standard skins are copied only into the real folder, never into a folder set from outside.
      if (_folder != null || _seeded)
        return;
      _seeded = true;

      try
      {
        foreach (var name in StandardNames())
        {
          // An existing file keeps its contents, so edits the user made to a standard skin survive
          // every seeding.
          if (Exists(name))
            continue;

          // Created inside the loop so a folder is only made when there is something to write into
          // it.
          Directory.CreateDirectory(Folder);
          File.WriteAllText(PathOf(name), StandardText(name));
        }
      }
      catch (Exception ex)
      {
        // A failed copy is logged and the caller goes on with whatever files are already there.
        Logger.Add(ex, "Copying the standard skins into the skins folder.");
      }
    }

    /// <summary>
    /// Names of the skins in the folder, without the extension, in alphabetical order.
    /// Standard skins missing from the folder are copied in first.
    /// </summary>
    public static string[] Names()
    {
      // Seeding first means a fresh install lists the standard skins without any extra step.
      SeedStandardSkins();
      if (!Directory.Exists(Folder))
        return Array.Empty<string>();

      return Directory
        .GetFiles(Folder, "*" + Extension)
        .Select(path => Path.GetFileNameWithoutExtension(path))
        .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
        .ToArray();
    }

    /// <summary>Names with their declared description and author, for the skin chooser.</summary>
    public static (string name, string description, string author)[] NamesAndInfos()
    {
      var names = Names();
      var infos = new (string, string, string)[names.Length];
      for (int i = 0; i < names.Length; ++i)
      {
        string description = string.Empty;
        string author = string.Empty;
        // One unreadable skin must not hide the others, so it is listed with empty description and
        // author.
        try
        {
          var definition = Load(names[i], out _);
          description = definition.Description;
          author = definition.Author;
        }
        catch (Exception ex)
        {
          Logger.Add(ex, $"Reading the header of skin '{names[i]}'.");
        }

        infos[i] = (names[i], description, author);
      }

      return infos;
    }

    /// <summary>Path a skin with this name is stored under, whether or not it exists.</summary>
    public static string PathOf(string name) => Path.Combine(Folder, name + Extension);

    /// <summary>Whether a skin with this name is on disk.</summary>
    public static bool Exists(string name) => IsValidName(name) && File.Exists(PathOf(name));

    /// <summary>Whether a name is usable as a file name and is not the reserved Default.</summary>
    public static bool IsValidName(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        return false;
      // Leading or trailing spaces are refused because a file name differing only by them is easy
      // to confuse or lose.
      if (!string.Equals(name, name.Trim(), StringComparison.Ordinal))
        return false;
      // A trailing dot is refused because Windows drops it from file names, so the file would not
      // be found again under this name.
      if (name.EndsWith(".", StringComparison.Ordinal))
        return false;
      // Default is reserved for the built-in skin, which has no file and is represented by an
      // empty setting.
      if (string.Equals(name, DefaultName, StringComparison.OrdinalIgnoreCase))
        return false;
      return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    }

    /// <summary>Free name starting at <paramref name="stem" />, numbered when taken.</summary>
    public static string UniqueName(string stem)
    {
      if (string.IsNullOrWhiteSpace(stem))
        stem = "Skin";

      // Compared without case, as file names on Windows are, so "Dark" and "dark" count as the
      // same name.
      var taken = new HashSet<string>(Names(), StringComparer.OrdinalIgnoreCase);
      // A stem that is invalid, such as "Default", is not returned as-is but still gets a number,
      // e.g. "Default 1".
      if (IsValidName(stem) && !taken.Contains(stem))
        return stem;

      // Always ends, since only a finite number of names can be taken; with "Skin" and "Skin 1"
      // taken this returns "Skin 2".
      for (int number = 1; ; ++number)
      {
        string candidate = $"{stem} {number}";
        if (!taken.Contains(candidate))
          return candidate;
      }
    }

    /// <summary>Read a skin from the folder.</summary>
    public static SkinDefinition Load(string name, out string[] errors)
      => SkinDefinition.LoadFromFile(PathOf(name), out errors);

    /// <summary>Write a skin under this name.</summary>
    public static void Save(string name, SkinDefinition definition)
    {
      if (definition == null)
        throw new ArgumentNullException(nameof(definition));
      if (!IsValidName(name))
        throw new ArgumentException($"'{name}' is not a valid skin name.", nameof(name));

      Directory.CreateDirectory(Folder);
      definition.SaveToFile(PathOf(name));
      // Saving over the skin in use makes the editor rebuild it at once.
      if (IsCurrent(name))
        ApplyToEditor();
    }

    /// <summary>Move a skin to a new name; the current skin follows when this one is in use.</summary>
    public static bool Rename(string oldName, string newName)
    {
      if (!Exists(oldName) || !IsValidName(newName))
        return false;
      // Exactly the same spelling is a no-op that still counts as success.
      if (string.Equals(oldName, newName, StringComparison.Ordinal))
        return true;
      // A target that exists under another case is the same file on Windows, so a rename that only
      // changes case is let through.
      if (Exists(newName) && !string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase))
        return false;

      File.Move(PathOf(oldName), PathOf(newName));
      if (IsCurrent(oldName))
        Settings.CanvasSkin.Value = newName;
      return true;
    }

    /// <summary>Remove a skin; the current skin falls back to the default when this one is in use.</summary>
    public static bool Delete(string name)
    {
      if (!Exists(name))
        return false;

      File.Delete(PathOf(name));
      if (IsCurrent(name))
        Settings.CanvasSkin.Value = string.Empty;
      return true;
    }

    /// <summary>
    /// Copy a <c>.ghskin</c> file into the folder under its base name, taking the skin's
    /// name from that base name.
    /// </summary>
    public static bool Import(string path, bool overwrite, out string name)
    {
      name = Path.GetFileNameWithoutExtension(path);
      if (!IsValidName(name))
        return false;
      // Without overwrite an existing skin of that name is kept and the import reports failure.
      if (Exists(name) && !overwrite)
        return false;

      Directory.CreateDirectory(Folder);
      // Overwrite is passed as true because the check above already decided whether replacing is
      // allowed.
      File.Copy(path, PathOf(name), true);
      if (IsCurrent(name))
        ApplyToEditor();
      return true;
    }

    /// <summary>Write a skin to any path.</summary>
    public static void Export(SkinDefinition definition, string path)
    {
      if (definition == null)
        throw new ArgumentNullException(nameof(definition));
      definition.SaveToFile(path);
    }

    /// <summary>
    /// Name of the chosen skin, in saved spelling. Empty for the built-in default, which is also
    /// what a missing setting comes back as.
    /// </summary>
    public static string Current => Settings.CanvasSkin.Value ?? string.Empty;

    /// <summary>Whether the named skin is the one in use.</summary>
    public static bool IsCurrent(string name) => string.Equals(Current, name, StringComparison.OrdinalIgnoreCase);

    /// <summary>The chosen skin, or null when the default is in use.</summary>
    public static SkinDefinition LoadCurrent()
    {
      var name = Current;
      // An empty name means the built-in default, which has no file, so nothing is read.
      if (name.Length == 0)
        return null;

      // Seeding before the existence check lets a standard skin that was never copied be picked
      // up.
      SeedStandardSkins();
      if (!Exists(name))
      {
        Logger.Add(Level.Warning, $"The canvas skin '{name}' does not exist; using the default skin.");
        return null;
      }

      var definition = Load(name, out var problems);
      // Problems in a file are logged but the skin is still used as far as it loaded.
      foreach (var problem in problems)
        Logger.Add(Level.Warning, $"Skin '{name}': {problem}");

      return definition;
    }

    /// <summary>
    /// Skin for the light mode. The default skin when the setting names no existing file
    /// or the chosen skin cannot be evaluated.
    /// </summary>
    public static Skin Lit
    {
      get
      {
        EnsureSkins();
        return _lit;
      }
    }

    /// <summary>Skin for the dark mode; otherwise as <see cref="Lit" />.</summary>
    public static Skin Dim
    {
      get
      {
        EnsureSkins();
        return _dim;
      }
    }

    /// <summary>The skin for the current mode.</summary>
    public static Skin CurrentSkin => Settings.DarkMode.Value ? Dim : Lit;

    static void EnsureSkins()
    {
      // Both are set or both null together, so this cache check needs only the pair to be filled.
      if (_lit != null && _dim != null)
        return;

      if (!_subscribed)
      {
        // Set before attaching so the handler is never added twice, even if building the skins
        // below throws.
        _subscribed = true;
        // Forget before telling anyone, so a handler asking for the skin builds the new one.
        Settings.CanvasSkin.Changed += (_, _) => ResetSkins();
      }

      var definition = LoadCurrent();
      Skin lit = null;
      Skin dim = null;
      if (definition != null)
      {
        try
        {
          lit = definition.ToSkin(PropertyId.Lit);
          dim = definition.ToSkin(PropertyId.Dim);
        }
        catch (Exception ex)
        {
          Logger.Add(ex, $"Evaluating the canvas skin '{Current}'.");
          // If the dim variant fails after the lit one was built, both fall back, so the two modes
          // always come from the same source.
          lit = null;
          dim = null;
        }
      }

      // Neither field is ever left null after this, so Lit and Dim never return null.
      _lit = lit ?? Skin.DefaultLit;
      _dim = dim ?? Skin.DefaultDim;
    }

    /// <summary>Raised once the skins are forgotten and will be evaluated anew.</summary>
    public static event EventHandler CurrentChanged;

    static void ResetSkins()
    {
      // Cleared before the event so handlers reading Lit or Dim get the new skin, not the stale
      // one.
      _lit = null;
      _dim = null;
      CurrentChanged?.Invoke(null, EventArgs.Empty);
    }

    static void ApplyToEditor()
    {
      ResetSkins();
    }
  }
}
