namespace Grasshopper.Types.Assistants;

using System;
using System.Collections.Generic;
using System.Text;
using Assistant;
using Coordinates;
using Data;
using Data.Meta;
using Numeric;
using Preview;

/// <summary>
/// Describes, compares, draws and checks points with any number of coordinates.
/// </summary>
public class PointNTypeAssistant : TypeAssistant<NPoint> {

  public PointNTypeAssistant() : base("N-Point") { }

  public override bool Same(NPoint a, NPoint b) => base.Same(a, b);

  /// <summary>
  /// Orders coordinate by coordinate, and the first coordinate that differs decides. When one point
  /// runs out of coordinates first, the one with fewer dimensions sorts first, so (1, 2) comes
  /// before (1, 2, 0).
  /// </summary>
  public override int Sort(NPoint a, NPoint b) {
    for (var i = 0; i < a.Dimension; ++i) {
      if (i >= b.Dimension) {
        // Shorter vectors come before longer ones.
        return 1;
      }

      var signal = a[i].CompareTo(b[i]);
      if (signal != 0) {
        return signal;
      }
    }

    if (b.Dimension > a.Dimension) {
      // Shorter vectors come before longer ones.
      return -1;
    }

    return 0;
  }

  /// <summary>
  /// The first three coordinates are shown as a 3D point, with missing ones left at zero from the
  /// origin. The full coordinate list follows, so nothing is hidden for higher dimensions.
  /// </summary>
  public override Prose.Text Text(NPoint instance) {
    var xyz = Rhino.Geometry.Point3d.Origin;
    if (instance.Dimension > 0) {
      xyz.X = instance[0];
    }

    if (instance.Dimension > 1) {
      xyz.Y = instance[1];
    }

    if (instance.Dimension > 2) {
      xyz.Z = instance[2];
    }


    var items = new List<object> { "point:", xyz, " c:[" };
    for (var i = 0; i < instance.Dimension; ++i) {
      if (i > 0) {
        items.Add(",");
      }

      items.Add(instance[i]);
    }

    items.Add("]");

    return Prose.Text.Create(items.ToArray());
  }

  public override NPoint Copy(NPoint instance) => instance;

  public override void Draw(Pear<NPoint> pear, PreviewBag bag) {
    var point = pear.Item;
    switch (point.Dimension) {
      case 1:
        bag.AddPoints(new[] { new Pear<Rhino.Geometry.Point3d>(new Rhino.Geometry.Point3d(point[0], 0, 0), pear.Meta) });
        return;

      case 2:
        bag.AddPoints(new[] { new Pear<Rhino.Geometry.Point3d>(new Rhino.Geometry.Point3d(point[0], point[1], 0), pear.Meta) });
        return;

      case 3:
        bag.AddPoints(new[] { new Pear<Rhino.Geometry.Point3d>(new Rhino.Geometry.Point3d(point[0], point[1], point[2]), pear.Meta) });
        return;

      case 0:
        return;

      // Points with more than three dimensions are drawn from their first three coordinates only.
      // The "*" symbol marks them apart from true 3D points.
      default:

        // Draw as 3D points. We need to append a symbol to show it's a N-dimensional highlight, so we need to set that up first.
        var meta = pear.Meta ?? MetaData.Empty;
        meta = meta.Add(StandardNames.Display.Symbol, "*");
        bag.AddPoints(new[] { new Pear<Rhino.Geometry.Point3d>(new Rhino.Geometry.Point3d(point[0], point[1], point[2]), meta) });
        break;
    }
  }

  /// <summary>
  /// Only NaN coordinates make a point invalid, and the reason names the first one found. A
  /// zero-dimensional point passes.
  /// </summary>
  public override bool Test(NPoint instance, out string? invalidReason) {
    for (var n = 0; n < instance.Dimension; ++n) {
      if (DoubleTypeAssistant.IsNaN(instance[n])) {
        invalidReason = "N-dimensional point contains an invalid coordinate: " + instance[n];
        return false;
      }
    }

    invalidReason = null;
    return true;
  }

  public override string DescribePrimary(Pear<NPoint> pear) {

    if (!this.Test(pear.Item)) {
      return "invalid n-point";
    }

    // Begin by reducing the Rn into a single digit string. Then, we're going to format the coordinates of the point with
    // the Honest number format, even if that means the number is multiple lines long.
    var n = Prose.ToSuperscript(pear.Item.Dimension.ToString());

    var coordinates = new StringBuilder();
    for (var i = 0; i < pear.Item.Dimension; ++i) {
      if (i == 0) {
        coordinates.Append(NumberFormat.Honest.Format(pear.Item[i]));
        continue;
      }

      // The length check runs before each later coordinate is added. The first coordinate is
      // always written, and the text can pass 60 characters by one coordinate before being cut
      // short.
      if (coordinates.Length > 60) {
        coordinates.Append(", …");
        break;
      }

      coordinates.Append(", " + NumberFormat.Honest.Format(pear.Item[i]));
    }

    // For example, a 3-dimensional point gives "R³(1, 2, 3)".
    return $"R{n}({coordinates})";
  }
}
