/*
 * Builds an Eto.Forms options panel for an editor language model, with twelve setting toggles in
 * two group boxes and a search path list in a final row that scales in height. Each child control
 * takes its card, tip-dot and theme state one-way from the panel itself. The group box headers and
 * the search path list's visibility are bound against the panel's DataContext, read as TModel.
 * When that DataContext changes, each toggle is pointed at its matching aspect on the model, or
 * detached when the context is not a TModel, so the panel shows whichever model was last assigned.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System;

namespace RhinoCodeEditor.Components
{
    /// <summary>
    /// The class constraint lets GetModel use an 'as' cast and lets the lambdas reach the aspect
    /// and header properties of IEditorLanguageOptions.
    /// </summary>
    public class LanguageOptionsPanel<TModel> : EditorPanel where TModel : class, IEditorLanguageOptions
    {
        /// <summary>
        /// These toggles are protected so subclasses can reach them; their DataContext is replaced
        /// on every model change rather than inherited from the panel.
        /// </summary>
        protected readonly Toggle3 m_lineNumbers;
        protected readonly Toggle3 m_whiteSpaces;
        protected readonly Toggle3 m_whiteSpaceIndent;
        protected readonly Toggle3 m_indentationGuides;
        protected readonly Toggle3 m_minimap;
        protected readonly Toggle3 m_diagnostics;
        protected readonly Toggle3 m_completion;
        protected readonly Toggle3 m_wordBasedCompletion;
        protected readonly Toggle3 m_nestedCompletion;
        protected readonly Toggle3 m_snippetCompletion;
        /// <summary>
        /// Ruler guides and tab size use the Toggle2Number variant; the other ten settings use
        /// Toggle3.
        /// </summary>
        protected readonly Toggle2Number m_rulerGuides;
        protected readonly Toggle2Number m_tabSize;

        public LanguageOptionsPanel()
        {
            // EDITOR OPTIONS
            m_lineNumbers = new Toggle3();
            // One-way bindings let the panel's Card, ShowTipDots and Theme flow down to the
            // toggle, while nothing the toggle does writes back to the panel. The same three
            // bindings are repeated for every toggle below.
            m_lineNumbers.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_lineNumbers.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_lineNumbers.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_whiteSpaces = new Toggle3();
            m_whiteSpaces.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_whiteSpaces.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_whiteSpaces.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_whiteSpaceIndent = new Toggle3();
            m_whiteSpaceIndent.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_whiteSpaceIndent.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_whiteSpaceIndent.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_indentationGuides = new Toggle3();
            m_indentationGuides.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_indentationGuides.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_indentationGuides.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_minimap = new Toggle3();
            m_minimap.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_minimap.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_minimap.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_diagnostics = new Toggle3();
            m_diagnostics.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_diagnostics.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_diagnostics.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_completion = new Toggle3();
            m_completion.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_completion.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_completion.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_wordBasedCompletion = new Toggle3();
            m_wordBasedCompletion.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_wordBasedCompletion.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_wordBasedCompletion.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_nestedCompletion = new Toggle3();
            m_nestedCompletion.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_nestedCompletion.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_nestedCompletion.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_snippetCompletion = new Toggle3();
            m_snippetCompletion.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_snippetCompletion.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_snippetCompletion.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_rulerGuides = new Toggle2Number();
            m_rulerGuides.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_rulerGuides.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_rulerGuides.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            m_tabSize = new Toggle2Number();
            m_tabSize.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            m_tabSize.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            m_tabSize.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            // OPTIONS PANEL
            var optionsPanel = new EditorGroupBox
            {
                Content = new TableLayout
                {
                    Style = "dialogs.tableContent",
                    Rows =
                    {
                        m_lineNumbers,
                        m_whiteSpaces,
                        m_whiteSpaceIndent,
                        m_indentationGuides,
                        m_minimap,
                        m_rulerGuides,
                        m_tabSize
                    }
                }
            };
            // The header is read from the DataContext the group box inherits from the panel, so it
            // updates when a new model is assigned and stays unset when the context is not a
            // TModel.
            optionsPanel.TextBinding.BindDataContext<TModel>(m => m.SourceOptionsHeader, DualBindingMode.OneWay);

            var supportPanel = new EditorGroupBox
            {
                Content = new TableLayout
                {
                    Style = "dialogs.tableContent",
                    Rows =
                    {
                        m_diagnostics,
                        m_completion,
                        m_wordBasedCompletion,
                        m_nestedCompletion,
                        m_snippetCompletion
                    }
                }
            };
            supportPanel.TextBinding.BindDataContext<TModel>(m => m.SupportOptionsHeader, DualBindingMode.OneWay);

            // The list is never given its own DataContext, so it keeps inheriting the panel's
            // model, which its TModel bindings rely on.
            var searchPathsPanel = new SearchPathListBox<TModel>();
            searchPathsPanel.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
            searchPathsPanel.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
            // The list is visible only while the model's search paths aspect reports Enabled; for
            // example, a model whose SearchPathsAspect.Enabled is false hides the whole last row.
            searchPathsPanel.VisibleBinding.BindDataContext<TModel>(m => m.SearchPathsAspect.Enabled, DualBindingMode.OneWay);
            searchPathsPanel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

            // The third row sets ScaleHeight, so the search path list takes any extra height while
            // the two group boxes keep their natural size.
            Content = new TableLayout
            {
                Style = "dialogs.tableLayout",
                Rows =
                {
                    optionsPanel,
                    supportPanel,
                    new TableRow { ScaleHeight = true, Cells = { searchPathsPanel } }
                }
            };
        }
        /// <summary>
        /// Returns null when there is no DataContext or when it is some other type, so callers must
        /// check the result before using it.
        /// </summary>
        protected TModel GetModel() => DataContext as TModel;
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // A null context or one of another type takes the else branch; only a TModel gets its
            // aspects routed to the toggles.
            if (DataContext is TModel model)
            {
                // Each toggle is bound to one aspect rather than to the whole model, so its own
                // bindings read that aspect's state. Assigning it here also means the toggle no
                // longer uses the panel's model as its data context.
                m_lineNumbers.DataContext = model.LineNumbersAspect;
                m_whiteSpaces.DataContext = model.WhiteSpacesAspect;
                m_whiteSpaceIndent.DataContext = model.WhiteSpaceIndentAspect;
                m_indentationGuides.DataContext = model.IndentationGuidesAspect;
                m_minimap.DataContext = model.MiniMapAspect;
                // Ruler guides and tab size are assigned here, in the same order as their rows,
                // even though their fields are declared after the support toggles.
                m_rulerGuides.DataContext = model.RulerGuidesAspect;
                m_tabSize.DataContext = model.TabSizeAspect;
                m_diagnostics.DataContext = model.DiagnosticsAspect;
                m_completion.DataContext = model.CompletionsAspect;
                m_wordBasedCompletion.DataContext = model.CompletionsWordBasedAspect;
                m_nestedCompletion.DataContext = model.CompletionsNestedAspect;
                m_snippetCompletion.DataContext = model.CompletionsSnippetsAspect;
            }
            else
            {
                // Clearing all twelve toggles keeps them from showing, or editing, the aspects of
                // a model that is no longer the panel's context.
                m_lineNumbers.DataContext = null;
                m_whiteSpaces.DataContext = null;
                m_whiteSpaceIndent.DataContext = null;
                m_indentationGuides.DataContext = null;
                m_minimap.DataContext = null;
                m_rulerGuides.DataContext = null;
                m_tabSize.DataContext = null;
                m_diagnostics.DataContext = null;
                m_completion.DataContext = null;
                m_wordBasedCompletion.DataContext = null;
                m_nestedCompletion.DataContext = null;
                m_snippetCompletion.DataContext = null;
            }
        }
    }
}
