/*
 * Turns a mesh into text dots that label its geometric vertices, topology vertices, topology edges
 * or faces with their indices, each dot placed at its element's position. Process reads the mesh,
 * the element type, an optional box and optional index intervals, then hands them to one of four
 * collectors chosen by the type. Each collector applies the same two filters: a point must lie
 * inside the box unless the box is invalid, and an index must fall in at least one interval unless
 * no intervals were given. The surviving dots are returned as one twig on the single output.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Eto.Drawing;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Doc;
using Grasshopper2.Types.Colour;
using Rhino;
using Grasshopper2.Types.Numeric;
using Rhino.DocObjects;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-c403-4b45-ae37-dcba80878a20")]
  [Author("ObleDor")]
  public sealed class MeshTopology : Component
  {
    public MeshTopology() : base(new Nomen
    (
      "Mesh Topology",
      "Draw index markers on mesh vertices, edges, or facets.",
      "Display",
      "Analysis",
      1,
      Rank.Normal
    )) { }

    public MeshTopology(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Default input: a 12 by 4 sphere mesh of radius 4 centred on the world origin, unwelded
      // before it is assigned to the Mesh input.
      Mesh mesh = Mesh.CreateFromSphere(new Sphere(Plane.WorldXY, 4), 12, 4);
      mesh.Unweld(Math.PI, true);

      var baseMesh = inputs.AddMesh("Mesh", "Ms", "Base mesh.", Grasshopper2.Parameters.Access.Item);
      baseMesh.Set(mesh);

      inputs.AddEnum("Type", "Ty", "Topological elements to mark.", MeshElementType.Facet);
      inputs.AddBox
      (
        "Boundary",
        "Bn",
        "Optional boundary. Elements outside the boundary will be omitted.",
        Grasshopper2.Parameters.Access.Item,
        Grasshopper2.Parameters.Requirement.MayBeMissing
      );

      inputs.AddInterval
      (
        "Intervals",
        "Iv",
        "Optional index intervals. Indices outside the intervals will be omitted.",
        Grasshopper2.Parameters.Access.Twig,
        Grasshopper2.Parameters.Requirement.MayBeMissing
      );
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDot("Dots", "Dt", "Marker dots with indices.", Grasshopper2.Parameters.Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Mesh mesh);
      access.GetItem(1, out MeshElementType type);

      // A missing box becomes Box.Unset, which is not valid, so every InBox check in the
      // collectors passes and nothing is filtered by position.
      if (!access.GetItem(2, out Box box))
        box = Box.Unset;

      // Intervals stay null when the input is missing or its twig holds no items, and a null array
      // lets every index pass InIntervals.
      Interval[] intervals = null;
      if (access.GetTwig(3, out Twig<Interval> twig) && twig.ItemCount > 0)
        intervals = twig.NonNullItems.ToArray();

      // Only these four element types are handled; any other value leaves the output unset.
      switch (type)
      {
        case MeshElementType.GeometricalVertex:
          access.SetTwig(0, CollectVertices(mesh, box, intervals));
          break;
        case MeshElementType.TopologicalVertex:
          access.SetTwig(0, CollectTopologicalVertices(mesh, box, intervals));
          break;
        case MeshElementType.TopologicalEdge:
          access.SetTwig(0, CollectTopologicalEdges(mesh, box, intervals));
          break;
        case MeshElementType.Facet:
          access.SetTwig(0, CollectFaces(mesh, box, intervals));
          break;
      }
    }

    /// <summary>
    /// Each geometric vertex inside the box gets a dot whose text lists every mesh vertex index
    /// sharing its topology vertex, keeping only indices that pass the intervals. Coincident
    /// vertices therefore each get a dot with the same text: if vertices 3 and 17 share a position,
    /// both dots read "3,17", and with a single interval from 0 to 5 both read "3". A vertex whose
    /// own index fails the intervals still gets a dot when one of its aliases passes; it is skipped
    /// only when none pass.
    /// </summary>
    private static Twig<TextDot> CollectVertices(Mesh mesh, Box box, Interval[] intervals)
    {
      bool InBox(Point3d point)
      {
        return !box.IsValid || box.Contains(point);
      }

      bool InIntervals(int index)
      {
        if (intervals is null)
          return true;

        foreach (var interval in intervals)
          if (interval.IncludesParameter(index))
            return true;

        return false;
      }

      var results = new List<TextDot>(mesh.Vertices.Count);
      var topology = mesh.TopologyVertices;

      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        var point = mesh.Vertices.Point3dAt(i);
        if (!InBox(point)) continue;

        int topoIndex = topology.TopologyVertexIndex(i);
        int[] aliases = topology.MeshVertexIndices(topoIndex);
        // Sorting makes the label independent of the order in which MeshVertexIndices returns the
        // aliases.
        Array.Sort(aliases);

        string text = null;

        foreach (int alias in aliases)
        {
          if (!InIntervals(alias)) continue;

          if (text is null)
            text = alias.ToString();
          else
            text += "," + alias.ToString();
        }

        if (!string.IsNullOrEmpty(text))
          results.Add(new TextDot(text, point));
      }

      return Garden.TwigFromList(results);
    }

    /// <summary>
    /// One dot per topology vertex, labelled with the topology index and placed at that vertex's
    /// single-precision location converted to a Point3d.
    /// </summary>
    private static Twig<TextDot> CollectTopologicalVertices(Mesh mesh, Box box, Interval[] intervals)
    {
      bool InBox(Point3d point)
      {
        return !box.IsValid || box.Contains(point);
      }

      bool InIntervals(int index)
      {
        if (intervals is null)
          return true;

        foreach (var interval in intervals)
          if (interval.IncludesParameter(index))
            return true;

        return false;
      }

      var topology = mesh.TopologyVertices;
      var results = new List<TextDot>(topology.Count);

      for (int i = 0; i < topology.Count; i++)
      {
        var point = topology[i].To3d();
        if (!InBox(point) || !InIntervals(i)) continue;
        results.Add(new TextDot(i.ToString(), point));
      }

      return Garden.TwigFromList(results);
    }

    /// <summary>
    /// Labels each topology edge at the midpoint of its line. The interval test runs first, so
    /// edges rejected by index never have their line evaluated, and the box test uses only the
    /// midpoint, so an edge crossing the box boundary is kept or dropped by where its middle lies.
    /// </summary>
    private static Twig<TextDot> CollectTopologicalEdges(Mesh mesh, Box box, Interval[] intervals)
    {
      bool InBox(Point3d point)
      {
        return !box.IsValid || box.Contains(point);
      }

      bool InIntervals(int index)
      {
        if (intervals is null)
          return true;

        foreach (var interval in intervals)
          if (interval.IncludesParameter(index))
            return true;

        return false;
      }

      var topology = mesh.TopologyEdges;
      var results = new List<TextDot>(topology.Count);

      for (int i = 0; i < topology.Count; i++)
      {
        if (!InIntervals(i)) continue;
        var line = topology.EdgeLine(i);
        var point = line.PointAt(0.5);
        if (!InBox(point)) continue;
        results.Add(new TextDot(i.ToString(), point));
      }

      return Garden.TwigFromList(results);
    }

    /// <summary>
    /// Labels each face at the average of its corners: a triangle weights its three vertices by
    /// 0.3333333 each and a quad its four by 0.25, so a quad with corners (0,0), (2,0), (2,2),
    /// (0,2) gets its dot at (1,1). Faces reporting neither shape are skipped, and the interval
    /// test runs before any vertex lookup.
    /// </summary>
    private static Twig<TextDot> CollectFaces(Mesh mesh, Box box, Interval[] intervals)
    {
      bool InBox(Point3d point)
      {
        return !box.IsValid || box.Contains(point);
      }

      bool InIntervals(int index)
      {
        if (intervals is null)
          return true;

        foreach (var interval in intervals)
          if (interval.IncludesParameter(index))
            return true;

        return false;
      }

      var topology = mesh.Faces;
      var results = new List<TextDot>(topology.Count);

      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        if (!InIntervals(i)) continue;
        var face = mesh.Faces[i];

        Point3d point;
        if (face.IsTriangle)
        {
          var p1 = mesh.Vertices.Point3dAt(face.A);
          var p2 = mesh.Vertices.Point3dAt(face.B);
          var p3 = mesh.Vertices.Point3dAt(face.C);
          point = 0.3333333 * p1 + 0.3333333 * p2 + 0.3333333 * p3;
        }
        else if (face.IsQuad)
        {
          var p1 = mesh.Vertices.Point3dAt(face.A);
          var p2 = mesh.Vertices.Point3dAt(face.B);
          var p3 = mesh.Vertices.Point3dAt(face.C);
          var p4 = mesh.Vertices.Point3dAt(face.D);
          point = 0.25 * p1 + 0.25 * p2 + 0.25 * p3 + 0.25 * p4;
        }
        else
          continue;

        if (!InBox(point)) continue;
        results.Add(new TextDot(i.ToString(), point));
      }

      return Garden.TwigFromList(results);
    }
  }
}
