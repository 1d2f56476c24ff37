/*
 * Opens a modal options dialog for the editor's current code, adding four extra toggles ahead of
 * the base dashboard and compact-layout toggles. Execute builds an SEO dialog for the current
 * code's language, sets the editor options as its DataContext, binds it to the current theme and
 * shows it. SEO supplies a GHO box whose toggles follow the dialog's card, tip-dot and theme
 * settings. GHO points each toggle at one aspect of the general options and clears them all when
 * the DataContext is anything else. Failures are logged and shown as an editor message instead of
 * being thrown.
 */
#region Usings

using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Mini;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Components.Templates;
using RhinoCodeEditor.UI;

#endregion

namespace RhinoCodePlatform.GH.Context;

public class ScriptEditorOptionsCommand : OpenMiniOptionsCommand<
    ScriptEditorVM
>
{
    public override Task Execute(Window parent, CancellationToken token)
    {
        try
        {
            Rhino.Runtime.Code.Code code;
            // With no current code, nothing is shown and the command ends quietly.
            if (m_editor.Codes.TryGetCurrent(out code))
            {
                SEO cb = new(parent, code.Language.Id);
                cb.DataContext = m_editor.Options;
                using SEO d = cb;
                // Keeps the dialog's theme in step with the registry's current theme, which the
                // box then picks up through its own ThemeBinding.
                d.ThemeBinding.Bind(
                    ThemeRegistry.Service, s => s.CurrentTheme);
                // Blocks until the dialog closes, so the options are already edited by the time
                // the completed Task is returned.
                d.ShowModal();
            }
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error(
                $"Error opening gh options | {ex}"
            );
            // Besides the log entry, the user sees the error text under this command's message id.
            m_editor.Messages.Push(
                new(m_msgId,
                    GetErrorMessage()
                )
            );
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Options box with four toggles, each tied to one aspect of ScriptEditorGeneralOptions.
    /// </summary>
    protected class GHO : MiniOptionsBox<
        ScriptEditorGeneralOptions
    >
    {
        protected readonly Toggle3 m_closeOnSave;
        protected readonly Toggle3 m_recomputeOnSave;
        protected readonly Toggle3 m_saveScriptandDef;
        protected readonly Toggle3 m_openConsoleOnEdit;

        public GHO()
        {
            m_closeOnSave = new();
            // Each toggle mirrors the box's Card, ShowTipDots and Theme, so changing those on the
            // box restyles all four together.
            m_closeOnSave.CardBinding.Bind(this, c => c.Card);
            m_closeOnSave.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
            m_closeOnSave.ThemeBinding.Bind(this, c => c.Theme);
            m_recomputeOnSave = new();
            m_recomputeOnSave.CardBinding.Bind(this, c => c.Card);
            m_recomputeOnSave.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
            m_recomputeOnSave.ThemeBinding.Bind(this, c => c.Theme);
            m_saveScriptandDef = new();
            m_saveScriptandDef.CardBinding.Bind(this, c => c.Card);
            m_saveScriptandDef.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
            m_saveScriptandDef.ThemeBinding.Bind(this, c => c.Theme);
            m_openConsoleOnEdit = new();
            m_openConsoleOnEdit.CardBinding.Bind(this, c => c.Card);
            m_openConsoleOnEdit.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
            m_openConsoleOnEdit.ThemeBinding.Bind(this, c => c.Theme);

            // Rows are the four toggles declared here, then a spacer one layout-spacing tall, then
            // the dashboard and compact toggles inherited from the base box.
            Content = new TableLayout
            {
                Style = "dialogs.tableContent",
                Rows =
                {
                    m_closeOnSave,
                    m_recomputeOnSave,
                    m_saveScriptandDef,
                    m_openConsoleOnEdit,

                    new Panel() {
                        Height = Theme.LayoutSpacing
                    },
                    m_showDashboard,
                    m_compactDashboard,
                    m_compactTabs,
                    m_compactBrowser,
                    m_compactConsole
                }
            };
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // Each toggle binds to its own aspect object. Any other DataContext, including null,
            // detaches all four by setting their DataContext to null.
            if (DataContext is ScriptEditorGeneralOptions options)
            {
                m_closeOnSave.DataContext =
                    options.CloseEditorOnSaveAspect;
                m_recomputeOnSave.DataContext =
                    options.ReComputeOnSaveAspect;
                m_saveScriptandDef.DataContext =
                    options.SaveScriptAndDefinitionAspect;
                m_openConsoleOnEdit.DataContext =
                    options.OpenConsoleOnEditAspect;
            }
            else
            {
                m_closeOnSave.DataContext = null;
                m_recomputeOnSave.DataContext = null;
                m_saveScriptandDef.DataContext = null;
                m_openConsoleOnEdit.DataContext = null;
            }
        }
    }

    protected class SEO : MiniOptionsDialog
    {
        #region Constructors

        public SEO(
            Window owner,
            Rhino.Runtime.Code.Languages.LanguageSpec spec
        ) : base(owner, spec)
        {

        }

        #endregion

        /// <summary>
        /// Supplies the GHO box for this dialog, bound to the dialog's Card, ShowTipDots and Theme
        /// so the box and its toggles follow the dialog's look.
        /// </summary>
        protected override EditorGroupBox CreateMiniOptionsBox()
        {
            GHO box = new();
            box.CardBinding.Bind(this, c => c.Card);
            box.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
            box.ThemeBinding.Bind(this, c => c.Theme);
            return box;
        }
    }
}
