/*
 * Intersects a planar region with one or more surfaces and outputs the part they share. The
 * surface input is read as a single item or as a twig, depending on its access at run time. Each
 * surface is converted to a Brep and intersected with the running result, so the output is what
 * lies inside every surface.
 */
namespace IntersectComponents.Regional;

[Author("ObleDor")]
[IoId("00000000-16dc-4fc5-a997-9321e2ce9979")]
public sealed class RegionSurfaceIntersection : Component
{
  public RegionSurfaceIntersection()
    : base(
      new Nomen(
        "Region Surface Intersection",
        "Perform a boolean intersection between a region and a surface.",
        "Intersect",
        "Operators",
        55,
        Rank.Normal))
  {
  }

  public RegionSurfaceIntersection(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // The default sphere is centred at (11,2,2) with radius 6. At z=0 it cuts a circle of radius
    // sqrt(36-4)≈5.66 centred about 11.18 from the origin. That circle partly overlaps the
    // radius-10 disc.
    Region region = Region.CreateFromCurves(
      new ArcCurve(new Circle(Plane.WorldXY, 10)),
      []);

    Sphere surface = new(new Point3d(11, 2, 2), 6);

    inputs.AddRegion("Region", "Rg", "Region to intersect.")
      .Set([region]);
    inputs.AddSurface("Surface", "Sf", "Surface to intersect with.")
      .Set([surface]);

    inputs[1].AccessVariability = AccessVariability.None;
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddRegion("Region", "Rg", "Remaining region after intersection.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Region region);

    List<object?> surfaces = [];
    if (access.AccessIn(1) == Access.Item)
    {
      access.GetItem(1, out object? surface);
      surfaces.Add(surface);
    }
    else
    {
      access.GetITwig(1, out ITwig surfaceTwig);
      surfaces.AddRange(surfaceTwig.NonNullItems);
    }

    // If no surfaces are read, the region is returned as it came in.
    Region result = region;
    foreach (object? surface in surfaces)
    {
      Brep brep = SurfaceBroker.ToBrep(surface);
      result = result.BooleanIntersection(brep);
      // Intersection can only shrink the region, so an empty result ends the loop early.
      if (result.OuterCount == 0)
      {
        break;
      }
    }

    access.SetItem(0, result);
  }
}
