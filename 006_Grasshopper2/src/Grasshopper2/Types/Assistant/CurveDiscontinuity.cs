using Rhino.Geometry;

namespace Grasshopper2.Types.Assistant
{
  /// <summary>
  /// A CurveDiscontinuity is an Assistant structure that represents a C1, C2, G1 or G2
  /// discontinuity on a <see cref="Curve"/>. Specifically, the <see cref="Kind"/> reports the
  /// continuity provided at the curve <see cref="Parameter"/>.
  /// </summary>
  public struct CurveDiscontinuity
  {
    /// <summary>
    /// Initialises a new <see cref="CurveDiscontinuity"/> instance
    /// </summary>
    /// <param name="parameter">Parameter along the curve where the discontinuity occurs</param>
    /// <param name="kind">Type of discontinuity</param>
    public CurveDiscontinuity(double parameter, Continuity kind)
    {
      // Both values are set once here; the struct has no setters, so an instance never changes
      // after construction.
      Parameter = parameter;
      Kind = kind;
    }

    /// <summary>
    /// Gets a number indicating the parameter location along the curve where the
    /// discontinuity occurs.
    /// </summary>
    public double Parameter
    {
      // Parameter is stored as given and is not checked against the curve's domain.
      get;
    }

    /// <summary>
    /// Gets a <see cref="Continuity"/> value indicating the type and degree of discontinuity
    /// at the specified parameter.
    /// </summary>
    public Continuity Kind
    {
      // A default instance has Parameter zero and the zero value of Continuity, whatever that
      // member is.
      get;
    }
  }
}
