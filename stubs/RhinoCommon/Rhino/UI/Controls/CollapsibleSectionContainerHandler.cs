// Stand-in for the host SDK: Rhino.UI.Controls.CollapsibleSectionContainerHandler, the platform handler of
// EtoCollapsibleSectionHolder.SectionContainer: the section's header control and its background.
namespace Rhino.UI.Controls
{
  public class CollapsibleSectionContainerHandler
  {
    public Eto.Drawing.Color BackgroundColor { get; set; }
    public Eto.Forms.Control Header { get; set; }
  }
}
