/*
 * Samples colours along rays and finds the first object index below or above an x, y point,
 * starting from a given index.
 */
namespace Grasshopper2.Imaging.Raycasting
{
  public interface IObjectStack
  {
    global::Eto.Drawing.Color Sample(Ray ray);
    global::Eto.Drawing.Color ContinueAndSample(Ray ray);
    Int32 FirstObjectBelow(Double x, Double y, Int32 startAt);
    Int32 FirstObjectAbove(Double x, Double y, Int32 startAt);
  }
}
