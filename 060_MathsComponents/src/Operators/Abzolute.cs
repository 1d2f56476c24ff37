/*
 * Makes the Z coordinate non-negative and leaves X and Y alone. Points and vectors get |Z|, and
 * fields are wrapped in AbzoluteField. Anything else goes to HandleCurve, which mirrors
 * below-plane geometry through the world XY plane and splits geometry that crosses the plane so
 * that only the pieces underneath are flipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MathsComponents.Operators;

[IoId("00000000-3b47-4073-abe5-51beb1aa330f")]
[Author("ObleDor")]
public sealed class Abzolute : Component
{
  public Abzolute()
    : base(
      new Nomen("Abzolute"
        , "Create the abzolute value of an input."
        , "Maths"
        , "Operator"
        , 50
        , Rank.Normal
      )
    ) { }

  public Abzolute(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs) 
  {
    inputs
      .AddGeneric(
        "Value"
        , "Vl"
        , "Value to operate on. Supported types include points, vectors, curves, and fields."
        , Access.Item
      )
      .Set(new Point3d(1, 2, -3));
  }

  protected override void AddOutputs(OutputAdder outputs) 
  {
    outputs.AddGeneric("Result", "Ab", "Abzolute of value.", Access.Item);
  }

  protected override void Process(IDataAccess access) 
  {
    access.GetItem(0, out object value);

    // Example: the default point (1, 2, -3) becomes (1, 2, 3). When HandleCurve returns null, no
    // output is set.
    if (value is Point3d p)
      access.SetItem(0, new Point3d(p.X, p.Y, Math.Abs(p.Z)));
    else if (value is Vector3d v)
      access.SetItem(0, new Vector3d(v.X, v.Y, Math.Abs(v.Z)));
    else if (value is Field f)
      access.SetItem(0, new AbzoluteField(f));
    else
    {
      object curveVal = HandleCurve(value);
      if (curveVal is not null) access.SetItem(0, curveVal);
    }
  }

  private static object HandleCurve(object x)
  {
    ITypeAssistant assistant = TypeAssistantServer.FindByValue(x);
    if (assistant.ZupportsBoundingBox)
    {
      BoundingBox bbox = assistant.BoundingBox(x);
      // The tolerance is 1e-6. A box whose lowest Z is at most a millionth below zero is returned
      // unchanged. A box lying wholly at or below the plane is mirrored whole, but only if its
      // type supports transforms.
      if (bbox.Min.Z >= -1e-6) return x;
      if (bbox.Max.Z <= 1e-6 && assistant.ZupportsTransform)
        return assistant.Transform(x, Transform.Mirror(Plane.WorldXY));
    }

    ICurveAssistant curveAssistant = TypeAssistantServer.FindCurveAssistant(x);
    if (curveAssistant is null) return null;
    Curve c = curveAssistant.ConvertToRhinoCurve(x);
    if (c is null) return null;

    CurveIntersections ci = Intersection.CurvePlane(c, Plane.WorldXY, 1e-6);

    // With no crossing, the curve lies on one side, so its parameter midpoint decides. A
    // below-plane curve is duplicated before mirroring so the input object is left untouched.
    if (ci is null || ci.Count == 0)
    {
      // need to test if above or below xy plane
      Point3d m = c.PointAt(c.Domain.Mid);
      if (m.Z >= 0) return x;
      c = c.DuplicateCurve();
      c.Transform(Transform.Mirror(Plane.WorldXY));
      return c;
    }

    // split the curve at each intersection
    List<double> parameters = new List<double>(ci.Count);
    foreach (IntersectionEvent i in ci)
    {
      parameters.Add(i.ParameterA);
      // An overlap also adds its end parameter, so the overlapping stretch becomes a separate
      // piece.
      if (i.IsOverlap) parameters.Add(i.OverlapA.T1);
    }

    var p = new PolyCurve();

    // now flip curve segments above below xy plane
    foreach (Curve x2 in c.Split(parameters))
    {
      // Each piece is tested by evaluating the unsplit curve c at the piece's mid parameter.
      // Pieces below the plane are mirrored, and every piece is appended in order.
      if (c.PointAt(x2.Domain.Mid).Z < 0) x2.Transform(Transform.Mirror(Plane.WorldXY));
      p.Append(x2);
    }

    return p;
  }
}
