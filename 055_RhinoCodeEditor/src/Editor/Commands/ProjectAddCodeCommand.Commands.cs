/*
 * Adds the editor's current code to the current project. It logs success and reports failures as
 * localized notifications. Execution returns without doing anything when either the project or the
 * code is missing. UpdateState narrows the base enablement so the command is only enabled when a
 * current code exists and that code has storage.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectAddCode", Keys.None)]
    sealed class ProjectAddCodeCommand : WithProjectCommand
    {
        /// <summary>
        /// Enablement depends on the active code and its storage as well as the project, so those
        /// changes are listed alongside the project change.
        /// </summary>
        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange | StateScope.ActiveProjectChange | StateScope.CodeStorageChange;

        public ProjectAddCodeCommand()
        {
            Title = Localization.LocalizeString("Add To Project", 423);
            Description = Localization.LocalizeString("Add script to active project", 424);
        }

        public override Task ExecuteWith(RCE rce)
        {
            // The cast assumes the model is an IMainEditor. Any other model type throws here,
            // before the try block below can catch it.
            IProject? project = ((IMainEditor)rce.GetModel()).Projects.Current?.Project;
            Code? code = rce.GetModel().Codes.Current.Code;
            if (project is null || code is null)
                return Task.CompletedTask;
            try
            {
                project.Add(code);
                RhinoCode.Logger.Info($"Added {code} to active project");
            }
            catch (LibraryCodeExistsException ex)
            {
                // A duplicate is caught ahead of the general handler so the user gets the specific
                // "already exists" message instead of the generic one.
                RhinoCode.Logger.Error($"Error re-adding code that already exists in project  | {ex}");
                rce.NotifyError(Localization.LocalizeString("Script already exists in project", 549));
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error adding code to project  | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error adding script", 550));
            }
            return Task.CompletedTask;
        }
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // The `&=` keeps any false from the base check. An open project is therefore not
            // enough: a code without storage still disables the command.
            Enabled &= rce.GetModel().Codes.TryGetCurrent(out var code) &&
                code.HasStorage;
        }
    }
}
