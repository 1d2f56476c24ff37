/*
 * Three entry modes: None is the zero default, then Name and Item.
 */
namespace Grasshopper.UI.EntryGrid
{
  public enum EntryMode
  {
    None,
    Name,
    Item,
  }
}
