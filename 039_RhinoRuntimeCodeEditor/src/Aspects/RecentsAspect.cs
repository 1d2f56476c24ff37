/*
 * Groups four recent-item lists (projects, codes, explorer paths and test paths) under one
 * preferences aspect and serializes them under fixed keys. Each list starts empty. It is replaced
 * by the deserialized instance only when its key reads successfully, so missing keys keep the
 * defaults.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class RecentsAspect : AspectWithPrefs, IRecentsAspect
{
    #region IRecentsAspect

    public IRecentProjectsAspect Projects { get; protected set; } = new RecentProjects();

    public IRecentCodesAspect Codes { get; protected set; } = new RecentCodes();

    public IRecentPathsAspect Explorers { get; protected set; } = new RecentPaths();

    public IRecentPathsAspect Tests { get; protected set; } = new RecentPaths();

    #endregion //IRecentsAspect

    #region ISerializable

    public override void Read(IReader reader)
    {
        base.Read(reader);

        if (reader.TryRead("projects", out RecentProjects? projects))
            Projects = projects;

        if (reader.TryRead("codes", out RecentCodes? codes))
            Codes = codes;

        if (reader.TryRead("explorers", out RecentPaths? explorers))
            Explorers = explorers;

        if (reader.TryRead("tests", out RecentPaths? tests))
            Tests = tests;
    }

    public override void Write(IWriter writer)
    {
        base.Write(writer);

        // These keys must match the ones Read looks up, or saved lists will not load back.
        writer.Write("projects", Projects);
        writer.Write("codes", Codes);
        writer.Write("explorers", Explorers);
        writer.Write("tests", Tests);
    }

    #endregion // ISerializable
}
