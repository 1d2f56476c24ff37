using System.Windows.Forms;
using Toolbars.InteropWrappers;

namespace Rhino.UI.Controls.Internal
{
  /// <summary>The menu editor's control for one menu: the host menu it edits.</summary>
  class SubMenuEditorUserControl : UserControl
  {
    public MRuiCreateMenu RhinoMenus { get; set; }
  }
}
