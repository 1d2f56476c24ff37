/*
 * Four selection modes; Promote is the default zero value.
 */
namespace Grasshopper2.Extensions
{
  public enum SelectionMode
  {
    Promote,
    Include,
    Exclude,
    Inverse
  }
}
