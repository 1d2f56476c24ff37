/*
 * Finds where one curve comes closest to any of a list of shapes. Each shape leaf is converted
 * into a RhinoCommon geometry object, and the leaf index it came from is stored in a parallel
 * list. A single Curve.ClosestPoints call then finds the nearest shape, and that list maps the
 * result back to the leaf for the Ix output and for copying the shape's meta data. The reader
 * constructor adds the Distance output to stored components that have only four outputs.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace CurveComponents.Analysis;

[IoId("00000000-6bab-4648-98f4-e1866c438dd6")]
[Author("ObleDor")]
public sealed class CurveProximity
  : Component
{
  public CurveProximity()
    : base(new Nomen("Curve Proximity", "Find the point of closest approach between a curve and a shape.", "Curve", "Analysis", 3, Rank.Vital))
  {
  }

  public CurveProximity(IReader reader)
    : base(reader)
  {
    // A stored component with four outputs has no Distance output. Adding it at index 4 gives it
    // the same five outputs that AddOutputs creates.
    if (Parameters.OutputCount == 4)
    {
      Parameters.AddOutput(CreateDistanceParameter(), 4);
    }
  }

  protected override void AddInputs(InputAdder inputs)
  {
    var circle = new Circle(Plane.WorldZX, 1.0);
    var rectangle = new Rectangle3d(
      new Plane(new Point3d(2.0, 2.0, 0.0), new Vector3d(1.0, -0.5, 0.0), new Vector3d(0.5, 1.0, 0.0)),
      new Interval(-3.0, 3.0), new Interval(0.0, 2.0));

    inputs.AddCurve("Curve", "Cr", "Curve for proximity test.", Access.Item, Requirement.MustExist)
      .Set(circle);

    inputs.AddGeneric("Shape", "Sh", "Shapes to approximate.", Access.Twig, Requirement.MustExist)
      .Set(rectangle);

    // Shapes typically want to follow the grandfathered list rather than the strict correspondence
    // of the Curve pin
    inputs[1].AccessVariability = AccessVariability.ItemsAndTwigs;
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Curve Point", "Pc", "Point on curve at closest approach.", Access.Item);
    outputs.AddPoint("Shape Point", "Ps", "Point on shape at closest approach.", Access.Item);
    outputs.AddCurveLocus("Locus", "Lc", "Curve locus at closest approach.", Access.Item);

    outputs.AddInteger("Index", "Ix", "Index of closest shape.", Access.Item);
    outputs.Add(CreateDistanceParameter());
  }

  /// <summary>
  /// Used by both AddOutputs and the reader constructor, so both paths build an identical Distance
  /// output.
  /// </summary>
  private static NumberParameter CreateDistanceParameter()
  {
    var parameter = new NumberParameter(
      new Nomen("Distance",
        "Distance between the two points at closest approach.",
        rank: Rank.Important),
      Access.Item
    );
    parameter.UserName = "Dx";
    return parameter;
  }

  protected override void Process(IDataAccess access)
  {
    access.GetIPearWithCurveAssistant(0, out var curvePear, out var curveAssistant);

    // ClosestPoints needs a RhinoCommon curve, so a curve type the assistant cannot convert stops
    // the solve with an error and no outputs.
    var curve = curveAssistant.ConvertToRhinoCurve(curvePear.Item);
    if (curve is null)
    {
      access.AddError("Invalid Curve", "Curve is not of a Rhino compliant type.");
      return;
    }

    ITwig shapePear;
    // At item access, the single shape is wrapped in a one-item twig so the loop below handles
    // both access modes the same way.
    if (access.AccessIn(1) is Access.Item)
    {
      access.GetIPear(1, out var shapeItem);
      shapePear = Garden.ITwigFromPears(new[] { shapeItem });
    }
    else
    {
      access.GetITwig(1, out shapePear);
    }

    // Entry k holds the leaf index of shapeList[k]. Null and unsupported leaves are skipped, so
    // the two positions diverge. For example, leaves [null, curve, text, mesh] give shapeList
    // [curve, mesh] and this list [1, 3].
    var indexForSmuggledDataHack = new List<int>(shapePear.ItemCount);

    var shapeList = new List<GeometryBase>(shapePear.ItemCount);
    for (var i = 0; i < shapePear.LeafCount; i++)
    {
      if (shapePear.NullAt(i))
      {
        continue;
      }

      var item = shapePear.ItemAt(i);
      // Concrete geometry types are tested before the curve and surface brokers. Point-like items,
      // including a text dot's anchor, become Point geometry.
      if (item is Point3d pt3d)
      {
        shapeList.Add(new Point(pt3d));
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      if (item is Point2d pt2d)
      {
        shapeList.Add(new Point(pt2d.To3d()));
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      if (item is TextDot textDot)
      {
        shapeList.Add(new Point(textDot.Point));
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      if (item is Curve crv)
      {
        shapeList.Add(crv);
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      if (item is Mesh mesh)
      {
        shapeList.Add(mesh);
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      if (item is Brep brep)
      {
        shapeList.Add(brep);
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      if (item is Surface srf)
      {
        shapeList.Add(srf);
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      // SubD and Cage items are turned into breps before the test, so the Shape Point lies on that
      // brep.
      if (item is SubD sd)
      {
        shapeList.Add(sd.ToBrep(SubDToBrepOptions.DefaultPacked));
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      if (item is Cage cage)
      {
        shapeList.Add(cage.ToBrep());
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      // Broker conversions act as a fallback for other item types that can become a curve or a
      // brep.
      var curveBroker = CurveBroker.ToRhinoCurve(item);
      if (curveBroker is not null)
      {
        shapeList.Add(curveBroker);
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      var brepBroker = SurfaceBroker.ToBrep(item);
      if (brepBroker is not null)
      {
        shapeList.Add(brepBroker);
        indexForSmuggledDataHack.Add(i);
        continue;
      }

      // An unsupported leaf only raises a warning and is left out, so the remaining shapes are
      // still tested.
      var name = Naming.Format(item.GetType(), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Upper);
      access.AddWarning("Invalid Shape", $"{name} are not a supported type of shape for curve proximity.");
    }

    // shapeIndex is a position in shapeList, not a leaf index; Ix reports the leaf index it came from.
    if (!curve.ClosestPoints(shapeList, out var pointOnCrv, out var pointOnShape, out var shapeIndex))
    {
      access.AddError("No Closest Points", "Closest points could not be found for the supplied shapes.");
      return;
    }
    // The closest point found on the RhinoCommon curve is mapped back to a parameter on the
    // original curve item. A NaN result means no parameter was found, so the locus is built from
    // the point instead.
    var parameterAtClosestApproach = curveAssistant.FindClosestParameter(curvePear.Item, pointOnCrv);
    var curveLocus = CurveLocus.FromParameter(parameterAtClosestApproach);
    if (double.IsNaN(parameterAtClosestApproach))
    {
      curveLocus = CurveLocus.FromPoint(pointOnCrv);
    }

    access.SetPear(0, Garden.Pear(pointOnCrv, curvePear.Meta)); // Point on curve at closest approach
    // The shape point carries the meta data of the leaf it came from, looked up through the index
    // list.
    access.SetPear(1, Garden.Pear(pointOnShape, shapePear.MetaAt(indexForSmuggledDataHack[shapeIndex]))); // Point on shape at closest approach
    access.SetPear(2, Garden.Pear(curveLocus, curvePear.Meta)); // Parameter of closest approach
    access.SetItem(3, indexForSmuggledDataHack[shapeIndex]); // Closest shape index
    // The distance is measured between the two reported points, so it matches Pc and Ps exactly.
    access.SetItem(4, pointOnCrv.DistanceTo(pointOnShape)); // Closest distance
  }
}
