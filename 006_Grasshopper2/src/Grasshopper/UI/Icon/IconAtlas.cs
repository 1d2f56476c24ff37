using Eto.Drawing;
using Grasshopper.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Grasshopper.UI.Icon
{
  /// <summary>
  /// Provides a persistent caching location used to stored rendered icons to disk.
  /// </summary>
  public sealed class IconAtlas : IDisposable
  {
    /// <summary>
    /// Gets the pixel resolution of this atlas.
    /// </summary>
    public Size Size { get; }

    /// <summary>
    /// Gets the name of this icon atlas.
    /// </summary>
    public string Continent { get; }

    /// <summary>
    /// Gets the system folder used to read and write icon data.
    /// </summary>
    public string Folder { get; }

    /// <summary>
    /// Initializes a new <see cref="IconAtlas"/>.
    /// </summary>
    /// <param name="continent">
    /// Name of the caching atlas. Atlas names should be short, lower case strings.
    /// This name may not exceed twenty alphanumeric characters in length.
    /// </param>
    /// <param name="size">
    /// Size of all stored icons.
    /// Values should match the expected rendering sizes typically used by the application.
    /// </param>
    public IconAtlas(string continent, Size size)
    {
      if (size.Width <= 0 || size.Height <= 0)
        throw new ArgumentException("Size must be strictly positive.");

      if (continent.Length > 20)
        throw new ArgumentException("The continent string may not exceed twenty characters.");

      // Only letters A to Z and digits 0 to 9 pass, compared case-insensitively, so the name is
      // always usable as a single folder name with no separators or dots.
      var allowed = new HashSet<char>("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");
      foreach (var c in continent)
        if (!allowed.Contains(char.ToUpperInvariant(c)))
          throw new ArgumentException($"The continent string may not contain the character '{c}'.");

      this.Size = size;
      this.Continent = continent;

      char chr = System.IO.Path.DirectorySeparatorChar;
      // The folder path ends in a separator, so file names can be appended directly, as in Folder
      // + name + ".png".
      this.Folder = Folders.RoamingAppDataFolder + $"Icon Caches{chr}{continent}{chr}";

      // A folder that cannot be created is ignored here; the later loads and saves swallow their
      // own failures, so the atlas still works as an in-memory cache.
      try
      { Directory.CreateDirectory(this.Folder); }
      catch { /* Do nothing. */ }

      this.LoadFromDisk();
    }
    public void Dispose()
    {
      // Saving happens before the bitmaps are disposed, since a disposed bitmap can no longer be
      // written.
      SaveToDisk();

      // The values are copied out first so the dictionary can be cleared before the bitmaps are
      // disposed.
      var dispose = _cache.Values.ToArray();
      _cache.Clear();
      foreach (var bmp in dispose)
        bmp?.Dispose();
    }

    private readonly object _lock = new object();
    private readonly Dictionary<string, Bitmap> _cache = new Dictionary<string, Bitmap>();

    /// <summary>
    /// Gets the cached icon bitmap, or draws, caches and stores a new one.
    /// If the input icon is null, this function returns null.
    /// </summary>
    public Bitmap GetOrCreate(string name, IIcon icon)
    {
      if (icon is null)
        return null;

      // Drawing, caching and writing happen under one lock, so two callers asking for the same new
      // name draw it only once and the Add below never sees a duplicate key.
      lock (_lock)
      {
        if (_cache.TryGetValue(name, out var bmp))
          return bmp;

        // Icons are always drawn at the atlas Size, which is the same size LoadIcon demands of
        // files on disk.
        bmp = icon.DrawToBitmap(Size, 0, Colors.Transparent);
        _cache.Add(name, bmp);
        SaveIcon(name, bmp);
        return bmp;
      }
    }

    public void Clear()
    {
      // Clearing does not dispose the removed bitmaps, because callers of GetOrCreate may still
      // hold and draw them.
      lock (_lock)
        try
        {
          _cache.Clear();

          foreach (var file in Directory.GetFiles(this.Folder, "*.png"))
            File.Delete(file);
        }
        catch { /* Do nothing. */ }
    }

    public void LoadFromDisk()
    {
      lock (_lock)
      {
        _cache.Clear();
        // Any file that fails to load or has the wrong size is skipped, so one bad file does not
        // stop the rest from loading.
        if (!Directory.Exists(this.Folder))
          return;
        foreach (var file in Directory.EnumerateFiles(this.Folder, "*.png"))
          try
          {
            var name = Path.GetFileNameWithoutExtension(file);
            var icon = LoadIcon(name);
            if (icon is null)
              continue;

            _cache.Add(name, icon);
          }
          catch { /* Do nothing. */ }
      }
    }

    private Bitmap LoadIcon(string name)
    {
      try
      {
        var bmp = new Bitmap(this.Folder + name + ".png");
        // A file of a different pixel size is rejected and returns null, so cached images always
        // match Size; for a 24x24 atlas a 48x48 file is ignored.
        if (bmp.Width != this.Size.Width || bmp.Height != this.Size.Height)
          return null;

        return bmp;
      }
      catch { /* Do nothing. */ }

      return null;
    }

    public void SaveToDisk()
    {
      lock (_lock)
        foreach (var icon in _cache)
          SaveIcon(icon.Key, icon.Value);
    }

    private void SaveIcon(string name, Bitmap icon)
    {
      try
      {
        var path = this.Folder + name + ".png";
        // An existing file is removed before writing so the save replaces it rather than failing
        // on an existing path.
        if (File.Exists(path))
          File.Delete(path);
        icon.Save(path);
      }
      catch { /* Do nothing. */ }
    }

  }
}
