/*
 * Slices a surface or mesh with evenly spaced parallel planes along a normal, one of which passes
 * through a base point. ResolveSections projects the shape's bounding box onto the normal line to
 * choose a range of integer layers. Process then builds one plane per layer and slices a mesh with
 * the mesh–plane intersection or any other surface through its type assistant. Curves from all
 * layers go into one list, and a parallel list repeats each layer number once per curve that layer
 * produced.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntersectComponents.Physical
{
  [IoId("00000000-c898-4c23-8494-10e30d8087c6")]
  [Author("ObleDor")]
  public sealed class SurfaceContours : Grasshopper2.Components.Component, IPinCushion
  {
    public SurfaceContours()
      : base(new Nomen("Surface Contours", "Create a set of equally spaced surface contours.", "Intersect", "Intersection", 50, (Rank)21))
    {
    }

    public SurfaceContours(IReader reader)
      : base(reader)
    {
      // Sets AcceptMeshes on a component read from a file as well, matching what AddInputs sets
      // for a new one.
      if (Parameters.Input(0) is SurfaceParameter sp)
        sp.AcceptMeshes = true;
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Surface or mesh to contour.", Access.Item).Set(new Box(new Plane(Point3d.Origin, new Vector3d(1.0, 0.2, 0.2), new Vector3d(-0.2, 1.0, 0.4)), new Interval(-5, 5), new Interval(-5, 5), new Interval(-1, 1)));
      ((SurfaceParameter) inputs[0]!).AcceptMeshes = true;
      
      inputs.AddPoint("Point", "Pt", "Contour base point").Set(Point3d.Origin);
      inputs.AddVector("Normal", "Nr", "Contour slice normal direction.").Set(Vector3d.ZAxis);
      inputs.AddNumber("Spacing", "Sp", "Spacing between contour layers.").Set(1);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Contours", "Ct", "Contour curves, sorted by layer", Access.Twig);
      outputs.AddInteger("Layer", "Ly", "Layer, i.e. contour section offset, given as an integer. Layer zero is the section through the base point.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object shape);
      access.GetItem(1, out Point3d origin);
      access.GetItem(2, out Vector3d normal);
      access.GetItem(3, out double spacing);
      access.GetTolerance(out double tolerance);
      access.VerifyUnitVector(ref normal, "normal");

      // We might have to invert the spacing direction.
      if (spacing < 0)
      {
        // Flipping both signs leaves origin + i * spacing * normal unchanged, so each layer number
        // keeps its position and only the plane normals reverse.
        spacing = -spacing;
        normal = -normal;
      }

      // This also rejects zero, which keeps the divisions in ResolveSections away from zero.
      if (spacing <= tolerance)
      {
        access.AddError("Invalid Spacing", "Contour spacing must be larger than the tolerance.");
        return;
      }

      // Resolve shape type. Select from either mesh or brep section finder.
      var asMesh = shape as Mesh;
      // The surface assistant is looked up only for non-mesh input; its bounding box and Slice are
      // used in place of the mesh calls.
      var assistant = asMesh == null ? TypeAssistantServer.FindSurfaceAssistant(shape) : null;
      if (asMesh == null && assistant == null)
      {
        access.AddError("Invalid Surface", "Contour shape is neither a mesh nor a Rhino compliant surface type.");
        return;
      }

      var (start, end) = ResolveSections(asMesh == null
        ? assistant!.BoundingBox(shape)
        : asMesh.GetBoundingBox(true), origin, normal, spacing);

      var curves = new List<object?>();
      var indices = new List<int>();
      for (int i = start; i <= end; i++)
      {
        var plane = new Plane(origin + i * spacing * normal, normal);
        // Mesh sections come back as polylines and are cast to object; a null or empty result
        // leaves that layer out of both outputs.
        var sections = asMesh == null ? assistant!.Slice(shape, plane, tolerance) : Intersection.MeshPlane(asMesh, plane)?.Cast<object>().ToArray();
        if (sections.IsNullOrEmpty())
          continue;
            
        curves.AddRange(sections);
        // Repeating i once per section keeps Layer aligned item by item with Contours.
        indices.AddRange(ArrayEx.Create(i, sections.Length));
      }

      access.SetTwig(0, Garden.TwigFromList(curves));
      access.SetTwig(1, Garden.TwigFromList(indices));
    }

    public static (int start, int end) ResolveSections(BoundingBox box, Point3d origin, Vector3d normal, double spacing)
    {
      // With a unit-length normal, a point's parameter on this line equals its signed distance
      // from origin along normal, which is what makes dividing by spacing give layer numbers.
      var orLine = new Line(origin, normal);

      var min = new MinimumSearch<double>();
      var max = new MaximumSearch<double>();
      foreach (var corner in box.GetCorners())
      {
        var distance = orLine.ClosestParameter(corner);
        min.Consider(distance, distance); // Parameters of interest must be directly accessible.
        max.Consider(distance, distance);
      }

      // Truncation rounds toward zero. Extremes of -3.7 and 2.4 with spacing 1 give layers -3 to
      // 2, all inside the box. Extremes of 2.5 and 5.2 give 2 to 5, and layer 2 at 2.0 lies
      // outside the box, slices nothing and is skipped.
      var start = (int) Math.Truncate(min.Instance / spacing);
      var end = (int) Math.Truncate(max.Instance / spacing);
      return (start, end);
    }
  }
}
