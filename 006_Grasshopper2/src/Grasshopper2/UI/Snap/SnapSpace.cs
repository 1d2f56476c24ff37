using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Snap
{
  /// <summary>
  /// Defines a collection of numeric and element snaps that can suggest locations
  /// within an X/Y coordinate system.
  /// </summary>
  public sealed class SnapSpace
  {
    private readonly ISnapElement[] _elements;
    private readonly SnapNumeric[] _snapX;
    private readonly SnapNumeric[] _snapY;

    private SnapSpace(
      IEnumerable<SnapNumeric> x,
      IEnumerable<SnapNumeric> y,
      IEnumerable<ISnapElement> elements)
    {
      // Null collections become empty arrays so later code can loop without null checks; copying
      // to arrays also detaches the space from the caller's collections.
      if (x is null)
        _snapX = new SnapNumeric[0];
      else
        _snapX = x.ToArray();

      if (_snapX.Any(snap => snap is null))
        throw new ArgumentException("Snapping delegate collection may not contain null entries.");

      if (y is null)
        _snapY = new SnapNumeric[0];
      else
        _snapY = y.ToArray();

      if (_snapY.Any(snap => snap is null))
        throw new ArgumentException("Snapping delegate collection may not contain null entries.");

      // X and Y delegates are used in pairs by index in Snap, so the lengths must match or the Y
      // lookup would go out of range.
      if (_snapX.Length != _snapY.Length)
        throw new ArgumentException("Snapping delegate collections for X and Y are paired and must have equal length.");

      if (elements is null)
        _elements = new ISnapElement[0];
      else
        _elements = elements.ToArray();

      if (_elements.Any(element => element is null))
        throw new ArgumentException("Snapping elements collection may not contain null entries.");
    }

    /// <summary>
    /// Creates a new <see cref="SnapSpace"/> from the provided elements.
    /// </summary>
    /// <param name="elements">The snapping elements to include in the resulting collection.</param>
    public static SnapSpace Create(params ISnapElement[] elements)
      => new SnapSpace(null, null, elements);
    /// <summary>
    /// Create a new <see cref="SnapSpace"/> from the provided elements.
    /// </summary>
    /// <param name="elements">The snapping elements to include in the resulting collection.</param>
    public static SnapSpace Create(IEnumerable<ISnapElement> elements)
      => new SnapSpace(null, null, elements);

    /// <summary>
    /// Create a <see cref="SnapSpace"/> from the provided 1d numeric snap delegates.
    /// If either delegate is <c>null</c>, then a regular null snap will be used in its place.
    /// If both delegates are <c>null</c>, you should instead use <see cref="Empty"/>.
    /// </summary>
    /// <param name="x">The numeric snapping delegate for the x-coordinate.</param>
    /// <param name="y">The numeric snapping delegate for the y-coordinate.</param>
    /// <exception cref="ArgumentException"></exception>
    public static SnapSpace Create(SnapNumeric x = default, SnapNumeric y = default)
    {
      // The identity snap returns its input, so a missing axis adds zero distance and only the
      // other axis decides.
      double NullSnap(double t) => t;

      if (x is null)
        x = new SnapNumeric(NullSnap);

      if (y is null)
        y = new SnapNumeric(NullSnap);

      return new SnapSpace(
        new SnapNumeric[] { x },
        new SnapNumeric[] { y },
        null);
    }
    /// <summary>
    /// Creates a new <see cref="SnapSpace"/> from the provided 1d numeric snap delegates.
    /// A <c>null</c> collection is treated as empty; if both collections are <c>null</c>,
    /// <see cref="Empty"/> will be used. Both collections must have equal length.
    /// </summary>
    /// <param name="x">The collection of numeric snapping delegates for the x-coordinate.</param>
    /// <param name="y">The collection of numeric snapping delegates for the y-coordinate.</param>
    /// <exception cref="ArgumentException"></exception>
    public static SnapSpace Create(IEnumerable<SnapNumeric> x, IEnumerable<SnapNumeric> y)
    {
      // Returning the shared Empty instance avoids allocating a new space when nothing is
      // supplied.
      if (x is null && y is null)
        return Empty;

      return new SnapSpace(x, y, default);
    }
    /// <summary>
    /// Creates a new <see cref="SnapSpace"/> from the provided numeric snapping delegates
    /// and element snaps. A <c>null</c> collection is treated as empty.
    /// <b>If all provided collections are <c>null</c>, <see cref="Empty"/> will be returned.</b>
    /// </summary>
    /// <param name="x">The collection of numeric snapping delegates for the x-coordinate.</param>
    /// <param name="y">The collection of numeric snapping delegates for the y-coordinate.</param>
    /// <param name="elements">The collection of elements to snap to.</param>
    /// <exception cref="ArgumentException"></exception>
    public static SnapSpace Create(IEnumerable<SnapNumeric> x, IEnumerable<SnapNumeric> y, IEnumerable<ISnapElement> elements)
    {
      if (x is null && y is null && elements is null)
        return Empty;

      return new SnapSpace(x, y, elements);
    }
    /// <summary>
    /// Creates a snap space of orthogonal grid snapping with a specified origin and grid spacing.
    /// </summary>
    /// <param name="originX"></param>
    /// <param name="originY"></param>
    /// <param name="size">X and Y spacing</param>
    public static SnapSpace CreateOrthogonal(double originX, double originY, double size)
      => CreateOrthogonal(originX, originY, size, size);
    /// <summary>
    /// Creates a snap space of orthogonal grid snapping with a specified origin and grid spacing.
    /// </summary>
    /// <param name="originX"></param>
    /// <param name="originY"></param>
    /// <param name="sizeX">X spacing</param>
    /// <param name="sizeY">Y spacing</param>
    /// <returns></returns>
    public static SnapSpace CreateOrthogonal(double originX, double originY, double sizeX, double sizeY)
    {
      // Each axis rounds to the nearest multiple of the spacing from the origin, with halves away
      // from zero; for origin 10, size 4 and t 17 the offset 7/4 = 1.75 rounds to 2, giving 18.
      return new SnapSpace(
        new SnapNumeric[] { (t) => { double d = Math.Round((t - originX) / sizeX, MidpointRounding.AwayFromZero); return originX + (d * sizeX); } },
        new SnapNumeric[] { (t) => { double d = Math.Round((t - originY) / sizeY, MidpointRounding.AwayFromZero); return originY + (d * sizeY); } },
        default);
    }

    /// <summary>
    /// Returns <c>true</c> if this space will always produce null snaps, or <c>false</c>
    /// if it contains an element that could be used in a projection.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        if (_elements.Length != 0)
          return false;

        if (_snapX.Length != 0)
          return false;

        if (_snapY.Length != 0)
          return false;

        return true;
      }
    }

    /// <summary>
    /// The empty <see cref="SnapSpace"/>. It can be used when performance matters.
    /// </summary>
    public static SnapSpace Empty { get; } = new SnapSpace(default, default, default);

    /// <summary>
    /// Creates a new <see cref="SnapSpace"/> with the elements from the supplied snap space added.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public SnapSpace Merge(SnapSpace other)
    {
      if (other is null)
        return this;

      // An empty side adds nothing, so the other instance is returned as is instead of being
      // copied.
      if (other.IsEmpty)
        return this;

      if (IsEmpty)
        return other;

      // The other space's entries are appended after this one's, so this space's elements keep
      // priority in ties.
      var newElements = _elements.Insert(_elements.Length, other._elements);
      var newSnapXs = _snapX.Insert(_snapX.Length, other._snapX);
      var newSnapYs = _snapY.Insert(_snapY.Length, other._snapY);

      return new SnapSpace(newSnapXs, newSnapYs, newElements);
    }

    /// <summary>
    /// Finds the optimal snapping location for the given coordinates.
    /// </summary>
    /// <param name="x">The X coordinate of the user cursor.</param>
    /// <param name="y">The Y coordinate of the user cursor.</param>
    /// <param name="xʹ">The new suggested X-coordinate.</param>
    /// <param name="yʹ">The new suggested Y-coordinate.</param>
    /// <param name="description">The description of this snap, if any.</param>
    public void Snap(double x, double y, out double xʹ, out double yʹ, out string description)
      => Snap(x, y, double.MaxValue, out xʹ, out yʹ, out description);

    /// <summary>
    /// Finds the optimal snapping location for the given coordinates.
    /// </summary>
    /// <param name="x">The X coordinate of the user cursor.</param>
    /// <param name="y">The Y coordinate of the user cursor.</param>
    /// <param name="xʹ">The new suggested X-coordinate.</param>
    /// <param name="yʹ">The new suggested Y-coordinate.</param>
    /// <param name="description">The description of this snap, if any.</param>
    /// <param name="cutoff">Custom snapping cut-off</param>
    public void Snap(double x, double y, double cutoff, out double xʹ, out double yʹ, out string description)
    {
      xʹ = x; yʹ = y;
      description = null;

      // [1] Let's see if we can project to one of the elements.
      // Watch out for discrimination, in case of ties, elements
      // are returned in the order given `_elements`.
      // Elements at the top have better chances.
      cutoff = Maths.DistanceToQuadrance(cutoff);
      var bestQuadrance = double.MaxValue;
      for (int i = 0; i < _elements.Length; i++)
      {
        var element = _elements[i];
        if (element.Project(x, y, true, out var xʹʹ, out var yʹʹ, out var msg))
        {
          var dx = (xʹʹ - x);
          var dy = (yʹʹ - y);
          var q = dx * dx + dy * dy;

          // Candidates beyond the cutoff are skipped even when they lie within the element's own
          // radius.
          if (q > cutoff)
            continue;

          // A strict comparison keeps the earlier element on ties, so array order decides between
          // equal distances.
          if (q >= bestQuadrance)
            continue;

          description = msg;
          bestQuadrance = q;
          xʹ = xʹʹ;
          yʹ = yʹʹ;

          // Good enough. This prevents unnecessarily
          // running the numeric snaps since those are usually
          // not as precise and a larger radius.
          if (q < 1e-12)
            return;
        }
      }

      // Any element hit wins outright; numeric snaps are only tried when no element projected
      // within range.
      if (bestQuadrance < double.MaxValue)
        return;

      // [2] Let's see if we can use NumericSnaps.
      // First, reset all like it's a new snapping level
      bestQuadrance = double.MaxValue;
      xʹ = x;
      yʹ = y;

      for (int i = 0; i < _snapX.Length; i++)
      {
        var snapX = _snapX[i];
        var xʹʹ = snapX(x);
        var dx = (xʹʹ - x) * (xʹʹ - x);

        // Since we're going square with number crunching, we can
        // early-exit when dx ~ xSnapped is larger than dx ~ bestQuadrance.
        if (dx > bestQuadrance)
          continue;

        var snapY = _snapY[i];
        var yʹʹ = snapY(y);
        var dy = (yʹʹ - y) * (yʹʹ - y);

        // Since we've just calculated dy, we can also early exit if
        // dy is larger than the currently best quadrance.
        if (dy > bestQuadrance)
          continue;

        var q = dx + dy;
        if (q < bestQuadrance)
        {
          bestQuadrance = q;
          xʹ = xʹʹ;
          yʹ = yʹʹ;
          // The description holds the snapped coordinates with at least one and at most twelve
          // decimals.
          description = $"{xʹ:0.0###########}, {yʹ:0.0###########}";
        }
      }
    }
  }
}
