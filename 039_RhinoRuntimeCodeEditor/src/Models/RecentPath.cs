using System;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Serialization;

// ReSharper disable once CheckNamespace
namespace Rhino.Runtime.Code.Editor.Models
{
  /// <summary>A <see cref="ISerializable"/> for holding paths to recent path items.</summary>
  public class RecentPath : ISerializable, IEquatable<RecentPath>
  {
    /// <summary>Path file uri.</summary>
    public Uri Uri { get; protected set; }
    /// <summary><see cref="IStorageSite"/> for the path uri.</summary>
    protected readonly IStorageSite m_site;

    public DateTime TimeStamp { get; protected set; } = DateTime.UtcNow;

    /// <summary>Constructor for serialization.</summary>
    [DataConstructor]
    protected RecentPath()
    {
      // Deserialized items start with the empty uri so GetHashCode never sees null.
      Uri = StorageExtensions.EmptyUri;
    }

    /// <summary>Constructor.</summary>
    /// <param name="site">Path file <see cref="IStorageSite"/>.</param>
    /// <param name="uri">Path file uri.</param>
    public RecentPath(IStorageSite site, Uri uri)
    {
      m_site = site;
      Uri = uri;
    }

    /// <summary>
    /// An explicit site wins; without one the site is looked up from the uri, so items loaded from
    /// storage still resolve.
    /// </summary>
    public bool TryGetSite(out IStorageSite site)
    {
      if (m_site is null)
        return RhinoCode.StorageSites.TryQuerySites(Uri, out site);

      site = m_site;
      return site != null;
    }

    /// <inheritdoc />
    public virtual void Read(IReader reader)
    {
      if (reader.TryReadDateTime("timestamp", out var timestamp))
        TimeStamp = timestamp;

      if (reader.TryReadUri("uri", out var uri))
        Uri = uri;
    }

    /// <inheritdoc />
    public virtual void Write(IWriter writer)
    {
      writer.WriteDateTime("timestamp", TimeStamp);
      writer.WriteUri("uri", Uri);
    }

    #region IEquatable

    /// <summary>
    /// Equality and hashing use only the uri, so recent lists keep one entry per path whatever its
    /// timestamp.
    /// </summary>
    public bool Equals(RecentPath other)
    {
      if (other == null || other.Uri == null)
        return false;
      return Uri.Equals(other.Uri);
    }

    public override bool Equals(object other)
    {
      return Equals(other as RecentPath);
    }

    public override int GetHashCode()
    {
      return Uri.GetHashCode();
    }

    #endregion
  }
}
