/*
 * Moves selected mesh vertices toward the nearest of a set of shapes, weighted by a falloff
 * evaluated on distance. The falloff input is turned into a Function. Shapes are kept only if
 * their type assistant can find closest points. Each topology vertex that passes the PullFilter is
 * then tested against every kept shape. The winning target is written to all mesh vertices sharing
 * that location, and the mesh is copied only when at least one vertex actually moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Collections;

namespace MeshComponents.Modifiers;

/// <summary>
/// Filters the types of vertices that can be pulled.
/// </summary>
public enum PullFilter
{
  /// <summary>
  /// Pull on naked vertices (vertices that are only part of a single face).
  /// </summary>
  Naked,

  /// <summary>
  /// Pull on crease vertices. This excludes naked vertices but includes any non-naked corners.
  /// </summary>
  Creases,

  /// <summary>
  /// Pull all vertices.
  /// </summary>
  All,
}

[IoId("00000000-1c5f-49d0-a65d-4dc7853370cf")]
[Author("ObleDor")]
public sealed class PullMeshVertices : Component
{
  public PullMeshVertices() : base(new Nomen("Pull Mesh Vertices", "Pull mesh vertices onto nearby shapes.", "Mesh", "Modifiers", 40, Rank.Important, null))
  {
  }

  public PullMeshVertices(IReader reader) : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh to modify.", Access.Item, Requirement.MustExist)!.Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), 10, 10));
    inputs.AddGeneric("Shapes", "Sh", "List of pulling shapes.", Access.Twig, Requirement.MustExist)!.Set(new Line(-1,-2,0,-1.5,2,0), new Arc(new Point3d(1,-2,0), new Point3d(1.5,0,0), new Point3d(1,2,0)));
    inputs.AddGeneric("Falloff", "Ff", "Distance threshold for the pulling operation as a number, or a falloff function based on distance.", Access.Item, Requirement.MustExist)!.Set(0.1d);
    inputs.AddEnum<PullFilter>("Vertex Filter", "Vf", "Types of vertices to be included.", PullFilter.Naked, Access.Item, Requirement.MustExist);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with pulled vertices.", Access.Item);
    outputs.AddInteger("Indices", "Ix", "Pulled vertex indices.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    access.GetITwig(1, out var shapes);
    access.GetItem(2, out object falloff);
    access.GetItem(3, out PullFilter filter);

    // A plain number, double or int, becomes a ThresholdFunction at that distance, and a Function
    // is used as given. Any other value ends the run with an error, passing the mesh through with
    // an empty index list.
    Function threshold = null;

    if (falloff is double dist)
    {
      threshold = new ThresholdFunction(dist, 1.0, false);
    }
    else if (falloff is int distance)
    {
      threshold = new ThresholdFunction(distance, 1.0, false);
    }
    else if (falloff is Function func)
    {
      threshold = func;
    }
    else
    {
      access.AddError("Invalid data type.", "The falloff input must either be a number or a function.");
      access.SetItem(0, mesh);
      access.SetTwig<int>(1, new int[0]);
      return;
    }

    var all_objects = new List<object>();
    var all_assistants = new List<ITypeAssistant>();

    // Shapes are paired with their assistants by position in two parallel lists. Unsupported
    // shapes raise an error but do not stop the others from being used.
    foreach (var obj in shapes.NonNullItems)
    {
      var assistant = TypeAssistantServer.FindByType(obj.GetType());
      if (assistant.ZupportsClosestPoint)
      {
        all_objects.Add(obj);
        all_assistants.Add(assistant);
      }
      else
      {
        access.AddError("Unknown data type.", $"Data of type '{Naming.Format(obj.GetType())}' cannot be used to pull mesh vertices as it lacks a 'ClosestPoint' function.");
      }
    }

    if (all_objects.Count == 0)
    {
      access.SetItem(0, mesh);
      access.SetTwig<int>(1, new int[0]);
      return;
    }

    var pulled = new List<int>();
    var array = mesh.Vertices.ToPoint3dArray();
    var closest = default(Point3d);
    for (int i = 0; i < mesh.TopologyVertices.Count; i++)
    {
      // A vertex is naked when any edge touching it borders exactly one face. This test only runs
      // for the two filtering modes.
      var naked = false;
      if (filter != PullFilter.All)
      {
        foreach (int edge in mesh.TopologyVertices.ConnectedEdges(i))
        {
          if (mesh.TopologyEdges.GetConnectedFaces(edge).Length == 1)
          {
            naked = true;
            break;
          }
        }
      }

      switch (filter)
      {
        case PullFilter.Naked:
          if (!naked)
          {
            continue;
          }
          break;
        // Creases keeps naked vertices and those whose location is shared by more than one mesh
        // vertex, such as where normals are split. A vertex with a single index and no naked edge
        // is skipped.
        case PullFilter.Creases:
          if (!naked && mesh.TopologyVertices.MeshVertexIndices(i).Length <= 1)
          {
            continue;
          }
          break;
      }

      var indices = mesh.TopologyVertices.MeshVertexIndices(i);

      var coordinate = array[indices[0]];
      var clost_dist = double.PositiveInfinity;
      var clost_coord = coordinate;

      // Only a shape closer than the current best and with a positive falloff factor replaces the
      // target. The nearest contributing shape therefore wins, and ties keep the earlier shape.
      for (int j = 0; j < all_objects.Count; j++)
      {
        if (!all_assistants[j].ClosestPoint(all_objects[j], coordinate, out closest))
        {
          continue;
        }

        var distance = coordinate.DistanceTo(closest);

        if (distance >= clost_dist)
        {
          continue;
        }

        var factor = threshold.Y(distance);
        if (factor <= 1e-32)
        {
          continue;
        }

        clost_dist = distance;
        // Factors above one snap to the closest point; otherwise the vertex is blended. For
        // example, factor 0.25 from (0,0,0) toward (4,0,0) gives (1,0,0).
        if (factor > 1.0)
        {
          clost_coord = closest;
        }
        else if (factor < 1e-32)
        {
          clost_coord = coordinate;
        }
        else
        {
          clost_coord = (1.0 - factor) * coordinate + factor * closest;
        }
      }

      // Every mesh vertex at this location is reported and moved, so split vertices stay joined.
      if (!coordinate.Equals(clost_coord))
      {
        foreach (var index in indices)
        {
          pulled.Add(index);
          array[index] = clost_coord;
        }
      }

      access.SetProgress(100 * i / mesh.TopologyVertices.Count);
    }

    // When nothing moved, the original mesh is returned without making a copy.
    if (pulled.Count == 0)
    {
      access.SetItem(0, mesh);
      access.SetTwig<int>(1, new int[0]);
      return;
    }

    mesh = mesh.DuplicateMesh();
    mesh.Vertices.SetAllVertices(array);

    access.SetItem(0, mesh);
    access.SetTwig<int>(1, pulled.ToArray());
  }
}
