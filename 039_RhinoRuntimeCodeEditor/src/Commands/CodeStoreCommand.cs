/*
 * Saves codes to storage. CodeStoreCommand holds the shared flow. SaveScriptAsync stores a code
 * that already has storage, first asking the user when that storage has expired or been deleted. A
 * code without storage goes to PromptSaveScriptAsync, which asks for a site and location.
 * CodeEndCommand adds a save-before-close question, CodeSaveCommand saves the current code, and
 * CodeSaveAllCommand walks every item. Each step returns a SaveResult, so callers can tell a skip
 * from a cancel or failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class CodeStoreCommand<TEditor, TParent> : EditorCommand<TEditor, TParent> where TEditor : IEditor
    {
        protected abstract StorageSiteTheme GetStorageSiteTheme();
        protected abstract string GetSaveExpiredPromptQuestion(Code code);
        protected abstract string GetSaveExpiredPromptCaption(Code code);
        protected abstract string GetSaveDeletedPromptQuestion(Code code);
        protected abstract string GetSaveDeletedPromptCaption(Code code);
        protected abstract string GetSavePrompt(Code code);
        protected abstract string GetSavePrompt();

        protected CodeStoreCommand()
        { }

        public override async Task Execute(TParent parent, CancellationToken token)
        {
            try
            {
                // Read-only items are filtered out first. Here showCancel is false, so any answer
                // other than Yes to a prompt gives SaveSkipped.
                if (m_editor.Codes.TryGetCurrent(out var codeItem) && CanBeSaved(codeItem))
                {
                    // Handle interactions when saving code:
                    // - store new
                    // - store existing
                    // - prompt overwriting expired
                    // - prompt saving deleted
                    await SaveScriptAsync(parent, codeItem.Code, true, true, false);
                }
            }
            catch (Exception exception)
            {
                RhinoCode.Logger.Error($"Error saving code | {exception}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
        }

        /// <summary>
        /// confirmSaveExpired and confirmSaveDeleted turn on the two overwrite questions, and
        /// showCancel adds a cancel choice and decides what a non-Yes answer means.
        /// </summary>
        protected async Task<SaveResult> SaveScriptAsync(TParent parent, Code code, bool confirmSaveExpired, bool confirmSaveDeleted, bool showCancel)
        {
            if (code.HasStorage)
            {
                // Storage that is expired but still present asks about overwriting. Storage that
                // is expired and deleted asks about saving anyway. Storage that has not expired is
                // stored without a question.
                if (confirmSaveExpired && code.Storage.IsExpired && !code.Storage.IsDeleted)
                {
                    var response = await m_editor.Prompts.PromptQuestionAsync(GetSaveExpiredPromptQuestion(code), GetSaveExpiredPromptCaption(code), false, showCancel);
                    if (response != QuestionResponse.Yes)
                    {
                        return CheckResponse(response, showCancel);
                    }
                }
                else if (confirmSaveDeleted && code.Storage.IsExpired && code.Storage.IsDeleted)
                {
                    var response = await m_editor.Prompts.PromptQuestionAsync(GetSaveDeletedPromptQuestion(code), GetSaveDeletedPromptCaption(code), false, showCancel);
                    if (response != QuestionResponse.Yes)
                    {
                        return CheckResponse(response, showCancel);
                    }
                }

                // This is reached after a Yes, or when no question applied; it stores into the
                // existing storage.
                return SaveScript(code);
            }

            // A code with no storage goes to the site-and-location prompt instead.
            return await PromptSaveScriptAsync(parent, code);
        }

        protected async Task<SaveResult> PromptSaveScriptAsync(TParent parent, Code code)
        {
            try
            {
                var site = await m_editor.Prompts.SelectStorageSite(GetSavePrompt(code));
                if (!(site is null))
                {
                    using (var ctx = site.Open(parent, GetStorageSiteTheme()))
                    {
                        // The code's language specifiers are passed as filters, and its title is
                        // passed along with the save prompt.
                        var storage = ctx.Store(code.Language.Specifiers, GetSavePrompt(), code.Title);
                        if (!(storage is null))
                        {
                            try
                            {
                                code.Store(storage);
                                ((m_editor as IMainEditor))?.Recents.Codes.Touched(code);
                                return SaveResult.SaveSuccess;
                            }
                            catch (Exception exception)
                            {
                                RhinoCode.Logger.Error($"Error saving code | {exception}");
                                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                                return SaveResult.SaveFailed;
                            }
                        }
                    }
                }
                // No site or no chosen storage means the user backed out, and the result is
                // SaveCanceled.
                return SaveResult.SaveCanceled;
            }
            catch (Exception exception)
            {
                RhinoCode.Logger.Error($"Error saving code | {exception}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                return SaveResult.SaveFailed;
            }
        }

        protected SaveResult SaveScript(Code code)
        {
            try
            {
                code.Store();
                return SaveResult.SaveSuccess;
            }
            catch (Exception exception)
            {
                RhinoCode.Logger.Error($"Error saving code | {exception}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                // A store that throws is reported as SaveCanceled here, while a failure in
                // PromptSaveScriptAsync reports SaveFailed. CodeSaveAllCommand stops on either
                // one.
                return SaveResult.SaveCanceled;
            }
        }

        /// <summary>
        /// Maps a non-Yes answer to a result. With showCancel false, any answer gives SaveSkipped.
        /// With showCancel true, Cancel gives SaveCanceled and any other answer gives SaveSkipped.
        /// </summary>
        protected SaveResult CheckResponse(QuestionResponse response, bool showCancel)
        {
            if (!showCancel)
            {
                return SaveResult.SaveSkipped;
            }
            if (response != QuestionResponse.Cancel)
            {
                return SaveResult.SaveSkipped;
            }
            return SaveResult.SaveCanceled;
        }

        protected bool CanBeSaved(ICodeItem item)
        {
            // This depends on the StorageStatus values ordered below ReadOnly being the writable
            // ones, and it also excludes items flagged ReadOnly.
            return item.StoredStatus < StorageStatus.ReadOnly && !item.ReadOnly;
        }
    }

    public abstract class CodeEndCommand<TEditor, TParent> : CodeStoreCommand<TEditor, TParent> where TEditor : IEditor
    {
        protected abstract string GetSavePromptQuestion(Code code);
        protected abstract string GetSavePromptCaption(Code code);

        protected CodeEndCommand()
        { }

        protected async Task<SaveResult> PromptSaveBeforeCloseAsync(TParent parent, ICodeItem item, bool showCancel)
        {
            // Asks whether to save before closing; a non-Yes answer is mapped by CheckResponse
            // with the same showCancel value.
            var response = await m_editor.Prompts.PromptQuestionAsync(GetSavePromptQuestion(item.Code), GetSavePromptCaption(item.Code), true, showCancel);
            if (response != QuestionResponse.Yes)
            {
                return CheckResponse(response, showCancel);
            }
            // After a Yes, the full save flow runs with both overwrite confirmations on.
            return await SaveScriptAsync(parent, item.Code, true, true, showCancel);
        }
    }

    public abstract class CodeSaveCommand<TEditor, TParent> : CodeStoreCommand<TEditor, TParent> where TEditor : IEditor
    {
        protected CodeSaveCommand()
        { }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // The property-path bindings recompute CanExecute when the current item changes and
            // when its StoredStatus or ReadOnly changes.
            Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current));
            Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current), nameof(ICodeItem.StoredStatus));
            Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current), nameof(ICodeItem.ReadOnly));
        }

        protected virtual void OnModelChanged()
        {
            // This is the same test as CanBeSaved, applied to the current item, so the command is
            // disabled when there is no current item.
            CanExecute = m_editor.Codes.TryGetCurrent(out var item) && item.StoredStatus < StorageStatus.ReadOnly && !item.ReadOnly;
        }
    }

    public abstract class CodeSaveAllCommand<TEditor, TParent> : CodeStoreCommand<TEditor, TParent> where TEditor : IEditor
    {
        protected CodeSaveAllCommand()
        { }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
            Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
        }

        public override async Task Execute(TParent parent, CancellationToken token)
        {
            foreach (var item in m_editor.Codes.GetItems())
            {
                // Each savable item is made current before it is saved; an item that cannot be
                // made current is skipped.
                if (CanBeSaved(item) && m_editor.Codes.TrySetCurrent(item.Code.Id))
                {
                    var result = await SaveScriptAsync(parent, item.Code, true, true, true);
                    // SaveSkipped and SaveSuccess continue with the next item, while SaveCanceled
                    // or SaveFailed stops the remaining saves.
                    if (result == SaveResult.SaveCanceled || result == SaveResult.SaveFailed)
                    {
                        return;
                    }
                }
            }
        }

        protected virtual void OnModelChanged()
        {
            // The command requires more than one open code, so a single code uses CodeSaveCommand
            // instead, and it is disabled while a preview is open.
            CanExecute = m_editor.Codes.Count > 1 && !m_editor.Preview.IsViewing;
        }
    }
}
