/*
 * Condition flags start at bit 1, so bit 0 is unused and no member is zero. The Items, Leaves and
 * Paths groups each repeat Falter, Equal, Other and Exceed at offsets 10, 15 and 20; for example
 * ItemsEqual = 2048.
 */
using System;

namespace Grasshopper2.SpecialObjects
{
  [Flags]
  public enum Condition
  {
    OneTrue       = 1 <<  1,
    AllTrue       = 1 <<  2,
    MostTrue      = 1 <<  3,
    EmptyTree     = 1 <<  4,
    EmptyTwig     = 1 <<  5,
    AnyNulls      = 1 <<  6,
    AnyInvalids   = 1 <<  7,
    NumberFalters = 1 <<  8,
    NumberExceeds = 1 <<  9,

    ItemsFalter   = 1 << 10,
    ItemsEqual    = 1 << 11,
    ItemsOther    = 1 << 12,
    ItemsExceed   = 1 << 13,

    LeavesFalter  = 1 << 15,
    LeavesEqual   = 1 << 16,
    LeavesOther   = 1 << 17,
    LeavesExceed  = 1 << 18,

    PathsFalter   = 1 << 20,
    PathsEqual    = 1 << 21,
    PathsOther    = 1 << 22,
    PathsExceed   = 1 << 23,
  }
}
