/*
 * Opens codes in the editor. CodeOpenCommand asks for a storage site, opens it with a subclass
 * theme, and loads one storage through file filters built from registered languages and project
 * servers. CodeOpenOneCommand opens a code it was given. Both send a URI that has a registered
 * project server to the main editor's projects; anything else is added after the current code.
 * Failures are logged and pushed as error messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Servers;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class CodeOpenCommand<TEditor, TParent> : EditorCommand<TEditor, TParent> where TEditor : IEditor
    {
        protected abstract StorageSiteTheme GetStorageSiteTheme();
        protected abstract string GetOpenPrompt();
        protected abstract string GetAnyFilterDescription();

        protected CodeOpenCommand()
        {
            // The command is always enabled and is not bound to any model property.
            CanExecute = true;
        }

        public override async Task Execute(TParent parent, CancellationToken token)
        {
            try
            {
                var site = await m_editor.Prompts.SelectStorageSite();
                // If no site is chosen, the command does nothing.
                if (!(site is null))
                {
                    // The site context stays open until the load and the following project open or
                    // code add have finished, and is disposed afterwards.
                    using (var ctx = site.Open(parent, GetStorageSiteTheme()))
                    {
                        var storage = ctx.Load(GetStorageFilters(), GetOpenPrompt());
                        if (storage != null)
                        {
                            // A project is opened only when the editor is an IMainEditor, the URI
                            // is non-null and a project server claims the URI. In any other case,
                            // such as a non-main editor, the storage is opened as a plain code.
                            if (m_editor is IMainEditor main && storage.Uri is not null && RhinoCode.ProjectServers.HasServerFor(storage.Uri))
                            {
                                await main.Projects.Open(storage.Uri);
                            }
                            else
                            {
                                // The loaded storage is added by URI through a StorageEntry, after
                                // the current code.
                                var entry = new StorageEntry(storage.Uri);
                                await m_editor.Codes.TryAddAfterCurrent(entry);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                RhinoCode.Logger.Error($"Error opening code | {exception}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
        }

        /// <summary>
        /// Builds the open-dialog filters. The first filter merges every language and server
        /// extension under the "any" description. It is followed by each language's specifiers and
        /// then each server filter. For example, two languages with one specifier each and one
        /// server give 1 + 2 + 1 = 4 filters.
        /// </summary>
        protected IEnumerable<IStorageFilter> GetStorageFilters()
        {
            // Only languages registered with a text editor supply filters.
            var languages = RhinoCode.Languages.QueryRegisteredWithTextEditor();
            var languageFilters = StorageExtensionFilter.OfLanguages(languages);
            var serversFilters = StorageExtensionFilter.OfServers(RhinoCode.ProjectServers.Query());
            var mergedFilter = StorageExtensionFilter.Merge(
                languageFilters.Concat(serversFilters),
                GetAnyFilterDescription());
            return new IStorageFilter[] { mergedFilter }
                .Concat(languages.SelectMany(e => e.Specifiers))
                .Concat(serversFilters);
        }
    }

    public abstract class CodeOpenOneCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
    {
        protected readonly ICode m_code;
        /// <summary>
        /// This id is unique to each command instance and is popped in Execute's finally block.
        /// </summary>
        protected readonly Guid m_progMsgId = Guid.NewGuid();

        protected CodeOpenOneCommand(TEditor editor, ICode code)
        {
            m_editor = editor;
            m_code = code;
            CanExecute = true;
        }

        public override async Task Execute(CancellationToken token)
        {
            try
            {
                // The routing test matches CodeOpenCommand's: a project server for the code's URI,
                // together with a main editor, opens it as a project.
                if (m_editor is IMainEditor main && m_code.Uri is not null && RhinoCode.ProjectServers.HasServerFor(m_code.Uri))
                {
                    await main.Projects.Open(m_code.Uri);
                }
                else
                {
                    // Otherwise the code object itself is added after the current code with
                    // default options.
                    await m_editor.Codes.TryAddAfterCurrent(m_code, AddOptions.Default());
                }
            }
            catch (Exception exception)
            {
                RhinoCode.Logger.Error($"Error opening one code | {exception}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
            finally
            {
                m_editor.Messages.Pop(m_progMsgId);
            }
        }
    }
}
