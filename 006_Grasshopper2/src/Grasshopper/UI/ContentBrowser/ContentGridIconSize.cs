/*
 * Icon sizes whose numeric values are 24, 32 and 48.
 */
using Eto.Drawing;

namespace Grasshopper.UI.ContentBrowser
{
  public enum ContentGridIconSize
  {
    Small = 24,
    Medium = 32,
    Large = 48,
  }
}
