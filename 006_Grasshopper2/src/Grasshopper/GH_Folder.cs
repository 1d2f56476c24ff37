namespace Grasshopper
{
  using Extensions;
  using Diagnostics;
  using System;
  using System.Collections.Generic;
  using System.IO;

  /// <summary>Provides a thread-safe interface to read and write application settings.</summary>
  public sealed class SettingsFile
  {
    /// <summary>Default extension of settings files.</summary>
    public const string Extension = ".ghs";

    private readonly object _lock = new object();
    private GrasshopperIO.DataBase.Node _node;
    private readonly UI.DelayedMethod _saveMethod;

    /// <summary>Initializes a new instance of the <see cref="SettingsFile"/> class.</summary>
    /// <param name="file">Full path to the associated file on disk.</param>
    /// <exception cref="ArgumentNullException"><paramref name="file"/> is null, empty or whitespace.</exception>
    public SettingsFile(string file)
    {
      if (string.IsNullOrWhiteSpace(file)) throw new ArgumentNullException(nameof(file));

      File = file;
      // Loading happens before the save method exists, so a failed load cannot schedule a write
      // that would overwrite the unreadable file.
      TryLoadSettingsFromFile();

      // The save runs one second after the last change, so a burst of Set calls produces a single
      // write; the method is created stopped so construction itself never triggers a save.
      _saveMethod = new UI.DelayedMethod(() => TrySaveSettingsToFile(), 1000, -1);
      _saveMethod.Stop();
    }

    /// <summary>Create a settings file in the default settings folder.</summary>
    /// <param name="name">File name, without extension.</param>
    public static SettingsFile InDefaultFolder(string name) => new SettingsFile(Folders.SettingsFolder + name + Extension);

    /// <summary>(Re)load all application settings from the settings file.</summary>
    public bool TryLoadSettingsFromFile()
    {
      // Loading swaps the whole node under the lock, so a concurrent save never writes a
      // half-replaced tree.
      lock (_lock)
      {
        try
        {
          _node = (GrasshopperIO.DataBase.Node)GrasshopperIO.IO.ReadNodeFromFile(File);
          return true;
        }
        catch (Exception ex)
        {
          // Any read failure, including a missing file, leaves an empty "Settings" node, so later
          // Get calls return their defaults instead of throwing on a null node.
          _node = GrasshopperIO.DataBase.Node.Create("Settings");
          Logger.Add(ex, $"{nameof(SettingsFile)}.{nameof(TryLoadSettingsFromFile)}()");
          return false;
        }
      }
    }

    /// <summary>Save all application settings to the settings file.</summary>
    public bool TrySaveSettingsToFile()
    {
      // In sandbox mode nothing is ever written to disk, and the caller sees false as if the save
      // had failed.
      if (Settings.SandBox) return false;

      try
      {
        SaveSettingsToFile();
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(SettingsFile)}.{nameof(SaveSettingsToFile)}()");
        return false;
      }
    }
    private void SaveSettingsToFile()
    {
      // The sandbox check is repeated here so the private save stays inert even if it is reached
      // without going through TrySaveSettingsToFile.
      if (Settings.SandBox) return;

      lock (_lock)
      {
        // A null node deletes the file on disk instead of writing an empty one.
        if (_node is null)
        {
          System.IO.File.Delete(File);
          return;
        }

        GrasshopperIO.IO.WriteNodeToFile(_node, File);
      }
    }

    /// <summary>Gets the full physical path to this settings file.</summary>
    public string File { get; }
    /// <summary>Gets the internal node of settings items.</summary>
    /// <remarks>It is legal to modify nodes directly, but changes will not be serialized automatically.</remarks>
    public GrasshopperIO.DataBase.Node Node => _node;

    #region [Get]

    private T G<T>(string name, T @default)
    {
      // A stored value of a different type, for example an int read back as double, is not
      // converted and yields the default.
      object value = _node.FindItem(name)?.RawData;
      return value is T ? (T)value : @default;
    }
    /// <summary>
    /// Reader methods throw when the item is missing or malformed, so every exception is turned
    /// into the default.
    /// </summary>
    private T G<T>(string name, Func<GrasshopperIO.IReader, GrasshopperIO.Name, T> method, T @default)
    {
      try
      {
        return method(_node, name);
      }
      catch
      {
        return @default;
      }
    }

    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public string Get(string name, string @default) => G(name, @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public bool Get(string name, bool @default) => G(name, @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public int Get(string name, int @default) => G(name, @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public float Get(string name, float @default) => G(name, @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public double Get(string name, double @default) => G(name, @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public Guid Get(string name, Guid @default) => G(name, @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public DateTime Get(string name, DateTime @default) => G(name, @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public TimeSpan Get(string name, TimeSpan @default) => G(name, @default);

    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public Eto.Drawing.Color Get(string name, Eto.Drawing.Color @default) => G(name, ((r,n)=>r.EtoColor(n)), @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public Eto.Drawing.SizeF Get(string name, Eto.Drawing.SizeF @default) => G(name, ((r, n)=>r.EtoSizeF(n)), @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public Eto.Drawing.PointF Get(string name, Eto.Drawing.PointF @default) => G(name, ((r, n)=>r.EtoPointF(n)), @default);
    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public Eto.Drawing.RectangleF Get(string name, Eto.Drawing.RectangleF @default) => G(name, ((r, n) => r.EtoRectangleF(n)), @default);

    /// <summary>Get an application setting from this settings file.</summary>
    /// <returns>The setting value, or the <paramref name="default"/> if the setting was not found.</returns>
    public GrasshopperIO.IStorable Get(string name, GrasshopperIO.IStorable @default)
    {
      try
      {
        return _node.Storable(name) ?? @default;
      }
      catch
      {
        return @default;
      }
    }

    #endregion
    #region [Set]

    private void S(GrasshopperIO.DataBase.Item value)
    {
      var current = _node.FindItem(value.Name);
      // An identical name, type and value is a no-op, so repeated Set calls with the same value do
      // not reschedule a save.
      if (current is not null && current.Type == value.Type && current.RawData.Equals(value.Value.RawData)) return;

      // Removing before adding keeps exactly one item per name.
      _node.RemoveItem(value.Name);
      _node.AddItem(value);
      _saveMethod.Kick();
    }

    /// <summary>Set an application setting value.</summary>
    public void Set(string name, string value) => S(new GrasshopperIO.DataBase.Item(name, value ?? string.Empty));
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, bool value) => S(new GrasshopperIO.DataBase.Item(name, value));
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, int value) => S(new GrasshopperIO.DataBase.Item(name, value));
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, float value) => S(new GrasshopperIO.DataBase.Item(name, value));
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, double value) => S(new GrasshopperIO.DataBase.Item(name, value));
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, Guid value) => S(new GrasshopperIO.DataBase.Item(name, value));
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, DateTime value) => S(new GrasshopperIO.DataBase.Item(name, value));
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, TimeSpan value) => S(new GrasshopperIO.DataBase.Item(name, value));
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, Eto.Drawing.Color value) { _node.RemoveItem(name); _node.EtoColor(name, value); _saveMethod.Kick(); }
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, Eto.Drawing.SizeF value) { _node.RemoveItem(name); _node.EtoSizeF(name, value); _saveMethod.Kick(); }
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, Eto.Drawing.PointF value) { _node.RemoveItem(name); _node.EtoPointF(name, value); _saveMethod.Kick(); }
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, Eto.Drawing.RectangleF value) { _node.RemoveItem(name); _node.EtoRectangleF(name, value); _saveMethod.Kick(); }
    /// <summary>Set an application setting value.</summary>
    public void Set(string name, GrasshopperIO.IStorable value) { _node.RemoveNode(name); _node.Storable(name, value); _saveMethod.Kick(); }

    #endregion
    #region [Unset]

    /// <summary>Clear all settings items.</summary>
    public void Clear()
    {
      // The node is replaced with an empty one rather than set to null, so the next save writes an
      // empty settings file instead of deleting it.
      _node = GrasshopperIO.DataBase.Node.Create("Settings");
      _saveMethod.Kick();
    }

    /// <summary>Rename an application setting to a different name.</summary>
    public bool Rename(string oldName, string newName)
    {
      bool flag = false;

      var value = _node.FindItem(oldName);
      // An existing item under the new name is dropped even when the old name is missing, so the
      // call can delete a setting and still return true.
      if (_node.FindItem(newName) is not null)
      {
        flag = true;
        _node.RemoveItem(newName);
      }

      if (value is not null)
      {
        flag = true;
        // The copy is added under the new name before the old entry is removed.
        _node.AddItem(newName, value);
        _node.RemoveItem(oldName);
      }

      if (flag)
        _saveMethod.Kick();

      return flag;
    }

    #endregion
  }

  /// <summary>Provides thread-safe access to manage a folder with settings files.</summary>
  public sealed class SettingsFolder
  {
    private readonly Dictionary<string, SettingsFile> _files = new Dictionary<string, SettingsFile>();

    /// <summary>Initializes a new instance of the <see cref="SettingsFolder"/> class.</summary>
    /// <param name="folder">Path to this settings folder.</param>
    /// <exception cref="ArgumentNullException"><paramref name="folder"/> is null, empty or whitespace.</exception>
    public SettingsFolder(string folder)
    {
      if (string.IsNullOrWhiteSpace(folder)) throw new ArgumentNullException(nameof(folder));

      // Dots in the folder name become path separators, so "a.b" maps to the subfolder a/b under
      // the settings folder.
      string separator = Path.DirectorySeparatorChar.ToString();
      folder = folder.Replace(".", separator);
      folder = Folders.SettingsFolder + folder;
      // A trailing separator is guaranteed so that file names can be appended by plain
      // concatenation.
      if (!folder.EndsWith(separator)) folder += separator;

      try
      {
        if (!Directory.Exists(folder))
          Directory.CreateDirectory(folder);
      }
      catch (Exception ex)
      {
        // Failure to create the folder is only logged; the instance is still built, and later file
        // operations on it may throw.
        Logger.Add(ex, "new SettingsFolder(\"" + folder + "\")");
      }

      Folder = folder;
    }

    /// <summary>Gets the path to this settings folder.</summary>
    public string Folder { get; }

    /// <summary>Gets all file names in this application setting folder. This includes settings files and free-standing files on disk.</summary>
    /// <param name="pattern">A pattern to search with.</param>
    /// <returns>A read only collection.</returns>
    public IEnumerable<string> FileNames(string pattern = "*")
    {
      // A set removes duplicates when a settings file exists both on disk and in memory.
      var list = new HashSet<string>();

      // 1. Get all files in actual folder.
      if (Directory.Exists(Folder))
      {
        var files = Directory.GetFiles(Folder, pattern, SearchOption.TopDirectoryOnly);
        foreach (var file in files)
          list.Add(Path.GetFileName(file));
      }
      // 2. Get current settings files in memory.
      foreach (var file in _files.Values)
      {
        string name = Path.GetFileName(file.File);
        // In-memory files may not have been saved yet, so they are matched against the same
        // pattern by hand.
        if (name.WildcardMatch(pattern))
          list.Add(name);
      }

      return list;
    }

    /// <summary>Obtain access to an application settings file in this folder.</summary>
    /// <param name="name">File name. Do not include extension.</param>
    public SettingsFile GetSettings(string name)
    {
      // Locking makes sure every name maps to one shared SettingsFile, so two callers never hold
      // separate copies that overwrite each other's saves.
      lock (_files)
      {
        if (_files.TryGetValue(name, out var file))
          return file;

        var result = new SettingsFile(Folder + name + SettingsFile.Extension);
        _files.Add(name, result);
        return result;
      }
    }

    /// <summary>Get the contents of a text file in this settings folder.</summary>
    /// <param name="name">File name. Extension is optional.</param>
    /// <returns>Text contents, or null on failure.</returns>
    public string GetText(string name)
    {
      // Only names without any dot get ".txt"; "notes.v2" is used as given.
      if (!name.Contains(".")) name += ".txt";
      string path = Folder + name;

      if (!File.Exists(path)) return null;

      return File.ReadAllText(path);
    }

    /// <summary>Overwrite a text file on file.</summary>
    /// <param name="name">File name. Extension is optional.</param>
    /// <param name="text">Text, can be empty or null.</param>
    public void SetText(string name, string text)
    {
      if (Settings.SandBox) return;
      if (!name.Contains(".")) name += ".txt";
      string path = Folder + name;

      // Deleting first means a null text leaves no file, so GetText then returns null.
      if (File.Exists(path))
        File.Delete(path);

      if (text != null)
        File.WriteAllText(path, text);
    }

    /// <summary>Get the contents of a binary file in this settings folder.</summary>
    /// <param name="name">File name. Extension is optional.</param>
    /// <returns>Bytes contents, or null on failure.</returns>
    public byte[] GetBytes(string name)
    {
      // Same extension rule as the text files, with ".dat" as the default.
      if (!name.Contains(".")) name += ".dat";
      string path = Folder + name;

      if (!File.Exists(path)) return null;

      return File.ReadAllBytes(path);
    }

    /// <summary>Overwrite a binary file on file.</summary>
    /// <param name="name">File name. Extension is optional.</param>
    /// <param name="bytes">Byte array, can be empty or null.</param>
    public void SetBytes(string name, byte[] bytes)
    {
      if (Settings.SandBox) return;
      if (!name.Contains(".")) name += ".dat";
      string path = Folder + name;

      if (File.Exists(path))
        File.Delete(path);

      if (bytes != null)
        File.WriteAllBytes(path, bytes);
    }
  }
}
