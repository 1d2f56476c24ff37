using System;
using System.IO;
using Grasshopper2.Doc;
using Grasshopper2.Diagnostics;
using Grasshopper2.Types.Hashing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO.DataBase;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Represents a Grasshopper snippet, i.e. a special type of archive-node file
  /// usually bearing the <c>.ghz</c> file extension. This class wraps such a file to provide uniform
  /// presentation in UI elements.
  /// </summary>
  public sealed class Snippet
  {    
    internal const string SnippetChapter = "Snippets";
    internal const string SnippetSectionFallback = "User";
    internal const string SnippetInfoFallback = "No information available for this snippet.";
    /// <summary>
    /// Entry name for the snippet's name override.
    /// </summary>
    internal const string NameEntry = "SnippetName.txt";
    /// <summary>
    /// Entry name for the snippet's information text.
    /// </summary>
    internal const string InfoEntry = "SnippetInfo.txt";
    /// <summary>
    /// Entry name for the snippet's section.
    /// </summary>
    internal const string SectionEntry = "SnippetSection.txt";
    /// <summary>
    /// Prefix for the snippet's optional icon entry. The extension determines the decoder:
    /// <c>.ghicon</c> → icon stream, or a raster extension → bitmap source.
    /// </summary>
    internal const string IconEntryPrefix = "SnippetIcon.";    

    Nomen _nomen;
    IIcon _icon;
    bool _metadataLoaded;
    bool _iconLoadedFromArchive;
    bool _iconLoadedFromDocument;
    global::Eto.Drawing.Bitmap _preview;

    /// <summary>
    /// Initializes a new instance of the <see cref="Snippet"/> class.
    /// </summary>
    /// <param name="file">Full path to a snippet file.</param>
    public Snippet(string file)
    {
      File = file;
      Time = GetTime(file);
      Id = MakeId(file);
    }

    static Guid MakeId(string file)
    {
      if (string.IsNullOrEmpty(file))
        return Guid.NewGuid();
      // Lower-casing makes the ID ignore path case, so "C:\A.ghz" and "c:\a.ghz" map to the same
      // Guid. A null or empty path gets a random Guid, which is never stable between runs.
      return Hash.CreateFromString(file.ToLowerInvariant()).ToGuid();
    }

    static DateTime GetTime(string file)
    {
      try
      {
        FileInfo info = new FileInfo(file);
        if (info.Exists)
        {
          // Refresh forces fresh attributes so the write time is read now and not taken from a
          // cached snapshot.
          info.Refresh();
          return info.LastWriteTimeUtc;
        }
      }
      catch { }
      // Missing files, bad paths and access errors all give MinValue, so any readable version of
      // the file counts as newer in SnippetFolder.Add.
      return DateTime.MinValue;
    }

    /// <summary>
    /// Gets the full path to this snippet file.
    /// </summary>
    public string File { get; }
    /// <summary>
    /// Gets the time at which the snippet was last changed.
    /// </summary>
    public DateTime Time { get; }
    /// <summary>
    /// Gets the unique ID for this snippet.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Gets the <see cref="Nomen"/> for this snippet.
    /// </summary>
    public Nomen Nomen
    {
      get
      {
        EnsureNomenAndIcon();
        return _nomen;
      }
    }

    /// <summary>
    /// Gets the <see cref="IIcon"/> for this snippet.
    /// </summary>
    public IIcon Icon
    {
      get
      {
        EnsureNomenAndIcon();
        // A document-derived icon is only tried when the archive had no icon entry, because
        // opening the full document costs more.
        if (!_iconLoadedFromArchive)
          EnsureIconFromDocument();
        return _icon;
      }
    }

    /// <summary>
    /// Gets the preview image of the snippet (cached per instance).
    /// </summary>
    public global::Eto.Drawing.Bitmap Preview
    {
      get
      {
        EnsureImage();
        return _preview;
      }
    }

    void EnsureNomenAndIcon()
    {
      // Name, info, section and icon are loaded once per instance. A file edited later gets a new
      // Snippet from the server, not a refresh here.
      if (_metadataLoaded)
        return;

      string name = System.IO.Path.GetFileNameWithoutExtension(File);
      string info = SnippetInfoFallback;
      IIcon icon = null;
      string section = SnippetSectionFallback;

      // Any failure keeps the fallbacks chosen above, so a corrupt archive still gives a usable
      // Nomen and the standard icon.
      try
      {
        var archive = Archive.Read(File);

        string nameOverride = archive.GetText(NameEntry);
        // Whitespace-only entries count as absent. Name and section are trimmed, but info text
        // keeps its own whitespace.
        if (!string.IsNullOrWhiteSpace(nameOverride))
          name = nameOverride.Trim();

        string infoOverride = archive.GetText(InfoEntry);
        if (!string.IsNullOrWhiteSpace(infoOverride))
          info = infoOverride;

        string sectionOverride = archive.GetText(SectionEntry);
        if (!string.IsNullOrWhiteSpace(sectionOverride))
          section = sectionOverride.Trim();

        icon = TryLoadIcon(archive);
      }
      catch (Exception e)
      {
        Logger.Add(e, $"Snippet.EnsureNomenAndIcon('{File}')");
      }

      _nomen = new Nomen(name, info, SnippetChapter, section, 0, Rank.Normal, null);
      if (icon != null)
      {
        _icon = icon;
        _iconLoadedFromArchive = true;
      }
      else 
      {
        _icon = StandardIcons.Snippet();
      }
      // The flag is set even after a failed read, so a broken file is not opened again on every
      // property access.
      _metadataLoaded = true;
    }

    void EnsureIconFromDocument()
    {
      if (_iconLoadedFromDocument)
        return;
      // The flag is set before the attempt, so a failing or iconless document is opened at most
      // once.
      _iconLoadedFromDocument = true;

      if (!System.IO.File.Exists(File))
        return;
      try
      {
        var docIO = new DocumentIO(null, false, false, true, false);
        if (!docIO.Open(File, null, null))
          return;
        if (docIO.Document == null)
          return;
        IIcon fromObjects = DeriveIconFromObjects(docIO.Document);
        if (fromObjects != null)
          _icon = fromObjects;
      }
      catch (Exception e)
      {
        Logger.Add(e, $"Snippet.EnsureIconFromDocument('{File}')");
      }
    }

    /// <summary>
    /// The first object with a custom icon wins outright. Otherwise the rightmost component wins,
    /// and a non-component counts only while no component has been seen. For example, params at
    /// X=500 and a component at X=100 give the component's icon.
    /// </summary>
    static IIcon DeriveIconFromObjects(Document document)
    {
      IIcon best = null;
      bool foundComponent = false;
      float bestX = float.NegativeInfinity;

      foreach (var obj in document.Objects.Forwards)
      {
        var documentObject = obj as DocumentObject;
        if (documentObject != null && documentObject.HasCustomIcon)
          return documentObject.Icon;

        float x = obj.Attributes.Pivot.X;
        if (obj is Components.Component)
        {
          if (!foundComponent || x > bestX)
          {
            best = obj.Icon;
            foundComponent = true;
            bestX = x;
          }
        }
        else if (!foundComponent && x > bestX)
        {
          best = obj.Icon;
          bestX = x;
        }
      }

      return best;
    }

    static IIcon TryLoadIcon(Archive archive)
    {
      // Only the first icon entry that decodes is used. Entries that are empty or have an unknown
      // extension are skipped.
      foreach (string path in archive.Paths)
      {
        if (string.IsNullOrEmpty(path))
          continue;
        if (!path.StartsWith(IconEntryPrefix, StringComparison.OrdinalIgnoreCase))
          continue;

        byte[] bytes = archive.GetData(path);
        if (bytes == null || bytes.Length == 0)
          continue;

        string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
        IIcon icon = TryDecodeIcon(ext, bytes);
        if (icon != null)
          return icon;
      }
      return null;
    }

    static IIcon TryDecodeIcon(string extension, byte[] bytes)
    {
      try
      {
        // The stream is disposed after decoding, so both decoders must finish reading before the
        // switch returns.
        using (var ms = new MemoryStream(bytes))
        {
          switch (extension)
          {
            case ".ghicon":
              return AbstractIcon.FromStream(ms);
            case ".png":
            case ".jpg":
            case ".jpeg":
            case ".bmp":
              return AbstractIcon.FromBitmap(new[] { new global::Eto.Drawing.Bitmap(ms) });
            default:
              return null;
          }
        }
      }
      catch (Exception e)
      {
        Logger.Add(e, $"Snippet.TryDecodeIcon({extension})");
        return null;
      }
    }

    void EnsureImage()
    {
      // Only a non-null result is cached. If the file is missing or fails to open, the document is
      // opened again on the next access.
      if (_preview != null)
        return;

      if (!System.IO.File.Exists(File))
        return;

      var docIO = new DocumentIO(null, false, false, true, false);
      if (!docIO.Open(File, null, null))
        return;

      if (docIO.Document == null)
        return;

      var fu = new FileUtility(docIO.Document);
      _preview = fu.CreatePreview(2f, 10);
    }

  }
}
