/*
 * Opens the first selected project library in the Explorer panel. Bind hooks OnModelChanged to the
 * Projects aspect so that CanExecute tracks the selection. Execute reads that selection, switches
 * the browser tray and awaits the Explorer open. Any failure is logged and shown as an error
 * message.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Main;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Extensions;
using RhinoCodeEditor.Aspects;
using System.Threading.Tasks;
using System.Threading;
using System;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.projectBrowseSelected", CommandExposure.Public)]
    public class ProjectBrowserSelectedLibraryCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
    {
        public ProjectBrowserSelectedLibraryCommand()
        {
            Title = Localization.LocalizeString("Explore", 1221);
            Description = Localization.LocalizeString("Open library path in Explorer panel to browse and edit", 1222);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);

            // Re-evaluates availability whenever the Projects aspect reports a change to
            // HasSelected.
            base.Bind(OnModelChanged, editor.Projects, "HasSelected");
        }

        public override async Task Execute(CancellationToken token)
        {
            try
            {
                IProjectItem item = default;
                // Nothing happens when no item is selected or the first selected item is not a
                // language library.
                if (m_editor.Projects.TryGetFirstSelected(out item)
                    && item.TryGet(out Rhino.Runtime.Code.Languages.ILanguageLibrary library))
                {
                    // The tray is switched to Explorer before the library path is opened there, so
                    // the opened path shows in the visible panel.
                    m_editor.CurrentBrowser = BrowserTray.Explorer;
                    await m_editor.Explorer.Open(library.Base);
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error exploring project library | {e}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
        }

        protected virtual void OnModelChanged()
        {
            // Both conditions must hold; for example, a selection in a project with no library
            // leaves the command disabled.
            CanExecute = m_editor.Projects.HasLibrary && m_editor.Projects.HasSelected;
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Exploring Library", 1223);
        }
    }
}
