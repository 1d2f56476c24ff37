/*
 * Collects what is known about a failure: context, origin, location, message, explanation,
 * suggestions, user actions and an id. It presents them as a stack of error controls inside an
 * ErrorFrame. Passing an exception to the constructor fills origin, message and location from it,
 * and all text properties can still be set afterwards. Show builds the controls from the values as
 * they are when it is called, and each call creates a new frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Design;
using System.Linq;

using Grasshopper;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;

namespace Grasshopper.UI.ErrorFeedback
{
  public sealed class Error
  {
    /// <summary>
    /// Prefers the method that threw, written as Namespace.Type.Method(). Without one it recurses
    /// into the inner exception, then falls back to the first stack-trace line. Any failure while
    /// harvesting yields null, which Show displays as unknown.
    /// </summary>
    private static string HarvestOriginFromException(Exception exception)
    {
      try
      {
        var site = exception.TargetSite;
        if (site != null)
          return site.DeclaringType.Namespace + "." + site.DeclaringType.Name + "." + site.Name + "()";

        var inner = exception.InnerException;
        if (inner != null)
          return HarvestOriginFromException(inner);

        return exception.StackTrace.SplitLines()[0];
      }
      catch (Exception ex) { }
      return null;
    }

    private static string HarvestLocationFromException(Exception exception)
    {
      try
      {
        // The stack trace is built with file info, and only the top frame is used. When that frame
        // has no file name, null is returned.
        var trace = new StackTrace(exception, true);
        var frame = trace.GetFrame(0);
        var file = frame.GetFileName();

        if (string.IsNullOrWhiteSpace(file))
          return null;

        return string.Format("{0} line:{1}", file, frame.GetFileLineNumber());
      }
      catch (Exception ex) { }
      return null;
    }


    #region properties

    public string Context { get; }
    public Exception Exception { get; }

    public string Origin { get; set; }
    /// <summary>
    /// Joins the parts with dots, e.g. ("A", "B", "C()") gives A.B.C().
    /// </summary>
    public void SetOrigin(params string[] elements)
    {
      Origin = string.Join(".", elements);
    }


    public string Location { get; set; }
    /// <summary>
    /// Uses the same "file line:n" format as the harvested location, e.g. ("a.cs", 12) gives "a.cs
    /// line:12".
    /// </summary>
    public void SetLocation(string file, int line)
    {
      Location = string.Format("{0} line:{1}", file, line);
    }


    public string Message { get; set; }

    public string Explanation { get; set; }
    public string Suggestions { get; set; }

    public List<ErrorAction> Actions { get; }

    /// <summary>
    /// Guid.Empty means no id; Show adds an Id row only for a non-empty value.
    /// </summary>
    public Guid ErrorId
    {
      get; set;
    }

    #endregion


    #region construction

    public Error(string context, Exception exception = null)
    {
      // The context becomes the frame's title. Blank contexts, and contexts longer than 50
      // characters, are rejected.
      if (string.IsNullOrWhiteSpace(context))
        throw new ArgumentNullException(nameof(context));

      if (context.Length > 50)
        throw new ArgumentException("Context string may not exceed 100 characters.");
      
      Context = context;
      Exception = exception;
      Actions = new List<ErrorAction>();

      if (exception != null)
      {
        Origin = HarvestOriginFromException(exception);
        Message = exception.Message;
        Location = HarvestLocationFromException(exception);
      }
    }
    #endregion

    public void Show()
    {
      // Shows a non-modal frame near the mouse. ShowModal without a location opens near the point
      // 300,300 instead.
      Show(Mouse.Position);
    }
    public void Show(PointF location)
    {
      Show(location, false);
    }
    public void ShowModal()
    {
      ShowModal(new PointF(300, 300));
    }
    public void ShowModal(PointF location)
    {
      Show(location, true);
    }
    private void Show(PointF location, bool modal)
    {
      // The last argument of each label is its initial folded state: true exactly when the
      // property holds non-blank text. Missing values are shown as unknown or none.
      var controls = new List<ErrorControl>
      {
        new ErrorLabel(OpenColor.Red9, OpenColor.Gray0, "Origin", Origin ?? "unknown", !string.IsNullOrWhiteSpace(Origin)),
        new ErrorLabel(OpenColor.Red8, OpenColor.Gray0, "Location", Location ?? "unknown", !string.IsNullOrWhiteSpace(Location)),
        new ErrorLabel(OpenColor.Red7, OpenColor.Gray0, "Message", Message ?? "unknown", !string.IsNullOrWhiteSpace(Message)),
        new ErrorLabel(OpenColor.Yellow9, OpenColor.Gray0, "Explanation", Explanation ?? "none", !string.IsNullOrWhiteSpace(Explanation)),
        new ErrorLabel(OpenColor.Yellow8, OpenColor.Gray0, "Suggestions", Suggestions ?? "none", !string.IsNullOrWhiteSpace(Suggestions))
      };

      if (Actions.Count > 0)
      {
        controls.Add(new ErrorSeparator());

        for (int i = 0; i < Actions.Count; i++)
        {
          var action = Actions[i];

          // Shades step down per action. Action 1 gets apex 4 and back 9, action 2 gets 3 and 8,
          // and from action 4 on Clip holds the back at 6; the apex reaches 0 at action 5.
          // apexColour becomes the row background and buttonBackColour the button face.
          int apexShade = (4 - i).Clip(0, 9);
          int buttonBackShade = (9 - i).Clip(6, 9);

          var apexColour = OpenColor.Create(OpenColor.Family.Teal, apexShade);
          var buttonBackColour = OpenColor.Create(OpenColor.Family.Teal, buttonBackShade);

          controls.Add(new ErrorButton(apexColour, OpenColor.Gray7, buttonBackColour, string.Format("Action #{0}", i + 1), action.Name, action.Info, action.Action));
        }
      }
      
      if (ErrorId != Guid.Empty)
      {
        controls.Add(new ErrorLabel(OpenColor.Cyan8, OpenColor.Gray0, "Id", ErrorId.ToString(), true));
      }
      
      var frame = new ErrorFrame(Context, controls.ToArray());
      
      if (modal)
      {
        frame.ShowModal(location);
      }
      else
      {
        frame.Show(location);
      }
    }
  }
}
