/*
 * Lets the generic geometry machinery handle `Cage` values: a grid of control points indexed by u,
 * v and w. Sorting, area, volume and bounding box come straight from the cage. Closest points and
 * transformed boxes go through the cage's brep form. Storage writes to and reads from a named
 * child node. `Draw` builds the outline from the twelve corner-to-corner curves, then adds
 * interior isocurves taken from face surfaces that are built once and shared between the three
 * direction passes.
 */
using System;
using System.Collections.Generic;
using GH = Grasshopper2.Data;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using Eto.Drawing;
using Color = Eto.Drawing.Color;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistants
{
  public sealed class CageAssistant : TypeAssistant<Cage>
  {
    public CageAssistant() : base("cage") { }

    public override IIcon Icon { get; } = StandardIcons.Parameters.Cage;

    public override int Sort(Cage a, Cage b)
    {
      // Orders cages by area when both areas are available.
      if (Area(a, out double a0) && Area(b, out double a1))
        return a0.CompareTo(a1);
      return -1;
    }

    public override bool Same(Cage a, Cage b)
    {
      // Null-safe equality: two nulls are the same, while a single null never equals a cage.
      return a?.Equals(b) ?? b is null;
    }

    public override Prose.Text Text(Cage instance)
    {
      return "twisted box";
    }

    public override Cage Copy(Cage instance)
    {
      return instance;
    }

    public override bool Write(GrasshopperIO.IWriter writer, GrasshopperIO.Name location, Cage instance)
    {
      // The cage stores itself into a child writer at `location`; `Read` expects that node and
      // rebuilds the cage from it.
      instance.Store(writer.CreateWriter(location));
      return true;
    }

    public override bool Read(GrasshopperIO.IReader reader, GrasshopperIO.Name location, out Cage instance)
    {
      if (reader.HasNode(location))
      {
        instance = new Cage(reader.FindReader(location));
        return true;
      }
      else
      {
        instance = default;
        return false;
      }
    }

    public override bool Test(Cage instance, out string invalidReason)
    {
      // Scans every control point in u, then v, then w order and reports only the first invalid
      // one. For example, an invalid point at i=1, j=0, k=2 gives "The point at '[1,0,2]' is
      // invalid."
      for (int i = 0; i < instance.UCount; i++)
      {
        for (int j = 0; j < instance.VCount; j++)
        {
          for (int k = 0; k < instance.WCount; k++)
          {
            if (!instance[i, j, k].IsValid)
            {
              invalidReason = $"The point at '[{i},{j},{k}]' is invalid.";
              return false;
            }
          }
        }
      }

      invalidReason = null;
      return true;
    }

    public override string DescribePrimary(Data.Pear<Cage> pear)
    {
      if (pear is null)
        return "Null Cage";

      // The point count is the product of the three counts; for example, 4×3×2 gives "Cage (24
      // points)".
      return $"Cage ({pear.Item.UCount * pear.Item.VCount * pear.Item.WCount} points)";
    }

    public override string DescribeSecondary(Data.Pear<Cage> pear)
    {
      if (pear is null)
        return null;

      // Reports spans rather than point counts. For example, UCount 4, VCount 3, WCount 2 gives
      // "du:3 dv:2 dw:1".
      return $"du:{pear.Item.UCount - 1} dv:{pear.Item.VCount - 1} dw:{pear.Item.WCount - 1}";
    }

    private sealed class DisplayProxy : IValueDisplay
    {
      public DisplayProxy(Data.Pear<Cage> pear)
      {
        Height = DisplayHeight.Lean;

        _box = pear.Item;
        _wireframe = CreateWireframe(_box);
      }

      private static WireframeF CreateWireframe(Cage box)
      {
        return null;
      }

      public DisplayHeight Height { get; }

      void IValueDisplay.Draw(Context context, global::Eto.Drawing.Font font, Color background, ValueDisplayFrame frame)
      {
      }

      private void DrawBoxDisplay(global::Eto.Drawing.Graphics graphics, RectangleF bounds)
      {
        using (var src = new Pen(Colors.Black, 0.2f))
        using (var line = new Pen(Colors.Black, 0.5f))
        using (var pen = new Pen(Colors.Black, 1f))
          _wireframe.DrawIntoFrame(graphics, bounds, pen, line, src);
      }

      private readonly Cage _box;
      private readonly WireframeF _wireframe;
    }

    public override IValueDisplay Show(Data.Pear<Cage> pear)
    {
      // Null values get the base class display.
      if (pear is null)
        return base.Show(pear);

      return new DisplayProxy(pear);
    }

    public override IEnumerable<GeometryBase> ToGeometry(Data.Pear<Cage> pear)
    {
      yield return pear.Item.ToBrep();
    }

    public override void Draw(Data.Pear<Cage> pear, DisplayBag bag)
    {
      var cage = pear.Item;
      // Highest index along each direction. Corner curves run between indices 0 and these maxima.
      var umax = cage.UCount - 1;
      var vmax = cage.VCount - 1;
      var wmax = cage.WCount - 1;

      // Twelve curves trace the cage's outline edges: four along each of u, v and w, one at each
      // combination of the other two indices being 0 or max.
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToUCurve(0, 0), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToUCurve(vmax, 0), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToUCurve(0, wmax), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToUCurve(vmax, wmax), pear.Meta));

      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToVCurve(0, 0), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToVCurve(umax, 0), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToVCurve(0, wmax), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToVCurve(umax, wmax), pear.Meta));

      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToWCurve(0, 0), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToWCurve(umax, 0), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToWCurve(0, vmax), pear.Meta));
      bag.AddCurve(Data.Garden.Pear<Curve>(cage.ToWCurve(umax, vmax), pear.Meta));

      // Six face surfaces are created only when a direction needs them. The `??` keeps a surface
      // built in an earlier pass from being rebuilt. Unused slots stay null.
      var surfaces = new NurbsSurface[6];

      // Interior isocurves are needed only with more than two points in a direction, since two
      // points give just the corner edges already drawn.
      if (cage.UCount > 2)
      {
        surfaces[0] = surfaces[0] ?? cage.ToNurbsSurface(0);
        surfaces[2] = surfaces[2] ?? cage.ToNurbsSurface(2);
        surfaces[4] = surfaces[4] ?? cage.ToNurbsSurface(4);
        surfaces[5] = surfaces[5] ?? cage.ToNurbsSurface(5);

        for (int ui = 1; ui < cage.UCount - 1; ui++)
        {
          // Interior point indices map to fractions of the span. For example, UCount 4 gives ui 1
          // and 2, so frac is 1/3 and 2/3.
          var frac = ui / (cage.UCount - 1d);

          bag.AddCurve(new DisplayCurve(surfaces[0].IsoCurve(1, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[2].IsoCurve(1, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[4].IsoCurve(1, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[5].IsoCurve(1, frac), CurveKind.Isocurve, pear.Meta));
        }
      }

      if (cage.VCount > 2)
      {
        surfaces[0] = surfaces[0] ?? cage.ToNurbsSurface(0);
        surfaces[1] = surfaces[1] ?? cage.ToNurbsSurface(1);
        surfaces[3] = surfaces[3] ?? cage.ToNurbsSurface(3);
        surfaces[5] = surfaces[5] ?? cage.ToNurbsSurface(5);
        for (int vi = 1; vi < cage.VCount - 1; vi++)
        {
          var frac = vi / (cage.VCount - 1d);

          bag.AddCurve(new DisplayCurve(surfaces[0].IsoCurve(0, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[1].IsoCurve(1, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[3].IsoCurve(1, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[5].IsoCurve(0, frac), CurveKind.Isocurve, pear.Meta));
        }
      }

      if (cage.WCount > 2)
      {
        surfaces[1] = surfaces[1] ?? cage.ToNurbsSurface(1);
        surfaces[2] = surfaces[2] ?? cage.ToNurbsSurface(2);
        surfaces[3] = surfaces[3] ?? cage.ToNurbsSurface(3);
        surfaces[4] = surfaces[4] ?? cage.ToNurbsSurface(4);
        for (int wi = 1; wi < cage.WCount - 1; wi++)
        {
          var frac = wi / (cage.WCount - 1d);

          bag.AddCurve(new DisplayCurve(surfaces[1].IsoCurve(0, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[2].IsoCurve(0, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[3].IsoCurve(0, frac), CurveKind.Isocurve, pear.Meta));
          bag.AddCurve(new DisplayCurve(surfaces[4].IsoCurve(0, frac), CurveKind.Isocurve, pear.Meta));
        }
      }

      // The surfaces were only needed to extract isocurves, so they are disposed here. Null slots
      // are skipped.
      foreach (var surface in surfaces)
        surface?.Dispose();
    }

    public override bool Area(Cage instance, out double area)
    {
      // Always succeeds because the cage supplies its area directly; `Volume` behaves the same
      // way.
      area = instance.Area;
      return true;
    }

    public override bool Volume(Cage instance, out double volume)
    {
      volume = instance.Volume;
      return true;
    }

    public override BoundingBox BoundingBox(Cage instance)
    {
      return instance.BoundingBox;
    }

    public override BoundingBox TransformBox(Cage instance, Transform transformation)
    {
      // The transformed box is taken from the brep form, which is tighter than transforming the
      // cage's axis-aligned box. A null brep gives `BoundingBox.Unset`.
      var brep = instance.ToBrep();
      return brep?.GetBoundingBox(transformation) ?? Rhino.Geometry.BoundingBox.Unset;
    }

    public override bool ClosestPoint(Cage instance, Point3d locus, out Point3d site)
    {
      // A null brep yields `Point3d.Unset`, so the method returns false.
      site = instance.ToBrep()?.ClosestPoint(locus) ?? Point3d.Unset;
      return site.IsValid;
    }

    public override bool FurthestPoint(Cage instance, Point3d locus, out Point3d site)
    {
      // Finds the cage point nearest to a locus pushed far away from the bounding box, which
      // stands in for the point furthest from `locus`.
      return ClosestPoint(instance, DistantLocus(instance.BoundingBox, locus), out site);
    }

    public override object Transform(Cage instance, Transform matrix)
    {
      return instance.Transform(matrix);
    }

    public override object Deform(Cage instance, SpaceMorph morph)
    {
      return instance.Deform(morph);
    }
  }
}
