/*
 * Four mixing modes, numbered 0 for None through 3 for User.
 */
namespace Grasshopper2.Components;

public enum MixingBehaviour
{
  None,
  Full,
  Default,
  User
}
