// Stand-in for the host SDK: Rhino.UI.ShowMessageResult, the button a message box was closed with.
namespace Rhino.UI
{
  public enum ShowMessageResult
  {
    None = 0,
    OK = 1,
    Cancel = 2,
    Yes = 6,
    No = 7
  }
}
