using Eto.Drawing;

namespace Grasshopper2.UI.Animation;

///<summary>Stroke which can be drawn partially.</summary>
public interface IAnimatedStroke {
  /// <summary>
  /// Length lets the path parameters t0 and t1 be turned into a fraction of the full stroke.
  /// </summary>
  float Length { get; }
  PointF Point0 { get; }
  PointF Point1 { get; }
  /// <summary>
  /// t0 and t1 are fractions along the stroke. Only the part between them is added to the path.
  /// </summary>
  void AppendStroke(GraphicsPath path, double t0, double t1);
}
