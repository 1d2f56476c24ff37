// Stand-in for the host SDK: Rhino.UI.Controls.EtoCollapsibleSection3, a section with a caption that an
// EtoCollapsibleSectionHolder2 shows expanded or collapsed; here an Eto Panel holding its content.
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public abstract class EtoCollapsibleSection3 : Panel
  {
    public abstract LocalizeStringPair Caption { get; }
    public abstract int SectionHeight { get; }
  }
}
