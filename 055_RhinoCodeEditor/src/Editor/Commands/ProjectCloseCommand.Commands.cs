/*
 * Closes the current project, asking first whether to save when its stored status is below Stored.
 * Yes awaits ProjectSaveCommand and then closes. No closes without saving. Cancel, or any other
 * dialog result, leaves the project open.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectClose", Keys.None)]
    sealed class ProjectCloseCommand : WithProjectCommand
    {
        public ProjectCloseCommand()
        {
            Title = Localization.LocalizeString("Close Project", 79);
            Description = Localization.LocalizeString("Close active project", 427);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            // Assumes the model is an IMainEditor with a current project. Neither the cast nor
            // Current is checked here.
            var model = (IMainEditor)rce.GetModel();
            var project = model.Projects.Current;
            // Relies on enum ordering: any status ordered below Stored is treated as having
            // unsaved changes.
            if(project.StoredStatus < ProjectStorageStatus.Stored)
            {
                switch (rce.PromptQuestion(
                    string.Format(Localization.LocalizeString("Save changes to {0}?", 50), project.Project.Identity.Name),
                    Localization.LocalizeString("Save Project Changes?", 51), MessageBoxType.Question,
                    showCancel: true, showNo: true))
                {
                    case DialogResult.Yes:
                        // Awaiting the save keeps the close from starting until the save command
                        // has completed.
                        await rce.ActiveCommands.Execute<ProjectSaveCommand>();
                        model.Projects.CloseProject();
                        break;
                    case DialogResult.No:
                        model.Projects.CloseProject();
                        break;
                }
            }
            else
            {
                model.Projects.CloseProject();
            }
        }
    }
}
