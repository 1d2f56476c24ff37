// Stand-in for the host SDK: Rhino.UI.Theme.ThemeZone, the parts of the window a theme colours differently.
namespace Rhino.UI.Theme
{
  public enum ThemeZone
  {
    Content,
  }
}
