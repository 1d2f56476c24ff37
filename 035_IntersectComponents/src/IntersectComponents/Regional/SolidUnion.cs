/*
 * Unions any number of solids, one per item input, where the user can add or remove input
 * parameters. VariableParameterMaintenance renames the inputs after such edits. Process collects
 * one pear per input, converts them to Breps and drops missing or failed ones. It reports an error
 * when none remain, passes a lone solid straight through, and otherwise runs RhinoCommon's Boolean
 * union at the document tolerance.
 */
namespace IntersectComponents.Regional;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;
using Rhino.Geometry;

[IoId("00000000-068d-402b-8ca0-7d978044fafc")]
[Author("ObleDor")]
public sealed class SolidUnion : Component
{
    public SolidUnion()
      : base(new Nomen("Solid Union",
                       "Compute the solid union of several surfaces.",
                       "Intersect", "Operators"))
    { }

    public SolidUnion(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("First Surface", "S1", "First surface for union.", Access.Item, Requirement.MayBeMissing)
            .Set(new Box(Plane.WorldXY,
                              new Interval(-4.0, 4.0), new Interval(-4.0, 4.0), new Interval(0.0, 0.5)));

      inputs.AddSurface("Second Surface", "S2", "Second surface for union.", Access.Item, Requirement.MayBeMissing)
            .Set(new Box(new Plane(new Point3d(0.0, 0.0, 0.25), new Vector3d(0.5, 1.0, 10.0)),
                              new Interval(-1.0, 1.0), new Interval(-1.0, 1.0), new Interval(0.0, 3.0)));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Result", "Sf", "Unioned surfaces.", Access.Twig);
    }

    public override bool CanCreateParameter(Side side, int index) => side == Side.Input;

    /// <summary>
    /// Removal is refused when only one input remains, so the component always keeps at least one
    /// input.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index) => side == Side.Input && Parameters.InputCount > 1;

    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      if (side == Side.Input)
      {
        // New inputs start with an empty Nomen; their names are filled in by the maintenance pass
        // below.
        Parameters.AddInput(new SurfaceParameter(Nomen.Empty, Access.Item), index, undo);
      }
    }

    public override void VariableParameterMaintenance()
    {
      // Every input is renamed from its position using the ordinal pattern. Each input is set to
      // MayBeMissing, so an unconnected input only drops out of the union instead of blocking the
      // solve.
      Parameters.AutoInputMaintenance("{ordinal} Surface", "{ordinal} surface for union.", "S{index}",
                                      i => i + 1, Requirement.MayBeMissing);
    }

    protected override void Process(IDataAccess access)
    {  // General surface union
      // Grab surface input
      var pears = new IPear[access.CountIn];
      for (var i = 0; i < access.CountIn; i++)
      {
        _ = access.GetIPear(i, out var currentPear);
        pears[i] = currentPear;
      }
      _ = access.GetTolerance(out double tol);

      var surfaces = pears.Convert(p => SurfaceBroker.ToBrep(p.Item));
      surfaces = surfaces.RemoveAll(c => c == null);
      if (surfaces.Length == 0)
      {
        access.AddError("Invalid Input", "At least one surface is required for a union.");
        access.SetTwig(0, Garden.ITwigEmpty());
        return;
      }
      // With a single convertible surface, the pears are written back without a union, so their
      // meta is kept.
      if (surfaces.Length == 1)
      {
        access.SetTwig(0, Garden.ITwigFromPears(pears));
        return;
      }

      var breps = Brep.CreateBooleanUnion(surfaces, tol);
      access.SetTwig<Brep>(0, breps);
    }
}
