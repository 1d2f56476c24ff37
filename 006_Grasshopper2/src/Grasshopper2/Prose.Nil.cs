/*
 * Declares the null character that Mask.Apply refuses as a stamp.
 */
namespace Grasshopper2
{
  public static partial class Prose
  {
    private const char nil = '\0';
  }
}
