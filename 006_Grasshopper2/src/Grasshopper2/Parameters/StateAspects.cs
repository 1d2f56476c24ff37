/*
 * Flags name the parts of a parameter's state. They use bits 0 to 7, so All = 0xFF covers exactly
 * the eight named aspects.
 */
using System;

namespace Grasshopper2.Parameters
{
  [Flags]
  public enum StateAspects
  {
    None        = 0,
    Name        = 1 << 0,
    Data        = 1 << 1,
    Access      = 1 << 2,
    Display     = 1 << 3,
    Requirement = 1 << 4,
    Variability = 1 << 5,
    Modifiers   = 1 << 6,
    Expression  = 1 << 7,

    /// <summary>
    /// Revertable = 2 + 8 + 64 + 128 = 202. It leaves out Name, Access, Requirement and
    /// Variability.
    /// </summary>
    Revertable  = Data | Display | Modifiers | Expression,
    All         = 0xFF,
  }
}
