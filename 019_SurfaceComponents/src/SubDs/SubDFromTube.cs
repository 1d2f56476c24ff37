/*
 * Converts a tube shape into a SubD. It meshes the tube with the requested face counts and passes
 * the mesh to SubD.CreateFromMesh, with an optional crease test. When Adjust is on, the tube's
 * radii are first scaled up by a factor that offsets how far the SubD limit surface shrinks inside
 * its control net. That factor depends only on the number of perimeter faces. It is measured once
 * per count by building a test SubD, and cached in a static dictionary shared by every instance of
 * the component.
 */
using System.Collections.Concurrent;

using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-10f7-41a9-a5ee-42d82d144cba")]
  [Author("ObleDor")]
  public sealed class SubDFromTube : Component
  {
    /// <summary>
    /// The cache is keyed by the perimeter face count. Each value is the reciprocal of the
    /// limit-surface radius measured for a unit polygon with that many sides.
    /// </summary>
    private static readonly ConcurrentDictionary<int, double> _shortfall = [];

    public SubDFromTube() : base(new Nomen("SubD From Tube", "Create a SubD surface from a tube.", "Surface", "SubD", 2, (Rank)10)) { }

    public SubDFromTube(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTube("Tube", "Tb", "Tube for SubD control net.");

      inputs.AddInteger("Around Faces", "Af", "Number of faces around the perimeter of the tube.", new UiInteger(10, 1, 60));
      inputs.AddInteger("Vertical Faces", "Vf", "Number of faces along the vertical tube direction.", new UiInteger(4, 1, 30));
      inputs.AddInteger("Cap Faces", "Cf", "Number of faces on the caps of the tube.", new UiInteger(1, 1, 30));
      
      ((Parameter<bool>)inputs.AddBoolean("Creases", "Cr", "Retain the sharp creases in the tube as creases in the subdivision surface.")).Set([false]);

      ((Parameter<bool>)inputs.AddBoolean("Adjust", "Ad", "Adjust the radii to adjust for the shrinkage of the subdivision limit surface with respect to the control net.")).Set([false]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("SubD Surface", "Sd", "Subdivision surface based on the input tube.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<Tube>(0, out var tube);
      access.GetItem<int>(1, out int width);
      access.GetItem<int>(2, out int height);
      access.GetItem<int>(3, out int caps);
      access.GetItem<bool>(4, out bool creases);
      access.GetItem<bool>(5, out bool adjust);

      // The perimeter needs at least three faces to form a polygon, so the values 1 and 2, which
      // the input slider allows, are raised here. The shortfall measurement also builds its
      // triangle fan from this count.
      access.RectifyDomain(ref width, (3, 100_000), "perimeter faces");
      access.RectifyDomain(ref height, (1, 100_000), "vertical faces");
      access.RectifyDomain(ref caps, (1, 100_000), "capping faces");

      if (adjust)
      {
        // The factor is 1 divided by the measured limit radius. For example, a limit radius of 0.8
        // gives a factor of 1.25, which enlarges the radii so the shrunken limit surface lands
        // nearer the intended size.
        var sf = ShortFall(width);

        // Solidity is read before the radii change. A solid tube then gets an infinite wall, and
        // any tube that is neither solid nor a shell has its wall scaled by the same factor as its
        // radii.
        var is_solid = tube.IsSolid;
        tube = tube.WithRadii(tube.Radius1 * sf, tube.Radius2 * sf);
        if (is_solid) { tube = tube.WithWall(double.PositiveInfinity); }
        else if (!tube.IsShell) { tube = tube.WithWall(tube.Wall * sf); }
      }

      Mesh mesh = tube.ToMesh(width, height, caps);
      // Normals are rebuilt only when their count no longer matches the vertex count.
      if (mesh.Normals.Count != mesh.Vertices.Count) { mesh.RebuildNormals(); }

      SubDCreationOptions options = new()
      {
        InteriorCreaseTest = creases ? SubDCreationOptions.InteriorCreaseOption.AtMeshDoubleEdge : SubDCreationOptions.InteriorCreaseOption.None
      };

      access.SetItem(0, SubD.CreateFromMesh(mesh, options));
    }

    /// <summary>
    /// GetOrAdd may run the measurement more than once if two threads race on a new count, but
    /// every run yields the same value for the same count.
    /// </summary>
    private static double ShortFall(int faces) => _shortfall.GetOrAdd(faces, f => MeasureShortFall(f));

    private static double MeasureShortFall(int faces)
    {
      // After dropping the entry at index faces, exactly faces rim points remain on the unit
      // circle in the XY plane, numbered 0 to faces - 1.
      var points = 0.0.ArrayTo(2 * Math.PI, faces).RemoveAt(faces).Convert(t => new Point3d(Math.Cos(t), Math.Sin(t), 0));

      Mesh mesh = new();
      mesh.Vertices.AddVertices(points);
      // The centre vertex is added last, so its index equals faces and it serves as the shared
      // third corner of every fan triangle.
      mesh.Vertices.Add(0, 0, 0);

      for (int i = 0; i < faces; i++)
      {
        // The modulo wraps the last triangle back to rim point 0, closing the fan.
        int j = (i + 1) % faces;
        mesh.Faces.AddFace(i, j, faces);
      }

      var subd = SubD.CreateFromMesh(mesh);
      // The accurate bounding box measures the limit surface rather than the control net. Since
      // the rim sits at radius 1, Max.X gives the shrunken limit radius along +X.
      var bbox = subd.GetBoundingBox(true);
      // Both the mesh and the SubD are disposed once the box has been read, because only the
      // number is kept.
      mesh.Dispose();
      subd.Dispose();

      var max = bbox.Max.X;
      return 1 / max;
    }
  }
}
