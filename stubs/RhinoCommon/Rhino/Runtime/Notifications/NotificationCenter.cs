// Stand-in for the host SDK: Rhino.Runtime.Notifications.NotificationCenter, the notifications the host lists.
using System.Collections.Generic;

namespace Rhino.Runtime.Notifications
{
  public static class NotificationCenter
  {
    public static IList<Notification> Notifications { get; } = new List<Notification>();
  }
}
