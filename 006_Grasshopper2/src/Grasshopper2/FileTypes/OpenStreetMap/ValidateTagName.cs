/*
 * Callback that decides, by its Boolean result, whether a tag name passes.
 */
namespace Grasshopper2.FileTypes.OpenStreetMap
{
  public delegate Boolean ValidateTagName(String name);
}
