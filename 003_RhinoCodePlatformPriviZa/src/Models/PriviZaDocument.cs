/*
 * Wraps a RhinoDoc as a platform document so that script runs can be bracketed by Rhino undo
 * records. TryBeginContext opens an undo record named after the context and keeps its handle in
 * the returned state. TryEndContext needs that state back. It closes the record, clears the
 * command prompt and refreshes gumball visibility on the UI thread. It also turns redraw back on
 * if it was left off. ActiveViewport reads the active view of whichever document is active, not
 * necessarily the wrapped one.
 */
using Eto.Forms;
using Rhino;
using Rhino.Runtime;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Platform;

namespace RhinoCodePlatform.PriviZa.Models
{
  internal class PriviZaDocument : PlatformDocument
  {
    public RhinoDoc Document { get; }
    public PriviZaDocument(RhinoDoc doc)
    {
      Document = doc;
    }

    public override string Title => Document.Name;

    public override string Location => Document.Path;

    public override IDocumentViewport ActiveViewport
    {
      get
      {
        var active = RhinoDoc.ActiveDoc?.Views.ActiveView?.MainViewport;
        return active != null ? new PriviZaViewport(active) : null;
      }
    }

    public override bool TryBeginContext(ContextIdentity id, out PlatformDocumentState docState)
    {
      docState = new PlatformDocumentState(this, Document.BeginUndoRecord(id.Name));
      return true;
    }

    public override bool TryEndContext(ContextIdentity id, PlatformDocumentState docState)
    {
      if (docState == null)
        throw new ArgumentNullException(nameof(docState));

      // Only a uint handle, as TryBeginContext stores, is closed; any other handle returns false
      // with nothing done.
      if (docState.Handle is uint undoRecord)
      {
        Document.EndUndoRecord(undoRecord);
        RhinoApp.CommandPrompt = string.Empty;
        Application.Instance.Invoke(() =>
        {
          RefreshGumball();
        });
        // Lets pending events run before the redraw state is checked.
        RhinoApp.Wait();

        if (!Document.Views.RedrawEnabled)
        {
          Document.Views.RedrawEnabled = true;
          Document.Views.Redraw();
        }

        return true;
      }

      return false;
    }

    private static void RefreshGumball()
    {
      HostUtils.ExecuteNamedCallback(@"RhAutoGumballUpdateVisibilityAllDocuments", new NamedParametersEventArgs());
    }
  }
}
