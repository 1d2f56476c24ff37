/*
 * Opens existing projects from four sources: a project passed in, a server given by arguments, a
 * server chosen at a prompt, or a dropped URI. The static drag helpers test a drop and describe
 * it. OpenFromDragArgs builds the project from the first URI and runs the command with
 * ProjectOpenArgs. ExecuteWith checks ProjectOpenArgs first, then ProjectServerCommandArgs, then
 * falls back to prompts. Every path that reaches OpenProject first awaits WaitLanguageReadyAsync
 * for that project.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.UI;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    /// <summary>
    /// Carries a project that is already created, so opening it needs no storage prompt.
    /// </summary>
    readonly struct ProjectOpenArgs
    {
        /// <summary>
        /// Without attached arguments, the out project is null and the result is false.
        /// </summary>
        public static bool TryGetProject(ICommandWithArgs<ProjectOpenArgs> command, out IProject? project)
        {
            project = null;
            if (command.Arguments is ProjectOpenArgs args)
            {
                project = args.Project;
                return true;
            }
            return false;
        }

        public IProject Project { get; }
        public ProjectOpenArgs(IProject project)
        {
            Project = project;
        }
    }
    /// <summary>
    /// Keys.Application is Eto's platform command modifier, so the shortcut is the application key
    /// plus Shift+O.
    /// </summary>
    [CommandId("editor.projectOpen", Keys.O | Keys.Application | Keys.Shift)]
    sealed class ProjectOpenCommand : WithEditorReadyNotEmbeddedCommand, ICommandWithArgs<ProjectOpenArgs>, ICommandWithArgs<ProjectServerCommandArgs>
    {
        /// <summary>
        /// Only the first dropped URI is checked. The drop counts as a project when storage can be
        /// created for it and at least one project server reads that storage.
        /// </summary>
        public static bool IsProjectUri(DragEventArgs e)
        {
            if (e.Data.Uris is { Length: > 0 } && e.Data.Uris[0] is Uri uri &&
                RhinoCode.StorageSites.TryCreateStorage(uri, out var stor) &&
                RhinoCode.ProjectServers.WhereReads(stor).FirstOrDefault() is not null)
            {
                return true;
            }
            return false;
        }

        public static void UpdateFromDragArgs(RCE b, DragEventArgs e)
        {
            // The move effect is set before the description check, so it applies even where drop
            // descriptions are unsupported.
            e.Effects = DragEffects.Move;
            if (!e.SupportsDropDescription)
                return;

            if (e.Data.Uris is null)
            {
                e.SetDropDescription("Unknown Language {0}");
                return;
            }

            e.SetDropDescription("Open Project {0}");
        }
        /// <summary>
        /// Repeats the checks of IsProjectUri on the first URI. Exceptions from creating the
        /// project or running the command are logged and reported.
        /// </summary>
        public static void OpenFromDragArgs(RCE rce, DragEventArgs e)
        {
            if (e.Data.Uris is { Length: > 0 } && e.Data.Uris[0] is Uri uri &&
                RhinoCode.StorageSites.TryCreateStorage(uri, out var storage) &&
                RhinoCode.ProjectServers.WhereReads(storage).FirstOrDefault() is IProjectServer server)
            {
                // Routes the drop through the registered command instance so the arguments reach
                // its ExecuteWith.
                ProjectOpenCommand command = rce.ActiveCommands.Find<ProjectOpenCommand>();
                try
                {
                    var project = server.CreateProject(storage);
                    var args = new ProjectOpenArgs(project);
                    command.Execute(args);
                }
                catch (Exception ex)
                {
                    RhinoCode.Logger.Error($"Error opening drag-dropped project | {ex}");
                    rce.NotifyError("Error Opening Project");
                }
            }
        }

        /// <summary>
        /// The two explicit Arguments properties are independent. Each Execute overload attaches
        /// only its own kind.
        /// </summary>
        ProjectOpenArgs? ICommandWithArgs<ProjectOpenArgs>.Arguments { get; set; }
        ProjectServerCommandArgs? ICommandWithArgs<ProjectServerCommandArgs>.Arguments { get; set; }

        public void Execute(ProjectOpenArgs args)
        {
            using var _ = new ArgsProvider<ProjectOpenArgs>(this, args);
            Execute();
        }
        public void Execute(ProjectServerCommandArgs args)
        {
            using var _ = new ArgsProvider<ProjectServerCommandArgs>(this, args);
            Execute();
        }

        public ProjectOpenCommand()
        {
            Title = Localization.LocalizeString("Open Project", 88);
            Description = Localization.LocalizeString("Open existing project", 89);
        }

        public override async Task ExecuteWith(RCE rce)
        {
            // A passed project skips every prompt.
            if (ProjectOpenArgs.TryGetProject(this, out var project))
            {
                await rce.GetModel().Prompts.WaitLanguageReadyAsync(project);
                OpenProject(rce, project);
                return;
            }

            var prompts = rce.GetModel().Prompts;
            // With server arguments, only the storage site is prompted.
            if(ProjectServerCommandArgs.TryGetPlatform(this, out var server))
            {
                if (await prompts.SelectStorageSiteWhereCanOpen<Form>() is IStorageSite s)
                {
                    await CreateAndOpenProject(rce, server, s);
                }
                return;
            }

            if (await prompts.SelectProjectServer() is IProjectServer selected)
            {
                // The site prompt title names the chosen server, for example "Open Project (X)"
                // for a server named X.
                string storage_title = string.Format(Localization.LocalizeString("Open Project ({0})", 90), selected.Id.Name);
                if (await prompts.SelectStorageSiteWhereCanOpen<Form>(storage_title) is IStorageSite s)
                {
                    await CreateAndOpenProject(rce, selected, s);
                }
            }
        }
        /// <summary>
        /// The nested try blocks split the messages. Failures while creating or opening the project
        /// report "creating", while failures opening the site or loading storage report "loading".
        /// The site context is disposed when the method ends.
        /// </summary>
        private static async Task CreateAndOpenProject(RCE rce, IProjectServer server, IStorageSite site)
        {
            try
            {
                using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
                // A null result from Load, such as a cancelled dialog, ends the method without
                // opening anything.
                if (ctx.Load(server.StorageFilters, Localization.LocalizeString("Open Project", 434)) is IStorage s)
                {
                    try
                    {
                        var project = server.CreateProject(s);
                        await rce.GetModel().Prompts.WaitLanguageReadyAsync(project);
                        OpenProject(rce, project);
                    }
                    catch (Exception ex)
                    {
                        RhinoCode.Logger.Error($"Error creating project | {ex}");
                        rce.NotifyError(Localization.LocalizeString("Error creating project", 92));
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error loading project | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error loading project", 93));
            }
        }
    }
}
