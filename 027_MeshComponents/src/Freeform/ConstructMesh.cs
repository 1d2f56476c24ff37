/*
 * Builds a Rhino mesh from vertex and facet twigs, with optional per-vertex normals and colours.
 * Supplied normals must match the vertex count and are unitised where needed; a warning is raised
 * when a vector had to be rescaled and an error when one could not be. Whenever the mesh ends up
 * with no normals, they are rebuilt from the facets. Colours are assigned by cycling through the
 * colour leaves, so any number of colours covers every vertex.
 */
using System.Collections.Generic;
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
using System.Drawing;
using Grasshopper2.Types.Colour;

namespace MeshComponents.Freeform;

[IoId("00000000-36c5-48d6-8c50-9f204a0da577")]
[Author("ObleDor")]
public sealed class ConstructMesh : Component
{
  public ConstructMesh() : base(new Nomen("Construct Mesh", "Construct a mesh out of vertices and facets.", "Mesh", "Freeform", 1, Rank.Normal, null)) { }
  public ConstructMesh(IReader reader) : base(reader) { }
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Vertices", "Vx", "Mesh vertices.", Access.Twig).Set(new Rhino.Geometry.Point3d[] { new(0, 0, 0), new(1, 0, 0), new(2, 0.5, 0), new(1, 1, 0), new(0, 1, 0) });
    inputs.AddMeshFacet("Facets", "Fc", "Mesh facets.", Access.Twig).Set(new MeshFace[] { new(0, 1, 3, 4), new(1, 2, 3) });
    inputs.AddVector("Normals", "Nr", "Optional normals for each vertex.", Access.Twig, Requirement.MayBeMissing);
    inputs.AddColour("Colours", "Cl", "Optional per-vertex colours.", Access.Twig, Requirement.MayBeMissing);
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Constructed mesh.");
  }
  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Rhino.Geometry.Point3d> vertices);
    access.GetTwig(1, out Twig<MeshFace> facets);
    access.GetTwig(2, out Twig<Rhino.Geometry.Vector3d> normals);
    access.GetTwig(3, out Twig<Colour> colours);
    var mesh = new Rhino.Geometry.Mesh();
    // Null vertices and facets are skipped, so facet indices refer to the compacted vertex list.
    mesh.Vertices.AddVertices(vertices.NonNullItems);
    mesh.Faces.AddFaces(facets.NonNullItems);
    // A missing or empty normal input leaves the normals to be rebuilt further down.
    if (normals is not null && normals.LeafCount > 0)
    {
      // On a count mismatch, only an error is reported and no normals are set, so the rebuild at
      // the Normals.Count check takes over.
      if (normals.ItemCount != vertices.ItemCount)
        access.AddError($"The '{access.NameIn(0)}' and '{access.NameIn(2)}' inputs are mismatched.", $"An equal number of vertices and normals must be provided.");
      else
      {
        // The array is sized by the non-null item count and filled only from non-null items. count
        // tracks the next free slot.
        var normalsArr = new Rhino.Geometry.Vector3f[normals.ItemCount];
        int count = 0;
        foreach (var normal in normals.NonNullItems)
        {
          var n = new Vector3f((float)normal.X, (float)normal.Y, (float)normal.Z);
          // Each normal is cast to single precision before the unit test, since SetNormals takes
          // Vector3f values.
          if (!n.IsUnitVector)
          {
            if (!n.Unitize())
              access.AddError($"The '{access.NameIn(2)}' input contains an invalid vector.", "Zero-length or invalid vectors cannot be unitised. The mesh normal collection will not be valid.");
            else
              access.AddWarning($"The '{access.NameIn(2)}' input contains a non-unit vector.", "Mesh normals must be unit vectors. At least one provided vector had to be rescaled.");
          }
          normalsArr[count++] = n;
        }
        mesh.Normals.SetNormals(normalsArr);
      }
    }
    // Covers a missing normal input, a count mismatch, and meshes whose normals were never set.
    if (mesh.Normals.Count == 0)
      mesh.RebuildNormals();
    if (colours is not null && colours.LeafCount > 0)
    {
      int totalVertices = mesh.Vertices.Count;
      var coloursArr = new System.Drawing.Color[totalVertices];
      for (int i = 0; i < totalVertices; i++)
      {
        // Colours are indexed by leaf, null leaves included, unlike vertices: with 5 vertices and
        // 2 colour leaves, the vertices take leaves 0, 1, 0, 1, 0.
        int wrap = Grasshopper2.Maths.Wrap(i, 0, colours.LeafCount);
        // A null colour leaf gives its vertices a transparent colour instead of stopping the
        // assignment.
        if (colours.NullAt(wrap))
          coloursArr[i] = System.Drawing.Color.Transparent;
        else
          coloursArr[i] = colours.ItemAt(wrap).ToEto().ToGdi();
      }
      mesh.VertexColors.SetColors(coloursArr);
    }
    access.SetItem(0, mesh);
  }
}
