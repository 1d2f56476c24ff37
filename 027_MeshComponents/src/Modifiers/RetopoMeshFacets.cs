/*
 * Converts mesh facets between triangles and quads using one of four methods chosen through an
 * enum input. The distance and angle tolerances come from the absolute and angular tolerance pins
 * listed in SupportedPins. Each method duplicates the mesh only when it holds facets that the
 * method would convert, and otherwise passes the input mesh straight to the output.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Modifiers;

/// <summary>
/// Triangulates or quadrangulates mesh facets.
/// </summary>
[IoId("00000000-113c-41f8-82f9-b512d3c13a47")]
[Author("ObleDor")]
public sealed class RetopoMeshFacets : Component, IPinCushion
{
  /// <inheritdoc/>
  public RetopoMeshFacets() : base(new Nomen("Retopologise Facets", "Triangulate or quadrangulate mesh facets.", "Mesh", "Topology", 10, Rank.Normal, null))
  { }
  /// <summary/>
  public RetopoMeshFacets(IReader reader) : base(reader)
  { }
  /// <inheritdoc/>
  public IEnumerable<Guid> SupportedPins
  {
    // These two pins supply the distance and angle that GetTolerance reads in Process.
    get
    {
      yield return AbsoluteTolerancePin.Id;
      yield return AngularTolerancePin.Id;
    }
  }
  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh to retopologise.");
    inputs.AddEnum("Method", "Mt", "Retopologising method.", RetopologyMethod.TriangulateAll, Access.Item, Requirement.MustExist);
  }
  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Modified mesh.");
  }
  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out Mesh mesh);
    _ = access.GetItem(1, out RetopologyMethod method);

    switch (method)
    {
      case RetopologyMethod.TriangulateAll:
        {
          // A mesh with no quads is already fully triangulated, so it is output as it is.
          if (mesh.Faces.QuadCount > 0)
          {
            mesh = mesh.DuplicateMesh();
            _ = mesh.Faces.ConvertQuadsToTriangles();
          }
          break;
        }
      case RetopologyMethod.TriangulateNonPlanar:
        {
          if (mesh.Faces.QuadCount > 0)
          {
            _ = access.GetTolerance(out double tolerance);
            _ = access.GetTolerance(out Angle angle);

            mesh = mesh.DuplicateMesh();
            // Only quads that are out of plane beyond the distance or angle tolerance are split,
            // and planar quads stay.
            _ = mesh.Faces.ConvertNonPlanarQuadsToTriangles(tolerance, angle.Radians, 0);
          }
          break;
        }
      case RetopologyMethod.QuadrangulateAll:
        {
          if (mesh.Faces.TriangleCount > 0)
          {
            _ = access.GetTolerance(out Angle angle);

            mesh = mesh.DuplicateMesh();
            // Triangle pairs are joined into quads under the angular tolerance, since this call
            // takes no distance tolerance.
            _ = mesh.Faces.ConvertTrianglesToQuads(angle.Radians, 0.875);
          }
          break;
        }
      case RetopologyMethod.QuadrangulatePlanar:
        {
          if (mesh.Faces.TriangleCount > 0)
          {
            _ = access.GetTolerance(out double tolerance);
            _ = access.GetTolerance(out Angle angle);

            mesh = mesh.DuplicateMesh();
            _ = mesh.Faces.ConvertTrianglesToQuads(angle.Radians, 0.875);
            // Splitting straight after joining turns any new quad that is not planar within
            // tolerance back into triangles, so only planar quads are added.
            _ = mesh.Faces.ConvertNonPlanarQuadsToTriangles(tolerance, angle.Radians, 0);
          }
          break;
        }
    }

    access.SetItem(0, mesh);
  }
}
