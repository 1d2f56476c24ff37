// Stand-in for the host SDK: Rhino.UI.Analytics, the host's usage statistics. Nothing is collected
// here, so there is no analytics user: the id is empty.
using System;

namespace Rhino.UI
{
  public static class Analytics
  {
    public static Guid UserId => Guid.Empty;
  }
}
