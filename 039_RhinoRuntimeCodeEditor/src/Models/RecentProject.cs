/*
 * Records a recently opened project by its name, its storage uri and a UTC time stamp, and
 * round-trips them through the "timestamp", "title" and "uri" keys. Equality and hashing use only
 * the uri, so entries for the same project location compare equal whatever their title or time.
 */
#region Using Directives

using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Projects;

using System;

#endregion

// ReSharper disable once CheckNamespace
namespace Rhino.Runtime.Code.Editor.Models
{
  /// <summary>A <see cref="ISerializable"/> for holding paths to recent project items.</summary>
  public class RecentProject : ISerializable, IEquatable<RecentProject>
  {
    public string Title { get; protected set; } = string.Empty;
    public Uri Uri { get; protected set; } = StorageExtensions.EmptyUri;

    public DateTime TimeStamp { get; protected set; } = DateTime.UtcNow;

    /// <summary>Constructor for serialization.</summary>
    [DataConstructor]
    protected RecentProject()
    { }

    /// <summary>
    /// The title comes from the project's identity name and the uri from its storage. The time
    /// stamp is the moment of construction.
    /// </summary>
    public RecentProject(IProject project)
    {
      Title = project.Identity.Name;
      Uri = project.Storage.Uri;
    }

    /// <inheritdoc />
    public virtual void Read(IReader reader)
    {
      if (reader.TryReadDateTime("timestamp", out var timestamp))
        TimeStamp = timestamp;

      // A key missing from the reader leaves its default: an empty title, the empty uri, or the
      // construction time.
      if (reader.TryReadString("title", out var title))
        Title = title;

      if (reader.TryReadUri("uri", out var uri))
        Uri = uri;
    }

    /// <inheritdoc />
    public virtual void Write(IWriter writer)
    {
      writer.WriteDateTime("timestamp", TimeStamp);
      // An empty title and the empty uri are not written, and Read turns their absence back into
      // the same defaults.
      if (!string.IsNullOrEmpty(Title)) writer.WriteString("title", Title);
      if (Uri != StorageExtensions.EmptyUri) writer.WriteUri("uri", Uri);
    }

    #region IEquatable

    public bool Equals(RecentProject other)
    {
      if (other == null || other.Uri == null)
        return false;
      // Two entries are equal when their uris match, even if their titles or time stamps differ.
      return Uri.Equals(other.Uri);
    }

    public override bool Equals(object other)
    {
      return Equals(other as RecentProject);
    }

    public override int GetHashCode()
    {
      return Uri.GetHashCode();
    }

    #endregion
  }
}
