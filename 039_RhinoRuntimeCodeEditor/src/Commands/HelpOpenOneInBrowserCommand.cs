/*
 * Opens the web page of a help item by resolving it to a library card URL and handing that to the
 * subclass's OpenUrl. The command is enabled for an item only when such a URL exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class HelpOpenOneInBrowserCommand<TEditor> : EditorItemCommand<TEditor, IHelpItem>
    where TEditor : IEditor
  {
    protected abstract void OpenUrl (Uri uri);

    protected HelpOpenOneInBrowserCommand () { }
    protected HelpOpenOneInBrowserCommand (TEditor editor, IHelpItem item) : base(editor, item) =>
      CanExecute = CanExecuteWith(item);

    public override bool CanExecuteWith (IHelpItem item) => TryGetUri(item, out _);

    public override Task Execute (CommandArgs<IHelpItem> args, CancellationToken token) {
      try {
        // An item without a URL is skipped silently, with no message.
        if (TryGetUri(args.Argument, out Uri uri)) {
          OpenUrl(uri);
        }
      }
      catch (Exception exc) {
        RhinoCode.Logger.Error($"Error opening help in browser | {exc}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    /// <summary>
    /// Only help entries and library paths carry cards, so any other item gives false, as does a
    /// missing card or a card without a URL. The Light variant of the card URL is the one returned.
    /// </summary>
    protected static bool TryGetUri (IHelpItem item, out Uri? uri) {
      uri = null;
      EditorLibraryCard? card = item switch {
        IHelpEntry entryItem => entryItem.Entry.Card,
        IHelpLibraryPath pathItem => pathItem.Path.Card,
        _ => null
      };
      if (card is null || !card.HasUrl) {
        return false;
      }
      uri = card.Url.Light;
      return true;
    }
  }
}
