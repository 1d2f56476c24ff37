/*
 * Caches icon bitmaps of one fixed pixel size under string names, in memory and as PNG files in a
 * per-continent folder under local app data. The constructor validates its arguments, creates the
 * folder and loads the PNGs of matching size. GetOrCreate draws a missing icon and writes it to
 * disk at once. Dispose saves everything again and then disposes the cached bitmaps. One lock
 * guards the dictionary in GetOrCreate, Clear, LoadFromDisk and SaveToDisk.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Grasshopper2.UI.Icon
{
  public sealed class IconAtlas : IDisposable
  {
    public IconAtlas(string continent, Size size)
    {
      if (size.Width <= 0 || size.Height <= 0)
        throw new ArgumentException("Size must be strictly positive.");
      if (continent.Length > 20)
        throw new ArgumentException("The continent string may not exceed twenty characters.");

      // Only ASCII letters and digits pass, checked after upper-casing, so "Params2" is accepted
      // and "my-icons" fails on '-'. The string becomes a single folder name.
      var accepted = new HashSet<char>("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");
      foreach (var ch in continent)
      {
        if (!accepted.Contains(char.ToUpperInvariant(ch)))
          throw new ArgumentException($"The continent string may not contain the character '{ch}'.");
      }

      Size = size;
      Continent = continent;
      char slash = Path.DirectorySeparatorChar;
      Folder = Folders.LocalAppDataFolder + $"Icon Caches{slash}{continent}{slash}";
      // A failure to create the folder is ignored here; LoadFromDisk then loads nothing and the
      // atlas works as an in-memory cache.
      try { Directory.CreateDirectory(Folder); }
      catch { }

      LoadFromDisk();
    }

    public void Dispose()
    {
      SaveToDisk();

      // Bitmaps are copied out and the dictionary emptied before they are disposed; a bitmap
      // obtained from GetOrCreate must not be used after this.
      var available = _cache.Values.ToArray();
      _cache.Clear();

      foreach (var bmp in available)
        bmp?.Dispose();
    }

    public Size Size { get; }
    public string Continent { get; }
    public string Folder { get; }

    private readonly object _lock = new object();
    private readonly Dictionary<string, Bitmap> _cache = new Dictionary<string, Bitmap>();

    public Bitmap? GetOrCreate(string name, IIcon? icon)
    {
      if (icon is null) return null;
      lock (_lock)
      {
        if (_cache.TryGetValue(name, out Bitmap? map))
          return map;
        // Zero padding and a transparent background give a bitmap of exactly Size, which passes
        // the size check in LoadIcon when read back.
        map = icon.DrawToBitmap(Size, 0, Colors.Transparent);
        _cache.Add(name, map);
        SaveIcon(name, map);
        return map;
      }
    }

    public void Clear()
    {
      lock (_lock)
      {
        try
        {
          _cache.Clear();
          // Deletes every PNG in the folder, including those LoadFromDisk skipped; an IO failure
          // ends the loop silently and leaves the remaining files.
          string[] files = Directory.GetFiles(Folder, "*.png");
          foreach (string file in files)
            File.Delete(file);
        }
        catch
        {

        }
      }
    }

    public void LoadFromDisk()
    {
      lock (_lock)
      {
        _cache.Clear();
        if (!Directory.Exists(Folder))
          return;
        var files = Directory.EnumerateFiles(Folder, "*.png");
        foreach (var file in files)
        {
          try
          {
            var name = Path.GetFileNameWithoutExtension(file);
            var icon = LoadIcon(name);
            if (icon is not null)
              _cache.Add(name, icon);
          }
          catch { }
        }
      }
    }

    private Bitmap? LoadIcon(string name)
    {
      try
      {
        Bitmap bmp = new Bitmap(Folder + name + ".png");
        // A file of another size is not loaded, for instance one written for the same continent
        // with a different Size, so its icon is redrawn on the next GetOrCreate.
        if (bmp.Width != Size.Width || bmp.Height != Size.Height)
          return null;
        return bmp;
      }
      catch
      {
        return null;
      }
    }

    public void SaveToDisk()
    {
      lock (_lock)
      {
        foreach (var pair in _cache)
          SaveIcon(pair.Key, pair.Value);
      }
    }

    private void SaveIcon(string name, Bitmap icon)
    {
      try
      {
        string fileName = Folder + name + ".png";
        // An existing file is removed first; if saving fails, the icon stays cached in memory
        // only.
        if (File.Exists(fileName))
          File.Delete(fileName);
        icon.Save(fileName);
      }
      catch
      {

      }
    }
  }
}
