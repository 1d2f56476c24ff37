/*
 * Lets the user pick a storage site and a path inside it, then switches the editor to that
 * location as an undoable action. Execute calls NextDirectory, which asks TryGetNextDest for a
 * Destination. It then builds a CommandAction that pairs the current location (undo) with the
 * chosen one (redo), and runs Open or Close inside the editor's action scope. Subclasses supply
 * how to read the current location and how to open or close one, and any failure is logged and
 * shown as an error message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ChangeDirectoryCommand<TEditor, TParent> : EditorCommand<TEditor, TParent>
    where TEditor : IEditor
  {
    /// <summary>
    /// Holds an optional site and URI. The shared Empty instance means "no location", and replaying
    /// it closes; None means the user made no choice and is never stored in an action. Both
    /// singletons carry a null site and URI, so they are told apart only by reference.
    /// </summary>
    protected class Destination
    {
      public static Destination Empty { get; } = new Destination();
      public static Destination None { get; } = new Destination();

      protected readonly IStorageSite? m_site;
      protected readonly Uri? m_uri;

      public bool IsEmpty => this == Empty;
      public bool IsNone => this == None;

      Destination () { }
      public Destination (IStorageSite? site, Uri? uri) { m_site = site; m_uri = uri; }

      /// <summary>
      /// Succeeds only when both parts are set, so Empty, None and any half-filled destination all
      /// report false.
      /// </summary>
      public bool TryGet ([NotNullWhen(true)] out IStorageSite? site, [NotNullWhen(true)] out Uri? uri) {
        site = m_site;
        uri = m_uri;
        return site is not null && uri is not null;
      }
    }

    protected class CommandAction : Editor.Commands.CommandAction
    {
      protected readonly ChangeDirectoryCommand<TEditor, TParent> m_command;
      protected readonly Destination m_undoDest;
      protected readonly Destination m_redoDest;

      /// <summary>
      /// Rejects None on either side, since an action must have somewhere to go. A null destination
      /// passes this check and is treated like Empty on replay.
      /// </summary>
      public CommandAction (ChangeDirectoryCommand<TEditor, TParent> command, string title,
        Destination undoDest, Destination redoDest) : base(title) {
        m_command = command;
        if (undoDest?.IsNone == true) {
          throw new ArgumentException("Undo destination can not be none");
        }
        if (redoDest?.IsNone == true) {
          throw new ArgumentException("Redo destination can not be none");
        }
        m_undoDest = undoDest!;
        m_redoDest = redoDest!;
      }

      public override Task Redo (CancellationToken token) => InvokeCommand(m_redoDest);
      public override Task Undo (CancellationToken token) => InvokeCommand(m_undoDest);

      /// <summary>
      /// A destination with both a site and a URI is reopened; anything else, including Empty or
      /// null, closes the current location.
      /// </summary>
      protected Task InvokeCommand (Destination dest) {
        if (dest?.TryGet(out IStorageSite? site, out Uri? uri) is true) {
          return m_command.Open(site, uri);
        }
        return m_command.Close();
      }
    }

    protected abstract bool TryGetCurrentDest (out Destination dest);
    protected abstract Task Open (IStorageSite site, Uri uri);
    protected abstract Task Close ();
    protected abstract StorageSiteTheme GetStorageSiteTheme ();
    protected abstract string GetSiteOpenPrompt ();
    protected abstract string GetActionTitle ();

    protected ChangeDirectoryCommand () { }

    public override async Task Execute (TParent parent, CancellationToken token) {
      try {
        // Faults raised before or after any await are caught here.
        await NextDirectory(parent, token);
      }
      catch (Exception exc) {
        RhinoCode.Logger.Error($"Error changing directory | {exc}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual IRecentPathsAspect? GetRecentsAspect () => null;

    /// <summary>
    /// Asks for a storage site, and if one is chosen and the token is not cancelled, opens a site
    /// context themed for this command and asks it for a path. The context is disposed right after
    /// the path is read. Returns None when there is no site, no path or a cancellation; it never
    /// returns Empty, though overrides may.
    /// </summary>
    protected virtual async Task<Destination> TryGetNextDest (TParent parent, CancellationToken token) {
      IStorageSite? site = await m_editor.Prompts.SelectStorageSite();
      if (site is not null && token.IsCancellationRequested is false) {
        using (IStorageSiteContext context = site.Open(parent!, GetStorageSiteTheme())) {
          Uri? path = context.GetPath(GetSiteOpenPrompt());
          if (path is not null) {
            return new Destination(site, path);
          }
        }
      }
      return Destination.None;
    }

    protected async Task NextDirectory (TParent parent, CancellationToken token) {
      Destination dest = await TryGetNextDest(parent, token);
      if (token.IsCancellationRequested || dest.IsNone) {
        return;
      }
      // CreateAction must run here, before Open or Close, so the undo side captures the location
      // that is current now rather than the new one.
      using (IWith with = m_editor.Actions.With(CreateAction(dest))) {
        if (dest.TryGet(out IStorageSite? site, out Uri? uri)) {
          await with.TryExecute(async () => {
            // The recent-paths entry is recorded before opening, so it is touched even if Open
            // then fails.
            GetRecentsAspect()?.Touched(site, uri);
            await Open(site!, uri!);
          });
        }
        else {
          await with.TryExecute(async () => {
            await Close();
          });
        }
      }
    }

    /// <summary>
    /// If the subclass leaves dest null, Empty is used, so undoing this action closes rather than
    /// reopens.
    /// </summary>
    protected CommandAction CreateAction (Destination redoDest) {
      TryGetCurrentDest(out Destination? dest);
      return new CommandAction(this, GetActionTitle(), dest ?? Destination.Empty, redoDest);
    }
  }
}
