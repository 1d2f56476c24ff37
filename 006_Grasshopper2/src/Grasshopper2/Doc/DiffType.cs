/*
 * Kinds of document difference, numbered explicitly from 0 to 8.
 */
using System;

namespace Grasshopper2.Doc
{
  public enum DiffType
  {
    Object = 0,
    Shape = 1,
    Data = 2,
    Wire = 3,
    Access = 4,
    Display = 5,
    Enabled = 6,
    Modifiers = 7,
    Expression = 8
  }
}
