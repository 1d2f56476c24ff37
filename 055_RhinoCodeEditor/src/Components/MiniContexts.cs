/*
 * Hosts a mini editor's control beneath a search tray and a replace tray, both built in the
 * constructor from themed buttons whose commands and text come from the editor model through
 * data-context bindings. The model's ShowSearchBar and ShowReplaceBar properties drive the trays:
 * a change gives the tray the model or null, shows or hides it and moves focus. SetControl
 * rebuilds a three-row table around the supplied control. FocusControl relies on that layout to
 * find the control again in the third row.
 */
using Eto.Forms;

using Rhino.Runtime.Code;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class MiniContexts : EditorContexts<IMiniEditor>
    {
        /// <summary>
        /// Both trays are created once and reused by every SetControl call, so their bindings
        /// survive control changes.
        /// </summary>
        protected readonly SearchBoxTray m_searchTextTray = new SearchBoxTray(100d) { BorderBottom = 1, PaddingBottom = 1 };
        protected readonly ReplaceBoxTray m_replaceTextTray = new ReplaceBoxTray() { BorderBottom = 1, PaddingBottom = 1 };

        public MiniContexts()
        {
            var searchButton = new ToggleButton();
            searchButton.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.SearchReplaceBarToggleCommand);
            searchButton.ThemeBinding.Bind(this, t => t.Theme);
            m_searchTextTray.LeftTray.InsertToTray(0, searchButton);

            var toggleTrayCommand = new ToggleButton();
            toggleTrayCommand.CommandBinding.BindDataContext((IEditor m) => m.Commands.ToggleSearchTrayCommand);
            toggleTrayCommand.ThemeBinding.Bind(this, t => t.Theme);
            // Inserting at index 0 after the search button places this toggle first and pushes the
            // search button to second place in the left tray.
            m_searchTextTray.LeftTray.InsertToTray(0, toggleTrayCommand);


            var toggleSearchMatchCase = new ToggleButton();
            toggleSearchMatchCase.CommandBinding.BindDataContext((IEditor m) => m.Commands.SearchToggleMatchCaseCommand);
            toggleSearchMatchCase.ThemeBinding.Bind(this, t => t.Theme);
            // Right-tray buttons appear in the order they are added: match options, a separator,
            // previous/next, another separator, then close.
            m_searchTextTray.RightTray.AddToTray(toggleSearchMatchCase);

            var toggleSearchMatchWhole = new ToggleButton();
            toggleSearchMatchWhole.CommandBinding.BindDataContext((IEditor m) => m.Commands.SearchToggleWholeWordCommand);
            toggleSearchMatchWhole.ThemeBinding.Bind(this, t => t.Theme);
            m_searchTextTray.RightTray.AddToTray(toggleSearchMatchWhole);

            var toggleSearchRegex = new ToggleButton();
            toggleSearchRegex.CommandBinding.BindDataContext((IEditor m) => m.Commands.SearchToggleRegexCommand);
            toggleSearchRegex.ThemeBinding.Bind(this, t => t.Theme);
            m_searchTextTray.RightTray.AddToTray(toggleSearchRegex);

            m_searchTextTray.RightTray.AddSeparatorToTray().ThemeBinding.Bind(this, t => t.Theme);

            var searchPrevMatch = new PushButton();
            searchPrevMatch.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.SearchFindPrevMatchCommand);
            searchPrevMatch.ThemeBinding.Bind(this, t => t.Theme);
            m_searchTextTray.RightTray.AddToTray(searchPrevMatch);

            var searchNextMatch = new PushButton();
            searchNextMatch.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.SearchFindNextMatchCommand);
            searchNextMatch.ThemeBinding.Bind(this, t => t.Theme);
            m_searchTextTray.RightTray.AddToTray(searchNextMatch);

            m_searchTextTray.RightTray.AddSeparatorToTray().ThemeBinding.Bind(this, t => t.Theme);

            var hideSearchButton = new PushButton();
            hideSearchButton.CommandBinding.BindDataContext((IMiniEditor m) => m.Commands.SearchBarCloseCommand);
            hideSearchButton.ThemeBinding.Bind(this, t => t.Theme);
            m_searchTextTray.RightTray.AddToTray(hideSearchButton);


            m_searchTextTray.LeftTray.Padding = new Eto.Drawing.Padding(Ruler.Padding, 0, Ruler.Padding, 0);
            // TwoWay lets typing in the box write the search term back to the model, while the
            // other bindings only read from it.
            m_searchTextTray.SearchBox.TextBinding.BindDataContext((IEditor m) => m.Search.SearchTerm, DualBindingMode.TwoWay);
            m_searchTextTray.SearchBox.PlaceholderTextBinding.BindDataContext((IEditor m) => m.Search.SearchPlaceholder);
            m_searchTextTray.SearchBox.StatusBinding.BindDataContext((IEditor m) => m.Search.SearchTermStatus);
            // The search box is disabled when the model reports no code.
            m_searchTextTray.SearchBox.EnabledBinding.BindDataContext((IEditor p) => p.Codes.HasCodes);
            m_searchTextTray.ClearCommandBinding.BindDataContext((IEditor m) => m.Commands.SearchClearCommand);
            m_searchTextTray.PrevMatchCommandBinding.BindDataContext((IEditor m) => m.Commands.SearchFindPrevMatchCommand);
            m_searchTextTray.NextMatchCommandBinding.BindDataContext((IEditor m) => m.Commands.SearchFindNextMatchCommand);
            m_searchTextTray.PrevTermCommandBinding.BindDataContext((IEditor m) => m.Commands.SearchPrevTermCommand);
            m_searchTextTray.NextTermCommandBinding.BindDataContext((IEditor m) => m.Commands.SearchNextTermCommand);
            m_searchTextTray.ThemeBinding.Bind(this, t => t.Theme);

            m_replaceTextTray.ReplaceBox.TextBinding.BindDataContext((IEditor m) => m.Search.ReplaceTerm, DualBindingMode.TwoWay);
            m_replaceTextTray.ReplaceBox.PlaceholderTextBinding.BindDataContext((IEditor m) => m.Search.ReplacePlaceholder);
            m_replaceTextTray.ReplaceBox.EnabledBinding.BindDataContext((IEditor p) => p.Codes.HasCodes);
            m_replaceTextTray.ReplaceNextCommandBinding.BindDataContext((IEditor m) => m.Commands.SearchReplaceNextCommand);
            m_replaceTextTray.ReplaceAllCommandBinding.BindDataContext((IEditor m) => m.Commands.SearchReplaceAllCommand);
            m_replaceTextTray.ThemeBinding.Bind(this, t => t.Theme);


            // Delegate bindings call the visibility handlers each time the model's flag changes,
            // and the null getter means nothing is read back from this control.
            this.BindDataContext(Binding.Delegate<MiniContexts, bool>(null, (c, v) => c.OnShowSearchBarChanged(v)), Binding.Property((IMiniEditor m) => m.ShowSearchBar));
            this.BindDataContext(Binding.Delegate<MiniContexts, bool>(null, (c, v) => c.OnShowReplaceBarChanged(v)), Binding.Property((IMiniEditor m) => m.ShowReplaceBar));

            // Builds the first layout with an empty content row so both trays are in place before
            // any control is set.
            SetControl(null);
        }

        protected override void SetControl(Eto.Forms.Control control)
        {
            // The trays take rows 0 and 1, and the control sits in row 2, which scales to fill the
            // remaining height; FocusControl depends on that index.
            Content = new Eto.Forms.TableLayout()
            {
                Rows =
                {
                    m_searchTextTray,
                    m_replaceTextTray,
                    new Eto.Forms.TableRow()
                    {
                        ScaleHeight =true,
                        Cells = {  new Eto.Forms.TableCell() { ScaleWidth=true, Control= control } }
                    }
                }
            };

        }

        protected override void FocusControl()
        {
            if (Content is Eto.Forms.TableLayout panel)
            {
                // Row 2, cell 0 holds the control placed by SetControl, and the null check covers
                // the empty layout built in the constructor.
                panel.Rows[2].Cells[0].Control?.Focus();
            }
        }


        protected void OnShowSearchBarChanged(bool show)
        {
            // Giving the tray the model only while it is shown leaves its bindings without a
            // source when it is hidden.
            m_searchTextTray.DataContext = show ? GetModel() : null;
            m_searchTextTray.Visible = show;
            // Focus goes to the search box when the bar opens and back to the hosted control when
            // it closes.
            if (m_searchTextTray.Visible)
            {
                m_searchTextTray.SearchBox.Focus();
            }
            else
                FocusControl();
        }

        protected void OnShowReplaceBarChanged(bool show)
        {
            // Unlike the search bar, hiding the replace bar leaves focus where it is.
            m_replaceTextTray.DataContext = show ? GetModel() : null;
            m_replaceTextTray.Visible = show;
            if (m_replaceTextTray.Visible)
            {
                m_replaceTextTray.ReplaceBox.Focus();
            }
        }
    }
}
