/*
 * Tests one point against every item in the surface twig, and reports whether any item contains it
 * plus the twig positions of those that do. Boxes and spheres are tested directly, with the
 * tolerance widening or narrowing the bounds according to Strict. Other items are converted to
 * Breps, which must be closed and manifold before IsPointInside is called.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Runtime;

namespace IntersectComponents.Regional
{
  [Author("EvvaLia")]
  [IoId("00000000-9d2a-4533-9248-aaf13ed57f66")]
  public sealed class SurfaceContainment : Component,
    IPinCushion
  {
    public SurfaceContainment() : base(new Nomen("Surface Containment",
      "Determine whether a point is contained inside one or more closed surfaces.",
      "Intersect", "Relation", 3, Rank.Normal))
    { }

    public SurfaceContainment(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var sphere = new Sphere(new Point3d(0, 2, 0), 1);

      SurfaceParameter sf = inputs.AddSurface("Surfaces", "Sf", "Surfaces to include in the search.", Access.Twig);
      sf.Set(sphere);

      Point3Parameter pt = inputs.AddPoint("Point", "Pt", "Point for inclusion test.");
      pt.Set(new Point3d(0, 0, 0));

      BooleanParameter st = inputs.AddBoolean("Strict", "St", "If true, the inclusion is strict.");
      st.Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Inside", "In", "True if the point is on the inside of at least one of the surfaces.", Access.Item);
      outputs.AddInteger("Indices", "Ix", "Indices of all surfaces which contain the point.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins =>
      new[]
      {
      AbsoluteTolerancePin.Id,
      };

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig srfs);
      access.GetItem(1, out Point3d pt);
      access.GetItem(2, out bool strict);
      access.GetTolerance(out double tol);

      bool inside = false;
      // Each entry pairs the twig position i with that item's metadata, so Indices carries the
      // source metadata along.
      var indices = new List<Pear<int>>();

      for (int i = 0; i < srfs.LeafCount; i++)
      {
        if (srfs.NullAt(i)) continue;

        object obj = srfs.ItemAt(i);
        if (obj is Box box)
        {
          if (!box.IsValid) continue;

          double tolerance = strict ? -tol : tol;
          // Non-strict tests grow the box by the tolerance and strict tests shrink it. A box from
          // -1 to 1 with tolerance 0.01 becomes -0.99 to 0.99 when strict, so a point at 0.995
          // counts as outside.
          box.Inflate(tolerance);

          if (box.Contains(pt, strict))
          {
            inside = true;
            indices.Add(Pear<int>.Create(i, srfs.MetaAt(i)));
          }
          continue;
        }

        obj = srfs.ItemAt(i);
        if (obj is Sphere sphere)
        {
          double d = pt.DistanceToSquared(sphere.Center);
          double r = sphere.Radius * sphere.Radius;
          // The tolerance is added to or subtracted from the squared radius, not the radius. For
          // radius 1 and tolerance 0.01, the non-strict limit on the squared distance is 1.01,
          // which is a distance of about 1.005.
          bool contained = strict ? d < r - tol : d < r + tol;
          if (contained)
          {
            inside = true;
            indices.Add(Pear<int>.Create(i, srfs.MetaAt(i)));
          }
          continue;
        }

        Brep b = SurfaceBroker.ToBrep(srfs.ItemAt(i));
        if (b.IsValid)
        {
          // Open or non-manifold Breps only raise a warning and are left out of the result; the
          // solution does not fail.
          if (!b.IsSolid)
            access.AddWarning("Open surfaces are not supported.", "Surfaces must be closed to test for inclusion.");
          else if (!b.IsManifold)
            access.AddWarning("Non-manifold surfaces are not supported.", "Surfaces must be manifold to test for inclusion.");
          else if (b.IsPointInside(pt, tol, strict))
          {
            inside = true;
            indices.Add(Pear<int>.Create(i, srfs.MetaAt(i)));
          }
        }
      }

      access.SetItem(0, inside);
      access.SetTwig(1, Garden.TwigFromPears(indices));
    }
  }
}
