/*
 * Edits the item selected in the project browser. A selected code inside a selected language
 * library is routed to ExplorerRenameItemCommand with that library's mutable storage. Otherwise a
 * selected ProjectCode is passed to EditItem together with the current project. UpdateState
 * enables the command for an editable selected ProjectCode, or for any selected library code.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.App;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.UI;
using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectEditItem", Keys.None)]
    sealed class ProjectEditItemCommand : WithProjectCommand
    {
        /// <summary>
        /// Selection changes are included because enablement depends on what the browser has
        /// selected.
        /// </summary>
        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveProjectChange | StateScope.BrowserSelectionChanged | StateScope.CodeStorageChange;

        public ProjectEditItemCommand()
        {
            Title = Localization.LocalizeString("Edit Project Item", 338);
            Description = Localization.LocalizeString("Edit selected project item", 339);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            if (rce.Browser.Project.SelectedLibraryCode is ICode code &&
                rce.Browser.Project.SelectedLibrary is ILanguageLibrary library)
            {
                // The storage must resolve at the library base and be mutable. Otherwise the
                // library item is left unedited, and the ProjectCode branch is not tried either.
                if (await rce.GetModel().Prompts.SelectStorageSiteOfUri(library.Base) is IStorageSite site &&
                    site.QueryFast(library.Base, library.LanguageSpec) is IStorageSiteMutableLibrary storage)
                {
                    var args = new ExplorerItemCommandArgs(storage, code);
                    rce.ActiveCommands
                       .Find<ExplorerRenameItemCommand>()
                       .Execute(args);
                }
            }
            else if (rce.Browser.Project.TryGetSelectedCode(out ProjectCode? code_sels))
            {
                // The `?.` means EditItem can receive a null project when none is current.
                EditItem(rce, ((IMainEditor)rce.GetModel()).Projects.Current?.Project, code_sels);
            }
        }
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // Without a project browser nothing can be selected. The early return also avoids
            // dereferencing it below.
            if (rce.Browser.Project is null)
            {
                Enabled = false;
                return;
            }
            Enabled &= rce.Browser.Project.TryGetSelectedCode(out ProjectCode? pcode) &&
                pcode.CanEdit<global::Eto.Forms.Control>();
            // The `|=` runs after the `&=`, so a selected library code enables the command even
            // when the base check or the ProjectCode check disabled it.
            Enabled |= rce.Browser.Project.HasSelectedLibraryCode;
        }
    }
}
