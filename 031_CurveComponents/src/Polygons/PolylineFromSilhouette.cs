/*
 * Outputs the outline polylines of a mesh projected onto a given plane, gathered into one twig.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Polygons
{
  /// <summary>
  /// Takes a mesh and outputs the polylines which describe its silhouette when dropped onto a plane.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-7ae2-474f-b271-10748d6d1ac6")]
  public sealed class PolylineFromSilhouette : Component
  {
    public PolylineFromSilhouette() :
      base(new Nomen("Polyline From Silhouette", "Create the polylines which describe the silhouette of a mesh when its projected onto a plane.",
        "Curve", "Line", 30, Rank.Normal))
    { }

    public PolylineFromSilhouette(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms",
        "Mesh for silhouette.",
        Grasshopper2.Parameters.Access.Item).Set(
          Mesh.CreateFromSphere(new Sphere(Plane.WorldXY, 1), 10, 10));
      inputs.AddPlane("Plane", "Pl", "Silhouette plane.",
        Grasshopper2.Parameters.Access.Item).Set(Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPolyline("Polyline", "Pl",
        "Polyline which describes the mesh silhouette.",
        Grasshopper2.Parameters.Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Mesh mesh);
      access.GetItem(1, out Plane plane);

      // A mesh can have several separate outlines, hence a twig of polylines. A null result is
      // replaced by an empty array, so the output is an empty twig rather than null.
      Polyline[] silhouettes = mesh.GetOutlines(plane) ?? new Polyline[0];

      access.SetTwig(0, silhouettes);
    }
  }
}
