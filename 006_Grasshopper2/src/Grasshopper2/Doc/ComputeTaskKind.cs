/*
 * Two compute task kinds; Cold is zero and so is the default value.
 */
namespace Grasshopper2.Doc
{
  public enum ComputeTaskKind
  {
    Cold,
    Hot
  }
}
