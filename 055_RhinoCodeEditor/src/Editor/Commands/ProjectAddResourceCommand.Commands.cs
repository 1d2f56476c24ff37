/*
 * Adds shared resources to a project. The project comes from attached arguments when present,
 * otherwise from the current project. After the user picks a storage site, AddManyResource does
 * the work. Execute(args) attaches the arguments through a using ArgsProvider around the plain
 * Execute.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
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
    [CommandId("editor.projectAddResource", Keys.None)]
    sealed class ProjectAddResourceCommand : WithProjectCommand, ICommandWithArgs<ProjectAddResourceCommandArgs>
    {
        ProjectAddResourceCommandArgs? ICommandWithArgs<ProjectAddResourceCommandArgs>.Arguments { get; set; }

        public void Execute(ProjectAddResourceCommandArgs args)
        {
            // Disposal at the end of this method follows the Execute call.
            using var _ = new ArgsProvider<ProjectAddResourceCommandArgs>(this, args);
            Execute();
        }

        public ProjectAddResourceCommand()
        {
            Title = Localization.LocalizeString("Add New Project Shared Resource", 588);
            Description = Localization.LocalizeString("Add new shared resource to active project", 589);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            IEditorPrompts prompts = rce.GetModel().Prompts;
            // Nothing happens when no project is found or the site prompt returns no site.
            if (ProjectAddResourceCommandArgs.TryGetProject(this, rce, out var project) &&
                await prompts.SelectStorageSiteWhereCanOpen<Form>() is IStorageSite s)
            {
                AddManyResource(rce, s, project);
            }
        }
    }

    /// <summary>
    /// Carries only the project that should receive the resource.
    /// </summary>
    readonly struct ProjectAddResourceCommandArgs(IProject project)
    {
        public static bool TryGetProject(ICommandWithArgs<ProjectAddResourceCommandArgs> command,
            RCE rce, out IProject? project)
        {
            // Arguments take priority over the current project. When they are present the result
            // is true even if the current project is null.
            project = (rce.GetModel() as IMainEditor)?.Projects.Current?.Project;
            if (command.Arguments is ProjectAddResourceCommandArgs args)
            {
                project = args.Project;
                return true;
            }
            return project is not null;
        }
        public IProject Project { get; } = project;
    }
}
