/*
 * Provides the base for file-explorer commands, which stay enabled except while code is restoring,
 * running, debugging or profiling. It adds shared helpers to rename or delete a stored script,
 * read explorer arguments and build an add-script menu. Rename and remove act on a mutable storage
 * library and report failures through editor notifications. The TryGet helpers read arguments only
 * when the concrete command implements the matching ICommandWithArgs interface. The add menu lists
 * registered executable languages with a text editor and passes the chosen one to a
 * caller-supplied action.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Menus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithExplorerCommand : BaseCommand
    {
        /// <summary>
        /// No initializer, so it keeps its default; UpdateOptions does nothing.
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }

        public override StateScope StateScope { get; protected set; }
            = StateScope.CurrentStateChange;

        public override void UpdateOptions(RCE rce)
        {
        }

        public override void UpdateState(RCE rce)
        {
            var state = rce.ActiveState.CurrentState;
            switch (state)
            {
                // Unlike the editor-ready commands, Initializing and Idling keep these enabled
                // through the default branch.
                case EditorState.RestoringCode:
                case EditorState.PlayingCode:
                case EditorState.PlayingForeverCode:
                case EditorState.DebuggingCode:
                case EditorState.ProfilingCode:
                    Enabled = false;
                    break;
                default:
                    Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Shows a modal rename dialog for the code and, once it is confirmed, moves the stored
        /// file to the new URI.
        /// </summary>
        public static void RenameItem(RCE rce, IStorageSiteMutableLibrary storedLib, ICode code)
        {
            if (rce.GetModel() is not null)
            {
                var registered = RhinoCode.Languages.QueryRegistered();
                // When no registered language matches the code, even inexactly, no dialog is
                // shown.
                var value = registered.QueryLatest(code, exact: false);
                if (value is null)
                    return;

                using var scriptVM = new ScriptRenameVM(value.Id, code);
                var renameDialog = new EditorRenameDialog(rce, scriptVM);

                // dynamically bind theme in case of changes
                renameDialog.ThemeBinding.Bind(ThemeRegistry.Service, t => t.CurrentTheme);

                renameDialog.ShowModal();

                // Cancelling leaves storage untouched.
                if (renameDialog.Canceled)
                    return;

                try
                {
                    // rename file here if necessary
                    var uri = scriptVM.GetScript().Uri;
                    if (uri is not null)
                    {
                        var oldUri = code.Uri;
                        // The move happens only when the old and new URIs are both absolute; a
                        // relative or missing URI skips it without notice.
                        if (oldUri is not null && oldUri.IsAbsoluteUri && uri.IsAbsoluteUri)
                            storedLib.Move(oldUri, uri);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged with both names and shown to the user as a localized
                    // error instead of being thrown.
                    RhinoCode.Logger.Error($"Error renaming file {code.Uri} -> \"{scriptVM.ScriptTitle}\" | {ex}");
                    rce.NotifyError(Localization.LocalizeString("Error Renaming File", 5));
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the code's URI from the library; a null library
        /// returns before any prompt.
        /// </summary>
        public static void RemoveItem(RCE rce, IStorageSiteMutableLibrary? storedLib, ICode code)
        {
            if (storedLib is null)
                return;

            var dr = rce.PromptQuestion(string.Format(
                Localization.LocalizeString("Are you sure you want to delete \"{0}\"?", 62), code.Title),
                MessageBoxType.Question);
            if (dr == DialogResult.Yes)
            {
                var removed = storedLib.Remove(code.Uri);
                // A false result from the library is shown as an error.
                if (!removed)
                    rce.NotifyError(Localization.LocalizeString("Error removing script", 63));
            }
        }

        protected static Uri? GetAbsoluteUri(ILibrary library, ILibraryPath path)
        {
            var uri = path.Uri;
            if (!uri.IsAbsoluteUri)
                uri = new Uri(library.Base, uri);

            return uri;
        }

        /// <summary>
        /// Succeeds only when this command takes explorer path arguments and they are set;
        /// otherwise both outs are null and it returns false.
        /// </summary>
        protected bool TryGetLibraryPathFromArgs(out IStorageSiteMutableLibrary storedLib, out ILibraryPath path)
        {
            storedLib = null!;
            path = null!;

            if (this is ICommandWithArgs<ExplorerPathCommandArgs> execPath)
            {
                var execPathArgs = execPath.Arguments;
                if (execPathArgs.HasValue)
                {
                    storedLib = execPathArgs.Value.StoredLibrary;
                    path = execPathArgs.Value.Path;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works like the path variant, but for explorer item arguments that carry a code.
        /// </summary>
        protected bool TryGetLibraryCodeFromArgs(out IStorageSiteMutableLibrary storedLib, out ICode code)
        {
            storedLib = null!;
            code = null!;

            if (this is ICommandWithArgs<ExplorerItemCommandArgs> execCode)
            {
                var execCodeArgs = execCode.Arguments;
                if (execCodeArgs.HasValue)
                {
                    storedLib = execCodeArgs.Value.StoredLibrary;
                    code = execCodeArgs.Value.Code;
                    return true;
                }
            }
            return false;
        }

        protected sealed class ExplorerAddMenu : CommandContextMenu
        {
            /// <summary>
            /// Lists each registered executable language with a text editor and, on selection,
            /// awaits the action with the captured editor, library and path.
            /// </summary>
            public ExplorerAddMenu(RCE rce, IStorageSiteMutableLibrary storedLib, ILibraryPath path, Func<RCE, IStorageSiteMutableLibrary, ILibraryPath, LanguageIdentity, Task> action)
            {
                BuildLanguageMenu(this,
                    RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor().Select(e => e.Id),
                    async (language) =>
                    {
                        await action(rce, storedLib, path, language);
                    });

                UpdateTheme();
            }
        }
    }
}
