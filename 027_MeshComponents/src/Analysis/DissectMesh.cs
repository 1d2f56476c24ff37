/*
 * Splits a mesh into per-vertex and per-facet lists, and fills only the outputs that are currently
 * visible. The default input is a generated twelve-sector coloured disc. Vertex normals are
 * recomputed on a duplicate when the mesh has none, or too few, so the incoming mesh is left
 * unchanged. The colour, facet-normal and texture outputs are set only when their arrays line up
 * one-to-one with vertices or faces; otherwise they are left empty. The order in which outputs are
 * added defines the indices 0 to 5 that Process and the icon assignments rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using GrasshopperIO;

using Rhino.Geometry;

using Plane = Rhino.Geometry.Plane;
using Point2d = Rhino.Geometry.Point2d;
using Point3d = Rhino.Geometry.Point3d;
using Vector3d = Rhino.Geometry.Vector3d;

// ReSharper disable once CheckNamespace
namespace MeshComponents.Analysis;

[IoId("00000000-8BE7-45A3-A8FA-B1DCB21FA358"), Author("MarkT")]
public sealed class DissectMesh : ModularComponent
{
  public DissectMesh() : base(new Grasshopper2.UI.Nomen("Dissect Mesh", "Dissect a mesh into its component parts.", "Mesh", "Analysis", 20, Grasshopper2.UI.Rank.Important))
  {
  }
  public DissectMesh(GrasshopperIO.IReader reader) : base(reader) { }

  protected override void AddInputs(ModularInputAdder inputs)
  {
    inputs.RegularAdder.AddMesh("Mesh", "Ms", "Mesh to dissect.").Set(CreateColouredDisc(Plane.WorldXY, 2, 4));
  }

  /// <summary>
  /// Vertex 0 is the centre, vertices 1 to 12 form the inner ring and 13 to 24 the outer ring. Each
  /// sector adds a triangle to the centre and a quad between the rings. For example, at i = 11, a =
  /// 12, the modulo wraps b to 1, c = 23 and d = 13.
  /// </summary>
  private static Mesh CreateColouredDisc(Plane plane, double innerRadius, double outerRadius)
  {
    const int sectors = 12;

    var mesh = new Mesh();

    mesh.Vertices.Add(plane.Origin);

    for (int i = 0; i < sectors; i++)
    {
      // Each sector spans a twelfth of a full turn, so consecutive ring vertices are 30 degrees
      // apart.
      double angle = i * (Math.PI * 2 / sectors);
      mesh.Vertices.Add(plane.PointAt(Math.Cos(angle) * innerRadius, Math.Sin(angle) * innerRadius));
    }

    for (int i = 0; i < sectors; i++)
    {
      double angle = i * (Math.PI * 2 / sectors);
      mesh.Vertices.Add(plane.PointAt(Math.Cos(angle) * outerRadius, Math.Sin(angle) * outerRadius));
    }

    for (int i = 0; i < sectors; i++)
    {
      var a = 1 + i;
      var b = 1 + (i + 1) % sectors;
      var c = 1 + sectors + i;
      var d = 1 + sectors + (i + 1) % sectors;

      // The triangle joins the centre to two neighbouring inner vertices. The quad runs inner,
      // outer, outer, inner so that both faces wind the same way.
      mesh.Faces.AddFace(0, a, b);
      mesh.Faces.AddFace(a, c, d, b);
    }

    // The array is sized to the full vertex count of 25, so there is exactly one colour per
    // vertex.
    var colours = new System.Drawing.Color[mesh.Vertices.Count];
    colours[0] = OpenColor.Gray1.ToGdi();
    for (int i = 0; i < sectors; i++)
    {
      // Inner and outer vertices of a sector share the colour family i + 1 but use shades 2 and 8,
      // giving a radial gradient across each quad.
      colours[1 + i] = OpenColor.Create((OpenColor.Family)(i + 1), 2).ToGdi();
      colours[1 + sectors + i] = OpenColor.Create((OpenColor.Family)(i + 1), 8).ToGdi();
    }

    mesh.VertexColors.SetColors(colours);
    // The default mesh gets one normal per vertex, so Process does not need to duplicate it.
    mesh.Normals.ComputeNormals();

    return mesh;
  }

  protected override void AddOutputs(ModularOutputAdder outputs)
  {
    // Only these three outputs are primary. The three hidden secondary outputs below are skipped
    // by Process until they are made visible.
    outputs.AddPoint("Vertices", "Vx", "Vertex locations.", "Primary", OpenColor.Cyan3, Access.Twig);
    outputs.AddMeshFacet("Facets", "Fc", "Mesh facets.", "Primary", OpenColor.Cyan4, Access.Twig);
    outputs.AddVector("Normals", "Nr", "Vertex normals.", "Primary", OpenColor.Cyan5, Access.Twig);
    outputs.AddHiddenColour("Colours", "Cl", "Vertex colours, if available.", "Secondary", OpenColor.Green4, Access.Twig);
    outputs.AddHiddenVector("Facet Normals", "Fn", "Facet normals, if available.", "Secondary", OpenColor.Green5, Access.Twig);
    outputs.AddHiddenUvPoint("Texture Coordinates", "Tx", "Vertex texture coordinates, if available.", "Secondary", OpenColor.Green6, Access.Twig);

    ((IDocumentObject)outputs[0]).CustomValues.Set("__icon", "DissectVertices");
    ((IDocumentObject)outputs[1]).CustomValues.Set("__icon", "DissectFacets");
    ((IDocumentObject)outputs[2]).CustomValues.Set("__icon", "DissectNormals");
    ((IDocumentObject)outputs[3]).CustomValues.Set("__icon", "DissectColours");
    ((IDocumentObject)outputs[4]).CustomValues.Set("__icon", "DissectFNormals");
    ((IDocumentObject)outputs[5]).CustomValues.Set("__icon", "DissectTexCoords");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);

    if (ModularOutputs.IsVisible(0))
      access.SetTwig(0, mesh.Vertices.ToPoint3dArray());

    if (ModularOutputs.IsVisible(1))
      access.SetTwig(1, mesh.Faces.ToArray());

    if (ModularOutputs.IsVisible(2))
    {
      // A normal count that does not match the vertex count, including zero, triggers a recompute
      // on a duplicate rather than on the input mesh. Every later block then reads from that
      // duplicate.
      if (mesh.Normals.Count != mesh.Vertices.Count)
      {
        mesh = mesh.DuplicateMesh();
        mesh.Normals.ComputeNormals();
      }

      var normals = new Vector3d[mesh.Normals.Count];
      for (int i = 0; i < normals.Length; i++)
        normals[i] = mesh.Normals[i].To3d();

      access.SetTwig(2, normals);
    }

    if (ModularOutputs.IsVisible(3))
    {
      // Colours are emitted only when there is exactly one per vertex; otherwise output 3 stays
      // unset.
      if (mesh.VertexColors.Count == mesh.Vertices.Count)
      {
        var colours = new Colour[mesh.Vertices.Count];
        for (int i = 0; i < colours.Length; i++)
          colours[i] = (Colour)mesh.VertexColors[i];
        access.SetTwig(3, colours);
      }
    }

    if (ModularOutputs.IsVisible(4))
    {
      // Facet normals must match the face count one-to-one; otherwise output 4 stays unset.
      if (mesh.FaceNormals.Count == mesh.Faces.Count)
      {
        var fNormals = new Vector3d[mesh.FaceNormals.Count];
        for (int i = 0; i < fNormals.Length; i++)
          fNormals[i] = mesh.FaceNormals[i].To3d();

        access.SetTwig(4, fNormals);
      }
    }

    if (ModularOutputs.IsVisible(5))
    {
      // Texture coordinates must match the vertex count. Each stored U,V pair is copied into a
      // Point2d.
      if (mesh.TextureCoordinates.Count == mesh.Vertices.Count)
      {
        var texCoords = new Point2d[mesh.TextureCoordinates.Count];
        for (int i = 0; i < texCoords.Length; i++)
        {
          var uv = mesh.TextureCoordinates[i];
          texCoords[i] = new Point2d(uv.X, uv.Y);
        }

        access.SetTwig(5, texCoords);
      }
    }
  }
}
