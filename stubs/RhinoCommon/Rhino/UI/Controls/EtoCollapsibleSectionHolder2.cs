// Stand-in for the host SDK: Rhino.UI.Controls.EtoCollapsibleSectionHolder2, a stack of collapsible
// sections; here an Eto Panel laying its sections out one under another (none is collapsed).
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class EtoCollapsibleSectionHolder2 : Panel
  {
    readonly StackLayout m_stack = new StackLayout { HorizontalContentAlignment = HorizontalAlignment.Stretch };

    public EtoCollapsibleSectionHolder2()
    {
      Content = m_stack;
    }

    public void Add(EtoCollapsibleSection3 section)
    {
      m_stack.Items.Add(section);
    }
  }
}
