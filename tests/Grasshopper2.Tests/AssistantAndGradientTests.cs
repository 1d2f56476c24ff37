/*
 * Checks curve and tube assistants, gradient remapping and combination, grip gradients and merged
 * palettes on small hand-built values. Each test builds its own input, calls one assistant or
 * gradient operation and compares the result. The constructor starts the shared core before every
 * test. Close compares colours one channel at a time to three decimal places, so sampling paths
 * that differ only by rounding still count as equal.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.Geometry;
using Colour = Grasshopper2.Types.Colour.Colour;

namespace Grasshopper2Tests
{
  /// <summary>Curve and tube assistants, gradient mappings, grips and palettes on plain input.</summary>
  public class AssistantAndGradientTests
  {
    public AssistantAndGradientTests() => Core.Start();

    static void Close(Color expected, Color actual)
    {
      Assert.Equal(expected.R, actual.R, 3);
      Assert.Equal(expected.G, actual.G, 3);
      Assert.Equal(expected.B, actual.B, 3);
    }

    [Fact]
    public void CurveWhoseLastSegmentIsAPolylineExplodesIntoEverySpan()
    {
      var curve = new PolyCurve();
      curve.Append(new Line(new Point3d(-1, 0, 0), Point3d.Origin));
      curve.Append(new PolylineCurve(new[] { Point3d.Origin, new Point3d(1, 0, 0), new Point3d(1, 1, 0) }));

      // The input is one line followed by a polyline with two spans, so 1 + 2 = 3 pieces. The
      // polyline has to be split as well, not kept as one piece.
      var pieces = TypeAssistantServer.FindCurveAssistantByType(typeof(Curve)).ExplodeRecursive(curve);
      Assert.Equal(3, pieces.Length);
    }

    [Fact]
    public void ShearedTubeBecomesABrep()
    {
      var tube = new Tube(Plane.WorldXY, 2.0, 1.0, 1.0);
      // The shear moves the z direction toward x. The tube then has no Tube form, and the
      // assistant is expected to hand back a Brep.
      var shear = Transform.Shear(Plane.WorldXY, Vector3d.XAxis, Vector3d.YAxis, new Vector3d(1, 0, 1));

      Assert.IsAssignableFrom<Brep>(TypeAssistantServer.Find<Tube>().Transform(tube, shear));
    }

    [Fact]
    public void RemappingARemappedGradientKeepsItsColours()
    {
      var once = StandardGradients.Divergent.Remap(0, 10);
      // The first remap spans 0..10 and the second spans 0..100. The value 2.5 sits a quarter of
      // the way into the first and 25 a quarter into the second, so both should give the same
      // colour.
      var twice = once.Remap(0, 100);

      Close(once.ColourAt(2.5), twice.ColourAt(25));
    }

    [Fact]
    public void CombinedGradientSamplesEachOperandAtTheSameWorldValue()
    {
      var remapped = StandardGradients.Divergent.Remap(0, 10);

      // Multiplying by 1.0 on either side must leave the colour at 2.5 unchanged. This shows each
      // operand is sampled at the world value 2.5, not at its own intrinsic parameter.
      Close(remapped.ColourAt(2.5), (remapped * 1.0).ColourAt(2.5));
      Close(remapped.ColourAt(2.5), (1.0 * remapped).ColourAt(2.5));
    }

    [Fact]
    public void StoredFunctionGradientKeepsItsDomain()
    {
      var gradient = new FunctionGradient(Space3.RgbLinear, new GradientMapping(0, 1), (Function)0.2, (Function)0.5, (Function)0.8);
      // The gradient is written to bytes and read back, and only the domain is compared.
      var restored = IO.ReadStorableFromByteArray<FunctionGradient>(IO.WriteStorableToByteArray(gradient));

      Assert.Equal(gradient.IntrinsicDomain, restored.IntrinsicDomain);
    }

    [Fact]
    public void GripInsertedBetweenTheEndsTakesItsPlace()
    {
      var gradient = new GripGradient(Progression.Linear, Space3.RgbLinear, new GradientGrip(0, Colors.Black), new GradientGrip(1, Colors.White));
      // The grip at 0.5 must land between the two end grips. The order becomes 0, 0.5, 1, the
      // domain stays 0..1, and the colour at 0.5 is exactly red.
      var inserted = gradient.InsertGrip(new GradientGrip(0.5, Colors.Red));

      Assert.Equal(new[] { 0.0, 0.5, 1.0 }, inserted.ToGripArray().Select(g => g.Parameter));
      Assert.Equal((0.0, 1.0), inserted.IntrinsicDomain);
      Close(Colors.Red, inserted.ColourAt(0.5));
    }

    [Fact]
    public void MergedPaletteFindsNamesInAnyCase()
    {
      var merged = NamedPalette.Merge(PaletteMergeBehaviour.UseFirst,
        new NamedPalette(new[] { new NamedColour("Teal", Colors.Teal) }),
        new NamedPalette(new[] { new NamedColour("Red", Colors.Red) }));

      // The name was stored as "Teal" and is looked up as "teal" after merging.
      Assert.True(merged.ContainsName("teal"));
    }
  }
}
