using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
namespace Grasshopper2.DocumentationEditor
{
  /// <summary>
  /// A window showing a reference for writing documentation in CommonMark.
  /// </summary>
  internal class CheatSheet : Form
  {
    static CheatSheet? _instance;
    CheatSheet()
    {
      Title = "Documentation CommonMark Cheat Sheet";
      Width = 500;
      Height = 700;
      Topmost = true;
      Resizable = true;
      Minimizable = false;
      Maximizable = false;
      ShowInTaskbar = false;
      WebView view = new();
      view.LoadHtml(CheatSheetContent());
      Content = view;
    }

    /// <summary>
    /// Gets the html of the cheat sheet content page, with the colours from the operating system theme.
    /// </summary>
    private static string CheatSheetContent()
    {
      try
      {
        string uri = Folders.TryFindResourceUri(null, "CommonMarkCheatSheet.txt")!;
        string rawContent = Folders.GetResourceAsString(null, uri)!;
        Color background = OsColours.WindowBackground;
        Color foreground = SystemColors.ControlText;
        // A dark text colour means a light theme, so the darker teal is used for code there and
        // the lighter teal on dark themes; for example white text with luminance 1 gives Teal2.
        Color code = foreground.GetLuminance() < 0.5f ? OpenColor.Teal8 : OpenColor.Teal2;
        return rawContent
          .Replace("[[documentbackground]]", background.ToHex(false))
          .Replace("[[documentforeground]]", foreground.ToHex(false))
          .Replace("[[codeforeground]]", code.ToHex(false));
      }
      catch (Exception e)
      {
        // A failure is shown as the exception message in the window instead of making the
        // constructor throw.
        return e.Message;
      }
    }

    /// <summary>
    /// Shows the one and only cheat sheet window.
    /// </summary>
    public static CheatSheet ShowOneAndOnly()
    {
      // A non-null instance is returned without being shown or brought to front; the Closed
      // handler clears it so that the next call creates a new window.
      CheatSheet window = _instance!;
      if (window != null)
        return window;

      window = new CheatSheet();
      window.Closed += (_, _) => _instance = null;
      window.Show();
      _instance = window;
      return window;
    }
  }
}
