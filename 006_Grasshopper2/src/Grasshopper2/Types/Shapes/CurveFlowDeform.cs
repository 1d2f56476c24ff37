/*
 * Bends space so that geometry lying along a source curve follows a target curve instead. The
 * public deformation only stores the two curves and a radial scaling factor, and can save and load
 * them; the private morph built by CreateMorph does the geometric work. For each point, the morph
 * finds a matching perpendicular frame on the source and on the target. It then reads the point's
 * coordinates in the source frame and rebuilds them in the target frame. Points beyond either end
 * of the source follow straight extensions of the curve's end tangents.
 */
using System;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Defines a deformation that maps points from one curve to another.
  /// </summary>
  [IoId("00000000-0b38-43e4-bec6-987843d413bd")]
  public sealed class CurveFlowDeform : Deform
  {
    #region constructors
    /// <summary>
    /// Initialises a new instance of this deformation.
    /// </summary>
    /// <param name="source">The source curve.</param>
    /// <param name="target">The target curve.</param>
    /// <param name="factor">The resizing factor.</param>
    public CurveFlowDeform(Curve source,
      Curve target,
      double factor)
    {
      // A decreasing domain is flipped on a duplicate, so the caller's curve is left unchanged.
      // The parameter mapping in MorphPoint relies on T0 being the lower bound of both domains.
      if (source.Domain.IsDecreasing)
      {
        var domain = source.Domain;
        domain.MakeIncreasing();
        source = source.DuplicateCurve();
        source.Domain = domain;
      }

      if (target.Domain.IsDecreasing)
      {
        var domain = target.Domain;
        domain.MakeIncreasing();
        target = target.DuplicateCurve();
        target.Domain = domain;
      }


      Source = source;
      Target = target;
      Factor = factor;
    }

    /// <summary>
    /// Deserialises the instance from a reader.
    /// </summary>
    /// <param name="reader">The reader to deserialise from.</param>
    public CurveFlowDeform(IReader reader)
    {
      Source = reader.CommonObject("Source") as Curve;
      Target = reader.CommonObject("Target") as Curve;
      // Unlike the public constructor, no domain correction is applied here, so the stored curves
      // are used as loaded.
      if (Source is null || Target is null)
        throw new StorableException("Could not deserialise Rhino curve.");

      Factor = reader.Number64("Factor");
    }
    #endregion

    #region serialisation
    /// <summary>
    /// Serialises this object.
    /// </summary>
    /// <param name="writer">The writer to serialise with.</param>
    public override void Store(IWriter writer)
    {
      writer.CommonObject("Source", Source);
      writer.CommonObject("Target", Target);
      writer.Number64("Factor", Factor);
    }
    #endregion

    #region properties

    /// <summary>
    /// Gets the source curve for the deformation.
    /// </summary>
    public Curve Source { get; }

    /// <summary>
    /// Gets the target curve for the deformation.
    /// </summary>
    public Curve Target { get; }

    /// <summary>
    /// Gets the radial scaling factor for the deformation.
    /// </summary>
    public double Factor { get; }
    #endregion

    #region methods
    /// <inheritdoc/>
    public override string ToString()
    {
      return "Curve Flow";
    }

    /// <inheritdoc/>
    public override string ToStringDetails()
    {
      return null;
    }

    /// <inheritdoc/>
    public override bool IsValid(out string reasonWhyNot)
    {
      // Map multiplies the in-plane coordinates by this factor, so a value near zero would flatten
      // every point onto the target curve.
      if (Math.Abs(Factor) < 1e-16)
      {
        reasonWhyNot = "The radial scaling factor should not have a near zero value.";
        return false;
      }

      if (!Source.IsValid)
      {
        reasonWhyNot = "Source curve is invalid.";
        return false;
      }

      if (!Target.IsValid)
      {
        reasonWhyNot = "Target curve is invalid.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    /// <inheritdoc/>
    public override SpaceMorph CreateMorph()
    {
      return new FlowDeform(Source, Target, Factor);
    }
    #endregion

    #region auxiliary classes
    private sealed class FlowDeform : SpaceMorph
    {
      private readonly Curve _source;
      private readonly Curve _target;
      private readonly double _sourceLength;
      private readonly double _targetLength;
      private readonly double _compression;
      private readonly Interval _sourceDomain;
      private readonly Interval _targetDomain;
      private readonly Line _sourceTangent0;
      private readonly Line _sourceTangent1;
      private readonly Line _targetTangent0;
      private readonly Line _targetTangent1;
      private readonly Plane _sourceFrame0;
      private readonly Plane _sourceFrame1;
      private readonly Plane _targetFrame0;
      private readonly Plane _targetFrame1;
      private readonly double _factor;

      public FlowDeform(Curve source,
        Curve target,
        double factor)
      {
        _source = source;
        _target = target;
        _factor = factor;
        _sourceDomain = source.Domain;
        _targetDomain = target.Domain;
        _sourceLength = source.GetLength();
        _targetLength = target.GetLength();
        // Ratio of the two curve lengths. For example, a source of length 10 and a target of
        // length 20 give 2. It stretches distances along the curve direction both beyond the ends
        // and in Map.
        _compression = _targetLength / _sourceLength;

        // End tangents are unit vectors, so these source lines have length 1 and their parameters
        // equal distances. The start line points backwards, away from the curve.
        _sourceTangent0 = new Line(source.PointAtStart, -source.TangentAtStart);
        _sourceTangent1 = new Line(source.PointAtEnd, source.TangentAtEnd);
        // Scaling by the compression means the same line parameter lands further out on the
        // target. With compression 2, a point 3 units past the source end maps to a point 6 units
        // past the target end.
        _targetTangent0 = new Line(target.PointAtStart, -target.TangentAtStart * _compression);
        _targetTangent1 = new Line(target.PointAtEnd, target.TangentAtEnd * _compression);
        // The end frames are computed once and copied per point in MorphPoint, where only their
        // origins are moved.
        source.PerpendicularFrameAt(_sourceDomain.T0, out _sourceFrame0);
        source.PerpendicularFrameAt(_sourceDomain.T1, out _sourceFrame1);
        target.PerpendicularFrameAt(_targetDomain.T0, out _targetFrame0);
        target.PerpendicularFrameAt(_targetDomain.T1, out _targetFrame1);
      }

      public override Point3d MorphPoint(Point3d point)
      {
        // Any parameter at or past either domain bound is taken to mean the point lies beyond that
        // end of the curve.
        _source.ClosestPoint(point, out double sourceT);

        if (sourceT <= _sourceDomain.T0)
        {
          sourceT = _sourceTangent0.ClosestParameter(point);

          var sourcePlane = _sourceFrame0;
          sourcePlane.Origin = _sourceTangent0.PointAt(sourceT);

          var targetPlane = _targetFrame0;
          targetPlane.Origin = _targetTangent0.PointAt(sourceT);

          return Map(point, sourcePlane, targetPlane);
        }
        else if (sourceT >= _sourceDomain.T1)
        {
          sourceT = _sourceTangent1.ClosestParameter(point);

          var sourcePlane = _sourceFrame1;
          sourcePlane.Origin = _sourceTangent1.PointAt(sourceT);

          var targetPlane = _targetFrame1;
          targetPlane.Origin = _targetTangent1.PointAt(sourceT);

          return Map(point, sourcePlane, targetPlane);
        }
        else
        {
          _source.PerpendicularFrameAt(sourceT, out var sourcePlane);
          // The curves are matched by normalised parameter, not by length. For example, t = 2.5 on
          // a source domain of [0,10] gives 0.25, which becomes 1.0 on a target domain of [0,4].
          sourceT = _sourceDomain.NormalizedParameterAt(sourceT);
          sourceT = _targetDomain.ParameterAt(sourceT);
          _target.PerpendicularFrameAt(sourceT, out var targetPlane);
          return Map(point, sourcePlane, targetPlane);
        }
      }

      private Point3d Map(Point3d point,
        Plane frame0,
        Plane frame1)
      {
        // Here u and v are the point's coordinates along the frame's X and Y axes. w is its
        // distance along the frame normal, which is the curve direction. Between the ends, w is
        // near zero because the frame passes through the closest point.
        frame0.ClosestParameter(point, out var u, out var v);
        var w = frame0.DistanceTo(point) * _compression;
        u *= _factor;
        v *= _factor;
        return frame1.PointAt(u, v, w);
      }
    }
    #endregion
  }
}
