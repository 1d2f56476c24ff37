/*
 * Provides the Grasshopper2 handling of NPoint values, points with any number of coordinates read
 * through Dimension and an indexer. Ordering is lexicographic by coordinate. Text and drawing map
 * the first three coordinates onto a 3D point, and drawing marks points with more than three
 * dimensions with a "*" symbol. Validation rejects any NaN coordinate, and the primary description
 * depends on that check.
 */
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Coordinates;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System;

namespace Grasshopper2.Types.Assistants
{
  public class PointNTypeAssistant : TypeAssistant<NPoint>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.NPoint;

    public PointNTypeAssistant() : base("point-N")
    {
    }

    public override bool Same(NPoint a, NPoint b)
    {
      return base.Same(a, b); // It's fine to use the default implementation too.
    }

    /// <summary>
    /// Compares coordinates one at a time, and the first difference decides. If one point is a
    /// prefix of the other, the shorter one sorts first. For example, (1,2) against (1,2,0) gives
    /// -1, and (1,3) against (1,2,5) gives 1 at the second coordinate.
    /// </summary>
    public override int Sort(NPoint a, NPoint b)
    {
      for (int i = 0; i < a.Dimension; ++i)
      {
        if (i >= b.Dimension)
          return 1;

        int sort = a[i].CompareTo(b[i]);
        if (sort != 0)
          return sort;
      }

      if (b.Dimension > a.Dimension)
        return -1;

      return 0;
    }

    public override Text Text(NPoint instance)
    {
      // Coordinates beyond the dimension stay 0, so a 2D value (4,5) appears as the point (4,5,0)
      // followed by c:[4,5].
      var point = Point3d.Origin;
      if (instance.Dimension > 0)
        point.X = instance[0];

      if (instance.Dimension > 1)
        point.Y = instance[1];

      if (instance.Dimension > 2)
        point.Z = instance[2];

      var texts = new List<object> { "point:", point, " c:[" };
      for (int i = 0; i < instance.Dimension; ++i)
      {
        if (i > 0)
          texts.Add(",");
        texts.Add(instance[i]);
      }

      texts.Add("]");

      return Prose.Text.Create(texts.ToArray());
    }

    public override NPoint Copy(NPoint instance)
    {
      return instance;
    }

    /// <summary>
    /// Points with 1 to 3 coordinates are drawn at those coordinates, padded with zeros.
    /// Zero-dimensional points draw nothing. Higher dimensions use the first three coordinates and
    /// are tagged with a "*" symbol.
    /// </summary>
    public override void Draw(Pear<NPoint> pear, DisplayBag bag)
    {
      if (pear is null)
        return;

      NPoint npoint = pear.Item;
      switch (npoint.Dimension)
      {
        case 1:
          bag.AddPoints(new[] { Pear<Point3d>.Create(new Point3d(npoint[0], 0, 0), pear.Meta) });
          break;

        case 2:
          bag.AddPoints(new[] { Pear<Point3d>.Create(new Point3d(npoint[0], npoint[1], 0), pear.Meta) });
          break;

        case 3:
          bag.AddPoints(new[] { Pear<Point3d>.Create(new Point3d(npoint[0], npoint[1], npoint[2]), pear.Meta) });
          break;

        case 0:
          break;

        default:
          // Null metadata is replaced with an empty set before the symbol is added.
          var meta = pear.Meta ?? MetaData.Empty;
          meta = meta.Add(StandardNames.Display.Symbol, "*");
          bag.AddPoints(new[] { Pear<Point3d>.Create(new Point3d(npoint[0], npoint[1], npoint[2]), meta) });
          break;
      }
    }

    /// <summary>
    /// Reports the first NaN coordinate found. An empty point passes.
    /// </summary>
    public override bool Test(NPoint instance, out string invalidReason)
    {
      for (int d = 0; d < instance.Dimension; ++d)
      {
        if (DoubleTypeAssistant.IsNaN(instance[d]))
        {
          invalidReason = "N-dimensional point contains an invalid coordinate: " + instance[d];
          return false;
        }
      }

      invalidReason = null;
      return true;
    }

    public override string DescribePrimary(Pear<NPoint> pear)
    {
      if (!Test(pear.Item))
        return "invalid n-point";

      // The output has the form R, the dimension in superscript, then the coordinates in
      // parentheses, for example R³(1, 2, 3).
      string superscriptDimension = pear.Item.Dimension.ToString().ToSuperscript();
      var sb = new System.Text.StringBuilder();
      for (int i = 0; i < pear.Item.Dimension; i++)
      {
        // Once the text passes 60 characters, each remaining coordinate adds ", …" instead of its
        // value.
        if (i == 0)
          sb.Append(NumberFormat.Honest.Format(pear.Item[i]));
        else if (sb.Length > 60)
          sb.Append(", " + "…");
        else
          sb.Append(", " + NumberFormat.Honest.Format(pear.Item[i]));
      }

      return string.Format("R{0}({1})", superscriptDimension, sb);
    }
  }
}
