/*
 * Produces a latitude and longitude mesh of a sphere with Rhino's Mesh.CreateFromSphere, taking
 * separate facet counts around the sphere and between its poles.
 */
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MeshComponents.Polytopes
{
  [IoId("54A8FEA2-3133-448D-96E3-38FCE10A534B")]
  [Author("ObleDor")]
  public sealed class MeshSphere : Component
  {
    public MeshSphere() : base(new Nomen("Mesh From Sphere", "Create a spherical mesh with a specific number of facets in the longitude and latitude directions.",
      "Mesh", "Polytope", 2, (Rank)21)) { }
    public MeshSphere(IReader reader) : base(reader) { }
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSphere("Sphere", "Sp", "Spherical envelope for mesh.", Access.Item, Requirement.MustExist)
        .Set(new Sphere[] { new Sphere(Plane.WorldXY, 1.0) });
      inputs.AddInteger("Longitude Facets", "Lo", "Number of facets around the sphere.", new UiInteger(30, 3, 120));
      inputs.AddInteger("Latitude Facets", "La", "Number of facets between the sphere poles.", new UiInteger(15, 2, 60));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Spherical mesh.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Sphere sphere);
      access.GetItem(1, out int londiv);
      access.GetItem(2, out int latdiv);
      // The lower bounds of 3 around and 2 between the poles match the slider minimums, and both
      // counts pass through RectifyDomain with those bounds before meshing.
      access.RectifyDomain(ref londiv, (3, int.MaxValue), "longitude facets");
      access.RectifyDomain(ref latdiv, (2, int.MaxValue), "latitude facets");

      // The longitude count goes in as the first count and the latitude count as the second. The
      // defaults of 30 and 15 give 30 divisions around the sphere and 15 from pole to pole.
      access.SetItem(0, Mesh.CreateFromSphere(sphere, londiv, latdiv));
    }
  }
}
