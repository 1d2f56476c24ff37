/*
 * Builds a text dot for each vertex, edge or face of a surface, brep or SubD, labelled with that
 * element's index. One of three iterators, chosen by the Type input, yields (point, index) pairs.
 * Process keeps only the pairs that pass the optional box and interval filters. It then sorts them
 * by point and merges coincident points into one dot with a comma-separated label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace DisplayComponents.Analysis;

[IoId("00000000-ba3f-4759-9973-93249756b713")]
[Author("ObleDor")]
public sealed class SurfaceTopology : Component
{
  public SurfaceTopology()
    : base(new Nomen("Surface Topology",
      "Draw index markers on surface vertices, edges, or faces.",
      "Display", "Analysis")) { }
  public SurfaceTopology(GrasshopperIO.IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // Default geometry for the Surface input: a 4 x 2 x 1 box on world XY, spanning x from -2 to
    // 2, y from -1 to 1 and z from 0 to 1.
    var defaultShape = new Box(Plane.WorldXY, new Interval(-2.0, 2.0), new Interval(-1.0, 1.0), new Interval(0.0, 1.0));
    inputs.AddSurface("Surface", "Sf", "Base surface.", requirement: Requirement.MustExist)
      .Set(defaultShape);
    inputs.AddEnum("Type", "Ty", "Topological elements to mark.", SurfaceElementType.Edge, requirement: Requirement.MustExist);
    inputs.AddBox("Boundary", "Bn", "Optional boundary. Elements outside the boundary will be omitted.", requirement: Requirement.MayBeMissing);
    inputs.AddInterval("Intervals", "Iv", "Optional index intervals. Indices outside the intervals will be omitted.", Access.Twig, requirement: Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddDot("Dots", "Dt", "Marker dots with indices.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out object shape);
    access.GetItem(1, out SurfaceElementType elementType);
    // An unset box is not valid, so InBox lets every point through when no boundary is supplied.
    if (!access.GetItem(2, out Box box))
      box = Box.Unset;

    Interval[]? intervals = null;

    bool InBox(Point3d point) => !box.IsValid || box.Contains(point);
    // With no intervals every index passes; otherwise the index passes if at least one interval
    // includes it, so index 5 passes with intervals [0,2] and [4,6].
    bool InIntervals(long index)
    {
      if (intervals is null)
        return true;

      foreach (var interval in intervals)
      {
        if (interval.IncludesParameter(index))
          return true;
      }

      return false;
    }

    // The interval list is only built when the twig holds items; a missing or empty twig leaves it
    // null and disables index filtering.
    if (access.GetTwig(3, out Twig<Interval> intervalTwig) && intervalTwig.ItemCount > 0)
      intervals = intervalTwig.NonNullItems.ToArray();

    // The index is a long so it can hold both brep indices and SubD element ids.
    var triples = new List<(Point3d point, long index)>(100);
    switch(elementType)
    {
    case SurfaceElementType.Vertex:
      foreach (var triple in CollectVertices(shape))
      {
        if (InBox(triple.point) && InIntervals(triple.index))
          triples.Add(triple);
      }
      break;
    case SurfaceElementType.Edge:
      foreach (var triple in CollectEdges(shape))
      {
        if (InBox(triple.point) && InIntervals(triple.index))
          triples.Add(triple);
      }
      break;
    case SurfaceElementType.Face:
      foreach (var triple in CollectFaces(shape))
      {
        if (InBox(triple.point) && InIntervals(triple.index))
          triples.Add(triple);
      }
      break;
    }

    // Sorting by point puts equal locations next to each other before the merge loop below.
    triples.Sort((a, b) => a.point.CompareTo(b.point));

    var dots = new List<TextDot>(triples.Count);
    for (int i = 0; i < triples.Count; i++)
    {
      var point = triples[i].point;
      var text = triples[i].index.ToString();

      // Every later entry within 1e-12 of this point is appended to the label; vertices 3 and 7 at
      // one location give "3,7". Setting i to j stops the merged entry from getting its own dot.
      for (int j = i + 1; j < triples.Count; j++)
      {
        if (point.DistanceTo(triples[j].point) < 1e-12)
        {
          text += "," + triples[j].index;
          i = j;
        }
      }

      dots.Add(new TextDot(text, point));
    }

    access.SetTwig(0, Garden.TwigFromList(dots));
  }

  /// <summary>
  /// Plain surfaces are converted to a brep and reuse the brep branch; if the conversion returns
  /// null the iterator yields nothing. Brep vertices are labelled by VertexIndex, SubD vertices by
  /// Id.
  /// </summary>
  static IEnumerable<(Point3d point, long index)> CollectVertices(object shape)
  {
    switch (SurfaceBroker.CastOrConvert(shape, out var surface, out var brep, out var subd))
    {
    case SurfaceLikeType.Surf:
      brep = surface.ToBrep();
      if (brep is null)
        break;
      goto case SurfaceLikeType.Brep;

    case SurfaceLikeType.Brep:
      foreach (var vert in brep!.Vertices)
      {
        if (vert.IsValid)
          yield return (vert.Location, vert.VertexIndex);
      }
      break;

    case SurfaceLikeType.SubD:
      // SubD vertices form a linked list, walked from First through Next until null; each is
      // placed at its SurfacePoint.
      for (var vert = subd.Vertices.First; vert is not null; vert = vert.Next)
        yield return (vert.SurfacePoint(), vert.Id);
      break;
    }
  }

  static IEnumerable<(Point3d point, long index)> CollectEdges(object shape)
  {
    switch (SurfaceBroker.CastOrConvert(shape, out var surface, out var brep, out var subd))
    {
    case SurfaceLikeType.Surf:
      brep = surface.ToBrep();
      if (brep is null)
        break;
      goto case SurfaceLikeType.Brep;

    case SurfaceLikeType.Brep:
      // Each brep edge is marked at half its arc length, not at its parameter midpoint.
      foreach (var edge in brep!.Edges)
        yield return (edge.PointAtNormalizedLength(0.5), edge.EdgeIndex);
      break;

    case SurfaceLikeType.SubD:
      foreach (var edge in subd.Edges)
      {
        // Damaged or deleted SubD edges are skipped, so edge ids can have gaps.
        if (edge.IsDamaged || edge.IsDeleted)
          continue;

        yield return (edge.ToNurbsCurve(true).PointAtNormalizedLength(0.5), edge.Id);
      }
      break;
    }
  }

  static IEnumerable<(Point3d point, long index)> CollectFaces(object shape)
  {
    var uvTmp = new Point2d();

    switch (SurfaceBroker.CastOrConvert(shape, out var surface, out var brep, out var subd))
    {
    // Unlike the other collectors, a plain surface is not converted here: it counts as a single
    // face with index 0, placed at the middle of its u and v domains.
    case SurfaceLikeType.Surf:
      var domain0 = surface.Domain(0);
      var domain1 = surface.Domain(1);
      yield return (surface.PointAt(domain0.Mid, domain1.Mid), 0);
      break;

    case SurfaceLikeType.Brep:
      foreach (var face in brep!.Faces)
      {
        // PointOnIsoInterior gives a point inside the trimmed face; the uv coordinates it returns
        // are not used.
        var iso = face.PointOnIsoInterior(out uvTmp);
        yield return (iso, face.FaceIndex);
      }
      break;

    case SurfaceLikeType.SubD:
      foreach (var face in subd.Faces)
      {
        if (face.IsDamaged || face.IsDeleted)
          continue;

        // SubD faces are placed at their limit surface centre point and labelled with their Id.
        yield return (face.LimitSurfaceCenterPoint, face.Id);
      }
      break;
    }
  }
}
