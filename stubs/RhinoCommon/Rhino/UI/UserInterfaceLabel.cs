// Stand-in for the host SDK: Rhino.UI.UserInterfaceLabel, text shown by a viewport control grid.
namespace Rhino.UI
{
  public class UserInterfaceLabel : UserInterfaceControl
  {
    public UserInterfaceLabel(string text)
    {
      Text = text;
    }

    public string Text { get; set; }
    public float TextHeight { get; set; } = 12f;
  }
}
