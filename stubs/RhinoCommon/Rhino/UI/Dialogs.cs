// Stand-in for the host SDK: Rhino.UI.Dialogs. There is no screen: a message is written to the console
// and its answer ("OK", "Cancel", "Yes", "No"; a colour as "r,g,b") is read from the host example's
// answers (Rhino.Input.HostInput); no answer closes it as Cancel (OK for an OK-only message).
using System;
using System.Drawing;
using System.Linq;
using Rhino.Input;

namespace Rhino.UI
{
  public static class Dialogs
  {
    /// <summary>Called by a colour picker each time its colour changes.</summary>
    public delegate void OnColorChangedEvent(Rhino.Display.Color4f color);

    /// <summary>The dialogs of the platform layer (part 041 or 020) where one has published them; null otherwise.</summary>
    public static IDialogService Service { get; set; }

    /// <summary>The window message boxes are shown over; none here.</summary>
    public static object RhMessageBoxParent { get; set; }

    public static ShowMessageResult ShowMessage(string message, string title) =>
      ShowMessage(message, title, ShowMessageButton.OK, ShowMessageIcon.Information);

    public static ShowMessageResult ShowMessage(object parent, string message, string title, ShowMessageButton buttons, ShowMessageIcon icon) =>
      ShowMessage(message, title, buttons, icon);

    public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
    {
      RhinoApp.WriteLine($"{title}: {message}");
      ShowMessageResult[] allowed;
      switch (buttons)
      {
        case ShowMessageButton.OKCancel: allowed = new[] { ShowMessageResult.OK, ShowMessageResult.Cancel }; break;
        case ShowMessageButton.YesNoCancel: allowed = new[] { ShowMessageResult.Yes, ShowMessageResult.No, ShowMessageResult.Cancel }; break;
        case ShowMessageButton.YesNo: allowed = new[] { ShowMessageResult.Yes, ShowMessageResult.No }; break;
        default: allowed = new[] { ShowMessageResult.OK }; break;
      }
      var answer = HostInput.Next(string.Join("/", allowed));
      foreach (var result in allowed)
        if (string.Equals(answer?.Trim(), result.ToString(), StringComparison.OrdinalIgnoreCase))
          return result;
      return buttons == ShowMessageButton.OK ? ShowMessageResult.OK : allowed.Contains(ShowMessageResult.Cancel) ? ShowMessageResult.Cancel : ShowMessageResult.No;
    }

    public static bool ShowEditBox(string title, string message, string defaultText, bool multiline, out string text)
    {
      RhinoApp.WriteLine($"{title}: {message}");
      text = HostInput.Next(message);
      if (text == null)
      {
        text = defaultText;
        return false;
      }
      if (multiline)
        text = text.Replace("\\n", "\n");
      return true;
    }

    public static bool ShowNumberBox(string title, string message, ref double number) =>
      ShowNumberBox(title, message, ref number, double.MinValue, double.MaxValue);

    public static bool ShowNumberBox(string title, string message, ref double number, double minimum, double maximum)
    {
      RhinoApp.WriteLine($"{title}: {message}");
      var answer = HostInput.Next(message);
      if (!double.TryParse(answer, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) || value < minimum || value > maximum)
        return false;
      number = value;
      return true;
    }

    public static void ShowTextDialog(string message, string title) => RhinoApp.WriteLine($"{title}: {message}");

    /// <summary>The item named by the answer, or null.</summary>
    public static object ShowListBox(string title, string message, System.Collections.IList items)
    {
      RhinoApp.WriteLine($"{title}: {message}");
      var answer = HostInput.Next(message);
      foreach (var item in items)
        if (string.Equals(item?.ToString(), answer, StringComparison.OrdinalIgnoreCase))
          return item;
      return null;
    }

    /// <summary>Asks as ShowColorDialog(ref Color) does; the alpha is kept.</summary>
    public static bool ShowColorDialog(object parent, ref Rhino.Display.Color4f color, bool allowAlpha)
    {
      var c = color.AsSystemColor();
      if (!ShowColorDialog(ref c))
        return false;
      color = new Rhino.Display.Color4f(c.R / 255f, c.G / 255f, c.B / 255f, color.A);
      return true;
    }

    public static bool ShowColorDialog(ref Color color)
    {
      var parts = (HostInput.Next("Colour (r,g,b)") ?? string.Empty).Split(',');
      if (parts.Length != 3 || !parts.All(p => int.TryParse(p.Trim(), out int c) && c >= 0 && c <= 255))
        return false;
      color = Color.FromArgb(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), int.Parse(parts[2].Trim()));
      return true;
    }
  }
}
