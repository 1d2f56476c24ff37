using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Rhino.Runtime;
using GrasshopperIO;

namespace CurveComponents.Freeform;

/// <summary>
/// Join a collection of curves into one or more longer curves when possible.
/// </summary>
[IoId("2467916C-73D3-4294-A4EE-4A5707FCC7A0")]
[Author("SamK")]
public sealed class JoinCurves : Component, IPinCushion
{
  /// <inheritdoc/>
  public JoinCurves() : base(new Nomen("Join Curves", "Join a collection of curves into one or more longer curves when possible.", "Curve", "Freeform", 5, Rank.Vital)) { }
  /// <inheritdoc/>
  public JoinCurves(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curves", "Cr", "Curve to join.", Access.Twig);
    inputs.AddEnum<JoinMethod>("Method", "Mt", "Joining method to use.", JoinMethod.Standard, Access.Item);
    inputs.AddBoolean("Retain Direction", "Rd", "Retain the original direction of curves.", ("Retain", "Retain curve segment directions."), ("Ignore", "Allow segment directions to be flipped."), Access.Item).Set(false);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Curves", "Cr", "Joined curves.", Access.Twig);
  }

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get { yield return AbsoluteTolerancePin.Id; }
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetITwig(0, out ITwig curveData);
    access.GetItem(1, out JoinMethod joinMethod);
    access.GetItem(2, out bool retainDirection);

    var crvs = new List<Crv>();

    // Null items are skipped, and items without a curve assistant are skipped with a warning, so
    // the output can hold fewer curves than the input.
    foreach (var pear in curveData.NonNullPears)
    {
      var assistant = TypeAssistantServer.FindCurveAssistant(pear.Item);

      if (assistant == default)
      {
        access.AddWarning("Unknown input.", "An input value is not a known curve type.");
        continue;
      }

      crvs.Add(new Crv(pear, assistant));
    }

    switch (joinMethod)
    {
      case JoinMethod.Standard:
        JoinCurvesStandard(access, crvs, retainDirection);
        break;

      case JoinMethod.FirstMatch:
        JoinCurvesContinuity(access, crvs, retainDirection, 0);
        break;

      case JoinMethod.FirstTangentMatch:
        JoinCurvesContinuity(access, crvs, retainDirection, 1);
        break;

      case JoinMethod.FirstCurvatureMatch:
        JoinCurvesContinuity(access, crvs, retainDirection, 2);
        break;

      default:
        access.AddError("Unknown method.", "Invalid join method.");
        return;
    }
  }

  /// <summary>
  /// Join a sequence of curves into one or more longer curves when possible.
  /// </summary>
  /// <param name="access">Data access.</param>
  /// <param name="curves">Collection of curves.</param>
  /// <param name="retain">If true, the original direction of curves is retained during the join process.</param>
  public static void JoinCurvesStandard(IDataAccess access, List<Crv> curves, bool retain)
  {
    var xs = new List<Curve>();

    foreach (var curve in curves)
    {
      xs.Add(curve.AsRhinoCurve);
    }

    access.GetTolerance(out double tol);
    // The map holds, for each input curve by index, the index of the joined result it ended up in;
    // that is why crvs must stay in input order.
    var rs = Curve.JoinCurves(xs, tol, retain, out var map);
    var pears = new List<Pear<Curve>>(rs.Length);

    for (int i = 0; i < rs.Length; i++)
    {
      var metas = new List<MetaData>();

      // Each result takes only the metadata common to every input that went into it, so a result
      // built from one curve keeps that curve's metadata.
      for (int j = 0; j < map.Length; j++)
      {
        if (map[j] == i)
          metas.Add(curves[j].Meta);
      }

      var meta = MetaData.FindCommonData(metas);

      pears.Add(Pear<Curve>.Create(rs[i], meta));
    }

    access.SetTwig(0, Garden.TwigFromPears(pears));
  }

  /// <summary>
  /// Join a sequence of curves into one or more longer curves when possible.
  /// Longer curves are found using geometric continuity metrics.
  /// No effort is made to find the longest polycurve possible, or to join curves at their ends.
  /// </summary>
  /// <param name="access">Data access.</param>
  /// <param name="curves">Collection of curves.</param>
  /// <param name="retain">If true, the original direction of curves is retained during the join process.</param>
  /// <param name="continuity">Found in the range [-1,2]. If a positive integer, it dictates the level of geometric continuity that is found and verified during the curve join. Less than zero disables continuity testing.</param>
  public static void JoinCurvesContinuity(IDataAccess access, List<Crv> curves, bool retain, int continuity)
  {
    var rs = new List<IPear>();

    foreach (var crv in curves)
    {
      // Only the end data the chosen continuity needs is evaluated; the rest stays Unset and is
      // never read, because FindBestMatch keys its checks off NaN thresholds.
      if (continuity >= 0) crv.ComputeG0();
      if (continuity >= 1) crv.ComputeG1();
      if (continuity >= 2) crv.ComputeG2();
    }

    access.GetTolerance(out double tol);

    // NaN turns a check off, while positive infinity keeps it on with no upper limit, so the best
    // match by angle or curvature still wins.
    double G1 = continuity >= 1 ? double.PositiveInfinity : double.NaN;
    double G2 = continuity >= 2 ? double.PositiveInfinity : double.NaN;

    // This consumes the caller's list: every curve is removed once it is emitted or appended, so
    // the list is empty on return.
    while (curves.Count > 0)
    {
      var curve = curves[0];
      curves.RemoveAt(0);

      if (curve.Closed)
      {
        rs.Add(Garden.IPear(curve.Curve, curve.Meta));
      }
      else
      {
        var curveSets = new List<Crv> { curve };
        // The chain start is kept so the chain can stop as soon as its end returns to it within
        // tolerance, which forms a loop.
        var p = curve.Point0;

        while (curves.Count > 0)
        {
          // Matching only ever extends the chain's end; nothing is prepended to its start.
          var (i, flip) = FindBestMatch(curve, curves, retain, tol, G1, G2);

          if (i < 0) break;

          curve = curves[i];
          // Reverse keeps the metadata and re-evaluates the end data that was computed, so a
          // flipped segment can serve as the next seed.
          if (flip) curve = curve.Reverse();

          curves.RemoveAt(i);

          curveSets.Add(curve);

          if (curve.Point1.DistanceTo(p) <= tol) break;
        }

        if (curveSets.Count == 1)
        {
          rs.Add(Garden.IPear(curveSets[0].Curve, curveSets[0].Meta));
        }
        else
        {
          var pline = new PolyCurve();
          var metas = new List<MetaData>();

          foreach (var crv in curveSets)
          {
            pline.AppendSegment(crv.AsRhinoCurve);
            metas.Add(crv.Meta);
          }

          var meta = MetaData.FindCommonData(metas);
          rs.Add(Garden.IPear(pline, meta));
        }
      }
    }

    access.SetTwig(0, Garden.ITwigFromPears(rs));
  }

  /// <summary>
  /// Returns the index of the best open curve to attach after the seed's end, and whether it must
  /// be reversed, or -1 if none fits.
  /// </summary>
  private static (int, bool) FindBestMatch(Crv seed, List<Crv> curves, bool retainDirection, double G0 = 1e-6, double G1 = double.PositiveInfinity, double G2 = double.PositiveInfinity)
  {
    static double CurvatureMetric(Vector3d α, Vector3d β)
    {
      var delta = β - α;
      // The tiny check keeps two zero curvature vectors (straight ends) from giving 0/0.
      if (delta.IsTiny(1e-32)) return 0;
      // The ratio runs from 0 for equal vectors to 1 for opposite ones; for lengths 1 and 3 in the
      // same direction it gives 2/4 = 0.5.
      return delta.Length / (α.Length + β.Length);
    }

    var bestCurve = -1;
    var bestFlip = false;
    var bestMetric = double.PositiveInfinity;

    bool checkTangency = !double.IsNaN(G1);
    bool checkCurvature = checkTangency && !double.IsNaN(G2);

    bool Improves(Point3d α0, Point3d β0, Vector3d α1, Vector3d β1, Vector3d α2, Vector3d β2)
    {
      if (α0.DistanceTo(β0) > G0)
        return false;

      if (!checkTangency)
        return true;

      // The negated end tangent is passed for a flipped candidate, so both cases compare tangents
      // pointing in the direction of travel.
      var metric = Vector3d.VectorAngle(α1, β1);
      if (metric > G1)
        return false;

      if (!checkCurvature)
      {
        // Improves writes bestMetric, so a candidate only wins if it beats every one tried before
        // it in this call.
        if (metric < bestMetric)
        {
          bestMetric = metric;
          return true;
        }   
        return false;
      }
      
      var cmetric = CurvatureMetric(α2, β2);
      if (cmetric > G2)
        return false;

      if (cmetric < bestMetric)
      {
        bestMetric = cmetric;
        return true;
      }

      return false;
    }

    for (int i = 0; i < curves.Count; i++)
    {
      var crv = curves[i];

      if (crv.Closed) continue;

      if (Improves(seed.Point1, crv.Point0, seed.Tangent1, crv.Tangent0, seed.Curvature1, crv.Curvature0))
      {
        bestCurve = i;
        bestFlip = false;
      }

      // With direction kept free, a curve's end may also meet the seed, which means the curve is
      // reversed before it is appended.
      if (!retainDirection && Improves(seed.Point1, crv.Point1, seed.Tangent1, -crv.Tangent1, seed.Curvature1, crv.Curvature1))
      {
        bestCurve = i;
        bestFlip = true;
      }

      // With only a position check, there is no metric to compare, so the first touching curve is
      // taken.
      if (!checkTangency && bestCurve >= 0)
        return (bestCurve, bestFlip);
    }

    return (bestCurve, bestFlip);
  }

  /// <summary>
  /// Represents a curve to be joined.
  /// </summary>
  public class Crv
  {
    /// <summary>
    /// True if the curve is closed, false otherwise.
    /// </summary>
    public readonly bool Closed;

    /// <summary>
    /// Curve data. The underlying type should be one of the valid geometric types of the context.
    /// </summary>
    public readonly object Curve;

    /// <summary>
    /// Metadata (if any) associated with the curve.
    /// </summary>
    public readonly MetaData Meta;

    /// <summary>
    /// Data assistant.
    /// </summary>
    public readonly ICurveAssistant Assistant;

    /// <summary>
    /// Create a new flat curve.
    /// </summary>
    /// <param name="pear">Data pear.</param>
    /// <param name="assistant">Assistant that corresponds to the pear.</param>
    public Crv(IPear pear, ICurveAssistant assistant)
    {
      Curve = pear?.Item;
      Meta = Pear.TryMeta(pear);
      Assistant = assistant;

      Closed = assistant.IsClosed(Curve);

      Point0 = Point3d.Unset;
      Point1 = Point3d.Unset;

      Tangent0 = Vector3d.Unset;
      Tangent1 = Vector3d.Unset;

      Curvature0 = Vector3d.Unset;
      Curvature1 = Vector3d.Unset;
    }

    /// <summary>
    /// Computes the positions at the curve start and end.
    /// </summary>
    public void ComputeG0()
    {
      var domain = Assistant.GetDomain(Curve);

      Point0 = Assistant.EvaluatePosition(Curve, domain.T0);
      Point1 = Assistant.EvaluatePosition(Curve, domain.T1);
    }

    /// <summary>
    /// Computes the tangents at the curve start and end.
    /// </summary>
    public void ComputeG1()
    {
      var domain = Assistant.GetDomain(Curve);

      Tangent0 = Assistant.EvaluateTangent(Curve, domain.T0, default);
      Tangent1 = Assistant.EvaluateTangent(Curve, domain.T1, default);
    }

    /// <summary>
    /// Computes the curvature vectors at the curve start and end.
    /// </summary>
    public void ComputeG2()
    {
      var domain = Assistant.GetDomain(Curve);

      Curvature0 = Assistant.EvaluateCurvature(Curve, domain.T0, default);
      Curvature1 = Assistant.EvaluateCurvature(Curve, domain.T1, default);
    }

    /// <summary>
    /// Position at curve start.
    /// </summary>
    public Point3d Point0 { get; private set; }

    /// <summary>
    /// Position at curve end.
    /// </summary>
    public Point3d Point1 { get; private set; }

    /// <summary>
    /// Tangent at curve start.
    /// </summary>
    public Vector3d Tangent0 { get; private set; }

    /// <summary>
    /// Tangent at curve end.
    /// </summary>
    public Vector3d Tangent1 { get; private set; }

    /// <summary>
    /// Curvature at curve start.
    /// </summary>
    public Vector3d Curvature0 { get; private set; }

    /// <summary>
    /// Curvature at curve end.
    /// </summary>
    public Vector3d Curvature1 { get; private set; }

    /// <summary>
    /// Get the reverse of the curve.
    /// </summary>
    public Crv Reverse()
    {
      // If the assistant cannot flip the curve, the unflipped curve is used.
      var flipped = new Crv(Garden.IPear(Assistant.FlipDirection(Curve) ?? Curve, Meta), Assistant);
      if (Point0.IsValid) flipped.ComputeG0();
      if (Tangent0.IsValid) flipped.ComputeG1();
      if (Curvature0.IsValid) flipped.ComputeG2();
      return flipped;
    }

    /// <summary>
    /// Internal curve represented as a RhinoCommon curve.
    /// </summary>
    public Curve AsRhinoCurve => Assistant.ConvertToRhinoCurve(Curve);
  }
}
