/*
 * Values for IFlexControl.ResizeBehaviour; each names what is retained.
 */
namespace Grasshopper.UI.Flex
{
  public enum ContentResizeBehaviour
  {
    RetainOrigin,
    RetainCentre,
    RetainVisible,
  }
}
