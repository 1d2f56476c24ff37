/*
 * Where feedback appears, or Nowhere.
 */
namespace Grasshopper.UI
{
    public enum FeedbackLocation
    {
        Nowhere,
        Centre,
        Top,
        Bottom
    }
}
