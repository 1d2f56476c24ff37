// Stand-in for the host SDK: Rhino.UI.ShowMessageButton, the buttons of a message box.
namespace Rhino.UI
{
  public enum ShowMessageButton
  {
    OK = 0,
    OKCancel = 1,
    YesNoCancel = 3,
    YesNo = 4
  }
}
