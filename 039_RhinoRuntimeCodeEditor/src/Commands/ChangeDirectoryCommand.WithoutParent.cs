/*
 * Changes a directory through an undoable editor action. Execute asks the subclass for a target
 * site and URI, builds an action that records the location in effect at that moment, and then
 * opens the target inside that action. Undo reopens the recorded location, or closes when none
 * existed. Redo opens the target again. Any exception is logged and pushed to the editor as an
 * error message rather than rethrown.
 */
using System.Diagnostics.CodeAnalysis;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// Command to change the explorer directory.
/// </summary>
public abstract class ChangeDirectoryCommand<TEditor> : EditorCommand<TEditor>
  where TEditor : IEditor
{
  /// <summary>
  /// Returning false makes Execute do nothing: no action is built, nothing is opened and no message
  /// is shown.
  /// </summary>
  protected abstract bool TryGetNextSite(out IStorageSite? site, out Uri? uri);

  protected abstract bool TryGetCurrentSite(out IStorageSite? site, out Uri? uri);

  protected abstract Task Open(IStorageSite site, Uri directoryUri);

  protected abstract Task Close();

  protected abstract string GetActionTitle();

  protected ChangeDirectoryCommand()
  { }

  public override async Task Execute(CancellationToken token)
  {
    try
    {
      if (TryGetNextSite(out IStorageSite? site, out Uri? directoryUri))
      {
        // TryCreateAction runs before Open. As a result, TryGetCurrentSite captures the location
        // from before the change, and undo relies on that.
        using var _ = m_editor.Actions.With(
          TryCreateAction(site, directoryUri, out var action), action);

        await _.TryExecute(async () =>
        {
          await Open(site, directoryUri);
        });
      }
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error changing directory ({Title}) | {ex}");
      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }
  }

  /// <summary>
  /// This always returns true; only the kind of undo varies. When a current site exists, undo
  /// reopens it; otherwise undo closes.
  /// </summary>
  protected virtual bool TryCreateAction(
    IStorageSite redoSite,
    Uri redoUri,
    [NotNullWhen(true)] out CommandAction? action)
  {
    if (TryGetCurrentSite(out var undoSite, out var undoUri))
    {
      action = new OpenSiteUriAction
        (this, GetActionTitle(), undoSite, undoUri, redoSite, redoUri);
    }
    else
    {
      action = new ClearAction
        (this, GetActionTitle(), redoSite, redoUri);
    }

    return true;
  }

  #region Classes

  /// <summary>
  /// Both directions call the command's own Open, so undo and redo follow the same opening path as
  /// Execute.
  /// </summary>
  protected class OpenSiteUriAction : CommandAction
  {
    protected readonly ChangeDirectoryCommand<TEditor> m_command;

    protected readonly IStorageSite m_undoSite;
    protected readonly Uri m_undoUri;
    protected readonly IStorageSite m_redoSite;
    protected readonly Uri m_redoUri;

    public OpenSiteUriAction(
      ChangeDirectoryCommand<TEditor> command,
      string title,
      IStorageSite undoSite, Uri undoUri,
      IStorageSite redoSite, Uri redoUri)
      : base(title)
    {
      m_command = command;

      m_undoSite = undoSite;
      m_undoUri = undoUri;
      m_redoSite = redoSite;
      m_redoUri = redoUri;
    }

    public override Task Redo(CancellationToken token)
    {
      return m_command.Open(m_redoSite, m_redoUri);
    }

    public override Task Undo(CancellationToken token)
    {
      return m_command.Open(m_undoSite, m_undoUri);
    }
  }

  /// <summary>
  /// Built when nothing was open beforehand, so undo closes instead of reopening.
  /// </summary>
  protected class ClearAction : CommandAction
  {
    protected readonly ChangeDirectoryCommand<TEditor> m_command;

    protected readonly IStorageSite? m_redoSite;
    protected readonly Uri? m_redoUri;

    public ClearAction(
      ChangeDirectoryCommand<TEditor> command,
      string title,
      IStorageSite? redoSite, Uri? redoUri)
      : base(title)
    {
      m_command = command;

      m_redoSite = redoSite;
      m_redoUri = redoUri;
    }

    public override Task Redo(CancellationToken token)
    {
      return m_command.Open(m_redoSite, m_redoUri);
    }

    public override Task Undo(CancellationToken token)
    {
      return m_command.Close();
    }
  }

  #endregion
}
