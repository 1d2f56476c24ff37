/*
 * None is 0, so an unset Accumulation field reads as None.
 */
namespace Grasshopper2.Components.Standard;

public enum Accumulation
{
  None,
  Last,
  List,
  Layered
}
