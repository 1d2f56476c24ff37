using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// The .ghz container: a zip file of named entries. An entry whose path ends in ".root" holds a
  /// serialised <see cref="Node"/>, one ending in ".txt" holds UTF-8 text, any other holds bytes.
  /// Entry paths are compared without regard to case, so "Document.root" and "document.root" are
  /// the same entry.
  /// </summary>
  public sealed class Archive
  {
    const string RootExtension = ".root";
    const string TextExtension = ".txt";
    static readonly Encoding Utf8 = new UTF8Encoding(false);

    readonly List<string> _paths = new List<string>();
    readonly Dictionary<string, object> _entries = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    readonly List<string> _errors = new List<string>();
    readonly List<string> _warnings = new List<string>();
    readonly List<string> _notes = new List<string>();

    /// <summary>
    /// Creates an empty archive in memory. Location is the file it is meant for, or null.
    /// </summary>
    public Archive(string location)
    {
      Location = location;
    }

    public string Location { get; }
    public Compression Compression { get; set; } = Compression.Fast;

    /// <summary>
    /// Entry paths in the order they were added or read.
    /// </summary>
    public IEnumerable<string> Paths => _paths;

    /// <summary>
    /// Root entries that could not be read.
    /// </summary>
    public IEnumerable<string> Errors => _errors;

    /// <summary>
    /// Entries that were skipped because an entry of the same path came before them.
    /// </summary>
    public IEnumerable<string> Warnings => _warnings;
    public IEnumerable<string> Notes => _notes;

    public void RecordNote(string note)
    {
      _notes.Add(note);
    }

    #region entries
    public void AddRoot(string path, Node root)
    {
      Add(path, RootExtension, root ?? throw new ArgumentNullException(nameof(root)));
    }
    public void AddText(string path, string text)
    {
      Add(path, TextExtension, text ?? throw new ArgumentNullException(nameof(text)));
    }
    public void AddData(string path, byte[] data)
    {
      Add(path, null, data ?? throw new ArgumentNullException(nameof(data)));
    }

    /// <returns>The node stored under path, or null.</returns>
    public Node GetRoot(string path)
    {
      return Find(path) as Node;
    }
    /// <returns>The text stored under path, or null.</returns>
    public string GetText(string path)
    {
      return Find(path) as string;
    }
    /// <returns>The bytes stored under path, or null.</returns>
    public byte[] GetData(string path)
    {
      return Find(path) as byte[];
    }

    object Find(string path)
    {
      return path != null && _entries.TryGetValue(path, out var content) ? content : null;
    }

    static string KindOf(string path)
    {
      var extension = System.IO.Path.GetExtension(path);
      if (string.Equals(extension, RootExtension, StringComparison.OrdinalIgnoreCase)) return RootExtension;
      if (string.Equals(extension, TextExtension, StringComparison.OrdinalIgnoreCase)) return TextExtension;
      return null;
    }

    void Add(string path, string kind, object content)
    {
      if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));
      // The kind of an entry is read back from its extension, so it must match the content.
      if (KindOf(path) != kind)
        throw new ArgumentException(string.Format("The extension of '{0}' does not match its content.", path), nameof(path));

      // An entry added again under the same path replaces the earlier one.
      if (!_entries.ContainsKey(path))
        _paths.Add(path);
      _entries[path] = content;
    }
    #endregion

    #region file io
    public void Write(string file)
    {
      Write(file, out _);
    }

    /// <summary>
    /// Writes the archive as a zip file, replacing any file at that path.
    /// </summary>
    public void Write(string file, out int bytesWritten)
    {
      var level = CompressionLevel.NoCompression;
      if (Compression == Compression.Slow) level = CompressionLevel.SmallestSize;
      if (Compression == Compression.Fast) level = CompressionLevel.Fastest;

      using (var stream = File.Create(file))
      {
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
          foreach (var path in _paths)
          {
            using (var entry = zip.CreateEntry(path, level).Open())
            {
              switch (_entries[path])
              {
                case Node root:
                  // File path items get their relative form against the file written.
                  IO.WriteNodeToStream(root, entry, new WriteContext(file));
                  break;
                case string text:
                  var bytes = Utf8.GetBytes(text);
                  entry.Write(bytes, 0, bytes.Length);
                  break;
                case byte[] data:
                  entry.Write(data, 0, data.Length);
                  break;
              }
            }
          }
        }

        bytesWritten = (int)stream.Length;
      }
    }

    public static Archive Read(string file)
    {
      return Read(file, null);
    }

    /// <summary>
    /// Reads a zip file. Entries for which filter returns false are skipped unread.
    /// </summary>
    public static Archive Read(string file, Func<string, bool> filter)
    {
      var archive = new Archive(file);
      using (var zip = ZipFile.OpenRead(file))
      {
        foreach (var entry in zip.Entries)
        {
          var path = entry.FullName;
          if (filter != null && !filter(path))
            continue;

          if (archive._entries.ContainsKey(path))
          {
            archive._warnings.Add(string.Format("The entry '{0}' occurs more than once; only the first is read.", path));
            continue;
          }

          byte[] bytes;
          using (var source = entry.Open())
          using (var memory = new MemoryStream())
          {
            source.CopyTo(memory);
            bytes = memory.ToArray();
          }

          var kind = KindOf(path);
          if (kind == RootExtension)
          {
            Node root;
            try
            {
              root = (Node)IO.ReadNodeFromByteArray(bytes, file);
            }
            catch (Exception e)
            {
              archive._errors.Add(string.Format("The root '{0}' could not be read: {1}", path, e.Message));
              continue;
            }
            archive.Add(path, kind, root);
          }
          else if (kind == TextExtension)
          {
            using (var reader = new StreamReader(new MemoryStream(bytes), Utf8, true))
              archive.Add(path, kind, reader.ReadToEnd());
          }
          else
            archive.Add(path, kind, bytes);
        }
      }

      return archive;
    }
    #endregion

    /// <summary>
    /// Calls textMethod and dataMethod for every text and data entry, and rootMethod for every root;
    /// when rootMethod returns true the root's tree is walked with its token, see
    /// <see cref="Node.EnumerateAndExecute"/>. Entries are visited in the order of <see cref="Paths"/>.
    /// </summary>
    public void EnumerateAndExecute(TextMethod textMethod, DataMethod dataMethod, RootMethod rootMethod, NodeMethod nodeMethod, ItemMethod itemMethod)
    {
      foreach (var path in _paths)
      {
        switch (_entries[path])
        {
          case string text:
            textMethod?.Invoke(path, text);
            break;
          case byte[] data:
            dataMethod?.Invoke(path, data);
            break;
          case Node root:
            object token = null;
            if (rootMethod == null || rootMethod(path, root, out token))
              root.EnumerateAndExecute(token, nodeMethod, itemMethod);
            break;
        }
      }
    }
  }
}
