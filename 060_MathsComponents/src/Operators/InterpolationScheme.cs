/*
 * Named interpolation schemes, declared without UI attributes or explicit values.
 */
namespace MathsComponents.Operators
{
  public enum InterpolationScheme
  {
    Immediate,
    Nearest,
    Linear,
    Catmull,
    Smooth,
    Smoother,
    Smoothest,
  }
}
