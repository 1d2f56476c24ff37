/*
 * Tests the constraints plug-in inside a headless host. The static constructor runs once for all
 * tests: it starts the headless Eto platform, opens a headless document, makes it the active one
 * and loads the plug-in, keeping any load error instead of throwing it. Command tests queue their
 * answers with HostInput.Enqueue and then run a command in scripted mode, so each prompt takes the
 * next answer in order. The Kangaroo tests pass one NamedParametersEventArgs through a chain of
 * named callbacks, so values a call writes into it, such as the new system's id, are still there
 * for the calls after it.
 */
using System;
using System.Linq;
using ConstraintsUI;
using ConstraintsUI.Commands;
using ConstraintsUI.SimpleHistory;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.PlugIns;
using Rhino.Runtime;

public class ConstraintsUITests
{
    /// <summary>
    /// Stays null when HostLoad returns normally. Record.Exception keeps a failed load from
    /// throwing out of the static constructor, which would fail every use of the type with a
    /// type-initialization error rather than one clear assertion.
    /// </summary>
    static readonly Exception s_loadError;
    /// <summary>
    /// Every test shares this document, so tests compare object counts taken just before they act,
    /// not absolute counts.
    /// </summary>
    static readonly RhinoDoc s_doc;

    // The host loads the plug-in once, with a document open.
    static ConstraintsUITests()
    {
        // Started before the document and the plug-in, so Eto controls such as the panel the
        // Constraints command opens have a platform to be created on.
        Eto.Headless.Platform.Start();
        s_doc = RhinoDoc.CreateHeadless(null);
        RhinoDoc.ActiveDoc = s_doc;
        // HostLoad's two out values are discarded; only whether it throws is checked.
        s_loadError = Record.Exception(() => PlugIn.HostLoad(typeof(ConstraintsUIPlugIn).Assembly, out _, out _));
    }

    [Fact]
    public void PlugInLoadsAndItsCommandOpensThePanel()
    {
        // The native constraints SDK is the stand-in stubs/ConstraintsSDK, built next to the tests.
        Assert.Null(s_loadError);
        Assert.Equal(Result.Success, Command.Find("Constraints").Execute(s_doc, RunMode.Interactive));
        Assert.True(Rhino.UI.Panels.IsPanelVisible(typeof(ConstraintsUI.ConstraintsManager.ConstraintsPanel)));
    }

    [Fact]
    public void LengthConstraintRunsUpToTheSolverWhichFindsNoSolution()
    {
        // The line runs from (0,0,0) to (10,0,0), length 10, and the answers ask for a length of
        // 25.
        var lineId = s_doc.Objects.AddLine(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
        // Counted after the line is added, so the equality check at the end means the command
        // added no object at all.
        var count = s_doc.Objects.Count;
        // The line, the length, then the two corners of a new sketch's rectangle.
        foreach (var answer in new[] { lineId.ToString(), "25", "-5,-5,0", "20,20,0" })
            HostInput.Enqueue(answer);
        // The command's conflict message goes to the console, so output is captured here. The
        // finally block restores the writer even when Execute throws, so later tests do not write
        // into this StringWriter.
        var console = Console.Out;
        var output = new System.IO.StringWriter();
        Console.SetOut(output);
        try { Assert.Equal(Result.Success, Command.Find("LengthConstraint").Execute(s_doc, RunMode.Scripted)); }
        finally { Console.SetOut(console); }
        // The stand-in's solver solves nothing, so the command reports a conflict and commits no sketch.
        Assert.Contains("constraint created a conflict and cannot be added to the sketch", output.ToString());
        Assert.Equal(count, s_doc.Objects.Count);
    }

    [Fact]
    public void AnnulmentExplodesAPolysurfaceIntoFacesWithHistory()
    {
        // A 1 × 2 × 3 box has six faces, so exploding it should add six single-face breps.
        var boxId = s_doc.Objects.Add(Brep.CreateFromBox(new BoundingBox(0, 0, 0, 1, 2, 3)));
        var before = s_doc.Objects.Count;
        HostInput.Enqueue(boxId.ToString());
        Assert.Equal(Result.Success, new Annulment().Execute(s_doc, RunMode.Scripted));
        // Objects beyond the count taken before Execute are the ones the command added.
        var added = s_doc.Objects.Skip(before).ToArray();
        Assert.Equal(6, added.Length);
        Assert.All(added, o => Assert.Equal(1, ((Brep)o.Geometry).Faces.Count));
        // The source box stays in the document, hidden rather than deleted.
        Assert.True(s_doc.Objects.Find(boxId).IsHidden);
    }

    [Fact]
    public void KangarooCallbacksPullAPointOntoALine()
    {
        // The callbacks are registered at the start of OnLoad, before the native call that fails.
        var args = new NamedParametersEventArgs();
        args.Set("particleTolerance", 0.001);
        Assert.True(HostUtils.ExecuteNamedCallback("Kangaroo.CreatePhysicalSystem", args));
        Assert.True(args.TryGetGuid("physicalSystemId", out var system));
        // Particle 0 is the free point (2,3,0); particles 1 and 2 are the line's ends, (0,0,0) and
        // (10,0,0).
        args.Set("points", new[] { new Point3d(2, 3, 0), new Point3d(0, 0, 0), new Point3d(10, 0, 0) });
        HostUtils.ExecuteNamedCallback("Kangaroo.PhysicalSystemAddParticles", args);
        // The goal names its particles by their index in the order they were added.
        args.Set("pointIndex", 0);
        args.Set("lineStartIndex", 1);
        args.Set("lineEndIndex", 2);
        HostUtils.ExecuteNamedCallback("Kangaroo.CreateToLineGoal", args);
        HostUtils.ExecuteNamedCallback("Kangaroo.AddGoalToPhysicalSystem", args);

        HostUtils.ExecuteNamedCallback("Kangaroo.SolvePhysicalSystem", args);
        Assert.True(args.TryGetBool("success", out var success) && success);
        // SolvePhysicalSystem writes "success" and PhysicalSystemIsSolved writes "solved"; both
        // are checked separately.
        HostUtils.ExecuteNamedCallback("Kangaroo.PhysicalSystemIsSolved", args);
        Assert.True(args.TryGetBool("solved", out var solved) && solved);
        // This overwrites the "points" input with the solved particle positions, kept in the same
        // index order.
        HostUtils.ExecuteNamedCallback("Kangaroo.PhysicalSystemGetParticles", args);
        Assert.True(args.TryGetPoints("points", out var points));
        // Passing true measures the distance to the finite segment, and the bound matches the
        // particleTolerance given when the system was created.
        Assert.True(new Line(points[1], points[2]).DistanceTo(points[0], true) < 0.001);
    }
}
