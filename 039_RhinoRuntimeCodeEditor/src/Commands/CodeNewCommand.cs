/*
 * Commands that add new codes to the editor. CodeNewCommand asks the editor's prompts to pick a
 * command from a subclass-built group aspect, then runs the chosen command.
 * CodeNewOfLanguageCommand creates a code from a registered language, and CodeNewOfTemplateCommand
 * adds a copy of a given code. Either one inserts after the current code or by plain add,
 * depending on its afterCurrent flag. CodeNewOfAtCommand runs a dialog to describe a script in a
 * site library, writes it to that library's storage when the site is mutable, and adds it to the
 * editor. Each Execute catches exceptions, logs them and pushes an error message under m_msgId.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class CodeNewCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// This flag is set once by the constructor and is protected so that derived commands can
        /// read it.
        /// </summary>
        protected readonly bool m_afterCurrent;

        /// <summary>
        /// Subclasses build the prompt aspect; Execute disposes it only after the selection and the
        /// chosen command have both finished.
        /// </summary>
        protected abstract SitePromptGroupsAspect<TEditor> CreateNewPromptAspect();

        protected CodeNewCommand(bool afterCurrent)
        {
            m_afterCurrent = afterCurrent;
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // CanExecute follows IsRunning, so a new code cannot be started while code is running.
            Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
        }

        public override async Task Execute(CancellationToken token)
        {
            try
            {
                using (var cmdsAspect = CreateNewPromptAspect())
                {
                    // A null selection ends Execute quietly, with no code added and no message
                    // shown.
                    var command = await m_editor.Prompts.SelectCommandAsync(cmdsAspect);
                    if (command is null) return;
                    // The chosen command runs inside the using block, so the prompt aspect stays
                    // alive until that command completes.
                    await command.Execute();
                }
            }
            catch (Exception exception)
            {
                RhinoCode.Logger.Error($"Error creating new code | {exception}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
        }

        protected virtual void OnModelChanged()
        {
            CanExecute = !m_editor.Codes.IsRunning;
        }
    }

    /// <summary>
    /// Adds a new code created by the language registered for a given identity.
    /// </summary>
    public abstract class CodeNewOfLanguageCommand<TEditor> : EditorCommand<TEditor>, IEditorLanguageCommand where TEditor : IEditor
    {
        protected readonly AddOptions m_options;
        protected readonly LanguageIdentity m_language;
        protected bool m_afterCurrent;

        public LanguageSpec LanguageSpec { get; }

        /// <summary>
        /// The editor is assigned here instead of through Bind. LanguageSpec is assigned from the
        /// identity, which relies on a conversion from LanguageIdentity to LanguageSpec.
        /// </summary>
        public CodeNewOfLanguageCommand(TEditor editor, LanguageIdentity identity, AddOptions addOptions, bool afterCurrent)
        {
            m_editor = editor;
            m_options = addOptions;
            m_afterCurrent = afterCurrent;
            m_language = identity;
            LanguageSpec = identity;
        }

        public override async Task Execute(CancellationToken token)
        {
            // If the language does not become ready, nothing is added and no message is shown;
            // only failures after this point reach the catch.
            if (await m_editor.Languages.WaitLanguageReadyAsync(LanguageSpec))
            {
                try
                {
                    // The language is looked up by identity at execute time, so the code comes
                    // from whichever language is registered under that identity when the command
                    // runs.
                    var code = RhinoCode.Languages.OfIdentity(m_language).CreateCode();
                    // When m_afterCurrent is true, the new code goes after the current code;
                    // otherwise it is added with TryAdd. Both calls use the constructor's
                    // m_options.
                    if (m_afterCurrent)
                    {
                        await m_editor.Codes.TryAddAfterCurrent(code, m_options);
                    }
                    else
                    {
                        await m_editor.Codes.TryAdd(code, m_options);
                    }
                }
                catch (Exception exception)
                {
                    RhinoCode.Logger.Error($"Error creating new code of \"{LanguageSpec}\" | {exception}");
                    m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                }
            }
        }
    }

    /// <summary>
    /// Adds a copy of a given code, which acts as a template, to the editor.
    /// </summary>
    public abstract class CodeNewOfTemplateCommand<TEditor> : EditorCommand<TEditor>, IEditorLanguageCommand where TEditor : IEditor
    {
        protected readonly AddOptions m_options;
        /// <summary>
        /// This id is unique to each command instance, and Execute pops it in its finally block.
        /// </summary>
        protected readonly Guid m_progMsgId = Guid.NewGuid();
        protected bool m_afterCurrent;
        protected ICode m_code;

        protected abstract string GetReadSourceProgressMessage();
        protected abstract string GetReadSourceErrorMessage();

        public LanguageSpec LanguageSpec { get; }

        public CodeNewOfTemplateCommand(TEditor editor, ICode code, AddOptions addOptions, bool afterCurrent)
        {
            m_editor = editor;
            m_code = code;
            m_options = addOptions;
            m_afterCurrent = afterCurrent;
            // LanguageSpec is copied from the template code so the command reports the template's
            // language.
            LanguageSpec = code.LanguageSpec;
        }

        public override async Task Execute(CancellationToken token)
        {
            try
            {
                // The copy is added with an AddOptions.New() value created on each call.
                if (m_afterCurrent)
                {
                    await m_editor.Codes.TryAddCopyAfterCurrent(m_code, AddOptions.New());
                }
                else
                {
                    await m_editor.Codes.TryAddCopy(m_code, AddOptions.New());
                }   
            }
            catch (Exception exception)
            {
                RhinoCode.Logger.Error($"Error creating code | {exception}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
            finally
            {
                // This runs after both success and failure, so the progress message id is always
                // popped once the add ends.
                m_editor.Messages.Pop(m_progMsgId);
            }
        }
    }

    /// <summary>
    /// Creates a new script at a library path through a dialog and adds it to the editor. The
    /// generic parameters let subclasses choose the create aspect, the library type and the dialog
    /// type.
    /// </summary>
    public abstract class CodeNewOfAtCommand<TEditor, TParent, TAspect, TLibrary, TDialog> : EditorCommand<TEditor, TParent>
        where TEditor : IEditor
        where TAspect : IScriptCreateAspect
        where TLibrary : Storage.IStorageSiteLibrary
        where TDialog : IEditorDialog
    {
        protected readonly ISiteAspect m_aspect;
        protected readonly AddOptions m_options = AddOptions.Default();
        protected readonly ILibraryPath m_path;
        protected readonly LanguageIdentity m_language;

        protected abstract TAspect CreateTestCreateAspect(LanguageIdentity language, TLibrary library, ILibraryPath path);
        protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);

        public CodeNewOfAtCommand(TEditor editor, ISiteAspect aspect, ILibraryPath path, LanguageIdentity langId)
        {
            m_editor = editor;
            m_aspect = aspect;
            m_language = langId;
            m_path = path;
            // CanExecute is fixed at construction from IsMutable and is not bound to later
            // changes.
            CanExecute = aspect.IsMutable;
        }

        public override async Task Execute(TParent parent, CancellationToken token)
        {
            try
            {
                // If the site cannot supply a library of type TLibrary, the command ends with no
                // message.
                if (!m_aspect.TryGetLibrary(out TLibrary library))
                {
                    return;
                }

                // The two using statements dispose the dialog first and then the create aspect, in
                // reverse order of creation.
                using (var createVM = CreateTestCreateAspect(m_language, library, m_path))
                using (var dialog = BeginDialog(parent, createVM))
                {
                    dialog.Open();
                    // A canceled dialog ends the command before any language wait or code
                    // creation.
                    if (dialog.IsCanceled)
                    {
                        return;
                    }

                    // Readiness is checked only after the dialog is accepted. If the language is
                    // not ready, nothing is created and no message is shown.
                    if (!await m_editor.Languages.WaitLanguageReadyAsync(m_language))
                    {
                        return;
                    }

                    // When the aspect cannot produce a code, an error message is pushed but
                    // nothing is logged.
                    if (!createVM.TryGet(out var code))
                    {
                        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                        return; 
                    }

                    var script = code.CreateCode();

                    // Storage is written only when the site is mutable; otherwise the script is
                    // still added to the editor without being stored.
                    if (m_aspect.TryGetMutable(out Storage.IStorageSiteLibraryMutable mutable))
                    {
                        var storage = mutable.Load(code.Uri);
                        script.Store(storage);
                    }

                    // The script is added with AddOptions.Default() from m_options and is not
                    // placed after the current code.
                    await m_editor.Codes.TryAdd(script, m_options);
                }
            }
            catch (Exception exception)
            {
                RhinoCode.Logger.Error($"Error adding new code to site library | {exception}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
        }

        protected virtual void EndDialog(TDialog dialog)
        {
        }
    }
}
