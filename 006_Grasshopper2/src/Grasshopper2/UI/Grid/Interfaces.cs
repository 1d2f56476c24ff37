/*
 * Snapping contracts for the grid: an ISnapProvider yields ISnapElement items within a region, and
 * both share the axis flags, range test, distance and projection members, while only elements
 * carry a Radius.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;

namespace Grasshopper2.UI.Grid;

///<summary>Single element that points can snap to.</summary>
public interface ISnapElement {
  double Radius { get; }
  bool AffectsX { get; }
  bool AffectsY { get; }
  bool IsInRange(PointF point);
  float DistanceTo(PointF point);
  bool Project(PointF point, out PointF projected, out double x, out double y);
}

///<summary>Provider of snap elements.</summary>
public interface ISnapProvider {
  IEnumerable<ISnapElement> Elements(RectangleF region);
  bool AffectsX { get; }
  bool AffectsY { get; }
  bool IsInRange(PointF point);
  float DistanceTo(PointF point);
  bool Project(PointF point, out PointF projected, out double x, out double y);
}
