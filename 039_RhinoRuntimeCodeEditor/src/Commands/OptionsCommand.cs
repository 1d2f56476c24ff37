/*
 * Base commands for editing a language's search-path list: adding a folder picked from the local
 * storage site, removing, moving up or down, revealing and copying the selected path. Every
 * command reads and changes the list through the SearchPathsAspect of the options it was built
 * with, and its enabled state follows that aspect's Enabled flag. Derived classes supply only the
 * user-facing text, the site theme and the clipboard call. On failure, each command logs the full
 * exception and pushes a short message under its own id instead of throwing.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using System;
using System.Linq;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using Models;

public abstract class OptionsCommand<TOptions> : Command
    where TOptions : ILanguageOptionsAspect
{
    protected readonly TOptions m_options;
    /// <summary>
    /// Created once per command instance, so every message this command pushes carries the same id.
    /// </summary>
    protected readonly Guid m_msgId = Guid.NewGuid();

    /// <summary>
    /// Registers OnModelChanged for the Enabled property of the search-paths aspect, so the
    /// command's availability follows that flag rather than being set once here.
    /// </summary>
    protected OptionsCommand(TOptions options)
    {
        m_options = options;
        Bind(OnModelChanged, options.SearchPathsAspect, "Enabled");
    }

    protected virtual void OnModelChanged()
    {
        CanExecute = m_options.SearchPathsAspect.Enabled;
    }
}

/// <summary>
/// Same wiring as the class above, for commands that take an argument of type TArgs with each
/// execution.
/// </summary>
public abstract class OptionsCommand<TOptions, TArgs> : Command<TArgs>
where TOptions : ILanguageOptionsAspect
{
    protected readonly TOptions m_options;
    protected readonly Guid m_msgId = Guid.NewGuid();

    protected OptionsCommand(TOptions options)
    {
        m_options = options;
        Bind(OnModelChanged, options.SearchPathsAspect, "Enabled");
    }

    protected virtual void OnModelChanged()
    {
        CanExecute = m_options.SearchPathsAspect.Enabled;
    }
}

/// <summary>
/// Derives from Command&lt;TParent&gt; directly rather than from OptionsCommand, because it must
/// pass a default parent to the base constructor; it repeats the same Enabled binding itself.
/// </summary>
public abstract class OptionsAddSearchPathCommand<TParent, TOptions> : Command<TParent>
where TOptions : ILanguageOptionsAspect
{
    protected readonly TOptions m_options;
    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetSiteOpenPrompt();
    protected abstract string GetErrorMessage();
    protected readonly Guid m_msgId = Guid.NewGuid();

    protected OptionsAddSearchPathCommand(TParent defaultParent, TOptions options)
    : base(defaultParent)
    {
        m_options = options;
        Bind(OnModelChanged, options.SearchPathsAspect, "Enabled");
    }

    /// <summary>
    /// Asks the user for a path through the local storage site and appends it only if it is not
    /// already in the list, so picking an existing path leaves the list unchanged. If there is no
    /// local site or the dialog returns null, nothing happens and no message is shown.
    /// </summary>
    public override System.Threading.Tasks.Task Execute(TParent parent, System.Threading.CancellationToken token)
    {
        try
        {
            var site = RhinoCode.StorageSites.LocalSite<TParent>();
            if (site is not null)
            {
                // The context is disposed as soon as the path has been read, even if adding it
                // throws.
                using var context = site.Open(parent, GetStorageSiteTheme());
                var uri = context.GetPath(GetSiteOpenPrompt());
                if (uri is not null && !m_options.SearchPathsAspect.Contains(uri))
                {
                    m_options.SearchPathsAspect.Add(uri);
                }
            }
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error adding search path | {ex}");
            // Messages is null-conditional, so when the options carry no message list the error is
            // only logged.
            m_options.Messages?.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
        CanExecute = m_options.SearchPathsAspect.Enabled;
    }
}

/// <summary>
/// Removes whatever the aspect currently marks as selected; this class does no selection check of
/// its own.
/// </summary>
public abstract class OptionsRemoveSearchPathCommand<TOptions> : OptionsCommand<TOptions>
where TOptions : ILanguageOptionsAspect
{
    protected abstract string GetErrorMessage();

    protected OptionsRemoveSearchPathCommand(TOptions options)
    : base(options)
    { }

    public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
    {
        try
        {
            m_options.SearchPathsAspect.RemoveSelected();
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error removing search path | {ex}");
            m_options.Messages?.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return System.Threading.Tasks.Task.CompletedTask;
    }
}

/// <summary>
/// Delegates to MoveSelectedUp; this class does no bounds or selection check of its own.
/// </summary>
public abstract class OptionsMoveSearchPathUpCommand<TOptions> : OptionsCommand<TOptions>
where TOptions : ILanguageOptionsAspect
{
    protected abstract string GetErrorMessage();

    protected OptionsMoveSearchPathUpCommand(TOptions options)
    : base(options)
    { }

    public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
    {
        try
        {
            m_options.SearchPathsAspect.MoveSelectedUp();
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error moving search path up | {ex}");
            m_options.Messages?.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return System.Threading.Tasks.Task.CompletedTask;
    }
}

/// <summary>
/// Delegates to MoveSelectedDown, mirroring the move-up command.
/// </summary>
public abstract class OptionsMoveSearchPathDownCommand<TOptions> : OptionsCommand<TOptions>
where TOptions : ILanguageOptionsAspect
{
    protected abstract string GetErrorMessage();

    protected OptionsMoveSearchPathDownCommand(TOptions options)
    : base(options)
    { }

    public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
    {
        try
        {
            m_options.SearchPathsAspect.MoveSelectedDown();
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error moving search path down | {ex}");
            m_options.Messages?.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return System.Threading.Tasks.Task.CompletedTask;
    }
}

/// <summary>
/// TParent serves as the per-call argument type, passed on to the storage site that opens and
/// reveals the path.
/// </summary>
public abstract class OptionsRevealSearchPathCommand<TOptions, TParent> : OptionsCommand<TOptions, TParent>
where TOptions : ILanguageOptionsAspect
{
    protected abstract string GetMissingStorageSiteErrorMessage();
    protected abstract string GetErrorMessage();

    protected OptionsRevealSearchPathCommand(TOptions options)
    : base(options)
    { }

    public override System.Threading.Tasks.Task Execute(TParent parent, System.Threading.CancellationToken token)
    {
        Uri uri;

        try
        {
            // With no current path the command does nothing and pushes no message.
            if (m_options.SearchPathsAspect.TryGetCurrent(out uri))
            {
                // Takes the first site that can open this parent type and this URI; the order of
                // StorageSites decides which one reveals it when several match.
                var site = RhinoCode.StorageSites.WhereCanOpen<TParent>().OfUri(uri).FirstOrDefault();

                if (site is not null)
                {
                    site.Reveal<TParent>(uri);
                    return System.Threading.Tasks.Task.CompletedTask;
                }

                // Reached only when no site matched, and reported as a warning rather than an
                // error.
                m_options.Messages?.Push(new Message(m_msgId, GetMissingStorageSiteErrorMessage(), MessageKind.Warning));
            }
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error revealing search path | {ex}");
            m_options.Messages?.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return System.Threading.Tasks.Task.CompletedTask;
    }
}

public abstract class OptionsCopySearchPathCommand<TOptions> : OptionsCommand<TOptions>
where TOptions : ILanguageOptionsAspect
{
    protected abstract void CopyToClipboard(string text);
    protected abstract string GetCopiedMessage();
    protected abstract string GetErrorMessage();

    protected OptionsCopySearchPathCommand(TOptions options)
    : base(options)
    { }

    public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
    {
        Uri uri;

        try
        {
            if (m_options.SearchPathsAspect.TryGetCurrent(out uri))
            {
                // Copies the normalized path text rather than the raw URI, and the information
                // message is pushed only after the clipboard call returns without throwing.
                CopyToClipboard(uri.ToNormPath());
                m_options.Messages?.Push(new Message(m_msgId, GetCopiedMessage(), MessageKind.Information));
            }
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error copying search path | {ex}");
            m_options.Messages?.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return System.Threading.Tasks.Task.CompletedTask;
    }
}
