// Stand-in for the host SDK: Rhino.UI.Controls.CollapsibleSectionContainerHandler, the platform handler of
// EtoCollapsibleSectionHolder.SectionContainer: an Eto panel (Eto's themed container) that shows the
// section's content; the section's header control is kept.
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class CollapsibleSectionContainerHandler : ThemedContainerHandler<Panel, EtoCollapsibleSectionHolder.SectionContainer, Panel.ICallback>, EtoCollapsibleSectionHolder.SectionContainer.IHandler
  {
    public CollapsibleSectionContainerHandler()
    {
      Control = new Panel();
    }

    public Control Header { get; set; }
    public Control Content { get => Control.Content; set => Control.Content = value; }
    public Padding Padding { get => Control.Padding; set => Control.Padding = value; }
    public Size MinimumSize { get => Control.MinimumSize; set => Control.MinimumSize = value; }
  }
}
