/*
 * Four sizes numbered 1 to 4, so the zero default has no name.
 */
namespace Grasshopper.UI.Sparkles
{
  public enum BlastRadius
  {
    Tiny = 1,
    Small = 2,
    Medium = 3,
    Large = 4,
  }
}
