/*
 * Trims a surface with solid cutters and sorts the resulting pieces into those outside and those
 * inside the cutters. The cutters are read as an item or a twig, converted to Breps, and the
 * surface is split against all of them at once. Each piece is then classified by testing one
 * interior point against the cutters. The two groups go to separate modular outputs, with Inside
 * added hidden, and each is written only while its output is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Runtime;
using Grasshopper2.Components;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

using Rhino.Geometry;

using GrasshopperIO;

namespace IntersectComponents.Regional
{
  [Author("AldaNix")]
  [IoId("00000000-3C5F-481E-A97B-51E9B6FC131B")]
  public sealed class TrimSolid : ModularComponent,
    IPinCushion
  {
    public TrimSolid() : base(new Nomen("Trim Solid",
      "Cut holes into a shape with a set of solid cutters.",
      "Intersect", "Operators", 1, Rank.Obscure))
    { }

    public TrimSolid(IReader reader) : base(reader) { }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      SurfaceParameter sf = inputs.RegularAdder.AddSurface("Surface", "Sf", "Surface to subtract from.");
      sf.Set(new Box(Plane.WorldXY, new Interval(-4.0, 4.0), new Interval(-4.0, 4.0), new Interval(0.0, 1.0)));

      SurfaceParameter ct = inputs.RegularAdder.AddSurface("Cutters", "Ct", "Set of solids to cut with.", Access.Twig);
      ct.Set(new Sphere(new Point3d(1.0, 1.0, 0.0), 2.0));
      ct.AccessVariability = AccessVariability.ItemsAndTwigs;
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.AddSurface("Outside", "Ot", "Trimmed surface fragments falling outside of the cutters.",
        category: "Side", colour: OpenColor.Lime5);

      outputs.AddHiddenSurface("Inside", "In", "Trimmed surface fragments falling within the cutters.",
        category: "Side", colour: OpenColor.Pink6);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins =>
      new[]
      {
      AbsoluteTolerancePin.Id,
      };

    protected override void Process(IDataAccess access)
    {
      access.GetIPear(0, out IPear sfP);

      // Data Retrieval  ======================
      object[] cObjs = null;
      if (access.AccessIn(1) == Access.Item)
      {
        access.GetItem<object>(1, out object cutterObject);
        cObjs = new[] { cutterObject };
      }
      else
      {
        access.GetITwig(1, out ITwig cutterObjects);
        cObjs = cutterObjects.NonNullItems.ToArray();
      }
      access.GetTolerance(out double tol);

      // Conversion to Brep:
      Brep[] sfBrep = SurfaceBroker.ToBreps(cObjs).ToArray();
      // Null conversion results are removed, so an input made up only of unusable cutters counts
      // as having no cutters.
      sfBrep = sfBrep.RemoveAll(b => b is null);

      if (sfBrep.IsNullOrEmpty())
      {
        // Output the original result:
        access.SetTwig(0, Garden.ITwigFromPears(new[] { sfP }));
        // With no usable cutters, the original surface item and its metadata go to Outside, and
        // Inside gets no data.
        return;
      }

      for (int i = 0; i < sfBrep.Length; i++)
        if (!sfBrep[i].IsSolid)
          access.AddWarning("Open Cutter", $"The '{(i + 1).ToEnglishOrdinal()}' cutter is not a closed solid. Trimming may be unreliable.");

      // Fracturing of the input surface against the cutter:
      Brep sourceBrep = SurfaceBroker.ToBrep(sfP.Item);
      Brep[] fragments = sourceBrep.Split(sfBrep, tol);
      // A surface the cutters do not cross is classified whole.
      if (fragments.IsNullOrEmpty())
        fragments = new[] { sourceBrep };

      var outsideFragments = new List<Brep>();
      var insideFragments = new List<Brep>();
      Point2d _ = default;
      foreach (Brep fragment in fragments)
      {
        // A point inside the first face stands for the whole fragment. It is tested against the
        // cutters in order, and the first cutter that contains it, boundary included, marks the
        // fragment as inside.
        Point3d spt = fragment.Faces[0].PointOnIsoInterior(out _);
        bool isInside = false;
        for (int i = 0; i < sfBrep.Length; i++)
        {
          if (sfBrep[i].IsPointInside(spt, tol, strictlyIn: false))
          {
            isInside = true;
            break;
          }
        }
        if (isInside)
          insideFragments.Add(fragment);
        else
          outsideFragments.Add(fragment);
      }

      MetaData[] meta = null;
      MetaData[] insideMeta = null;
      // When the source surface has metadata, every fragment on both sides gets it; otherwise both
      // outputs are written without metadata.
      if (sfP.HasMeta())
      {
        meta = new MetaData[outsideFragments.Count];
        meta.SetAll(sfP.Meta);
        insideMeta = new MetaData[insideFragments.Count];
        insideMeta.SetAll(sfP.Meta);
      }
      // Classification runs whether or not an output is shown; visibility only decides which twigs
      // are set.
      if (ModularOutputs.IsVisible(0))
        access.SetTwig(0, outsideFragments.ToArray(), meta);
      if (ModularOutputs.IsVisible(1))
        access.SetTwig(1, insideFragments.ToArray(), insideMeta);
    }
  }
}
