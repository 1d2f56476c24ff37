/*
 * Shared base and helpers for project commands. Static methods add scripts, libraries and shared
 * resources to a project, edit items, remove them after a yes/no prompt, and store the project.
 * Each helper logs to RhinoCode.Logger and reports failures to the user through rce.NotifyError
 * rather than throwing. The commands are enabled only while editing or debugging with an open
 * project. ProjectAddMenu builds a context menu whose items call the add helpers with the site and
 * project captured when the menu is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eto.Forms;
using Eto.Drawing;

using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Printing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.UI;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Editor.Dialogs;

namespace RhinoCodeEditor.Editor.Commands;

internal abstract class WithProjectCommand : WithEditorReadyNotEmbeddedCommand
{
    /// <summary>
    /// Loads entries from the site using the language of the target path, then adds them through
    /// the overload that takes entries.
    /// </summary>
    public static Task AddManyItem(RCE rce, IStorageSite site, IProject project, ProjectPath path)
    {
        return AddManyItem(rce, project, path, LoadManyCode(rce, site, path.LanguageSpec));
    }

    /// <summary>
    /// Same as the overload above, except the loaded entries are picked by the given language
    /// identity instead of the path's language.
    /// </summary>
    public static Task AddManyItem(RCE rce, IStorageSite site, IProject project, ProjectPath path, LanguageIdentity identity)
    {
        return AddManyItem(rce, project, path, LoadManyCode(rce, site, identity));
    }

    /// <summary>
    /// Adds each entry to the project at path and opens it after the current code. Entries whose
    /// language is not ready are skipped. One try block wraps the whole loop, so the first
    /// exception stops the batch. Entries added before it stay in the project, and the error is
    /// logged and shown instead of rethrown. Returns without doing anything when the model is null.
    /// </summary>
    public static async Task AddManyItem(RCE rce, IProject project, ProjectPath path, IEnumerable<StorageEntry> entries)
    {
        if (rce.GetModel() is not { } vm)
            return;

        try
        {
            foreach (var entry in entries)
            {
                if (await vm.Prompts.WaitLanguageReadyAsync(entry))
                {
                    var code = project.Add(path, entry);
                    // Looks up the latest registered language for the added code's spec to learn
                    // which kind of editor it uses.
                    var entry0 = RhinoCode.Languages.QueryRegistered().QueryLatest(code.LanguageSpec);

                    // The code is already in the project here; continuing only skips opening it,
                    // so later entries in the batch are still added.
                    if (entry0 is { Capabilities.EditorKind: EditorKind.ExternalProcess } && !rce.ActiveOptions.AutoOpenExternEditors)
                        continue;

                    // Reached only for languages not edited in an external process, or when the
                    // options ask for external editors to open automatically.
                    vm.Codes.TryAddAfterCurrent(code);
                    RhinoCode.Logger.Info($"Added {code} to active project");
                }
            }
        }
        catch (LibraryCodeExistsException lcee)
        {
            RhinoCode.Logger.Error($"Error re-adding code that already exists in project  | {lcee}");
            rce.NotifyError(Localization.LocalizeString("Script already exists in project", 85));
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error adding code to project  | {e}");
            rce.NotifyError(Localization.LocalizeString("Error adding script", 94));
        }
    }

    /// <summary>
    /// Asks the site for a library location; cancelling returns without change. The latest language
    /// matching identity creates the library, which is added to the project. The project browser is
    /// then refreshed.
    /// </summary>
    public static async Task AddLibrary(RCE rce, IStorageSite site, IProject project, LanguageIdentity identity)
    {
        using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
        if (ctx.GetPath(Localization.LocalizeString("Select Library", 490)) is { } libraryUri)
        {
            try
            {
                // Waits for the language before querying it; the lookup below, not this call's
                // result, decides whether the missing-language notice is shown.
                await rce.GetModel().Prompts.WaitLanguageReadyAsync(identity);
                if (RhinoCode.Languages.QueryLatest(identity) is { } language)
                {
                    var library = language.CreateLibrary(libraryUri);
                    project.Libraries.Add(library);
                    rce.Browser.Project.RefreshProject();

                    RhinoCode.Logger.Info($"Added library {library} to active project");
                }
                else
                {
                    rce.NotifyMissingLanguage(identity);
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error adding library of {identity} | {e}");
                rce.NotifyError(string.Format(
                    Localization.LocalizeString("Error adding library of \"{0}\"", 512), identity));
            }
        }
    }

    /// <summary>
    /// Adds a single resource chosen through TryLoadResource; when nothing is loaded, the project
    /// is left untouched.
    /// </summary>
    public static void AddResource(RCE rce, IStorageSite site, IProject project)
    {
        if (TryLoadResource(rce, site, out var resource))
        {
            try
            {
                project.Resources.Add(resource.Uri);
                RhinoCode.Logger.Info($"Added {resource.Uri} to active project");
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error adding resource to project  | {e}");
                rce.NotifyError(Localization.LocalizeString("Error adding shared file", 485));
            }
        }
    }

    /// <summary>
    /// Unlike AddManyItem, each entry has its own try block, so a failing resource is reported and
    /// the rest are still added. One call can therefore show several error notices.
    /// </summary>
    public static void AddManyResource(RCE rce, IStorageSite site, IProject project)
    {
        var entries = LoadManyResource(rce, site);
        foreach (var entry in entries)
        {
            try
            {
                project.Resources.Add(entry.Uri);
                RhinoCode.Logger.Info($"Added {entry.Uri} to active project");
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error adding resource to project  | {e}");
                rce.NotifyError(Localization.LocalizeString("Error adding shared file", 485));
            }
        }
    }

    /// <summary>
    /// Opens the edit dialog. When the dialog reports a change, the new title is copied onto every
    /// open code in the model whose id matches the item's. A null project or item makes this a
    /// no-op.
    /// </summary>
    public static void EditItem(RCE rce, IProject? project, ProjectCode? item)
    {
        if (project is null || item is null) return;

        try
        {
            if (ProjectEditCodeDialog.Edit(rce, project, item))
            {
                foreach (var i in rce.GetModel().Codes)
                {
                    if (i.Code.Id == item.Id)
                    {
                        i.Code.SetTitle(item);
                    }
                }
            }
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error editing code with id {item.Id} in active project | {e}");
            rce.NotifyError(Localization.LocalizeString("Error editing script", 186));
        }
    }

    /// <summary>
    /// Removal happens only on an explicit Yes, and the prompt names the path by its endpoint
    /// title. Null arguments return before any prompt.
    /// </summary>
    public static void RemovePath(RCE rce, IProject? project, ProjectPath? path)
    {
        if (project is null || path is null) return;

        if (rce.PromptQuestion(string.Format(
                Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 187),
                path.Uri.GetEndpointTitle()),
                MessageBoxType.Question, false, false) == DialogResult.Yes
            )
        {
            try
            {
                project.Remove(path);
                RhinoCode.Logger.Info($"Removed {path} from active project");
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error removing path with id {path} from active project | {e}");
                rce.NotifyError(Localization.LocalizeString("Error removing path", 421));
            }
        }
    }

    /// <summary>
    /// Removes by id after confirmation. A LibraryCodeMissingException is caught before the general
    /// handler and gets its own message saying the script is not in the project.
    /// </summary>
    public static void RemoveItem(RCE rce, IProject? project, ProjectCode? item)
    {
        if (project is null || item is null) return;

        if (rce.PromptQuestion(string.Format(
                Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 187), item.Title),
                MessageBoxType.Question, false, false) == DialogResult.Yes)
        {
            try
            {
                project.Remove(item.Id);
                RhinoCode.Logger.Info($"Removed {item} from active project");
            }
            catch (LibraryCodeMissingException lcme)
            {
                RhinoCode.Logger.Error($"Error removing missing code from project  | {lcme}");
                rce.NotifyError(Localization.LocalizeString("Script is not in project", 250));
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error removing code with id {item.Id} from active project | {e}");
                rce.NotifyError(Localization.LocalizeString("Error removing script", 421));
            }
        }
    }

    /// <summary>
    /// Removes the resource by id from the project's resource list after confirmation; any failure
    /// is logged and reported.
    /// </summary>
    public static void RemoveResource(RCE rce, IProject? project, ProjectResource? resource)
    {
        if (project is null || resource is null) return;

        if (rce.PromptQuestion(string.Format(
                Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 513), resource.Title),
                MessageBoxType.Question, false, false) == DialogResult.Yes)
        {
            try
            {
                project.Resources.Remove(resource.Id);
                RhinoCode.Logger.Info($"Removed {resource} from active project");
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error removing resource with id {resource.Id} from active project | {e}");
                rce.NotifyError(Localization.LocalizeString("Error removing item", 514));
            }
        }
    }

    /// <summary>
    /// Writable existing storage is stored in place, and failures there are logged and reported; a
    /// ProjectReadOnlyStorageException shows its own message. A null or read-only storage instead
    /// asks the site for a new location. Only that second path returns true, after storing. The
    /// in-place path, a cancelled prompt and any failure all reach the final false.
    /// </summary>
    public static bool SaveProject(RCE rce, IStorageSite site, IProject project)
    {
        // The pattern fails when Storage is null as well as when it is read-only, so both cases go
        // to the save prompt.
        if (project.Storage is { IsReadOnly: false })
        {
            try
            {
                project.Store();
            }
            catch (ProjectReadOnlyStorageException prose)
            {
                RhinoCode.Logger.Error($"Error storing project to readonly storage | {prose}");
                rce.NotifyError(prose.Message);
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error storing project | {e}");
                rce.NotifyError(Localization.LocalizeString("Error saving project", 422));
            }
        }
        else
        {
            try
            {
                using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
                // The suggested name is the project identity's name. A cancelled dialog yields
                // null and falls through to return false.
                if (ctx.Store(project.Server.StorageFilters,
                        Localization.LocalizeString("Save Project", 98),
                        project.Identity.Name) is { } storage)
                {
                    project.Store(storage);
                    return true;
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error saving project | {e}");
                rce.NotifyError(Localization.LocalizeString("Error saving project", 99));
            }
        }

        return false;
    }

    /// <summary>
    /// Always prompts for a new location, whatever the current storage is. Returns true only when a
    /// location is chosen and the project is stored there.
    /// </summary>
    public static bool SaveProjectAs(RCE rce, IStorageSite site, IProject project)
    {
        try
        {
            using var ctx = site.Open(rce, ThemeRegistry.StorageSiteTheme);
            if (ctx.Store(project.Server.StorageFilters,
                    Localization.LocalizeString("Save Project As", 592),
                    project.Identity.Name) is { } storage)
            {
                project.Store(storage);
                return true;
            }
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error saving project as | {e}");
            rce.NotifyError(Localization.LocalizeString("Error saving project", 99));
        }

        return false;
    }

    /// <summary>
    /// Keeps the enabled state from the base and further requires the editing or debugging state;
    /// every other state disables the command.
    /// </summary>
    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);

        switch (rce.ActiveState.CurrentState)
        {
            case EditorState.Editing or EditorState.Debugging:
                // A model that is not an IMainEditor makes the comparison false, which disables
                // the command.
                Enabled = Enabled && (rce.GetModel() as IMainEditor)?.Projects.HasProject == true;
                break;
            default:
                Enabled = false;
                break;
        }
    }

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveProjectChange;

    /// <summary>
    /// Context menu in three groups split by separators: add scripts under each path, add a library
    /// per language, and add shared resources.
    /// </summary>
    public sealed class ProjectAddMenu : CommandContextMenu
    {
        public Template Template { get; private set; }

        public ProjectAddMenu(RCE rce, IStorageSite site, IProject project)
        {
            // Lists the paths under the project's first path; First throws
            // InvalidOperationException when the project has no paths.
            foreach (var path in project.Traverse(project.GetPaths().First()).GetPaths())
            {
                var item = new CommandMenuItem(string.Empty)
                {
                    Text = string.Format(
                        Localization.LocalizeString("Add {0}", 473),
                        path.Uri.GetEndpointTitle()
                    ),
                    ToolTip = Localization.LocalizeString("Add script to project", 507)
                };
                // Each handler captures its own loop variable, so clicking adds scripts under that
                // item's path.
                item.Click += async (_, _) => await AddManyItem(rce, site, project, path);
                // An item gets an icon only when the active theme has one for the path; otherwise
                // it shows text alone.
                if (ThemeRegistry.ActiveTheme.TryGetIcon(path,
                            out Icon icon, IconStyle.Default, IconSize.Compact))
                {
                    item.Image = icon;
                }
                Items.Add(item);
            }

            Items.Add(new SeparatorMenuItem());

            // One item per language returned by QueryRegisteredExecutableWithTextEditor, labelled
            // through GetNameWithMajor.
            foreach (var identity in RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor().Select(e => e.Id))
            {
                var item = new CommandMenuItem(string.Empty)
                {
                    Text = string.Format(
                        Localization.LocalizeString("Add {0} Library", 523),
                        identity.GetNameWithMajor()
                    ),
                    ToolTip = Localization.LocalizeString("Add shared library to project", 540)
                };
                item.Click += async (_, _) => await AddLibrary(rce, site, project, identity);
                if (ThemeRegistry.ActiveTheme.TryGetIcon(identity,
                            out Icon icon, IconStyle.Default, IconSize.Compact))
                {
                    item.Image = icon;
                }
                Items.Add(item);
            }

            Items.Add(new SeparatorMenuItem());
            // Unlike the items above, this one is created with a non-empty id, and it is the only
            // item on which UpdateTheme is called.
            var sharedItem = new CommandMenuItem("editor.browsers.folder.data")
            {
                Text = Localization.LocalizeString("Add Shared/", 551),
                ToolTip = Localization.LocalizeString("Add shared resource(s) to project", 591),
            };
            sharedItem.Click += (_, _) => AddManyResource(rce, site, project);
            Items.Add(sharedItem);

            sharedItem.UpdateTheme();
        }
    }
}
