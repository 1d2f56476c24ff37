/*
 * Three point kinds; None is zero and so the default.
 */
namespace Grasshopper2.Parameters
{
  public enum PointKind
  {
    None,
    Hinting,
    Active,
  }
}
