/*
 * An empty test window whose content is a single Splitter with no panes.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Testing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Testing;

public sealed class TypesettingTestForm : Form
{
  public TypesettingTestForm()
  {
    var splitter = new Splitter();
    Content = splitter;
  }
}
