using System;
using System.Collections.Generic;
using System.IO;

namespace StaticDocumentation;

/// <summary>
/// Copies referenced images into the tree's <c>images/</c> folder and hands back the
/// site-root URL to use. Only images that are actually referenced by a page get copied,
/// which keeps the generated tree a manageable size.
/// </summary>
internal sealed class ImageCollector
{
  readonly string _outImages;
  /// <summary>
  /// Keyed by source path, case-insensitively, so an image referenced from many pages is copied
  /// once and always gets the same URL.
  /// </summary>
  readonly Dictionary<string, string> _copied = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

  public int Copied { get; private set; }
  public int Missing { get; private set; }

  public ImageCollector(string outImages)
  {
    _outImages = outImages;
  }

  /// <summary>Copies one image and returns the URL to reference it by (site-root relative),
  /// or null when the source image does not exist.</summary>
  public string Copy(string sourcePath)
  {
    // Null, blank or absent sources count as missing, so callers can fall back to another
    // rendering.
    if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
    {
      Missing++;
      return null;
    }

    // Fully blank RGBA PNGs are treated as missing, so they never reach the site tree.
    if (sourcePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
      && AlphaMerge.PngIsBlankRgba(sourcePath))
    {
      Missing++; // layout placeholder, nothing real to show
      return null;
    }

    // The cache check comes after the existence and blank checks, so only real images ever enter
    // the cache.
    if (_copied.TryGetValue(sourcePath, out string existing))
      return existing;

    Directory.CreateDirectory(_outImages);
    string name = Path.GetFileName(sourcePath);
    string destination = Path.Combine(_outImages, name);

    // two different source files may share a file name; keep both
    int suffix = 2;
    // Adds -2, -3, … until the name is free or the file already there is taken as the same one.
    // For example, a second "icon.png" from another folder becomes "icon-2.png".
    while (File.Exists(destination) && !SameFile(sourcePath, destination))
    {
      name = $"{Path.GetFileNameWithoutExtension(sourcePath)}-{suffix++}{Path.GetExtension(sourcePath)}";
      destination = Path.Combine(_outImages, name);
    }

    try
    {
      // Overwrite is needed because the loop above can stop on an existing file it considers the
      // same.
      File.Copy(sourcePath, destination, overwrite: true);
    }
    catch
    {
      // Any copy failure is counted as missing rather than aborting the export.
      Missing++;
      return null;
    }

    // The URL is relative to the site root; pages add their own prefix to reach it.
    string url = "images/" + name;
    _copied[sourcePath] = url;
    Copied++;
    return url;
  }

  static bool SameFile(string a, string b)
  {
    try
    {
      var fa = new FileInfo(a);
      var fb = new FileInfo(b);
      // Files of equal byte length count as the same file here.
      return fa.Length == fb.Length;
    }
    catch
    {
      return false;
    }
  }
}
