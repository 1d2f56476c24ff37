/*
 * Adds new items either to a library selected in the project browser or to a project. With a
 * library selected, the user picks the storage site for the library's base, and the work is handed
 * to ExplorerAddItemCommand with that mutable library storage. Otherwise the project comes from
 * arguments or from the current project, and a storage site is chosen. Then AddManyItem runs with
 * the preset path and language, or, without arguments, a ProjectAddMenu is shown. Execute(args)
 * wraps the plain Execute in a using ArgsProvider so the arguments are attached around that call.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectAddItem", Keys.None)]
    sealed class ProjectAddItemCommand : WithProjectCommand, ICommandWithArgs<ProjectAddItemCommandArgs>
    {
        ProjectAddItemCommandArgs? ICommandWithArgs<ProjectAddItemCommandArgs>.Arguments { get; set; }

        public void Execute(ProjectAddItemCommandArgs args)
        {
            // The using declaration disposes the provider when this method returns, which is after
            // Execute has finished.
            using var _ = new ArgsProvider<ProjectAddItemCommandArgs>(this, args);
            Execute();
        }

        public ProjectAddItemCommand()
        {
            Title = Localization.LocalizeString("Add New Item To Project", 336);
            Description = Localization.LocalizeString("Add new item to project", 337);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            IEditorPrompts prompts = rce.GetModel().Prompts;

            // A selected library takes precedence over any arguments or current project.
            var library = rce.Browser.Project.SelectedLibrary;
            if (library is not null)
            {
                // All three conditions must hold: a site was chosen, QueryFast found storage at
                // the library base, and that storage is mutable. If any fails, nothing is added.
                if (await prompts.SelectStorageSiteOfUri(library.Base) is IStorageSite site &&
                      site.QueryFast(library.Base, library.LanguageSpec)
                    is IStorageSiteMutableLibrary storage)
                {
                    var args = new ExplorerCommandArgs(storage);
                    rce.ActiveCommands
                       .Find<ExplorerAddItemCommand>()
                       .Execute(args);
                }
                // Returns even when the site prompt was cancelled, so a selected library never
                // falls through to project-level adding.
                return;
            }

            // Stops silently if no project can be found or the user cancels the site prompt.
            if (!ProjectAddItemCommandArgs.TryGetProject(this, rce, out var project) ||
                await prompts.SelectStorageSiteWhereCanOpen<Form>() is not IStorageSite s)
                return;

            // check if we have predetermined arguments passed in
            if (ProjectAddItemCommandArgs.TryGetArgs(this, out var path, out var identity))
                await AddManyItem(rce, s, project, path, identity);
            else
                new ProjectAddMenu(rce, s, project).Show();
        }
    }

    /// <summary>
    /// Presets the target project, the path inside it and the language, letting the command skip
    /// its menu.
    /// </summary>
    readonly struct ProjectAddItemCommandArgs(IProject project, ProjectPath path, LanguageIdentity identity)
    {
        /// <summary>
        /// When no arguments are attached, both outs are null and the result is false.
        /// </summary>
        public static bool TryGetArgs(ICommandWithArgs<ProjectAddItemCommandArgs> command,
            out ProjectPath? path, out LanguageIdentity? identity)
        {
            path = null;
            identity = null;
            if (command.Arguments is ProjectAddItemCommandArgs args)
            {
                path = args.Path;
                identity = args.LanguageId;
                return true;
            }
            return false;
        }
        /// <summary>
        /// First tries to get the project from <paramref name="command"/> arguments, if it's null
        /// then gets it from the main editor.
        /// </summary>
        public static bool TryGetProject(ICommandWithArgs<ProjectAddItemCommandArgs> command,
            RCE rce, out IProject? project)
        {
            // The current project is only the fallback. Attached arguments replace it and make the
            // result true without checking args.Project.
            project = (rce.GetModel() as IMainEditor)?.Projects.Current?.Project;
            if (command.Arguments is ProjectAddItemCommandArgs args)
            {
                project = args.Project;
                return true;
            }
            return project is not null;
        }

        public IProject Project { get; } = project;
        public ProjectPath Path { get; } = path;
        public LanguageIdentity LanguageId { get; } = identity;
    }
}
