// Stand-in for the host SDK: the host's tool bar settings, as panels read their button size.
namespace Rhino.UI.Internal.TabPanels
{
  public sealed class ToolbarSettings
  {
    public sealed class ButtonSettings
    {
      internal ButtonSettings() { }

      public int PanelButtonSize { get; set; } = 24;
    }

    ToolbarSettings() { }

    public static ToolbarSettings Instance { get; } = new ToolbarSettings();

    public ButtonSettings Buttons { get; } = new ButtonSettings();
  }
}
