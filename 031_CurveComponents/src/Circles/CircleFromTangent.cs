/*
 * Builds a circle centred on a given point that touches a given line. The radius is the distance
 * from the point to the line. The circle lies in the plane spanned by the line direction and the
 * vector from the centre to the line.
 */
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace CurveComponents.Circles;

[IoId("00000000-d1b1-40cd-87cd-d226b64e7cd9"), Author("ObleDor")]
public sealed class CircleFromTangent : Component
  {
  public CircleFromTangent() : base(new Nomen(name: "Circle From Tangent", info: "Create a circle tangent to a line.",
                                              chapter: "Curve", section: "Conic", slot: 1, rank: Rank.Vital))
    { }

  public CircleFromTangent(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine(name: "Tangent Line", code: "Ln",
                     info: "Line tangent for circle.",
                     access: Access.Item).Set(new Line[] { new Line(0.0, 0.0, 0.0, 1.0, 0.0, 0.0) });

      inputs.AddPoint(name: "Point", code: "Pt",
                     info: "Centre point of circle.",
                     access: Access.Item).Set(new Point3d[] { new Point3d(0.0, 1.0, 0.0) });
    }

  protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCircle(name: "Circle", code: "Ci",
                    info: "Circle tangent to line.", access: Access.Item);
    }

  protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line line);
      access.GetItem(1, out Point3d point);

      // Passing false treats the line as infinite, so the touch point may lie beyond the segment's
      // ends.
      Point3d lp = line.ClosestPoint(point, false);
      double r = lp.DistanceTo(point);
      Vector3d normal = line.UnitTangent;
      // With the default inputs, line (0,0,0)-(1,0,0) and point (0,1,0), lp is the origin and r is
      // 1. The plane's X axis is +X and its Y axis is -Y, so the circle touches the line at the
      // origin.
      Vector3d loc = lp - point;
      // A point on the line gives a zero vector and a zero radius. Any perpendicular to the line
      // direction then still lets the plane be built.
      if (loc.IsZero) { loc = Grasshopper2.Extensions.VectorExtensionMethods.CreatePerpendicular(normal); }

      access.SetItem(0, new Circle(new Plane(point, normal, loc), r));
    }
  }
