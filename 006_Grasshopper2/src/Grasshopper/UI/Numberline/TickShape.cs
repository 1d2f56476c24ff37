/*
 * Five tick styles; None is zero and Dots is four.
 */
namespace Grasshopper.UI.Numberline
{
  public enum TickShape
  {
    None,
    Crossing,
    Above,
    Below,
    Dots
  }
}
