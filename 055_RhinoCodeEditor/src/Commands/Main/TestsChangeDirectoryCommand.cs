/*
 * Fills in a generic site change-directory command for the tests aspect. It supplies Eto
 * ContextMenu items, separators and display, plus the tests aspect, its recents list, the
 * storage-site theme and localized strings. After the base Execute completes, the editor switches
 * its browser to the Tests tray and makes it visible. The command is enabled only while the tests
 * status is Empty or Idle.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;

using System;
using System.Threading.Tasks;

using RhinoUi = Rhino.UI;
using RunCoreUi = Rhino.Runtime.Code.Editor.UI;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Provides a command to show a context menu with the option to change the test directory, any locations in the recent and presets history aspect. The last item in the
/// menu will open the directory in a file browser.
/// </summary>
/// <typeparam name="TEditor">The type of editor instance to manage.</typeparam>
[CommandIdentity("editor.testsChangeDir", CommandExposure.Public)]
public class TestsChangeDirectoryCommand<TEditor> : SiteChangeDirectoryCommand<TEditor, Window, ContextMenu>, IWindowCommand where TEditor : IMainEditor
{
  /// <summary>
  /// Format string with one placeholder. AppendOpenButton fills it with the normalized path for the
  /// item text, and m_openPathDesc does the same for the tooltip.
  /// </summary>
  protected string m_openTitle;
  protected string m_openPathDesc;


  #region Constructors

  public TestsChangeDirectoryCommand()
    : base()
  {
    m_openTitle = RhinoUi.Localization.LocalizeString("Open {0}", 1283);
    m_openPathDesc = RhinoUi.Localization.LocalizeString("Open and explore test scripts at {0}", 1462);
    Title = RhinoUi.Localization.LocalizeString("Open Tests Directory", 1463);
    Description = RhinoUi.Localization.LocalizeString("Open and explore directory of test scripts", 1464);
  }

  #endregion


  #region ICommand

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);
    Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
  }

  public override async Task Execute(Window parent, System.Threading.CancellationToken token)
  {
    // The base run is awaited first, so the Tests tray is selected only after it finishes; an
    // exception from it propagates and skips the tray switch.
    await base.Execute(parent, token);

    // Select the browsing tray to let the content appear.
    m_editor.CurrentBrowser = BrowserTray.Tests;
    m_editor.ShowBrowser = true;
  }

  #endregion


  protected override ContextMenu CreateMenu()
  {
    return new ContextMenu();
  }

  protected override void AppendOpenNewButton(ContextMenu menu, Action onClick)
  {
    var menuItem = new ButtonMenuItem()
    {
      Text = Title,
      ToolTip = Description
    };

    // The click handler only forwards to the onClick callback supplied by the base class.
    menuItem.Click += (s, e) => onClick();

    // The icon is optional: with no theme, or when the theme has no compact icon for this command,
    // the item is added without an image.
    if (m_editor.Theme is { } theme &&
        theme.TryGetIcon(this, out var icon, UI.IconStyle.Default, UI.IconSize.Compact))
    {
      menuItem.Image = icon;
    }

    menu.Items.Add(menuItem);
  }

  protected override void AppendOpenButton(ContextMenu menu, bool enabled,
    IStorageSite library, Uri uri, Action onClick)
  {
    // One display string fills both templates: for a display string D, Text becomes "Open D" and
    // the tooltip "Open and explore test scripts at D".
    string display = uri.ToNormPath();
    var menuItem = new ButtonMenuItem()
    {
      Text = string.Format(m_openTitle, display),
      ToolTip = string.Format(m_openPathDesc, display),
      Enabled = enabled
    };

    // Unlike AppendOpenNewButton, this uses the folder icon at the default size, so every location
    // entry carries the same image.
    if (m_editor.Theme is { } theme &&
        theme.TryGetIcon(UI.Icons.Folder, out var icon, UI.IconStyle.Default))
    {
      menuItem.Image = icon;
    }

    menuItem.Click += (s, e) => onClick();

    menu.Items.Add(menuItem);
  }

  protected override void AppendSeparator(ContextMenu menu)
  {
    menu.Items.Add(new SeparatorMenuItem());
  }

  protected override void ShowMenu(ContextMenu menu)
  {
    menu.Show();
  }


  protected override IRecentPathsAspect GetRecentsAspect()
  {
    // Recent entries come from the Tests list of the editor's recents.
    return m_editor.Recents.Tests;
  }

  protected override ISiteAspect GetSiteAspect(TEditor editor)
  {
    // Returns the bound m_editor's tests aspect and ignores the editor argument, so m_editor must
    // be set before the base class calls this.
    return m_editor.Tests;
  }

  protected override StorageSiteTheme GetStorageSiteTheme()
  {
    return UI.ThemeRegistry.Service.GetStorageSiteTheme();
  }

  protected override string GetSiteOpenPrompt()
  {
    return RhinoUi.Localization.LocalizeString("Select Tests Directory", 839);
  }

  protected override string GetActionTitle()
  {
    return RhinoUi.Localization.LocalizeString("Open Tests Directory", 1465);
  }

  protected override string GetErrorMessage()
  {
    return RhinoUi.Localization.LocalizeString("Error Opening Directory", 1466);
  }


  protected override void OnModelChanged()
  {
    // Empty as well as Idle enables the command; any other status disables it.
    CanExecute = (m_editor.Tests.Status == TestingState.Empty) ||
      (TestingState.Idle == m_editor.Tests.Status);
  }
}
