/*
 * Evaluates a point, a normal and, when available, a colour on a mesh at a surface locus. A
 * point-kind locus is first projected to the closest mesh point and converted into a mesh-facet
 * locus. Loci that are unset, non-mesh or name no face stop with an error. The locus is then
 * turned into a face index plus four barycentric weights, which feed PointAt, NormalAt and ColorAt
 * alike. The defaults are a box mesh from -2 to 2 on each axis with one face per side, and the
 * centre of facet 3.
 */
using System;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;

using Rhino.Geometry;

namespace MeshComponents.Analysis;

[IoId("00000000-90c6-4452-85bb-8add024f8ddd"), Author("JaneQ")]
public sealed class EvaluateMesh : Component
{
  public EvaluateMesh() : base(new Grasshopper2.UI.Nomen("Evaluate Mesh", "Evaluate a mesh at the given locus.", "Mesh", "Analysis", 1, Grasshopper2.UI.Rank.Important))
  {
  }
  public EvaluateMesh(GrasshopperIO.IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    var initialSphere = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-2, 2), new Interval(-2, 2), new Interval(-2, 2)), 1, 1, 1);

    inputs.AddMesh("Mesh", "Ms", "Mesh to analyse.").Set(initialSphere);
    inputs.AddSurfaceLocus("Locus", "Lc", "Surface locus to evaluate.").Set(SurfaceLocus.FromMeshFacet(3, 0, new Point2d(0.5, 0.5)));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Point", "Pt", "Point at mesh locus.");
    outputs.AddVector("Normal", "Nr", "Normal at mesh locus.");
    outputs.AddColour("Colour", "Cl", "Colour at mesh locus.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    access.GetItem(1, out SurfaceLocus locus);

    if (locus.Kind == SurfaceLocusKind.None)
    {
      access.AddError("Unset Locus", "The locus does not point at anything.");
      return;
    }

    if (locus.Kind == SurfaceLocusKind.Point)
    {
      // A maximum distance of 0.0 puts no upper limit on how far the projection may reach.
      var meshPointOnX = mesh.ClosestMeshPoint(locus.XYZ, 0.0);
      if (meshPointOnX == null)
      {
        access.AddError("Failed Projection", "No closest point on the mesh could be found.");
        return;
      }

      // A negative face index means the closest point could not be tied to a facet, so no
      // barycentric weights exist.
      if (meshPointOnX.FaceIndex < 0)
      {
        access.AddError("Invalid Projection", "No face index and no barycentric coordinates of the projection could be recovered.");
        return;
      }

      locus = MeshClosestPoint.MeshPointToLocus(meshPointOnX);
    }

    if (!MeshClosestPoint.IsMeshKind(locus.Kind))
    {
      access.AddError("Foreign Locus", $"A locus of kind {locus.Kind} does not address a mesh face.");
      return;
    }

    if (locus.IndexCount == 0)
    {
      access.AddError("Faceless Locus", "The locus does not name a mesh face.");
      return;
    }

    // The weights a to d belong to the four corners of face index.
    var (index, a, b, c, d) = MeshClosestPoint.LocusToBarycentric(locus);

    var point = mesh.PointAt(index, a, b, c, d);
    var normal = mesh.NormalAt(index, a, b, c, d);

    access.SetItem(0, point);
    // The normal carries the evaluated point as display-anchor metadata so that it is drawn at the
    // locus rather than at the origin.
    access.SetPear(1, Garden.Pear(normal, Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Display.Anchor, point)));

    // A colour is produced only when the mesh has one colour per vertex; otherwise output 2 stays
    // empty.
    if (mesh.VertexColors.Count == mesh.Vertices.Count)
    {
      var col = mesh.ColorAt(index, a, b, c, d);
      access.SetItem(2, Colour.FromGdi(col));
    }
  }
}
