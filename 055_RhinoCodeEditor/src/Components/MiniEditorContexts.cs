/*
 * Wraps an editor control in a table whose top two rows are a search tray and a replace tray, both
 * bound to an editor model through the data context. The search tray holds toggles for the bar,
 * match case, whole word and regex, plus previous, next and close buttons, each wired to an editor
 * command. The model's ShowSearchBar and ShowReplaceBar drive the trays: showing one attaches the
 * model as its data context and focuses its text box, and hiding it detaches the model. Theme
 * changes recompute the replace tray's left padding so its box lines up under the search box.
 */
using System;
using System.Linq.Expressions;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Components
{
  public class MiniEditorContexts : EditorContexts
  {
    protected readonly SearchBoxTray m_searchTextTray = new(100);
    protected readonly ReplaceBoxTray m_replaceTextTray = new();

    #region Construction

    public MiniEditorContexts()
    {
      // Left Side Toggle Buttons
      var toggle_search = new ToggleButton(true);
      toggle_search.CommandBinding.BindDataContext<IMiniEditor>(
        m => m.Commands.SearchReplaceBarToggleCommand);
      toggle_search.ThemeBinding.Bind<MiniEditorContexts>(this, t => t.Theme);

      // Inserting at index 0 puts this button first. The next insert at 0 pushes it to second
      // place, so the preference toggle ends up leftmost.
      m_searchTextTray.LeftTray.InsertToTray(0, toggle_search);

      var toggle_pref = new ToggleButton(true);
      toggle_pref.CommandBinding.BindDataContext<IEditor>(
        m => m.Commands.ToggleSearchTrayCommand);
      toggle_pref.ThemeBinding.Bind<MiniEditorContexts>(this, t => t.Theme);

      m_searchTextTray.LeftTray.InsertToTray(0, toggle_pref);

      // Right Side Toggle Buttons
      var toggle_matchcase = new ToggleButton(true);
      toggle_matchcase.CommandBinding.BindDataContext<IEditor>(
        m => m.Commands.SearchToggleMatchCaseCommand);
      toggle_matchcase.ThemeBinding.Bind<MiniEditorContexts>(this, t => t.Theme);

      m_searchTextTray.RightTray.AddToTray(toggle_matchcase);

      var toggle_whole = new ToggleButton(true);
      toggle_whole.CommandBinding.BindDataContext<IEditor>(
        m => m.Commands.SearchToggleWholeCommand);
      toggle_whole.ThemeBinding.Bind<MiniEditorContexts>(this, t => t.Theme);

      m_searchTextTray.RightTray.AddToTray(toggle_whole);

      var toggle_regex = new ToggleButton(true);
      toggle_regex.CommandBinding.BindDataContext<IEditor>(
        m => m.Commands.SearchToggleRegexCommand);
      toggle_regex.ThemeBinding.Bind<MiniEditorContexts>(this, t => t.Theme);

      m_searchTextTray.RightTray.AddToTray(toggle_regex);

      // Separators split the right tray into option toggles, previous/next navigation and the
      // close button.
      m_searchTextTray.RightTray.AddSeparatorToTray();

      // Right Side Control Buttons
      var pushbutton_prev = new PushButton(true);
      pushbutton_prev.CommandBinding.BindDataContext<IMiniEditor>(
        m => m.Commands.SearchFindPrevMatchCommand);
      pushbutton_prev.ThemeBinding.Bind<MiniEditorContexts>(this,
        t => t.Theme);

      m_searchTextTray.RightTray.AddToTray(pushbutton_prev);

      var pushbutton_next = new PushButton(true);
      pushbutton_next.CommandBinding.BindDataContext<IMiniEditor>(
        m => m.Commands.SearchFindNextMatchCommand);
      pushbutton_next.ThemeBinding.Bind<MiniEditorContexts>(this,
        t => t.Theme);

      m_searchTextTray.RightTray.AddToTray(pushbutton_next);

      m_searchTextTray.RightTray.AddSeparatorToTray();

      var pushbutton_hide = new PushButton(true);
      pushbutton_hide.CommandBinding.BindDataContext<IMiniEditor>(
        m => m.Commands.SearchBarCloseCommand);
      pushbutton_hide.ThemeBinding.Bind<MiniEditorContexts>(this,
        t => t.Theme);

      m_searchTextTray.RightTray.AddToTray(pushbutton_hide);

      m_searchTextTray.LeftTray.Padding =
        new Padding(Theme.LayoutPadding, 0, Theme.LayoutPadding, 0);

      // Two-way binding, so typing updates the model's SearchTerm and changes in the model refresh
      // the box.
      m_searchTextTray.SearchBox.TextBinding.BindDataContext(
        (IEditor m) => m.Search.SearchTerm, DualBindingMode.TwoWay);

      m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext(
        (IEditor m) => m.Search.SearchPlaceholder);

      m_searchTextTray.SearchBox.SearchTermStatusBinding.BindDataContext(
        (IEditor m) => m.Search.SearchTermStatus);

      // The search box is enabled only while Codes.HasCodes is true.
      m_searchTextTray.SearchBox.EnabledBinding.BindDataContext(
        (IEditor m) => m.Codes.HasCodes);

      m_searchTextTray.ClearCommandBinding.BindDataContext(
        (IEditor m) => m.Commands.SearchClearCommand);

      m_searchTextTray.PrevTermCommandBinding.BindDataContext(
        (IEditor m) => m.Commands.SearchPrevTermCommand);

      m_searchTextTray.NextTermCommandBinding.BindDataContext(
        (IEditor m) => m.Commands.SearchNextTermCommand);

      m_searchTextTray.ThemeBinding.Bind(this, (t) => t.Theme);

      // Replace

      m_replaceTextTray.ReplaceBox.TextBinding.BindDataContext(
        (IEditor m) => m.Search.ReplaceTerm, DualBindingMode.TwoWay);

      m_replaceTextTray.ReplaceBox.PlaceholderTextBinding.BindDataContext(
        (IEditor m) => m.Search.ReplacePlaceholder);

      m_replaceTextTray.ReplaceBox.EnabledBinding.BindDataContext(
        (IEditor m) => m.Codes.HasCodes);

      m_replaceTextTray.ReplaceNextCommandBinding.BindDataContext(
        (IEditor m) => m.Commands.SearchReplaceNextCommand);

      m_replaceTextTray.ReplaceAllCommandBinding.BindDataContext(
        (IEditor m) => m.Commands.SearchReplaceAllCommand);

      m_replaceTextTray.ThemeBinding.Bind(this, (t) => t.Theme);

      // Delegate bindings with a null getter only push ShowSearchBar and ShowReplaceBar from the
      // model into the handlers below; the trays never write them back.
      this.BindDataContext(
        Binding.Delegate<MiniEditorContexts, bool>(null, (MiniEditorContexts c, bool v) =>
      {
        c.OnShowSearchBarChanged(v);
      }),
      Binding.Property((IMiniEditor m) => m.ShowSearchBar));

      this.BindDataContext(
        Binding.Delegate<MiniEditorContexts, bool>(null, (MiniEditorContexts c, bool v) =>
      {
        c.OnShowReplaceBarChanged(v);
      }),
      Binding.Property((IMiniEditor m) => m.ShowReplaceBar));

      // Builds the first layout with an empty control row, so both trays are in place before any
      // editor control is set.
      SetControl(null);
    }

    #endregion

    #region Methods

    /// <summary>
    /// The table is rebuilt on each call while the tray rows are reused. Only the third row holds
    /// the given control, and it scales to fill the remaining width and height.
    /// </summary>
    protected override void SetControl(Control control)
    {
      // Table
      Content = new TableLayout
      {
        Rows =
        {
          m_searchTextTray,
          m_replaceTextTray,
          new TableRow
          {
            ScaleHeight = true,
            Cells =
            {
              new TableCell { ScaleWidth = true, Control = control },
            }
          },
        }
      };
    }

    protected override void FocusControl()
    {
      // Focus the control, not the table layout which sort of doesn't
      if (Content is TableLayout tl)
        tl.Rows[2].Cells[0].Control?.Focus();
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      // Set the replace box margin-left based on the search trays icon sizes and spacing
      var icon_go = Theme.GetIconSize(IconSize.Compact);
      // Room for two compact icons plus their spacing and the outer padding. For example, padding
      // 4, icon width 16 and spacing 2 give 4 + 32 + 4 = 40.
      int with = Theme.LayoutPadding + icon_go.Width * 2 + m_searchTextTray.LeftTraysSpacing * 2;
      m_replaceTextTray.LeftTray.Padding = new Padding(with, 0, 0, 0);
    }

    protected void OnShowSearchBarChanged(bool show)
    {
      // Detaching the model while the tray is hidden stops its bindings from tracking the model.
      // When the bar closes, focus goes back to the editor control.
      m_searchTextTray.DataContext = show ? GetModel() : null;
      m_searchTextTray.Visible = show;

      if (m_searchTextTray.Visible)
        m_searchTextTray.SearchBox.Focus();
      else
        FocusControl();
    }

    protected void OnShowReplaceBarChanged(bool show)
    {
      // Same pattern as the search bar, except that hiding the replace bar leaves focus where it
      // is.
      m_replaceTextTray.DataContext = show ? GetModel() : null;
      m_replaceTextTray.Visible = show;

      if (m_replaceTextTray.Visible)
        m_replaceTextTray.ReplaceBox.Focus();
    }

    #endregion
  }
}
