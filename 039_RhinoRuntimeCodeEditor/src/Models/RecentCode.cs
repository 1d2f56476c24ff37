/*
 * Records a recently used code item as a storage entry with a UTC time stamp, a language spec, a
 * title and a uri. These are serialized under the keys "timestamp", "language", "title" and "uri".
 * Two instances are equal when their uris are equal, so entries for the same uri compare equal
 * whatever their time stamp or title.
 */
using System;
using System.Linq;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

// ReSharper disable once CheckNamespace
namespace Rhino.Runtime.Code.Editor.Models
{
  /// <summary>A <see cref="StorageEntry"/> for holding code to recent code items.</summary>
  public class RecentCode : StorageEntry, IEquatable<RecentCode>
  {
    public DateTime TimeStamp { get; protected set; } = DateTime.UtcNow;

    /// <summary>Constructor for serialization.</summary>
    [DataConstructor]
    protected RecentCode()
    { }

    public RecentCode(ICode code)
      : base(code.LanguageSpec, code.Uri)
    { }

    /// <inheritdoc />
    public override void Read(IReader reader)
    {
      // When the time stamp is absent, the value set when the object was created is kept.
      if (reader.TryReadDateTime("timestamp", out var timestamp))
        TimeStamp = timestamp;

      ReadLanguageSpec(reader, "language");
      ReadTitle(reader, "title");
      ReadUri(reader, "uri");
      // After reading, a missing title falls back to the uri. A language spec of Any is replaced
      // by calling SetLanguageSpec with no arguments.
      if (!this.HasTitle())
        SetTitle(Uri);
      if(LanguageSpec == LanguageSpec.Any)
        SetLanguageSpec();
    }

    /// <inheritdoc />
    public override void Write(IWriter writer)
    {
      writer.WriteDateTime("timestamp", TimeStamp);
      WriteLanguageSpec(writer, "language");
      WriteTitle(writer, "title");
      WriteUri(writer, "uri");
    }

    #region IEquatable

    public bool Equals(RecentCode other)
    {
      if (other is null || other.Uri is null)
        return false;
      // Only the uri decides equality, which matches GetHashCode below.
      return Uri.Equals(other.Uri);
    }

    public override bool Equals(object other)
    {
      return Equals(other as RecentCode);
    }

    public override int GetHashCode()
    {
      return Uri.GetHashCode();
    }

    #endregion
  }
}
