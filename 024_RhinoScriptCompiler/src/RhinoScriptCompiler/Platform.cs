/*
 * Defines bit flags for target platforms; Any is Windows plus Mac, 0x1|0x2.
 */
using System;

namespace RhinoScriptCompiler
{
  [Flags]
  public enum Platform : int
  {
    None = 0x0,
    Windows = 0x1,
    Mac = 0x2,
    Any = 0x3
  }
}
