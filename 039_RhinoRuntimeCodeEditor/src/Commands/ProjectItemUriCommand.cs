/*
 * Resolves a project item to a URI and runs a URI-based action on it, for both the stored item and
 * an item passed in the command arguments. Derived classes implement only the URI overload of
 * Execute; when an item yields no URI, both entry points return a completed task without calling
 * it.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using System;
using System.Threading.Tasks;
using System.Threading;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;

/// <summary>
/// Base class for command related to the project items
/// </summary>
public abstract class ProjectItemUriCommand<TEditor> : EditorItemCommand<TEditor, IProjectItem>
where TEditor : IMainEditor
{
    public ProjectItemUriCommand()
    { }

    public ProjectItemUriCommand(TEditor editor, IProjectItem item)
    : base(editor, item)
    { }

    public override Task Execute(CancellationToken token)
    {
        Uri uri;
        if (TryGetUri(m_item, out uri))
        {
            return Execute(uri, token);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Uses the argument's item, not the stored m_item, so one command instance can act on
    /// whichever item the caller passes.
    /// </summary>
    public override Task Execute(CommandArgs<IProjectItem> args, CancellationToken token)
    {
        Uri uri;
        if (TryGetUri(args.Argument, out uri))
        {
            return Execute(uri, token);
        }
        return Task.CompletedTask;
    }

    protected abstract Task Execute(Uri uri, CancellationToken token);

    /// <summary>
    /// Checks the item as code, then as a language library, then as a resource, and the first kind
    /// that matches wins; a library yields its Base URI. A null item, or one of none of these
    /// kinds, returns false with uri set to null.
    /// </summary>
    protected virtual bool TryGetUri(IProjectItem? item, out Uri? uri)
    {
        uri = null;
        ProjectCode? code;
        ILanguageLibrary? library;
        ProjectResource? resource;
        if (item is not null && item.TryGet(out code))
        {
            uri = code!.Uri;
        }
        else if (item is not null && item.TryGet(out library))
        {
            uri = library!.Base;
        }
        else if (item is not null && item.TryGet(out resource))
        {
            uri = resource!.Uri;
        }
        return uri is not null;
    }
}
