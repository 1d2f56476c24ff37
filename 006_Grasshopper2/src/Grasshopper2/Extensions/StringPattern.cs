/*
 * Declares an internal sealed type with no state and only an empty constructor.
 */
namespace Grasshopper2.Extensions
{
  internal sealed class StringPattern
  {
    public StringPattern()
    {
    }
  }
}
