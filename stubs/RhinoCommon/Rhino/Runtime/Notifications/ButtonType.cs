// Stand-in for the host SDK: Rhino.Runtime.Notifications.ButtonType, the button a user clicked on a notification.
namespace Rhino.Runtime.Notifications
{
  public enum ButtonType
  {
    Confirm,
    Cancel
  }
}
