/*
 * Draws a bundle of stream lines through a vector field inside a box. Process normalises the box
 * and places 100 low-discrepancy seeds in it. It then passes FieldUtilities.StreamPlotLines a
 * query that returns the field vector inside the box and a distinct code outside. The results are
 * split into parallel twigs of curves and stopping reasons.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
namespace VectorComponents.Fields;

/// <summary>
/// Component that represents a bundle of field lines.
/// </summary>
[IoId("00000000-9a3b-4972-bcdf-933e2099b1dc")]
[Author("ObleDor")]
public sealed class FieldLineDisplay : Component {
  public FieldLineDisplay() : base(new Nomen("Field Line Display", "Display field line bundles within a box.", 
    "Vector", "Field", 20, unchecked((Rank)(-1)))) {
  }
  public FieldLineDisplay(IReader reader) : base(reader) {
  }
  protected override void AddInputs(InputAdder inputs) {
    inputs.AddField("Field", "Fl", "Field to display.").Set(new SimplexVectorField());
    inputs.AddBox("Slice", "Sl", "Display slice boundary")
      .Set(new Rhino.Geometry.Box(Plane.WorldXY, new Interval(-5.0, +5.0), new Interval(-5.0, +5.0), 
      new Interval(-5.0, +5.0))).Display = ObjectDisplay.Hidden;
    inputs.AddNumber("Spacing", "Sp", "Spacing guide distance between field lines.").Set(0.5);
  }
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddCurve("Field Lines", "Fl", "Field line curves.", Access.Twig);
    outputs.AddEnum<FieldUtilities.FieldLineStoppingReason>("Reason", "Rs", "Stopping reasons for each field trajectory line.", Access.Twig);
  }
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Field field);
    access.GetItem(1, out Rhino.Geometry.Box slice);
    access.GetItem(2, out double spacing);
    var xEgde = slice.X;
    var yEgde = slice.Y;
    var zEgde = slice.Z;
    // Makes each edge interval run upward, so the rebuilt box spans every axis in increasing order
    // and PointAt maps 0..1 parameters across it.
    xEgde.MakeIncreasing();
    yEgde.MakeIncreasing();
    zEgde.MakeIncreasing();
    slice = new Rhino.Geometry.Box(slice.Plane, xEgde, yEgde, zEgde);
    var seeds = new Point3d[100];
    // Van der Corput coordinates in the unit cube are mapped through PointAt, which spreads the
    // seeds evenly through the box.
    Maths.PseudoRandom.VanDerCorputUnitCube(seeds.Length, out var xs, out var ys, out var zs);
    for (var i = 0; i < seeds.Length; i++) {
      seeds[i] = slice.PointAt(xs[i], ys[i], zs[i]);
    }

    (int, Vector3d) Query(Point3d p) {
      if (slice.Contains(p)) {
        return (0, field.VectorAt(p));
      }

      return (1, Vector3d.Zero);
    }
    // The maximum line length is five times the box diagonal, from parameter corner (0,0,0) to
    // (1,1,1). For example, the default 10x10x10 box gives about 86.6.
    var result = FieldUtilities.StreamPlotLines(Query, seeds,
      FieldUtilities.FieldLineDirection.Forward, spacing,
      5.0 * slice.PointAt(0.0, 0.0, 0.0).DistanceTo(slice.PointAt(1.0, 1.0, 1.0)), 1.0e-4, 1.0e-2,
      access.Solution);
    // Both twigs come from the same result list in the same order, so each curve lines up with its
    // stopping reason.
    access.SetTwig(0, Garden.TwigFromList(result.Convert(r => r.Item1)));
    access.SetTwig(1, Garden.TwigFromList(result.Convert(r => r.Item2)));
  }
}
