// Stand-in for the host SDK: Rhino.UI.ShowMessageIcon, the icon of a message box.
namespace Rhino.UI
{
  public enum ShowMessageIcon
  {
    Error = 0x10,
    Question = 0x20,
    Exclamation = 0x30,
    Warning = 0x30,
    Information = 0x40
  }
}
