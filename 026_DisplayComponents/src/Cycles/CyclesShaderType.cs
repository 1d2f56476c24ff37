/*
 * Numbers the node kinds of a shader graph with fixed values: None, the value kinds Number and
 * Colour, then arithmetic operators and maths functions.
 */
using Rhino.Geometry;
using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Parameters;
using Drawing = System.Drawing;

namespace DisplayComponents.Cycles
{
  /// <summary>Shader node types</summary>
  public enum CyclesShaderType
  {
    /// <summary>
    /// None = 0 is also what an unset field of this type holds by default.
    /// </summary>
    None = 0,
    Number = 1,
    Colour = 2,
    Addition = 3,
    Subtraction = 4,
    Multiplication = 5,
    Division = 6,
    Pow = 7,
    Abs = 8,
    Log = 9,
    Sqrt = 10,
    Floor = 11,
    Ceiling = 12,
    Round = 13,
    Min = 14,
    Max = 15,
    Sin = 16,
    Cos = 17,
    Tan = 18
  }
  
}
