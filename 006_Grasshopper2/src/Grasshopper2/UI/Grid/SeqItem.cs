/*
 * Holds one sequence entry: a double parameter, its PowerMultiple value and a float fade, all
 * fixed at construction.
 */
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.UI.Grid
{
  /// <summary>
  /// Container of sequence item.
  /// </summary>
  struct SeqItem
  {
    public SeqItem(double parameter, PowerMultiple value, float fade)
    {
      Parameter = parameter;
      Value = value;
      Fade = fade;
    }

    public float Fade { get; }
    public double Parameter { get; }
    public PowerMultiple Value { get; }
  }
}
