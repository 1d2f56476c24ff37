/*
 * Contract for snap targets: a Single range, a Snap test that outputs adjusted coordinates, and
 * comparison so elements can be ordered.
 */
namespace Grasshopper2.Extensions
{
  public interface ISnapElement : IComparable<ISnapElement>
  {
    Single Range { get; }
    Boolean Snap(Double x, Double y, out Double snapX, out Double snapY);
  }
}
