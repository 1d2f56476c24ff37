/*
 * Keeps a list of recently visited storage-site Uris, one entry per Uri, and persists it. Touched
 * records a site and Uri pair unless the Uri is null or already present. GetExisting and
 * SetExisting keep only entries whose Uri still exists in the storage sites. Unlike the code and
 * project lists, Read replaces the list with whatever array was read, without deduplication or Uri
 * checks.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

public class RecentPaths : ListAspect<RecentPath>, IRecentPathsAspect
{
    #region Construction

    [DataConstructor]
    public RecentPaths()
    { }

    #endregion // Construction

    #region IRecentPathsAspect

    /// <summary>
    /// The site is stored only on first touch; a later touch with another site but the same Uri is
    /// ignored.
    /// </summary>
    public void Touched(IStorageSite site, Uri? uri)
    {
        if (uri == null)
            return;

        try
        {
            foreach (var recent in m_items)
            {
                if (recent.Uri.Equals(uri))
                    return;
            }
            var newRecent = new RecentPath(site, uri);
            m_items.Add(newRecent);
        }
        catch (Exception ex)
        {
            RhinoCode.Logger
                .Error($"Error adding site uri to recents | {ex}");
        }
    }

    public IEnumerable<RecentPath> GetExisting()
    {
        return FilterExisting(m_items);
    }

    public void SetExisting(IEnumerable<RecentPath> codes)
    {
        m_items.ReplaceAny(FilterExisting(codes));
    }

    public void Clear()
    {
        m_items.RemoveAny();
    }

    protected virtual IEnumerable<RecentPath> FilterExisting(
        IEnumerable<RecentPath> recents)
    {
        foreach (var recent in recents)
        {
            if (RhinoCode.StorageSites.Exists(recent.Uri))
                yield return recent;
        }
    }

    #endregion // IRecentPathsAspect

    #region ISerializable

    public override void Read(IReader reader)
    {
        using var items = reader.ToArray<RecentPath>();

        if (items.TryReadArray(out var recents))
            m_items.ReplaceAny(recents);
    }

    public override void Write(IWriter writer)
    {
        // An empty list writes no array at all.
        if (Count > 0)
        {
            using var items = writer.ToArray<RecentPath>();
            items.WriteArray(m_items.ToArray());
        }

    }

    #endregion // ISerializable
}
