/*
 * Supplies the application's shared fonts in four kinds (sans, serif, monospaced and script) at
 * three sizes derived from the OS label font. Each kind's family comes from a comma-separated
 * typeface cascade read from Settings. The first installed entry wins, then a family bundled as
 * gzipped assembly resources, then a platform default. Sans and monospaced fonts are cached per
 * thread, size and style in ThreadLocal slots. Changing a cascade, the mono family or the mono
 * scale swaps in empty slots, so the next request on any thread rebuilds its font. Serif and
 * script fonts are built anew on every call.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;

namespace Grasshopper2.Eto.Drawing
{
  public static class StandardFonts
  {
    /// <summary>
    /// Read from the OS label font when the class initialises. Small and Large sit two points
    /// either side of it, so a 12-point label gives 10 and 14.
    /// </summary>
    private static readonly float DefaultNormalSize = SystemFonts.Label().Size;
    private static readonly float DefaultSmallSize = DefaultNormalSize - 2.0f;
    private static readonly float DefaultLargeSize = DefaultNormalSize + 2.0f;

    /// <summary>
    /// Any value other than Small or Large, unnamed enum values included, maps to the normal size.
    /// </summary>
    public static float Size(FontSize size)
    {
      switch (size)
      {
        default:
          return DefaultNormalSize;
        case FontSize.Small:
          return DefaultSmallSize;
        case FontSize.Large:
          return DefaultLargeSize;
      }
    }

    /// <summary>
    /// Multiplier applied only to monospaced sizes; SetMonoScale keeps it positive.
    /// </summary>
    private static float _monoScale = 1.0f;

    private static Font Create(FontFamily family, FontSize size, FontStyle style)
    {
      return TextRendering.WithResolutionIndependentText(new Font(family, Size(size), style));
    }

    /// <summary>
    /// Scales the normal size by _monoScale, so 12 × 1.1 gives a 13.2-point font. _monoFamily is
    /// read at call time, so a font built after a family change uses the new family.
    /// </summary>
    private static Font CreateMono(FontSize size, FontStyle style)
    {
      return TextRendering.WithResolutionIndependentText(new Font(_monoFamily, Size(size) * _monoScale, style));
    }

    /// <summary>
    /// Zero or negative scales fall back to 1. The cached mono fonts are dropped because they were
    /// built at the old scale.
    /// </summary>
    internal static void SetMonoScale(float scale)
    {
      _monoScale = scale > 0f ? scale : 1f;
      ResetMonoFonts();
    }

    /// <summary>
    /// Replaces all nine mono slots rather than clearing their values, so every thread's cached
    /// font is abandoned at once and rebuilt on its next request.
    /// </summary>
    private static void ResetMonoFonts()
    {
      _monoRegular0 = new ThreadLocal<Font>();
      _monoRegular1 = new ThreadLocal<Font>();
      _monoRegular2 = new ThreadLocal<Font>();
      _monoItalic0 = new ThreadLocal<Font>();
      _monoItalic1 = new ThreadLocal<Font>();
      _monoItalic2 = new ThreadLocal<Font>();
      _monoBold0 = new ThreadLocal<Font>();
      _monoBold1 = new ThreadLocal<Font>();
      _monoBold2 = new ThreadLocal<Font>();
    }

    /// <summary>
    /// Zero means not measured yet.
    /// </summary>
    private static float _pixelsPerPoint;

    /// <summary>
    /// Measured lazily from the Graphics of a throwaway 2×2 bitmap and then remembered. If the
    /// platform reports 0, the measurement is repeated on the next read.
    /// </summary>
    public static float PixelsPerPoint
    {
      get
      {
        if (_pixelsPerPoint.Equals(0f))
        {
          using (var bmp = new Bitmap(2, 2, PixelFormat.Format24bppRgb))
          {
            using (var gfx = new Graphics(bmp))
            {
              _pixelsPerPoint = gfx.PixelsPerPoint;
            }
          }
        }

        return _pixelsPerPoint;
      }
    }

    /// <summary>
    /// Static initialisers run in textual order, so these four resolve their families when the
    /// class initialises, before the cached-font slots further down are assigned. That order holds
    /// because resolving touches no slot.
    /// </summary>
    private static FontFamily _sansFamily = ResolveSansFamily(SplitCascade((string)Settings.TypefaceSans));
    private static FontFamily _serifFamily = ResolveSerifFamily(SplitCascade((string)Settings.TypefaceSerif));
    private static FontFamily _monoFamily = ResolveMonoFamily(SplitCascade((string)Settings.TypefaceMono));
    private static FontFamily _scriptFamily = ResolveScriptFamily(SplitCascade((string)Settings.TypefaceScript));

    // Follow the typeface cascades in Settings: when the user edits one, re-resolve its family at runtime.
    private static readonly bool _followsSettings = FollowTypefaceSettings();

    /// <summary>
    /// Hooks each typeface setting's Changed event, so an edit re-splits that cascade and reapplies
    /// it through the matching public setter. It returns true so that it can serve as the
    /// initialiser of _followsSettings, which makes the subscription happen once, during class
    /// initialisation.
    /// </summary>
    private static bool FollowTypefaceSettings()
    {
      Settings.TypefaceSans.Changed += (_, __) => SetSansSerifCascade(SplitCascade((string)Settings.TypefaceSans));
      Settings.TypefaceSerif.Changed += (_, __) => SetSerifCascade(SplitCascade((string)Settings.TypefaceSerif));
      Settings.TypefaceMono.Changed += (_, __) => SetMonoCascade(SplitCascade((string)Settings.TypefaceMono));
      Settings.TypefaceScript.Changed += (_, __) => SetScriptCascade(SplitCascade((string)Settings.TypefaceScript));
      return true;
    }

    /// <summary>
    /// Besides re-resolving the family, swaps in nine empty sans slots so that sans fonts cached
    /// earlier stop being returned on every thread.
    /// </summary>
    public static void SetSansSerifCascade(params string[] families)
    {
      _sansFamily = ResolveSansFamily(families);

      _sansRegular0 = new ThreadLocal<Font>();
      _sansRegular1 = new ThreadLocal<Font>();
      _sansRegular2 = new ThreadLocal<Font>();
      _sansItalic0 = new ThreadLocal<Font>();
      _sansItalic1 = new ThreadLocal<Font>();
      _sansItalic2 = new ThreadLocal<Font>();
      _sansBold0 = new ThreadLocal<Font>();
      _sansBold1 = new ThreadLocal<Font>();
      _sansBold2 = new ThreadLocal<Font>();
    }

    /// <summary>
    /// No slots to reset: Serif builds its font on each call, so the new family applies
    /// immediately.
    /// </summary>
    public static void SetSerifCascade(params string[] families)
    {
      _serifFamily = ResolveSerifFamily(families);
    }

    /// <summary>
    /// A null family restores the one resolved from the mono setting's cascade.
    /// </summary>
    internal static void SetMonoFamily(FontFamily family)
    {
      _monoFamily = family ?? ResolveMonoFamily(SplitCascade((string)Settings.TypefaceMono));
      ResetMonoFonts();
    }

    public static void SetMonoCascade(params string[] families)
    {
      _monoFamily = ResolveMonoFamily(families);
      ResetMonoFonts();
    }

    /// <summary>
    /// Like the serif setter, needs no reset because Script does not cache.
    /// </summary>
    public static void SetScriptCascade(params string[] families)
    {
      _scriptFamily = ResolveScriptFamily(families);
    }

    /// <summary>
    /// A cascade setting ('Arial, Helvetica, sans-serif') as a family list.
    /// </summary>
    private static string[] SplitCascade(string cascade)
    {
      // Null, empty or blank input yields an empty array, which Resolve treats as nothing wanted.
      // Entries are trimmed and empty ones dropped, so ' Arial,,Helvetica ' becomes two names.
      if (string.IsNullOrWhiteSpace(cascade))
        return Array.Empty<string>();
      var families = new List<string>();
      foreach (var family in cascade.Split(','))
      {
        string name = family.Trim();
        if (name.Length > 0)
          families.Add(name);
      }
      return families.ToArray();
    }

    /// <summary>
    /// Falls back on the OS interface font.
    /// </summary>
    private static FontFamily ResolveSansFamily(string[] cascade)
    {
      // Sans has no bundled family, so an unmatched cascade goes straight to the OS label font.
      return Resolve("Sans-serif", cascade, null, OsSansFamily);
    }

    private static FontFamily ResolveSerifFamily(string[] cascade)
    {
      return Resolve("Serif", cascade, null, () => FontFamilies.Serif);
    }

    /// <summary>
    /// Falls back on the bundled monospaced family.
    /// </summary>
    private static FontFamily ResolveMonoFamily(string[] cascade)
    {
      // EmbeddedMonoFamily is read to build the argument, so the bundled font is extracted and
      // loaded even when a cascade entry is installed.
      return Resolve("Monospaced", cascade, EmbeddedMonoFamily, () => FontFamilies.Monospace);
    }

    /// <summary>
    /// Falls back on the bundled script family.
    /// </summary>
    private static FontFamily ResolveScriptFamily(string[] cascade)
    {
      // As with mono, the bundled script family is loaded before Resolve runs, whether or not the
      // cascade matches.
      return Resolve("Script", cascade, EmbeddedScriptFamily, () => FontFamilies.Cursive);
    }

    /// <summary>
    /// The OS interface font.
    /// </summary>
    private static FontFamily OsSansFamily()
    {
      try
      {
        // Failures are logged and answered with the generic sans family, so this fallback itself
        // does not throw.
        return SystemFonts.Label().Family;
      }
      catch (Exception error)
      {
        Logger.Add(Level.Exception, "The OS interface font family could not be read: " + error.Message);
        Logger.Add(error);
        return FontFamilies.Sans;
      }
    }

    /// <summary>
    /// Tries three tiers and logs the choice: the most preferred installed cascade entry, then the
    /// bundled family when one was passed, then whatever fallback returns. The warning is written
    /// only when a non-empty cascade was given.
    /// </summary>
    private static FontFamily Resolve(
      string kind, string[] cascade, FontFamily embedded, Func<FontFamily> fallback)
    {
      // Joined only for the log messages.
      string wanted = cascade.IsNullOrEmpty() ? string.Empty : string.Join(", ", cascade);

      {
        var family = FindMostPreferredFamily(cascade);
        if (family != null)
        {
          Logger.Add(Level.Info, kind + " family: '" + family.Name + "', installed, from the cascade [" + wanted + "].");
          return family;
        }
      }

      if (wanted.Length > 0)
        Logger.Add(Level.Warning, kind + " family: nothing in the cascade [" + wanted + "] is installed.");

      if (embedded != null)
      {
        Logger.Add(Level.Info, kind + " family: '" + embedded.Name + "', bundled with Grasshopper.");
        return embedded;
      }

      var system = fallback();
      Logger.Add(Level.Info, kind + " family: '" + system.Name + "', the platform default.");
      return system;
    }

    #region bundled fonts

    private static bool _embeddedMonoLoaded;
    private static FontFamily _embeddedMonoFamily;
    /// <summary>
    /// Loaded on first read. The separate flag means a failed load, which yields null, is not
    /// retried, and Resolve then drops to the platform default.
    /// </summary>
    internal static FontFamily EmbeddedMonoFamily
    {
      get
      {
        if (!_embeddedMonoLoaded)
        {
          _embeddedMonoFamily = LoadEmbeddedFamily(
            "VictorMono",
            "VictorMono-Regular.ttf", "VictorMono-Bold.ttf", "VictorMono-Italic.ttf", "VictorMono-BoldItalic.ttf");
          _embeddedMonoLoaded = true;
        }
        return _embeddedMonoFamily;
      }
    }

    private static bool _embeddedScriptLoaded;
    private static FontFamily _embeddedScriptFamily;
    /// <summary>
    /// Same one-shot loading as EmbeddedMonoFamily, with only regular and bold faces.
    /// </summary>
    internal static FontFamily EmbeddedScriptFamily
    {
      get
      {
        if (!_embeddedScriptLoaded)
        {
          _embeddedScriptFamily = LoadEmbeddedFamily(
            "PlaypenSans",
            "PlaypenSans-Regular.ttf", "PlaypenSans-Bold.ttf");
          _embeddedScriptLoaded = true;
        }
        return _embeddedScriptFamily;
      }
    }

    /// <summary>
    /// Extract a bundled family into the fonts resource folder and load it from those files.
    /// </summary>
    private static FontFamily LoadEmbeddedFamily(string folderName, params string[] fileNames)
    {
      // Returns null both when no face resource exists and when extraction or loading throws.
      // Callers treat null as meaning there is no bundled family.
      try
      {
        string[] paths = ExtractEmbeddedFaces(folderName, fileNames);
        if (paths.Length == 0)
        {
          Logger.Add(Level.Error, "Bundled font resources for " + folderName + " not found, falling back to the platform generic.");
          return null;
        }
        return FontFamily.FromFiles(paths);
      }
      catch (Exception error)
      {
        Logger.Add(Level.Exception, "Bundled font " + folderName + " could not be loaded: " + error.Message);
        Logger.Add(error);
        return null;
      }
    }

    /// <summary>
    /// Each gzipped resource is inflated only when its file is missing or differs in length.
    /// </summary>
    internal static string[] ExtractEmbeddedFaces(string folderName, params string[] fileNames)
    {
      // Faces are written to a per-family subfolder of the fonts resource folder, which is created
      // if absent. Resources missing from the assembly are skipped, so the returned paths cover
      // only the faces found, possibly none.
      var assembly = typeof(StandardFonts).Assembly;
      string folder = System.IO.Path.Combine(Folders.ResourceFolder(ResourceFolder.Fonts), folderName);
      System.IO.Directory.CreateDirectory(folder);

      var paths = new List<string>(fileNames.Length);
      foreach (string file in fileNames)
      {
        // The resource name is 'Grasshopper.Resources.Fonts.' plus the file name plus '.gz', for
        // example ending in 'VictorMono-Bold.ttf.gz'.
        using (System.IO.Stream resource = assembly.GetManifestResourceStream("Grasshopper.Resources.Fonts." + file + ".gz"))
        {
          if (resource is null)
            continue;

          string path = System.IO.Path.Combine(folder, file);

          // Rewrite when missing or when the length differs from the uncompressed resource.
          if (!System.IO.File.Exists(path) || new System.IO.FileInfo(path).Length != GzipUncompressedLength(resource))
          {
            // Rewinds because the length check may have left the stream at its end, where the
            // decompressor would find no data.
            resource.Position = 0;
            using (var inflate = new GZipStream(resource, CompressionMode.Decompress))
            using (var output = System.IO.File.Create(path))
              inflate.CopyTo(output);
          }

          // A file already on disk with the right length is reused as it is.
          paths.Add(path);
        }
      }
      return paths.ToArray();
    }

    /// <summary>
    /// The ISIZE of a gzip stream (RFC 1952): the uncompressed length, four trailing little-endian
    /// bytes, exact below 4 GiB.
    /// </summary>
    private static long GzipUncompressedLength(System.IO.Stream gzip)
    {
      // Needs a seekable stream, because it jumps straight to the last four bytes.
      byte[] isize = new byte[4];
      gzip.Position = gzip.Length - 4;

      int total = 0;
      // Read may return fewer bytes than asked, so it loops. Reaching the end before four bytes
      // means the resource is shorter than a gzip trailer.
      while (total < 4)
      {
        int read = gzip.Read(isize, total, 4 - total);
        if (read <= 0)
          throw new System.IO.EndOfStreamException("Truncated gzip resource.");
        total += read;
      }

      // Assembles the bytes little-endian, so hex bytes 10 27 00 00 give 0x2710 = 10000. The uint
      // cast keeps values at or above 2^31 positive when widened to long.
      return (uint)(isize[0] | (isize[1] << 8) | (isize[2] << 16) | (isize[3] << 24));
    }

    #endregion

    /// <summary>
    /// The installed family matching the earliest entry of the cascade, tried family by family.
    /// </summary>
    private static FontFamily FindMostPreferredFamily(params string[] families)
    {
      // Null or empty cascades, and ones holding only blank names, match nothing.
      if (families == null || families.Length == 0)
        return null;

      families = families.RemoveAll(string.IsNullOrWhiteSpace);
      if (families.Length == 0)
        return null;

      // Slot f holds an installed family matching cascade entry f. Slot 0 is never filled, because
      // a match on the first entry returns at once.
      var similarities = new FontFamily[families.Length];

      foreach (var availableFamily in Fonts.AvailableFontFamilies)
      {
        string name = availableFamily.Name;
        for (int f = 0; f < families.Length; f++)
        {
          // Ordinal, case-insensitive comparison against the trimmed entry, so 'arial ' matches an
          // installed 'Arial'.
          if (string.Equals(name, families[f].Trim(), StringComparison.OrdinalIgnoreCase))
          {
            if (f == 0)
              return availableFamily;

            similarities[f] = availableFamily;
          }
        }
      }

      // After the full scan, the lowest filled slot wins. With 'X, Arial, Helvetica' and only
      // Arial and Helvetica installed, Arial is returned.
      for (int f = 1; f < similarities.Length; f++)
      {
        if (similarities[f] != null)
          return similarities[f];
      }

      return null;
    }

    #region instances

    /// <summary>
    /// Only Bold and Italic are told apart. None and every other value, Bold combined with Italic
    /// included, give the regular font.
    /// </summary>
    public static Font Sans(FontSize size = FontSize.Normal, FontStyle style = FontStyle.None)
    {
      switch (style)
      {
        default:
          return SansRegular(size);
        case FontStyle.Bold:
          return SansBold(size);
        case FontStyle.Italic:
          return SansItalic(size);
      }
    }

    /// <summary>
    /// The suffixes 0, 1 and 2 stand for Small, Normal and Large. Each thread holds its own Font
    /// instance per slot.
    /// </summary>
    private static ThreadLocal<Font> _sansRegular0 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _sansRegular1 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _sansRegular2 = new ThreadLocal<Font>();
    /// <summary>
    /// Returns the calling thread's cached font and builds it on first request. Sizes other than
    /// Small and Large use the Normal slot. The family is read at build time, so a freshly swapped
    /// slot picks up the latest cascade.
    /// </summary>
    private static Font SansRegular(FontSize size)
    {
      switch (size)
      {
        case FontSize.Small:
          return _sansRegular0.IsValueCreated ? _sansRegular0.Value : _sansRegular0.Value = Create(_sansFamily, size, FontStyle.None);
        case FontSize.Large:
          return _sansRegular2.IsValueCreated ? _sansRegular2.Value : _sansRegular2.Value = Create(_sansFamily, size, FontStyle.None);
        default:
          return _sansRegular1.IsValueCreated ? _sansRegular1.Value : _sansRegular1.Value = Create(_sansFamily, size, FontStyle.None);
      }
    }

    private static ThreadLocal<Font> _sansBold0 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _sansBold1 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _sansBold2 = new ThreadLocal<Font>();
    /// <summary>
    /// Same per-thread caching as SansRegular, in bold.
    /// </summary>
    private static Font SansBold(FontSize size)
    {
      switch (size)
      {
        case FontSize.Small:
          return _sansBold0.IsValueCreated ? _sansBold0.Value : _sansBold0.Value = Create(_sansFamily, size, FontStyle.Bold);
        case FontSize.Large:
          return _sansBold2.IsValueCreated ? _sansBold2.Value : _sansBold2.Value = Create(_sansFamily, size, FontStyle.Bold);
        default:
          return _sansBold1.IsValueCreated ? _sansBold1.Value : _sansBold1.Value = Create(_sansFamily, size, FontStyle.Bold);
      }
    }

    private static ThreadLocal<Font> _sansItalic0 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _sansItalic1 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _sansItalic2 = new ThreadLocal<Font>();
    /// <summary>
    /// Same per-thread caching as SansRegular, in italic.
    /// </summary>
    private static Font SansItalic(FontSize size)
    {
      switch (size)
      {
        case FontSize.Small:
          return _sansItalic0.IsValueCreated ? _sansItalic0.Value : _sansItalic0.Value = Create(_sansFamily, size, FontStyle.Italic);
        case FontSize.Large:
          return _sansItalic2.IsValueCreated ? _sansItalic2.Value : _sansItalic2.Value = Create(_sansFamily, size, FontStyle.Italic);
        default:
          return _sansItalic1.IsValueCreated ? _sansItalic1.Value : _sansItalic1.Value = Create(_sansFamily, size, FontStyle.Italic);
      }
    }

    /// <summary>
    /// Same style mapping as Sans. The mono slots are filled through CreateMono, so they carry
    /// _monoScale.
    /// </summary>
    public static Font Mono(FontSize size = FontSize.Normal, FontStyle style = FontStyle.None)
    {
      switch (style)
      {
        default:
          return MonoRegular(size);
        case FontStyle.Bold:
          return MonoBold(size);
        case FontStyle.Italic:
          return MonoItalic(size);
      }
    }

    /// <summary>
    /// ResetMonoFonts replaces these together with the bold and italic slots whenever the family or
    /// scale changes.
    /// </summary>
    private static ThreadLocal<Font> _monoRegular0 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _monoRegular1 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _monoRegular2 = new ThreadLocal<Font>();
    private static Font MonoRegular(FontSize size)
    {
      switch (size)
      {
        case FontSize.Small:
          return _monoRegular0.IsValueCreated ? _monoRegular0.Value : _monoRegular0.Value = CreateMono(size, FontStyle.None);
        case FontSize.Large:
          return _monoRegular2.IsValueCreated ? _monoRegular2.Value : _monoRegular2.Value = CreateMono(size, FontStyle.None);
        default:
          return _monoRegular1.IsValueCreated ? _monoRegular1.Value : _monoRegular1.Value = CreateMono(size, FontStyle.None);
      }
    }

    private static ThreadLocal<Font> _monoBold0 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _monoBold1 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _monoBold2 = new ThreadLocal<Font>();
    private static Font MonoBold(FontSize size)
    {
      switch (size)
      {
        case FontSize.Small:
          return _monoBold0.IsValueCreated ? _monoBold0.Value : _monoBold0.Value = CreateMono(size, FontStyle.Bold);
        case FontSize.Large:
          return _monoBold2.IsValueCreated ? _monoBold2.Value : _monoBold2.Value = CreateMono(size, FontStyle.Bold);
        default:
          return _monoBold1.IsValueCreated ? _monoBold1.Value : _monoBold1.Value = CreateMono(size, FontStyle.Bold);
      }
    }

    private static ThreadLocal<Font> _monoItalic0 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _monoItalic1 = new ThreadLocal<Font>();
    private static ThreadLocal<Font> _monoItalic2 = new ThreadLocal<Font>();
    private static Font MonoItalic(FontSize size)
    {
      switch (size)
      {
        case FontSize.Small:
          return _monoItalic0.IsValueCreated ? _monoItalic0.Value : _monoItalic0.Value = CreateMono(size, FontStyle.Italic);
        case FontSize.Large:
          return _monoItalic2.IsValueCreated ? _monoItalic2.Value : _monoItalic2.Value = CreateMono(size, FontStyle.Italic);
        default:
          return _monoItalic1.IsValueCreated ? _monoItalic1.Value : _monoItalic1.Value = CreateMono(size, FontStyle.Italic);
      }
    }

    /// <summary>
    /// Uncached: every call builds a new Font from the current serif family. Styles other than Bold
    /// and Italic, combined ones included, give a regular face.
    /// </summary>
    public static Font Serif(FontSize size = FontSize.Normal, FontStyle style = FontStyle.None)
    {
      switch (style)
      {
        case FontStyle.None:
        default:
          return Create(_serifFamily, size, FontStyle.None);
        case FontStyle.Bold:
          return Create(_serifFamily, size, FontStyle.Bold);
        case FontStyle.Italic:
          return Create(_serifFamily, size, FontStyle.Italic);
      }
    }

    /// <summary>
    /// Also uncached. The style is passed through as given, so combinations such as bold italic
    /// reach the Font constructor.
    /// </summary>
    public static Font Script(FontSize size = FontSize.Normal, FontStyle style = FontStyle.None)
    {
      return Create(_scriptFamily, size, style);
    }

    #endregion
  }
}
