/*
 * Three degrees of overlap: none, partial or total.
 */
namespace Grasshopper2.Imaging.Raycasting
{
  public enum Overlap
  {
    None,
    Partial,
    Total
  }
}
