using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Open all of the available site library <see cref="ILibraryItem"/>'s
    /// selected in the site library.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TAspect">
    /// The site aspect type.
    /// </typeparam>
    public abstract class SiteOpenSelectedCommand<TEditor, TAspect> : LibraryCommand<TEditor, TAspect>
        where TEditor : IEditor
        where TAspect : ISiteAspect
    {
        /// <summary>
        /// Always hold onto <see cref="AddOptions"/>.
        /// </summary>
        /// <remarks>
        /// Not that this isn't exposed publicly unless the concrete type implements
        /// something that gives access to itself, like <see cref="IOneCommand{T}"/>
        /// </remarks>
        protected readonly AddOptions m_options;

        /// <summary>
        /// Creates a new instance of a <see cref="SiteOpenSelectedCommand{TEditor,TAspect}"/>.
        /// </summary>
        /// <param name="addOptions">
        /// The <see cref="AddOptions"/>.
        /// </param>
        protected SiteOpenSelectedCommand(AddOptions addOptions)
        {
            m_options = addOptions;
        }

        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Opening is enabled only while something is selected in the site library.
            Bind(OnModelChanged, GetLibraryAspect(editor), nameof(ISiteAspect.HasSelected));
        }

        /// <summary>
        /// Handles on model changed.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            CanExecute = GetLibraryAspect(m_editor).HasSelected;
        }
    }

    /// <summary>
    /// Open one site library <see cref="ILibraryItem"/>.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TAspect">
    /// The site aspect type.
    /// </typeparam>
    public abstract class SiteOpenOneCommand<TEditor, TAspect>
        : LibraryCommand<TEditor, TAspect>, IOneCommand<ILibraryItem>
        where TEditor : IEditor
        where TAspect : ISiteAspect
    {
        /// <summary>
        /// Always hold onto <see cref="AddOptions"/>.
        /// </summary>
        /// <remarks>
        /// Not that this isn't exposed publicly unless the concrete type implements
        /// something that gives access to itself, like <see cref="IOneCommand{T}"/>
        /// </remarks>
        protected readonly AddOptions m_options;

        /// <summary>
        /// The <see cref="ILibraryItem"/>.
        /// </summary>
        protected ILibraryItem m_item;

        /// <summary>
        /// The index path <see cref="ICode"/> (if any) in list of all paths
        /// for overridden libraries.
        /// </summary>
        protected int? m_index;

        /// <summary>
        /// Creates a new instance of a <see cref="SiteOpenOneCommand{TEditor,TAspect}"/>.
        /// </summary>
        /// <param name="editor">
        /// The bound editor.
        /// </param>
        /// <param name="addOptions">
        /// The <see cref="AddOptions"/>.
        /// </param>
        /// <param name="item">
        /// The <see cref="ILibraryItem"/>.
        /// </param>
        protected SiteOpenOneCommand(TEditor editor, AddOptions addOptions, ILibraryItem item)
        {
            m_editor = editor;
            m_options = addOptions;
            m_item = item;

            // Set in the constructor because this instance is built for one item and may never be
            // bound.
            CanExecute = CanExecuteWith(item);
        }

        /// <summary>
        /// Creates a new instance of a <see cref="SiteOpenOneCommand{TEditor,TAspect}"/>.
        /// </summary>
        /// <param name="editor">
        /// The bound editor.
        /// </param>
        /// <param name="addOptions">
        /// The <see cref="AddOptions"/>.
        /// </param>
        /// <param name="item">
        /// The <see cref="ILibraryItem"/>.
        /// </param>
        /// <param name="index">
        /// The index of the path in the list of all paths <see cref="ICode"/>.
        /// </param>
        protected SiteOpenOneCommand(TEditor editor, AddOptions addOptions, ILibraryItem item, int index)
            : this(editor, addOptions, item)
        {
            // m_index stays null when built through the three-argument constructor.
            m_index = index;
        }

        /// <inheritdoc/>
        public virtual bool CanExecuteWith(ILibraryItem item)
        {
            // Only items that expose code can be opened; paths alone cannot.
            return item.TryGet(out ICode _);
        }

        /// <inheritdoc/>
        public abstract Task Execute(CommandArgs<ILibraryItem> args, CancellationToken token);

        /// <inheritdoc/>
        public override Task Execute(CancellationToken token)
        {
            // Nothing runs without an item.
            if (m_item is null)
                return Task.CompletedTask;
            return Execute(new CommandArgs<ILibraryItem>(m_item), token);
        }
    }

    /// <summary>
    /// Rename a default library path.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TParent">
    /// The parent host context type.
    /// </typeparam>
    /// <typeparam name="TAspect">
    /// The <see cref="ISiteAspect"/> type.
    /// </typeparam>
    /// <typeparam name="TRenameAspect">
    /// The <see cref="IScriptRenameAspect"/> type.
    /// </typeparam>
    /// <typeparam name="TDialog">
    /// The <see cref="IEditorDialog"/> type.
    /// </typeparam>
    public abstract class SiteRenameOneCommand<TEditor, TParent, TAspect, TRenameAspect, TDialog>
        : LibraryCommand<TEditor, TParent, TAspect>, IOneCommand<TParent, ILibraryItem>
        where TEditor : IEditor
        where TAspect : ISiteAspect
        where TRenameAspect : IScriptRenameAspect
        where TDialog : IEditorDialog
    {
        /// <summary>
        /// The <see cref="ILibraryItem"/>.
        /// </summary>
        protected ISiteItem m_item;

        /// <summary>
        /// Creates a new instance of a <see cref="SiteRenameOneCommand{TEditor,TParent,TAspect,TRenameAspect,TDialog}"/>.
        /// </summary>
        /// <remarks>
        /// This constructor is used when you just want an instance to be created to be
        /// used multiple times later in a bind/bind pattern.
        /// </remarks>
        protected SiteRenameOneCommand() { }

        /// <summary>
        /// Creates a new instance of a <see cref="SiteRenameOneCommand{TEditor,TParent,TAspect,TRenameAspect,TDialog}"/>.
        /// </summary>
        /// <param name="editor">
        /// The bound editor.
        /// </param>
        /// <param name="item">
        /// The <see cref="ITreeItem"/>.
        /// </param>
        protected SiteRenameOneCommand(TEditor editor, ISiteItem item)
        {
            m_editor = editor;
            m_item = item;
            // Computes CanExecute straight away because an instance built for one item may never
            // go through Bind.
            OnModelChanged();
        }

        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, GetLibraryAspect(editor), nameof(ISiteAspect.IsMutable));
        }

        /// <summary>
        /// Create a <see cref="RenameAspect"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="RenameAspect"/>.
        /// </returns>
        protected abstract TRenameAspect CreateScriptRenameAspect(LanguageIdentity id, ICode code);

        /// <summary>
        /// Create <see cref="RenameAspect"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="RenameAspect"/>.
        /// </returns>
        protected abstract TRenameAspect CreateScriptRenameAspect(ICode code);

        /// <summary>
        /// Create and begin a <see cref="IEditorDialog"/>.
        /// </summary>
        /// <param name="parent">
        /// The <typeparamref name="TParent"/> window/context.
        /// </param>
        /// <param name="aspect">
        /// The <see cref="RenameAspect"/>.
        /// </param>
        /// <param name="code">
        /// The <see cref="ICode"/> being renamed.
        /// </param>
        /// <returns>
        /// The <typeparamref name="TDialog"/>.
        /// </returns>
        protected abstract TDialog BeginDialog(TParent parent, TRenameAspect aspect, ICode code);

        /// <inheritdoc/>
        public virtual bool CanExecuteWith(ILibraryItem item)
        {
            return true;
        }

        /// <inheritdoc/>
        public Task Execute(CommandArgs<TParent, ILibraryItem> args, CancellationToken token)
        {
            // A path is checked before code, so an item that offers both is treated as a path.
            if (args.Argument.TryGet(out ILibraryPath path))
            {
                return Execute(args.Parent, path, token);
            }
            if (args.Argument.TryGet(out ICode code))
            {
                return Execute(args.Parent, code, token);
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task Execute(TParent parent, CancellationToken token)
        {
            // A null m_item skips both branches and completes with nothing done.
            if (m_item?.TryGet(out ILibraryPath path) ?? false)
            {
                return Execute(parent, path, token);
            }
            if (m_item?.TryGet(out ICode code) ?? false)
            {
                return Execute(parent, code, token);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Execute the action for an <see cref="ILibraryPath"/>.
        /// </summary>
        /// <param name="parent">
        /// The <typeparamref name="TParent"/> window/context.
        /// </param>
        /// <param name="path">
        /// The <see cref="ILibraryPath"/>.
        /// </param>
        /// <param name="token">
        /// The <see cref="CancellationToken"/>.
        /// </param>
        /// <returns>
        /// A new <see cref="Task"/>.
        /// </returns>
        protected Task Execute(TParent parent, ILibraryPath path, CancellationToken token)
        {
            // Renaming a path does nothing here; only code items are renamed.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Execute the action for an <see cref="ICode"/>.
        /// </summary>
        /// <param name="parent">
        /// The <typeparamref name="TParent"/> window/context.
        /// </param>
        /// <param name="code">
        /// The <see cref="ICode"/>.
        /// </param>
        /// <param name="token">
        /// The <see cref="CancellationToken"/>.
        /// </param>
        /// <returns>
        /// A new <see cref="Task"/>.
        /// </returns>
        protected Task Execute(TParent parent, ICode code, CancellationToken token)
        {
            try
            {
                // Renaming needs a mutable storage library; otherwise nothing happens and no
                // message is shown.
                if (GetLibraryAspect(m_editor).TryGetMutable<IStorageSiteLibraryMutable>(out var library))
                {
                    // try to get a registered language for the code, so we can prefer the
                    // extensions that are associated with it
                    using var aspect = RhinoCode.Languages.QueryRegistered().TryResolveLanguage(code, out var entry)
                                     ? CreateScriptRenameAspect(entry.Id, code)
                                     : CreateScriptRenameAspect(code);

                    // The dialog runs before EndDialog, and the result is read only after both, so
                    // EndDialog sees the closed dialog.
                    using var dlg = BeginDialog(parent, aspect, code);
                    dlg.Open();
                    EndDialog(dlg);
                    if (dlg.IsCanceled)
                        return Task.CompletedTask;

                    // An aspect that gives no renamed target is treated like a cancel.
                    if (!aspect.TryGet(out var renamedUri, out var _))
                        return Task.CompletedTask;

                    // Both URIs must be absolute before Move is called; relative ones are skipped
                    // silently.
                    if (renamedUri.IsAbsoluteUri)
                    {
                        var codeUri = code.Uri;
                        if (codeUri is not null && codeUri.IsAbsoluteUri)
                            library.Move(codeUri, renamedUri);
                    }
                }
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error editing site library item | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage()));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handle after the dialog is done and has been closed.
        /// </summary>
        protected virtual void EndDialog(TDialog dialog) { }

        /// <summary>
        /// Handle on model changed.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            // Rename and remove depend only on whether the site library can be changed.
            CanExecute = GetLibraryAspect(m_editor).IsMutable;
        }
    }

    /// <summary>
    /// Removes a default library path.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TParent">
    /// The parent host context type.
    /// </typeparam>
    /// <typeparam name="TAspect">
    /// The <see cref="ISiteAspect"/> type.
    /// </typeparam>
    public abstract class SiteRemoveOneCommand<TEditor, TParent, TAspect>
        : LibraryCommand<TEditor, TParent, TAspect>, IOneCommand<TParent, ILibraryItem>
        where TEditor : IEditor
        where TAspect : ISiteAspect
    {
        /// <summary>
        /// The <see cref="ILibraryItem"/>.
        /// </summary>
        protected ISiteItem m_item;

        /// <summary>
        /// Creates a new instance of a <see cref="SiteRemoveOneCommand{TEditor,TParent,TAspect}"/>.
        /// </summary>
        /// <remarks>
        /// This constructor is used when you just want an instance to be created to be
        /// used multiple times later in a bind/bind pattern.
        /// </remarks>
        protected SiteRemoveOneCommand() { }

        /// <summary>
        /// Creates a new instance of a <see cref="SiteRemoveOneCommand{TEditor,TParent,TAspect}"/>.
        /// </summary>
        /// <param name="editor">
        /// The bound editor.
        /// </param>
        /// <param name="item">
        /// The <see cref="ITreeItem"/>.
        /// </param>
        protected SiteRemoveOneCommand(TEditor editor, ISiteItem item)
        {
            m_editor = editor;
            m_item = item;
            // Computes CanExecute straight away because an instance built for one item may never
            // go through Bind.
            OnModelChanged();
        }

        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, GetLibraryAspect(editor), nameof(ISiteAspect.IsMutable));
        }

        /// <summary>
        /// Gets the remove prompt question.
        /// </summary>
        /// <param name="path">
        /// The path <see cref="ILibraryPath"/>.
        /// </param>
        protected abstract string GetRemovePromptQuestion(ILibraryPath path);

        /// <summary>
        /// Gets the remove prompt caption.
        /// </summary>
        /// <param name="path">
        /// The path <see cref="ILibraryPath"/>.
        /// </param>
        protected abstract string GetRemovePromptCaption(ILibraryPath path);

        /// <summary>
        /// Gets the remove prompt question.
        /// </summary>
        /// <param name="code">
        /// The <see cref="ICode"/>.
        /// </param>
        protected abstract string GetRemovePromptQuestion(ICode code);

        /// <summary>
        /// Gets the remove prompt caption.
        /// </summary>
        /// <param name="code">
        /// The <see cref="ICode"/>.
        /// </param>
        protected abstract string GetRemovePromptCaption(ICode code);

        /// <inheritdoc/>
        public virtual bool CanExecuteWith(ILibraryItem item)
        {
            return true;
        }

        /// <inheritdoc/>
        public Task Execute(CommandArgs<TParent, ILibraryItem> args, CancellationToken token)
        {
            // A path is checked before code, so an item that offers both is removed as a path.
            if (args.Argument.TryGet(out ILibraryPath path))
            {
                return Execute(args.Parent, path, token);
            }
            if (args.Argument.TryGet(out ICode code))
            {
                return Execute(args.Parent, code, token);
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task Execute(TParent parent, CancellationToken token)
        {
            if (m_item?.TryGet(out ILibraryPath path) ?? false)
            {
                return Execute(parent, path, token);
            }
            if (m_item?.TryGet(out ICode code) ?? false)
            {
                return Execute(parent, code, token);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Execute the action for an <see cref="ILibraryPath"/>.
        /// </summary>
        /// <param name="parent">
        /// The <typeparamref name="TParent"/> window/context.
        /// </param>
        /// <param name="path">
        /// The <see cref="ILibraryPath"/>.
        /// </param>
        /// <param name="token">
        /// The <see cref="CancellationToken"/>.
        /// </param>
        /// <returns>
        /// A new <see cref="Task"/>.
        /// </returns>
        protected async Task Execute(TParent _, ILibraryPath path, CancellationToken token)
        {
            try
            {
                if (GetLibraryAspect(m_editor).TryGetMutable<IStorageSiteLibraryMutable>(out var library))
                {
                    var promptQ = GetRemovePromptQuestion(path);
                    var promptC = GetRemovePromptCaption(path);
                    var response = await m_editor.Prompts.PromptQuestionAsync(promptQ, promptC);
                    // Any answer other than Yes, including cancel or closing the prompt, leaves
                    // the library unchanged.
                    if (response is not QuestionResponse.Yes)
                        return;
                    // Cancellation is checked after the prompt because the user may have waited
                    // before answering.
                    if (token.IsCancellationRequested)
                        return;

                    // The library entry is removed first and the preview second, so a failed
                    // remove leaves the preview open.
                    library.Remove(path.Uri);

                    var codes = m_editor.Codes;
                    // Clears any open preview of the removed path so the editor does not show a
                    // deleted entry.
                    codes.MaybeRemovePreview(path.Uri);
                }
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error removing site library path | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage()));
            }
        }

        /// <summary>
        /// Execute the action for an <see cref="ICode"/>.
        /// </summary>
        /// <param name="parent">
        /// The <typeparamref name="TParent"/> window/context.
        /// </param>
        /// <param name="code">
        /// The <see cref="ICode"/>.
        /// </param>
        /// <param name="token">
        /// The <see cref="CancellationToken"/>.
        /// </param>
        /// <returns>
        /// A new <see cref="Task"/>.
        /// </returns>
        protected async Task Execute(TParent _, ICode code, CancellationToken token)
        {
            try
            {
                if (GetLibraryAspect(m_editor).TryGetMutable<IStorageSiteLibraryMutable>(out var library))
                {
                    var promptQ = GetRemovePromptQuestion(code);
                    var promptC = GetRemovePromptCaption(code);
                    var response = await m_editor.Prompts.PromptQuestionAsync(promptQ, promptC);
                    if (response is not QuestionResponse.Yes)
                        return;
                    if (token.IsCancellationRequested)
                        return;

                    library.Remove(code.Uri);

                    var codes = m_editor.Codes;
                    // The preview is looked up by the code object here, not by URI as the path
                    // overload does.
                    codes.MaybeRemovePreview(code);
                }
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error removing site library code | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage()));
            }
        }

        /// <summary>
        /// Handle on model changed.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            CanExecute = GetLibraryAspect(m_editor).IsMutable;
        }
    }

    /// <summary>
    /// Copy the site library code path to the clipboard text.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TAspect">
    /// The <see cref="ISiteAspect"/> type.
    /// </typeparam>
    public abstract class SiteCopyPathOneCommand<TEditor, TAspect> : LibraryItemUriCommand<TEditor, TAspect>
        where TEditor : IEditor
        where TAspect : ISiteAspect
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SiteCopyPathOneCommand() { }

        /// <inheritdoc/>
        public SiteCopyPathOneCommand(TEditor editor, ILibraryItem item) : base(editor, item) { }

        /// <summary>
        /// Copies text to the current cliboard instance.
        /// </summary>
        /// <param name="text">
        /// The text to copy.
        /// </param>
        protected abstract void CopyToClipboard(string text);

        /// <inheritdoc/>
        protected override Task Execute(Uri uri, CancellationToken _)
        {
            try
            {
                // Copies the full URI text, including its scheme, not a bare file-system path.
                CopyToClipboard(uri.ToString());
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error copying site item path | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage()));
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reveal an item in the OS GUI explorer host.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TParent">
    /// The parent host context type.
    /// </typeparam>
    /// <typeparam name="TAspect">
    /// The <see cref="ISiteAspect"/> type.
    /// </typeparam>
    public abstract class SiteRevealOneCommand<TEditor, TParent, TAspect>
        : LibraryItemUriCommand<TEditor, TAspect>
        where TEditor : IEditor
        where TAspect : ISiteAspect
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected SiteRevealOneCommand()
        {
            // Stays executable until a derived type or a model change says otherwise.
            CanExecute = true; // start off as true until overridden
        }

        /// <inheritdoc/>
        protected SiteRevealOneCommand(TEditor editor, ILibraryItem item)
            : base(editor, item)
        {
            CanExecute = true; // start off as true until overridden
        }

        /// <inheritdoc/>
        protected override Task Execute(Uri uri, CancellationToken token)
        {
            try
            {
                // If no storage site claims the URI, nothing is revealed and no message is shown.
                if (RhinoCode.StorageSites.TryQuerySites(uri, out var site))
                {
                    site.Reveal<TParent>(uri);
                }
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error revealing site item | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage()));
            }

            return Task.CompletedTask;
        }
    }

}
