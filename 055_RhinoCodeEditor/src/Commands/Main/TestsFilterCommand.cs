/*
 * Supplies the Eto pieces for a base tests-filter command. It creates a ContextMenu, adds a reset
 * item, one themed toggle item per filter kind and separators, then shows it. Which items appear,
 * their order, their enabled and toggled state and what a click does are all decided by the base
 * class through the arguments it passes in.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using System;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
///   Provide a command to show a context menu with the option to show only failed tests and any 
///   previous applied filters; last option is clearing elected filter.
/// </summary>
/// <typeparam name="TEditor">The type of editor instance to manage.</typeparam>
[CommandIdentity("editor.testsFilter", CommandExposure.Public)]
public class TestsFilterCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsFilterCommand<TEditor, ContextMenu>
  where TEditor : IMainEditor
{
  /// <summary>
  /// Title and description pairs for the three result filters, localized once in the constructor
  /// and chosen by the switch in AppendFilterButton.
  /// </summary>
  protected string m_showPassesTitle;
  protected string m_showPassedDesc;
  protected string m_showFailedTitle;
  protected string m_showFailedDesc;
  protected string m_showUnTestedTitle;
  protected string m_showUnTestedDesc;

  #region Constructors

  public TestsFilterCommand()
    : base()
  {
    m_showPassesTitle = Rhino.UI.Localization.LocalizeString("Show Passed Only", 1345);
    m_showPassedDesc = Rhino.UI.Localization.LocalizeString("Show passed tests only", 1346);
    m_showFailedTitle = Rhino.UI.Localization.LocalizeString("Show Failed Only", 1347);
    m_showFailedDesc = Rhino.UI.Localization.LocalizeString("Show failed tests only", 1348);
    m_showUnTestedTitle = Rhino.UI.Localization.LocalizeString("Show Untested Only", 1349);
    m_showUnTestedDesc = Rhino.UI.Localization.LocalizeString("Show Untested tests only", 1350);
    Title = Rhino.UI.Localization.LocalizeString("Filter Tests", 1351);
    Description = Rhino.UI.Localization.LocalizeString("Filter tests by result", 1352);
  }

  #endregion


  protected override ContextMenu CreateMenu()
  {
    return new ContextMenu();
  }

  protected override void AppendFilterResetButton(ContextMenu menu, bool enabled, bool toggled, Action onClick)
  {
    // The reset item is built by the AppendFilterResetMenu extension with the editor theme and the
    // same enabled and toggled flags.
    menu.AppendFilterResetMenu(m_editor.Theme, enabled, toggled, onClick);
  }

  protected override void AppendFilterButton(ContextMenu menu, bool enabled, bool toggled,
    TestsFilterKind filter, Action onClick)
  {
    // Each listed kind maps to its own title and description pair; a kind not listed here adds no
    // item, so the menu leaves it out.
    switch (filter)
    {
      case TestsFilterKind.Passed:
        // toggled and onClick are passed through unchanged from the base class, so the item's
        // check state and action come from there.
        var passed = m_editor.Theme.CreateToggleMenu(
          m_showPassesTitle, m_showPassedDesc, enabled, toggled, onClick);
        menu.Items.Add(passed);
        break;
      case TestsFilterKind.Failed:
        var failed = m_editor.Theme.CreateToggleMenu(
          m_showFailedTitle, m_showFailedDesc, enabled, toggled, onClick);
        menu.Items.Add(failed);
        break;
      case TestsFilterKind.UnTested:
        var untested = m_editor.Theme.CreateToggleMenu(
          m_showUnTestedTitle, m_showUnTestedDesc, enabled, toggled, onClick);
        menu.Items.Add(untested);
        break;
    }
  }

  protected override void AppendSeparator(ContextMenu menu)
  {
    menu.Items.Add(new SeparatorMenuItem());
  }

  /// <summary>
  /// Shown with no location argument; placement is left to ContextMenu.Show.
  /// </summary>
  protected override void ShowMenu(ContextMenu menu)
  {
    menu.Show();
  }

  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Filtering Tests", 1353);
  }
}
