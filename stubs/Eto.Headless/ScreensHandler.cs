// Stand-in for a platform's screen list: one primary screen of 1920 x 1080 logical pixels at scale 1,
// its working area 40 pixels shorter (a task bar).
using System.Collections.Generic;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Headless
{
  public class ScreensHandler : Handler
  {
    Screen primary;

    protected override object Call(string name, MethodInfo method, object[] args)
    {
      switch (name)
      {
        case "get_PrimaryScreen":
          return Primary;
        case "get_Screens":
          return new[] { Primary };
      }
      return base.Call(name, method, args);
    }

    Screen Primary
    {
      get
      {
        if (primary != null)
          return primary;
        primary = new Screen();
        var values = ((Handler)primary.Handler).Values;
        values["Bounds"] = new RectangleF(0, 0, 1920, 1080);
        values["WorkingArea"] = new RectangleF(0, 0, 1920, 1040);
        values["Scale"] = 1f;
        values["RealScale"] = 1f;
        values["BitsPerPixel"] = 32;
        values["IsPrimary"] = true;
        return primary;
      }
    }
  }
}
