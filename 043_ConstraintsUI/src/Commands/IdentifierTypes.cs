/*
 * Bit flags for identifier kinds; All combines all three bits.
 */
namespace ConstraintsUI.Commands
{
  enum IdentifierTypes : uint
  {
    None = 0,
    Point = 1 << 0,
    Line = 1 << 1,
    Arc = 1 << 2,
    All = Point | Line | Arc
  }
}
