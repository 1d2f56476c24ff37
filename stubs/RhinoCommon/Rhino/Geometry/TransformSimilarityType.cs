// Stand-in for the host SDK: Rhino.Geometry.TransformSimilarityType.
namespace Rhino.Geometry
{
  public enum TransformSimilarityType
  {
    OrientationReversing = -1,
    NotSimilarity = 0,
    OrientationPreserving = 1
  }
}
