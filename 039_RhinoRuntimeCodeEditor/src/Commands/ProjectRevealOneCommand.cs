/*
 * Shows a linked, non-group project item's location through the storage site that claims its URI.
 * The base type supplies the URI; this class only looks up the site and calls Reveal with the
 * parent type.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectRevealOneCommand<TEditor, TParent>
    : ProjectItemUriCommand<TEditor>
    where TEditor : IMainEditor
  {
    protected override abstract string GetErrorMessage();


    protected ProjectRevealOneCommand()
    {
      CanExecute = true;
    }

    protected ProjectRevealOneCommand(TEditor editor, IProjectItem item) : base(editor, item)
    {
      CanExecute = CanExecuteWith(item);
    }


    public override bool CanExecuteWith(IProjectItem item) =>
      item.IsLinked && !item.IsGroup;


    protected override Task Execute(Uri uri, CancellationToken token)
    {
      try
      {
        // A URI with no matching site is ignored without a message. Errors from the lookup or the
        // reveal are logged and reported.
        if (RhinoCode.StorageSites.TryQuerySites(uri, out IStorageSite site))
        {
          site.Reveal<TParent>(uri);
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error revealing project item | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }
  }
}
