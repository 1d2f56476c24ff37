using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls.Internal;
using RhinoWindows;
using RhinoWindows.Controls;

namespace Toolbars
{
  /// <summary>
  /// The session's toolbar files as the user sees them: loading them, showing a toolbar in a window of
  /// its own or popped up at the mouse, the side bars, and the messages of the toolbar files.
  /// </summary>
  static class RhinoXmlUiRuiManager
  {
    /// <summary>The ids of the two side bars (the first, and the one that shows the group used last).</summary>
    public static readonly Guid Sidebar1Id = new Guid("6C1A1F8E-3F4B-4C5B-9A76-2E5D8B1C0F31");
    public static readonly Guid SidebarMRUID = new Guid("0E9B7D2C-5A3E-4F61-8B4D-7C2A9E6F1D52");

    /// <summary>The windows showing toolbars, by toolbar id.</summary>
    static readonly Dictionary<Guid, Form> g_tool_bar_windows = new Dictionary<Guid, Form>();

    public static ToolBarGroupDockBar Sidebar1 => DockBar.FromDictionary(Sidebar1Id) as ToolBarGroupDockBar;
    public static ToolBarGroupDockBar SidebarMRU => DockBar.FromDictionary(SidebarMRUID) as ToolBarGroupDockBar;

    /// <summary>The side bars that the host's frame has made.</summary>
    public static ToolBarGroupDockBar[] Sidebars => new[] { Sidebar1, SidebarMRU }.Where(bar => bar != null).ToArray();

    /// <summary>The file that remembers which host menu items show which macro's picture.</summary>
    public static string RhinoMenuBitmapsFromMacroFileName
    {
      get
      {
        Utilities.RhinoRoamingProfileToolBarFolder(out var folder);
        return Path.Combine(folder, "RhinoMenuBitmapsFromMacro.xml");
      }
    }

    /// <summary>Opens the toolbar files of the user's toolbar folder, in the order of their names.</summary>
    public static void LoadToolBarFiles()
    {
      if (!Utilities.RhinoRoamingProfileToolBarFolder(out var folder))
        return;
      foreach (var file in Directory.GetFiles(folder, "*.rui").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
        RuiEnvironment.FileCollection.LoadFile(file, true, true, false);
    }

    /// <summary>Opens the toolbar file beside a plug-in that was loaded (its name with the extension .rui).</summary>
    public static void OnLoadPLugIn(Guid plugInId, string plugInFileName)
    {
      if (string.IsNullOrEmpty(plugInFileName))
        return;
      var ruiFileName = Path.ChangeExtension(plugInFileName, ".rui");
      if (!System.IO.File.Exists(ruiFileName))
        return;
      var file = RuiEnvironment.FileCollection.File(RuiEnvironment.FileCollection.LoadFile(ruiFileName, true, true, false));
      if (file != null)
        file.LoadedByPlugIn = plugInId;
    }

    /// <summary>
    /// Older toolbar files are used through their toolbar file (the same name with the extension .rui):
    /// it is opened when it is there; others cannot be read here and are named.
    /// </summary>
    public static void ConvertToolBars(IEnumerable<string> fileNames, bool loaded)
    {
      foreach (var fileName in fileNames)
      {
        var ruiFileName = Path.ChangeExtension(fileName, ".rui");
        if (loaded && System.IO.File.Exists(ruiFileName))
          RuiEnvironment.FileCollection.LoadFile(ruiFileName, true, true, false);
        else
          RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Unable to convert toolbar file \"{0}\"", 400), fileName));
      }
    }

    /// <summary>Shows the groups that were showing when their files were saved.</summary>
    public static void PostLoadToolBarsAndRestoreDockBarPositionAndStates()
    {
      foreach (var file in RuiEnvironment.FileCollection)
      {
        foreach (var group in file.ToolBarGroups.Where(g => g.Visible))
        {
          var toolBar = (group.ItemFrom(group.ActiveGroupItem) ?? group.ItemFrom(0))?.ToolBar();
          if (toolBar != null)
            ShowToolBar(toolBar, true);
        }
      }
    }

    public static Macro MacroFromMenuItem(Guid fileId, Guid menuId, Guid menuItemId) => RuiEnvironment.FileCollection.MenuItemFromId(fileId, menuId, menuItemId)?.Macro;

    /// <summary>
    /// Shows (or hides) the toolbar with the name, of the file with the id when inFile, else of the first
    /// open file that has one; false when there is none.
    /// </summary>
    public static bool ShowToolBar(bool inFile, Guid fileId, string toolBarName, bool show)
    {
      var files = inFile ? new[] { RuiEnvironment.FileCollection.File(fileId) }.Where(f => f != null) : RuiEnvironment.FileCollection;
      var toolBar = FindToolBar(files, toolBarName);
      if (toolBar == null)
        return false;
      ShowToolBar(toolBar, show);
      return true;
    }

    /// <summary>Pops the toolbar with the name up at the point of the screen (it closes when it loses the focus).</summary>
    public static void PopUpToolBar(Point screenPoint, string toolBarName)
    {
      var toolBar = FindToolBar(RuiEnvironment.FileCollection, toolBarName);
      if (toolBar != null)
        PopUpToolBar(screenPoint, toolBar);
    }

    internal static void PopUpToolBar(Point screenPoint, ToolBar toolBar)
    {
      var window = ToolBarWindow(toolBar, true);
      window.Location = screenPoint;
      window.Deactivate += (sender, e) => window.Close();
      window.Show();
    }

    static ToolBar FindToolBar(IEnumerable<RuiFile> files, string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        return null;
      name = name.Trim();
      foreach (var file in files)
      {
        foreach (var toolBar in file.ToolBars)
        {
          if (string.Equals(toolBar.TextString, name, StringComparison.OrdinalIgnoreCase) ||
              string.Equals(toolBar.Text.LocaleText(1033, true), name, StringComparison.OrdinalIgnoreCase))
            return toolBar;
        }
      }
      return null;
    }

    static void ShowToolBar(ToolBar toolBar, bool show)
    {
      if (!g_tool_bar_windows.TryGetValue(toolBar.ID, out var window) || window.IsDisposed)
      {
        if (!show)
          return;
        window = ToolBarWindow(toolBar, false);
        g_tool_bar_windows[toolBar.ID] = window;
      }
      window.Visible = show;
    }

    /// <summary>A window of the toolbar: floating with its name as title, or a pop-up with no frame.</summary>
    static Form ToolBarWindow(ToolBar toolBar, bool popUp)
    {
      var control = new ToolBarControl { EmbeddedToolBar = toolBar };
      var window = new Form
      {
        Text = toolBar.TextString,
        FormBorderStyle = popUp ? FormBorderStyle.None : FormBorderStyle.FixedToolWindow,
        StartPosition = popUp ? FormStartPosition.Manual : FormStartPosition.WindowsDefaultLocation,
        ShowInTaskbar = false,
        ClientSize = control.Size,
      };
      window.Controls.Add(control);
      return window;
    }

    public static void ErrorMessageBox(string message, string title)
      => MessageBox.Show(RhinoWinApp.MainWindow, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);

    /// <summary>An error shown in the host's own message box.</summary>
    public static void RhinoErrorMessageBox(string message, string title)
      => Dialogs.ShowMessage(message, title, ShowMessageButton.OK, ShowMessageIcon.Error);

    /// <summary>Advises updating the graphics driver; true when the user chose to.</summary>
    public static bool UpdateNvidiaDriverMessage()
    {
      using (var form = new RhinoWindows.Forms.UpdateNvidiaDriverForm())
        return form.ShowDialog(RhinoWinApp.MainWindow) == DialogResult.OK;
    }
  }
}
