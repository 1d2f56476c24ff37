/*
 * Adds a new library to a project for a language supplied through arguments. ExecuteWith needs
 * three things before calling AddLibrary: a project (from arguments or the current project), the
 * argument-supplied language identity, and a storage site chosen by the user. Execute(args)
 * attaches the arguments through a using ArgsProvider around the plain Execute.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using System;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectAddLibrary", Keys.None)]
    sealed class ProjectAddLibraryCommand : WithProjectCommand, ICommandWithArgs<ProjectAddLibraryCommandArgs>
    {
        ProjectAddLibraryCommandArgs? ICommandWithArgs<ProjectAddLibraryCommandArgs>.Arguments { get; set; }

        public void Execute(ProjectAddLibraryCommandArgs args)
        {
            // The provider is disposed when this method returns, after Execute has run.
            using var _ = new ArgsProvider<ProjectAddLibraryCommandArgs>(this, args);
            Execute();
        }

        public ProjectAddLibraryCommand()
        {
            Title = Localization.LocalizeString("Add New Project Library", 586);
            Description = Localization.LocalizeString("Add new library to active project", 587);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            var identity = default(LanguageIdentity);
            IEditorPrompts prompts = rce.GetModel().Prompts;
            // The `&&` chain short-circuits, so the site prompt appears only after both argument
            // checks pass. Invoked without arguments, the command does nothing, because TryGetArgs
            // returns false.
            if (ProjectAddLibraryCommandArgs.TryGetProject(this, rce, out var project) &&
                ProjectAddLibraryCommandArgs.TryGetArgs(this, out identity) &&
                await prompts.SelectStorageSiteWhereCanOpen<Form>() is IStorageSite s)
            {
                await AddLibrary(rce, s, project, identity);
            }
        }
    }

    /// <summary>
    /// Pairs the target project with the language for the new library.
    /// </summary>
    readonly struct ProjectAddLibraryCommandArgs(IProject project, LanguageIdentity identity)
    {
        public static bool TryGetProject(ICommandWithArgs<ProjectAddLibraryCommandArgs> command,
            RCE rce, out IProject? project)
        {
            // The current project is the fallback. Attached arguments override it and give true
            // regardless of args.Project.
            project = (rce.GetModel() as IMainEditor)?.Projects.Current?.Project;
            if (command.Arguments is ProjectAddLibraryCommandArgs args)
            {
                project = args.Project;
                return true;
            }
            return project is not null;
        }
        /// <summary>
        /// Without attached arguments, identity is null and the result is false.
        /// </summary>
        public static bool TryGetArgs(ICommandWithArgs<ProjectAddLibraryCommandArgs> command,
            out LanguageIdentity? identity)
        {
            identity = null;
            if (command.Arguments is ProjectAddLibraryCommandArgs args)
            {
                identity = args.LanguageId;
                return true;
            }
            return false;
        }

        public IProject Project { get; } = project;
        public LanguageIdentity LanguageId { get; } = identity;
    }
}
