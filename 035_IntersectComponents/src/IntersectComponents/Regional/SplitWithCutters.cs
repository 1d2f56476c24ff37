/*
 * Splits one surface into fragments with one or more cutter shapes, all converted to Breps through
 * SurfaceBroker. Process converts the surface, gathers the cutters and their metadata through
 * CollectCutters, then chooses a split call by cutter count and writes the fragments as one twig.
 * Metadata from the surface and from each converted cutter goes into one list, and whatever
 * FindCommonData returns from it is attached to the fragments.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

using Rhino.Geometry;

namespace IntersectComponents.Regional
{
  [Author("ZalriTix")]
  [IoId("00000000-2c88-4dd8-b079-2bd5ec90f573")]

  public sealed class SplitWithCutters : Component,
    IPinCushion
  {
    public SplitWithCutters() : base(new Nomen("Split With Cutters",
      "Split a surface with one or more cutter shapes.",
      "Intersect", "Operators", 20, Rank.Obscure))
    { }

    public SplitWithCutters(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      SurfaceParameter sf = inputs.AddSurface("Surface", "Sf", "Surface to split.");
      sf.Set(new Box(Plane.WorldXY, new Interval(-4, 4), new Interval(-4, 4), new Interval(0, 4)));

      SurfaceParameter cutters = inputs.AddSurface("Cutters", "Ct", "Cutter shapes.", Access.Item, Requirement.MustExist);
      cutters.Set(new Sphere(new Point3d(2, 2, 2), 3));
      // The cutter input can be switched between item and twig access, and CollectCutters reads it
      // according to the access in force when the component solves.
      cutters.AccessVariability = AccessVariability.ItemsAndTwigs;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Fragments", "Fr", "Surface fragments produced by the split.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins =>
      new[]
      {
      AbsoluteTolerancePin.Id,
      };

    protected override void Process(IDataAccess access)
    {
      access.GetIPear(0, out IPear sfP);
      Brep sf = SurfaceBroker.ToBrep(sfP.Item);
      if (sf is null)
      {
        access.AddError("Invalid Surface", "Input could not be converted to a surface representation.");
        return;
      }

      List<MetaData> metas = new List<MetaData> { sfP.Meta };
      Brep[] breps = CollectCutters(access, 1, metas);

      access.GetTolerance(out double tol);

      CancellationToken token = access.Solution.Token;
      if (token.IsCancellationRequested) return;

      Brep[] fragments;
      MetaData meta;
      if (breps.Length == 0)
      {
        fragments = new[] { sf };
      }
      else if (breps.Length == 1)
      {
        Brep[] split = sf.Split(breps[0], tol);
        // With a single cutter, a null result or a result with fewer than two pieces is treated as
        // no split, and the original surface is passed on whole.
        fragments = split is null || split.Length < 2 ? new[] { sf } : split;
      }
      else
      {
        Brep[] parts = sf.Split(breps, tol);
        // With several cutters, a null or empty result likewise falls back to the unsplit surface.
        fragments = parts.IsNullOrEmpty() ? new[] { sf } : parts;
      }

      meta = MetaData.FindCommonData(metas);
      if (meta.IsNullOrEmpty())
        access.SetTwig(0, fragments);
      else
        access.SetTwig(0, fragments, meta.Create(fragments.Length));
    }

    /// <summary>
    /// Reads the cutter input at index as one item or as a twig, depending on its current access.
    /// Each item is converted to a Brep, and its metadata is added to metas only if the item
    /// carries some. Null or unconvertible items are dropped, and an empty array is returned when
    /// nothing converts.
    /// </summary>
    internal static Brep[] CollectCutters(IDataAccess access, int index, List<MetaData> metas)
    {
      if (access.AccessIn(index) == Access.Item)
      {
        access.GetIPear(index, out IPear single);
        if (single is null) return Array.Empty<Brep>();

        Brep b = SurfaceBroker.ToBrep(single.Item);
        if (b is null) return Array.Empty<Brep>();

        if (single.HasMeta())
          metas.Add(single.Meta);

        return new[] { b };
      }

      List<Brep> breps = new List<Brep>();
      access.GetITwig(index, out ITwig twig);
      if (twig is null || twig.ItemCount == 0) return Array.Empty<Brep>();

      foreach (IPear p in twig.NonNullPears)
      {
        Brep b = SurfaceBroker.ToBrep(p.Item);
        if (b is null) continue;

        breps.Add(b);
        if (p.HasMeta())
          metas.Add(p.Meta);
      }
      return breps.ToArray();
    }
  }
}
