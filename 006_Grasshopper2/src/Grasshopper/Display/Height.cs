/*
 * Display height as a whole number of units passed through Clip(1, 1000), with presets Compact 1,
 * Lean 2, Medium 4, Thick 6 and Wide 8.
 */
using Grasshopper.Extensions;

namespace Grasshopper.Display
{
  public readonly struct Height
  {
    static public Height Custom(int height)
    {
      return new Height(height);
    }

    private Height(int stack)
    {
      Units = stack.Clip(1, 1000);
    }

    public int Units { get; }

    static public Height Compact { get; } = new Height(1);
    static public Height Lean { get; } = new Height(2);
    static public Height Medium { get; } = new Height(4);
    static public Height Thick { get; } = new Height(6);
    static public Height Wide { get; } = new Height(8);
  }
}
