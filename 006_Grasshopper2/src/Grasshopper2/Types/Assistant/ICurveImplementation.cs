/*
 * Pairs an untyped curve object with the assistant for its type, so it can be used through ICurve;
 * each geometric query hands the stored object to that assistant.
 */
using System;
using Grasshopper2.Parameters.Standard;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistant
{
  internal sealed class ICurveImplementation : ICurve
  {
    public ICurveImplementation(object curve, ICurveAssistant assistant)
    {
      // Both arguments are required, so later members call Assistant without a null check.
      Curve = curve ?? throw new ArgumentNullException("curve");
      Assistant = assistant ?? throw new ArgumentNullException("assistant");
    }

    #region Properties
    public object Curve { get; }
    public ICurveAssistant Assistant { get; }
    #endregion

    #region Methods
    public Curve ToRhinoCurve()
    {
      // A curve that is already a Rhino Curve is returned as is; otherwise the assistant converts
      // it.
      if (Curve is Curve rhinoCurve)
        return rhinoCurve;
      else if (Assistant != null)
        return Assistant.ConvertToRhinoCurve(Curve);
      else
        return CurveBroker.ToRhinoCurve(Curve);
    }

    public bool Closed => Assistant.IsClosed(Curve);

    public Interval Domain => Assistant.GetDomain(Curve);
    public Interval[] Spans => Assistant.GetSpans(Curve);

    public Point3d PointAt(double parameter) => Assistant.EvaluatePosition(Curve, parameter);
    /// <summary>
    /// Tangents are always evaluated on the default side.
    /// </summary>
    public Vector3d TangentAt(double parameter) => Assistant.EvaluateTangent(Curve, parameter, CurveEvaluationSide.Default);
    #endregion
  }
}
