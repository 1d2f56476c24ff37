/*
 * Builds a Rhino mesh from a twig of vertices, a twig of facets and an optional twig of colours,
 * then rebuilds normals and outputs the mesh. The colour list is wrapped or truncated to exactly
 * one colour per vertex and then converted to System.Drawing colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2;
using Eto.Forms;
using Grasshopper2.Types.Colour;
using Grasshopper2.Eto.Drawing;

namespace MeshComponents.Freeform;

[IoId("00000000-b2c0-486b-b140-b7e67c29f4d2")]
[Author("ObleDor")]
public sealed class ConstructColourMesh : Component
{
  public ConstructColourMesh() : base(new Nomen("Construct Colour Mesh", "Construct a mesh out of vertices, facets and per-vertex colours.", "Mesh", "Freeform", 1, Rank.Normal, null)) { }
  public ConstructColourMesh(IReader reader) : base(reader) { }
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Vertices", "Vx", "Mesh vertices.", Access.Twig).Set(new Rhino.Geometry.Point3d[] { new(0, 0, 0), new(1, 0, 0), new(2, 0.5, 0), new(1, 1, 0), new(0, 1, 0) });
    inputs.AddMeshFacet("Facets", "Fc", "Mesh facets.", Access.Twig).Set(new MeshFace[] { new(0, 1, 3, 4), new(1, 2, 3) });
    inputs.AddColour("Colours", "Cl", "Optional per-vertex colours.", Access.Twig, Requirement.MayBeMissing).Set(new Colour[] { OpenColor.Yellow7, OpenColor.Orange7, OpenColor.Grape7, OpenColor.Teal7, OpenColor.Green7 });
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Constructed mesh.");
  }
  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Rhino.Geometry.Point3d> vertices);
    access.GetTwig(1, out Twig<MeshFace> facets);
    access.GetTwig(2, out Twig<Colour> colours);
    var mesh = new Rhino.Geometry.Mesh();
    // Null vertices are dropped, so facet indices address the compacted list: with vertices [P0,
    // null, P2], facet index 1 refers to P2.
    mesh.Vertices.AddVertices(vertices.NonNullItems);
    mesh.Faces.AddFaces(facets.NonNullItems);
    // A missing colour input leaves the mesh without vertex colours.
    if (colours is not null)
    {
      var colourArr = colours.NonNullItems.ToArray();
      // If every colour leaf is null, the filtered array is empty and no colours are set.
      if (!colourArr.IsNullOrEmpty())
      {
        // The colour count is made to match the vertex count. A short list is expanded with
        // Wrap and a long list is truncated, because SetColors needs one colour per vertex.
        if (colourArr.Length < mesh.Vertices.Count)
          colourArr = colourArr.ExpandArray(mesh.Vertices.Count, ExpandMethod.Wrap);
        else if (colourArr.Length > mesh.Vertices.Count)
          colourArr = colourArr.ShrinkArray(mesh.Vertices.Count, ShrinkMethod.RetainLeading);
        // Each Colour is converted through the Eto colour type into the System.Drawing colour that
        // SetColors expects; for example, 2 colours on 5 vertices become c0, c1, c0, c1, c0 after
        // wrapping.
        mesh.VertexColors.SetColors(colourArr.Convert(c => c.ToEto().ToGdi()));
      }
    }
    // Normals are always rebuilt from the facets, because this component takes no normal input.
    mesh.RebuildNormals();
    access.SetItem(0, mesh);
  }
}
