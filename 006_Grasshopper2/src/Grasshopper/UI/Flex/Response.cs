/*
 * What a responder returns: Ignored is zero, then Release, Handled, Capture.
 */
namespace Grasshopper.UI.Flex
{
  public enum Response
  {
    Ignored,
    Release,
    Handled, 
    Capture,
  }
}
