/*
 * Keeps a list of recently used code documents, one entry per Uri, and persists it through the
 * serializer. Touched adds a code unless its Uri is null or already listed. GetExisting and
 * SetExisting pass entries through FilterExisting, which drops unknown-language entries and ones
 * whose storage no longer exists. Read keeps only entries that have a Uri, and Write emits nothing
 * when the list is empty.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Aspects;

public class RecentCodes : ListAspect<RecentCode>, IRecentCodesAspect
{
    #region Construction

    [DataConstructor]
    public RecentCodes()
    { }

    #endregion // Construction

    #region IRecentCodesAspect

    /// <summary>
    /// A linear scan by Uri equality keeps one entry per Uri; any exception from building or adding
    /// the entry is logged, not thrown.
    /// </summary>
    public void Touched(ICode code)
    {
        var uri = code.Uri;
        if (uri == null)
            return;

        try
        {
            foreach (var recent in m_items)
            {
                if (recent.Uri.Equals(uri))
                    return;
            }
            var newRecent = new RecentCode(code);
            m_items.Add(newRecent);
        }
        catch (Exception ex)
        {
            RhinoCode.Logger
                .Error($"Error adding project to recents | {ex}");
        }
    }

    public IEnumerable<RecentCode> GetExisting()
    {
        return FilterExisting(m_items);
    }

    public void SetExisting(IEnumerable<RecentCode> codes)
    {
        m_items.ReplaceAny(FilterExisting(codes));
    }

    public void Clear()
    {
        m_items.RemoveAny();
    }

    protected virtual IEnumerable<RecentCode> FilterExisting(
        IEnumerable<RecentCode> recents)
    {
        foreach (var recent in recents)
        {
            //Disregard unknown languages. They exist, but don't lead anywhere.
            if (recent.LanguageSpec == LanguageSpec.Any)
                continue;

            if (RhinoCode.StorageSites.Exists(recent))
                yield return recent;
        }
    }

    #endregion // IRecentCodesAspect

    #region ISerializable

    public override void Read(IReader reader)
    {
        using var items = reader.ToArray<RecentCode>();

        if (items.TryReadArray(out var recents))
        {
            // The HashSet drops duplicates by RecentCode equality before the list is replaced.
            var valid = recents.Where(r => r.HasUri()).ToHashSet();
            m_items.ReplaceAny(valid);
        }
    }

    public override void Write(IWriter writer)
    {
        if (Count > 0)
        {
            using var items = writer.ToArray<RecentCode>();
            items.WriteArray(m_items.ToArray());
        }
    }

    #endregion // ISerializable
}
