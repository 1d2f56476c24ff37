/*
 * Offsets each vertex of a copied mesh along a per-vertex direction, by a distance read from a
 * scalar field at that vertex. Process picks one of two ways to merge the several normals that can
 * meet at one topological position: a unit-length average, or the pairwise Combine construction.
 * Both routines walk topology vertices and move every coincident mesh vertex to the same new
 * point, so split vertices stay joined. Vertices whose new position is invalid are removed.
 * Normals are rebuilt afterwards because the old ones describe the unmoved surface.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Collections;

namespace MeshComponents.Modifiers;

[IoId("00000000-217b-4cf5-a654-a682eac122eb")]
[Author("ObleDor")]
public sealed class OffsetMesh : Component
{
  public OffsetMesh() : base(new Nomen("Offset Mesh", "Offset the vertices of a mesh along their normal directions.", "Mesh", "Modifiers", 40, Rank.Vital, null))
  {
  }

  public OffsetMesh(IReader reader) : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh to offset.", Access.Item);
    inputs.AddField("Offset Distance", "Of", "Offset distance. Positive values indicate the offset is in the direction of the normal.", new UiNumber(2, 1, -100, 100));
    inputs.AddBoolean("Solidify", "So", "Specifies whether the offset mesh and the original mesh are stitched together along their naked edges.", ("Solid", "Combine the original and offset mesh into a single shape."), ("Shell", "Only return the offset."), Access.Item, Requirement.MustExist)!.Set(false);
    inputs.AddBoolean("Average Normals", "Av", " Specifies whether to average the normals along creases prior to offsetting.", ("Average", "Average normals along creases."), ("Retain", "Retain distinct normals along creases."), Access.Item, Requirement.MustExist)!.Set(false);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with offset vertices.", Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    access.GetItem(1, out Field field);
    access.GetItem(2, out bool solidify);
    access.GetItem(3, out bool average);

    // The input is duplicated, and both offset routines change only this copy in place.
    var output = mesh.DuplicateMesh();
    // Both offset routines index Normals by mesh vertex index, so a missing or partial normal list
    // is first recomputed to give one normal per vertex.
    if (output.Normals.Count != output.Vertices.Count)
    {
      output.Normals.ComputeNormals();
    }

    if (average)
    {
      OffsetAverage(output, field, access.Solution.Token);
    }
    else
    {
      OffsetCombined(output, field, access.Solution.Token);
    }
    output.RebuildNormals();

    if (solidify)
    {
      access.AddWarning("Invalid option.", "The 'solidify' option isn't operational yet.");
    }

    access.SetItem(0, output);
  }

  /// <summary>
  /// Each topology vertex groups the mesh vertices that share one location. Their normals are
  /// summed and unitized, so all of them move by the same vector. Positions are gathered in an
  /// array and written back in one call at the end.
  /// </summary>
  public static void OffsetAverage(Mesh mesh, Field field, CancellationToken token)
  {
    var array = mesh.Vertices.ToPoint3dArray();
    var topology = mesh.TopologyVertices;
    HashSet<int> collapsed = null;

    for (int i = topology.Count - 1; i >= 0; i--)
    {
      token.ThrowIfCancellationRequested();

      var indices = topology.MeshVertexIndices(i);
      var point = array[indices[0]];
      double offset = field.ScalarAt(point);
      if (Math.Abs(offset) < 1e-16)
      {
        continue;
      }

      var normal = mesh.Normals[indices[0]];

      if (indices.Length > 1)
      {
        for (int j = 1; j < indices.Length; j++)
        {
          normal += mesh.Normals[indices[j]];
        }
        normal.Unitize();
      }

      point += (float)offset * normal;

      // An invalid result, such as one produced by a NaN field value, marks the whole group for
      // removal instead of being written. Removal waits until after SetAllVertices, so indices
      // stay valid while the loop runs.
      if (!point.IsValid)
      {
        collapsed ??= new HashSet<int>();
        collapsed.UnionWith(indices);
      }
      else
      {
        for (int j = 0; j < indices.Length; j++)
        {
          array[indices[j]] = point;
        }
      }
    }

    mesh.Vertices.SetAllVertices(array);
    if (collapsed != null)
    {
      mesh.Vertices.Remove(collapsed, true);
    }
  }


  /// <summary>
  /// Follows the same flow as OffsetAverage, but the normals of a group are folded pairwise through
  /// Combine. The resulting direction is not unitized and may be longer than one.
  /// </summary>
  public static void OffsetCombined(Mesh mesh, Field field, CancellationToken token)
  {
    var array = mesh.Vertices.ToPoint3dArray();
    var topology = mesh.TopologyVertices;
    HashSet<int> collapsed = null;

    for (int i = topology.Count - 1; i >= 0; i--)
    {
      token.ThrowIfCancellationRequested();

      var indices = topology.MeshVertexIndices(i);
      var point = mesh.Vertices.Point3dAt(indices[0]);
      double offset = field.ScalarAt(point);
      if (Math.Abs(offset) < 1e-16)
      {
        continue;
      }

      var normal = mesh.Normals[indices[0]];

      for (int j = 1; j < indices.Length; j++)
      {
        normal = Combine(normal, mesh.Normals[indices[j]]);
      }

      point += (float)offset * normal;

      if (!point.IsValid)
      {
        collapsed ??= new HashSet<int>();
        collapsed.UnionWith(indices);
      }
      else
      {
        for (int j = 0; j < indices.Length; j++)
        {
          array[indices[j]] = point;
        }
      }
    }

    mesh.Vertices.SetAllVertices(array);
    if (collapsed != null)
    {
      mesh.Vertices.Remove(collapsed, true);
    }
  }

  /// <summary>
  /// Builds a vector whose dot product with each input equals that input's squared length. a is
  /// turned ninety degrees within the plane of a and b, b is turned the other way, and lines
  /// through their tips in those directions are intersected. For a=(1,0,0) and b=(0,1,0) the lines
  /// are x=1 and y=1, giving (1,1,0), so an offset d keeps distance d from both face planes.
  /// Opposite inputs return the zero sum, and a failed intersection returns the plain sum.
  /// </summary>
  private static Vector3f Combine(Vector3f a, Vector3f b)
  {
    var sum = a + b;
    if (sum.IsZero)
    {
      return sum;
    }

    var normal = Vector3f.CrossProduct(a, b);
    var v0 = a;

    v0.Rotate(0.5 * Math.PI, normal);

    var v1 = b;

    v1.Rotate(-0.5 * Math.PI, normal);

    Point3d p0 = new(a.X, a.Y, a.Z);
    Point3d p1 = new(b.X, b.Y, b.Z);

    var l0 = new Line(p0, v0);
    var l1 = new Line(p1, v1);

    if (!Intersection.LineLine(l0, l1, out double t0, out double t1))
    {
      return sum;
    }

    var point = 0.5 * l0.PointAt(t0) + 0.5 * l1.PointAt(t1);

    return new Vector3f((float) point.X, (float) point.Y, (float) point.Z);
  }
}
