using GrasshopperIO;
using System.IO;

namespace Grasshopper2.Doc;

public partial class Document
{
  public FileUtility File { get; }

  public DocumentMethods Methods { get; }

  public DocumentDisplay Display { get; }

  internal ReferencedObjects References { get; }

  /// <summary>
  /// Gets the dependency graph working with this document.
  /// </summary>
  public DocumentDependencies Dependencies { get; }

  public string Notes
  {
    // A missing note reads as an empty string.
    get => CustomValues.Get("Notes", string.Empty);
    set
    {
      // Blank or whitespace text deletes the entry rather than storing it.
      if (string.IsNullOrWhiteSpace(value))
        CustomValues.Delete("Notes");
      else
        CustomValues.Set("Notes", value);
    }
  }

  /// <summary>
  /// Hash caches the current state of the document. If the state changes, the cache must be
  /// cleared through the <see cref="Modify"/> or <see cref="Unmodify"/> methods.
  /// </summary>
  public Guid Hash
  {
    get
    {
      var hashId = _hashId;
      // Guid.Empty means no cached hash; Modify resets the cache to that value so the hash is
      // recomputed.
      if (hashId == Guid.Empty)
      {
        var writer = GrasshopperIO.DataBase.Node.Create("Hash");
        // Only objects, custom values and named views count, so view, animation and undo changes
        // leave the hash the same.
        Store(writer, FileContents.Objects | FileContents.CustomValues | FileContents.NamedViews);

        using var hashStream = new MemoryStream();
        var context = new GrasshopperIO.DataBase.WriteContext(File.Path);
        IO.WriteNodeToStream(writer, hashStream, context);

        // Trims the buffer to the written length before hashing from position zero.
        hashStream.Capacity = (int)hashStream.Length;
        hashStream.Position = 0;
        hashId = Types.Hashing.Hash.CreateFromStream(hashStream).ToGuid();
        _hashId = hashId;
      }
      return hashId;
    }
  }

  public override string ToString() => File.DisplayText;
}
