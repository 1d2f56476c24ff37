/*
 * Object stack with no objects. Every sample, continued or not, returns the fixed colour given at
 * construction, and all object lookups report none, either -1 or an empty array.
 */
namespace Grasshopper2.Imaging.Raycasting
{
  public sealed class EmptyStack : IObjectStack
  {
    private readonly global::Eto.Drawing.Color _colour;

    public EmptyStack(global::Eto.Drawing.Color colour)
    {
      _colour = colour;
    }

    public global::Eto.Drawing.Color Sample(Ray ray) => _colour;

    public global::Eto.Drawing.Color ContinueAndSample(Ray ray) => _colour;

    public int FirstObjectBelow(double x, double y, int startAt) => -1;

    public int FirstObjectAbove(double x, double y, int startAt) => -1;

    public int[] AllObjectsBelow(double u, double v, int startAt) => new int[0];

    public int[] AllObjectsAbove(double u, double v, int startAt) => new int[0];
  }
}
