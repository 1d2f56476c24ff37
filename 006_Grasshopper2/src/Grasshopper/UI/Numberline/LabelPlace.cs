/*
 * Label placement for a number line: None (zero), Above, Below.
 */
namespace Grasshopper.UI.Numberline
{
  public enum LabelPlace
  {
    None,
    Above,
    Below
  }
}
