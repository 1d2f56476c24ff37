using System;
using Toolbars.InteropWrappers;

namespace Rhino.UI.Controls.Internal
{
  /// <summary>An item being edited in the menu editor: its id, the editor control it belongs to, and the host menu item it stands for.</summary>
  class EditMenuItem
  {
    public Guid ID { get; set; }
    public object Owner { get; set; }
    public MRuiCreateMenu RuiCreateMenu { get; set; }
  }
}
