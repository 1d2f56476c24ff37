/*
 * Keeps a list of recently opened projects, one per storage Uri, and persists it. Touched ignores
 * projects without storage or Uri and skips ones already listed. The filtered views keep entries
 * whose Uri still exists in the storage sites. Read deduplicates the loaded array through a
 * HashSet before replacing the list, and Write skips output when the list is empty.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public class RecentProjects : ListAspect<RecentProject>, IRecentProjectsAspect
{
    #region Construction

    [DataConstructor]
    public RecentProjects()
    { }

    #endregion // Construction

    #region IRecentProjectsAspect

    public void Touched(IProject project)
    {
        // A project with no storage yields a null Uri through the null-conditional, so it is not
        // recorded.
        var uri = project.Storage?.Uri;
        if (uri == null)
            return;

        try
        {
            foreach (var recent in m_items)
            {
                if (recent.Uri.Equals(uri))
                    return;
            }
            var newRecent = new RecentProject(project);
            m_items.Add(newRecent);
        }
        catch (Exception ex)
        {
            RhinoCode.Logger
                .Error($"Error adding project to recents | {ex}");
        }
    }

    public IEnumerable<RecentProject> GetExisting()
    {
        // Returns a lazy sequence, so existence is checked again each time it is enumerated.
        return FilterExisting(m_items);
    }

    public void SetExisting(IEnumerable<RecentProject> projects)
    {
        m_items.ReplaceAny(FilterExisting(projects));
    }

    public void Clear()
    {
        m_items.RemoveAny();
    }

    protected virtual IEnumerable<RecentProject> FilterExisting(
        IEnumerable<RecentProject> recents)
    {
        foreach (var recent in recents)
        {
            if (RhinoCode.StorageSites.Exists(recent.Uri))
                yield return recent;
        }
    }

    #endregion // IRecentProjectsAspect

    #region ISerializable

    public override void Read(IReader reader)
    {
        using var items = reader.ToArray<RecentProject>();

        if (items.TryReadArray(out var recents))
            m_items.ReplaceAny(recents.ToHashSet());
    }

    public override void Write(IWriter writer)
    {
        if (Count > 0)
        {
            using var items = writer.ToArray<RecentProject>();
            items.WriteArray(m_items.ToArray());
        }
    }

    #endregion // ISerializable
}
