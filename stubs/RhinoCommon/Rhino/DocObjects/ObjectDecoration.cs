// Stand-in for the host SDK: Rhino.DocObjects.ObjectDecoration, arrowheads drawn on curves.
using System;

namespace Rhino.DocObjects
{
  [Flags]
  public enum ObjectDecoration
  {
    None = 0,
    EndArrowhead = 0x10
  }
}
