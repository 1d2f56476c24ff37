// Stand-in for the host SDK: Rhino.UI.Controls.ICollapsibleSection, a section of a collapsible-section holder (render and property panels).
using System;

namespace Rhino.UI.Controls
{
  public interface ICollapsibleSection : IWindow
  {
    int Height { get; }
    bool Hidden { get; }
    LocalizeStringPair CommandOptionName { get; }
    Guid Id { get; }
    Guid PlugInId { get; }
    int RunScript(IRdkViewModel vm);
    bool InitiallyExpanded { get; }
    bool Collapsible { get; }
    System.Drawing.Color BackgroundColor { get; set; }
    Guid ViewModelId { get; }
  }
}
