/*
 * Shows the edit dialog for the current project. When the dialog returns true and the user then
 * picks a storage site, the project is saved there.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Dialogs;
using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectEdit", Keys.None)]
    sealed class ProjectEditCommand : WithProjectCommand
    {
        public ProjectEditCommand()
        {
            Title = Localization.LocalizeString("Edit Project Info", 430);
            Description = Localization.LocalizeString("Edit current project properties e.g. name and version", 431);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            // Assumes the model is an IMainEditor whose current project is not null.
            IProject project = ((IMainEditor)rce.GetModel()).Projects.Current.Project;
            IEditorPrompts prompts = rce.GetModel().Prompts;
            if (ProjectEditDialog.Edit(rce, project) &&
                await prompts.SelectStorageSiteWhereCanOpen<Form>() is IStorageSite s)
            {
                // The result of SaveProject is not checked, so a failed save ends the command
                // without further action here.
                SaveProject(rce, s, project);
            }
        }
    }
}
