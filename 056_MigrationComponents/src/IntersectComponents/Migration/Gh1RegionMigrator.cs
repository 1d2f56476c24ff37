namespace IntersectComponents.Migration;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;
using Regional;
using System;
using _interop = Grasshopper2.Interop;

/// <summary>
///     Shared migration for the Grasshopper 1 region Boolean components. The result feeds a region curves component.
///     A plane input that is connected or holds data is rejected, since Grasshopper 2 regions do not project onto a plane.
/// </summary>
public abstract class Gh1RegionMigrator : IMigrateComponent
{
    public abstract Guid Grasshopper1Id { get; }

    /// <summary>
    ///     The Grasshopper 1 index of the plane input, which must have no sources and no persistent data.
    /// </summary>
    protected abstract int PlaneInput { get; }

    /// <summary>
    /// Adds the Boolean component under the name "result", whose output 0 feeds the curves
    /// component.
    /// </summary>
    protected abstract void Build(_interop.IGH_Component component, Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper);

    IDocumentObject IMigrateComponent.Migrate(_interop.IGH_Component component)
    {
        // Without this check, the later plane lookup and the transfer from output 0 would go out
        // of range.
        if (component.InputCount <= PlaneInput || component.OutputCount < 1)
        {
            throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have its curve inputs, a plane and a result.");
        }

        var plane = component.Input(PlaneInput);
        // A connected wire or stored value means the plane mattered, so migration fails instead of
        // dropping it silently.
        if (plane.SourceCount > 0 || !Gh1Persistent.IsEmpty(plane))
        {
            throw new MigrationException(
                $"Grasshopper 1 component {Grasshopper1Id} projects onto a plane, which Grasshopper 2 regions do not.");
        }

        var curves = new RegionCurvesMigration();
        // Moves the old result wires onto the curves component before it joins the wrapper.
        component.TransferOutputs(curves, [(0, 0)]);

        var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name, []);
        // Build must add an object named "result". The connection below refers to it by that name.
        Build(component, wrapper);

        wrapper.Add("curves", curves);
        wrapper.Connect("result[0]", "curves[0]", 0);

        return wrapper;
    }
}

/// <summary>Migrates the Grasshopper 1 Region Union component to a Regional Union List.</summary>
public sealed class Gh1RegionUnionMigrator : Gh1RegionMigrator
{
    public override Guid Grasshopper1Id => new("1222394f-0d33-4f31-9101-7281bde89fe5");

    protected override int PlaneInput => 1;

    protected override void Build(_interop.IGH_Component component, Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper)
    {
        var union = new RegionUnionList();
        component.TransferInputs(union, [(0, 0)]);

        wrapper.Add("result", union);
    }
}

/// <summary>Migrates the Grasshopper 1 Region Difference component, subtracting the union of the second input.</summary>
public sealed class Gh1RegionDifferenceMigrator : Gh1RegionMigrator
{
    public override Guid Grasshopper1Id => new("f72c480b-7ee6-42ef-9821-c371e9203b44");

    protected override int PlaneInput => 2;

    protected override void Build(_interop.IGH_Component component, Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper)
    {
        // Any number of subtrahend regions is collapsed into one union, which then feeds input 1
        // of the difference.
        var subtrahend = new RegionUnionList();
        component.TransferInputs(subtrahend, [(1, 0)]);

        var difference = new RegionDifference();
        component.TransferInputs(difference, [(0, 0)]);

        wrapper.Add("subtrahend", subtrahend);
        wrapper.Add("result", difference);
        wrapper.Connect("subtrahend[0]", "result[1]", 0);
    }
}

/// <summary>Migrates the Grasshopper 1 Region Intersection component, intersecting with the common regions of the second input.</summary>
public sealed class Gh1RegionIntersectionMigrator : Gh1RegionMigrator
{
    public override Guid Grasshopper1Id => new("477c2e7b-c5e5-421e-b8b2-ba60cdf5398b");

    protected override int PlaneInput => 2;

    protected override void Build(_interop.IGH_Component component, Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper)
    {
        // The second input is reduced to its shared region first, then intersected with the first
        // input.
        var common = new RegionIntersectionList();
        component.TransferInputs(common, [(1, 0)]);

        var intersection = new RegionIntersection();
        component.TransferInputs(intersection, [(0, 0)]);

        wrapper.Add("common", common);
        wrapper.Add("result", intersection);
        wrapper.Connect("common[0]", "result[1]", 0);
    }
}
