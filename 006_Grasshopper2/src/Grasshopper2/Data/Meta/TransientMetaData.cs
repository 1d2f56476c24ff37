/*
 * Combinable metadata flags; All joins the three single bits into the value 7.
 */
using System;

namespace Grasshopper2.Data.Meta
{
  [Flags]
  public enum TransientMetaData
  {
    None = 0,
    RhinoId = 1 << 0,
    UserText = 1 << 1,
    Transient = 1 << 2,
    All = RhinoId | UserText | Transient
  }
}
