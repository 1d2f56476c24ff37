/*
 * Creates a new project on a project server, saves it to a user-chosen location, and opens it. The
 * server comes from arguments, or from a prompt when no arguments are attached. CreateProject only
 * proceeds when the server yields a project, a site is picked and SaveProject succeeds. It then
 * fills in the identity, opens the project, and runs ProjectEditCommand so the user can adjust its
 * info. Storage errors and other exceptions are logged and shown as notifications.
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
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectCreate", Keys.None)]
    sealed class ProjectCreateCommand : WithEditorReadyNotEmbeddedCommand, ICommandWithArgs<ProjectServerCommandArgs>
    {
        ProjectServerCommandArgs? ICommandWithArgs<ProjectServerCommandArgs>.Arguments { get; set; }

        public void Execute(ProjectServerCommandArgs args)
        {
            using var _ = new ArgsProvider<ProjectServerCommandArgs>(this, args);
            Execute();
        }

        public ProjectCreateCommand()
        {
            Title = Localization.LocalizeString("Create Project", 81);
            Description = Localization.LocalizeString("Create new project", 82);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            // Attached server arguments skip the server prompt entirely.
            if(ProjectServerCommandArgs.TryGetPlatform(this, out var server))
            {
                await CreateProject(rce, server);
            }
            else if(await rce.GetModel().Prompts.SelectProjectServer() is IProjectServer s)
            {
                await CreateProject(rce, s);
            }
        }
        private static async Task CreateProject(RCE rce, IProjectServer server)
        {
            try
            {
                var prompts = rce.GetModel().Prompts;
                // The project is created before the site prompt. Cancelling the prompt or a failed
                // save means the project is never opened.
                if (server.CreateProject() is IProject project &&
                    await prompts.SelectStorageSiteWhereCanOpen<Form>() is IStorageSite s &&
                    WithProjectCommand.SaveProject(rce, s, project))
                {
                    // The name is taken from the storage title after saving. For example, a title
                    // of "MyTools.proj" gives the name "MyTools".
                    project.Identity.Name = Path.GetFileNameWithoutExtension(project.Storage.Title);
                    project.Identity.Version = ProjectVersion.Default;
                    // Only the first registered publisher is used. With none registered, the
                    // publisher value is left untouched.
                    var publisher = RCE.Publishers.FirstOrDefault();
                    if (publisher is not null)
                        project.Identity.Publisher = publisher;

                    ((IMainEditor)rce.GetModel()).Projects.OpenProject(project);

                    await rce.ActiveCommands.Execute<ProjectEditCommand>();
                }
            }
            catch (StorageException ex)
            {
                // StorageException is caught ahead of the general handler so storage failures get
                // their own message.
                RhinoCode.Logger.Error($"Error saving code | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error saving script", 86));
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error adding command | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error adding command", 87));
            }
        }
    }
}
