/*
 * Saves the editor's current project, either back to its existing storage or to a new location the
 * user picks from a storage site. SaveProjectAsync is the shared path: a project with storage may
 * first need a confirmation when that storage is expired or deleted, and one without storage goes
 * through PromptSaveProjectAsync. The close, save and save-as commands build on these helpers, and
 * CheckResponse maps a declined prompt onto a SaveResult. Failures are logged and shown as an
 * error message, and the caller receives SaveFailed rather than an exception.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Models;

public abstract class ProjectStoreCommand<TEditor, TParent> : EditorCommand<TEditor, TParent>
where TEditor : IMainEditor
{
    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetSaveExpiredPromptQuestion(IProject project);
    protected abstract string GetSaveExpiredPromptCaption(IProject project);
    protected abstract string GetSaveDeletedPromptQuestion(IProject project);
    protected abstract string GetSaveDeletedPromptCaption(IProject project);
    protected abstract string GetSitePrompt(IProject project);
    protected abstract string GetSavePrompt(IProject project);

    protected ProjectStoreCommand()
    { }

    /// <summary>
    /// Passes showCancel as false, so a declined confirmation becomes SaveSkipped; the SaveResult
    /// is discarded here.
    /// </summary>
    public override async Task Execute(TParent parent, System.Threading.CancellationToken token)
    {
        try
        {
            if (CanBeSaved(m_editor.Projects))
            {
                var project = m_editor.Projects.Current;
                if (project is not null)
                {
                    // Asks for confirmation for both expired and deleted storage.
                    await SaveProjectAsync(parent, project!, true, true, false);
                }
            }
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error saving project | {ex}");
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
    }

    protected async Task<SaveResult> SaveProjectAsync(TParent parent, IProject project, bool confirmSaveExpired, bool confirmSaveDeleted, bool showCancel)
    {
        if (project.HasStorage)
        {
            // Expired storage that still exists gets one question and deleted storage gets
            // another; when the matching confirm flag is false, the project is saved with no
            // question at all.
            if (confirmSaveExpired && project.Storage.IsExpired && !project.Storage.IsDeleted)
            {
                var answer = await m_editor.Prompts.PromptQuestionAsync(GetSaveExpiredPromptQuestion(project), GetSaveExpiredPromptCaption(project), showCancel: showCancel);
                if (answer != QuestionResponse.Yes)
                {
                    return CheckResponse(answer, showCancel);
                }
            }
            else if  (confirmSaveDeleted && project.Storage.IsExpired && project.Storage.IsDeleted)
            {
                var answer = await m_editor.Prompts.PromptQuestionAsync(GetSaveDeletedPromptQuestion(project), GetSaveDeletedPromptCaption(project), showCancel: showCancel);
                if (answer != QuestionResponse.Yes)
                {
                    return CheckResponse(answer, showCancel);
                }
            }
            // Reached after a Yes answer or when no confirmation applied.
            return SaveProject(project);
        }
        else
        {
            return await PromptSaveProjectAsync(parent, project);
        }
    }

    protected async Task<SaveResult> PromptSaveProjectAsync(TParent parent, IProject project)
    {
        try
        {
            // Returns SaveCanceled when the user selects no site or closes the store dialog, and
            // nothing is stored.
            var site = await m_editor.Prompts.SelectStorageSite(GetSitePrompt(project));
            if (site is not null)
            {
                using var context = site.Open(parent, GetStorageSiteTheme());
                // The project's name is passed as the third argument to the store dialog.
                var storage = context.Store(project.Server.StorageFilters, GetSavePrompt(project), project.Identity.Name);
                if (storage is not null)
                {
                    project.Store(storage);
                    // The project is marked in the recent-projects list only after it has been
                    // stored in the new location.
                    m_editor.Recents.Projects.Touched(project);
                    return SaveResult.SaveSuccess;
                }
            }
            return SaveResult.SaveCanceled;
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error saving project | {ex}");
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            return SaveResult.SaveFailed;
        }
    }

    protected SaveResult SaveProject(IProject project)
    {
        try
        {
            project.Store();
            return SaveResult.SaveSuccess;
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error saving project | {ex}");
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            return SaveResult.SaveFailed;
        }
    }

    /// <summary>
    /// Without a Cancel button every answer other than Yes counts as skipped. With one, Cancel
    /// gives SaveCanceled and No gives SaveSkipped, so a caller can tell "stop the whole action"
    /// from "go on without saving".
    /// </summary>
    protected SaveResult CheckResponse(QuestionResponse response, bool showCancel)
    {
        if (!showCancel)
        {
            return SaveResult.SaveSkipped;
        }

        return response == QuestionResponse.Cancel ? SaveResult.SaveCanceled : SaveResult.SaveSkipped;
    }

    /// <summary>
    /// True only when StoredStatus ranks below Expired and the projects aspect is not Enabled;
    /// ProjectSaveCommand uses the same two checks for CanExecute.
    /// </summary>
    protected bool CanBeSaved(IProjectsAspect projects)
    {
        return projects.StoredStatus < StorageStatus.Expired && !projects.Enabled;
    }
}

public abstract class ProjectEndCommand<TEditor, TParent> : ProjectStoreCommand<TEditor, TParent>
where TEditor : IMainEditor
{
    protected abstract string GetSavePromptQuestion(IProject project);
    protected abstract string GetSavePromptCaption(IProject project);

    protected ProjectEndCommand()
    { }

    /// <summary>
    /// The save question defaults to Yes, and a Yes goes through the same expired or deleted
    /// confirmations as a plain save, honouring the same showCancel choice.
    /// </summary>
    protected async Task<SaveResult> PromptSaveBeforeCloseAsync(TParent parent, IProject project, bool showCancel)
    {
        var answer = await m_editor.Prompts.PromptQuestionAsync(GetSavePromptQuestion(project), GetSavePromptCaption(project), defaultYes: true, showCancel: showCancel);
        if (answer != QuestionResponse.Yes)
        {
            return CheckResponse(answer, showCancel);
        }

        return await SaveProjectAsync(parent, project, true, true, showCancel);
    }
}

public abstract class ProjectSaveCommand<TEditor, TParent> : ProjectStoreCommand<TEditor, TParent>
where TEditor : IMainEditor
{
    protected ProjectSaveCommand()
    { }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        // All three bindings call the same handler, so a change to any of them re-evaluates
        // CanExecute.
        Bind(OnModelChanged, editor.Projects, nameof(IProjectsAspect.Enabled));
        Bind(OnModelChanged, editor.Projects, nameof(ILibraryAspect.HasLibrary));
        Bind(OnModelChanged, editor.Projects, nameof(IProjectsAspect.StoredStatus));
    }

    protected virtual void OnModelChanged()
    {
        // Matches the checks in CanBeSaved and also requires a library to be loaded.
        CanExecute = m_editor.Projects.HasLibrary && !m_editor.Projects.Enabled && m_editor.Projects.StoredStatus < StorageStatus.Expired;
    }
}

public abstract class ProjectSaveAsCommand<TEditor, TParent> : EditorCommand<TEditor, TParent>
where TEditor : IMainEditor
{
    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetSaveAsPrompt(IProject project);
    protected abstract string GetSaveAsTitle(IProject project);

    protected ProjectSaveAsCommand()
    { }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        Bind(OnModelChanged, editor.Projects, nameof(ILibraryAspect.HasLibrary));
    }

    /// <summary>
    /// Always asks for a new site and location, even when the project already has storage. It does
    /// not mark the project in the recent-projects list, and a canceled choice is silently ignored.
    /// </summary>
    public override async Task Execute(TParent parent, System.Threading.CancellationToken token)
    {
        IStorageSite? site = default;

        try
        {
            var project = m_editor.Projects.Current;

            // The site is assigned inside the condition, so the site prompt appears only after a
            // current project has been found.
            if (project is not null && (site = await m_editor.Prompts.SelectStorageSite()) is not null)
            {
                using var context = site.Open(parent, GetStorageSiteTheme());
                var storage = context.Store(project.Server.StorageFilters, GetSaveAsPrompt(project), GetSaveAsTitle(project));
                if (storage is not null)
                {
                    project.Store(storage);
                }
            }
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error saving-as project | {ex}");
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
    }

    protected virtual void OnModelChanged()
    {
        CanExecute = m_editor.Projects.HasLibrary;
    }
}
