/*
 * Holds the parent link and lifecycle state of a document, raising ParentChanged and StateChanged
 * after each real change.
 */
namespace Grasshopper2.Doc;

public partial class Document
{
  private IDocumentParent? _parent;
  public IDocumentParent? Parent
  {
    get => _parent;
    set
    {
      var oldValue = _parent;

      if (ReferenceEquals(oldValue, value))
        return;

      // Walks up through each parent object's document, and if the chain leads back to this
      // document the assignment is refused before anything changes; for example, setting X.Parent
      // to an object in Y, where Y's parent object lives in X, throws.
      var val = value;
      while (val is not null)
      {
        var doc = val.ParentObject?.Document;
        if (doc is null)
          break;

        if (ReferenceEquals(doc, this))
          throw new ArgumentException($"Cyclical dependencies between documents are not allowed.");

        val = doc.Parent;
      }

      _parent = value;
      ParentChanged?.Invoke(this, new BeforeAfterEventArgs<Document, IDocumentParent?>(this, oldValue, value));
    }
  }

  public event EventHandler<BeforeAfterEventArgs<Document, IDocumentParent?>>? ParentChanged;

  public DocumentState State
  {
    get => _state;
    set
    {
      if (_state == value)
        return;

      var oldState = _state;
      _state = value;

      // Inert, Closing and Closed disable references, Inactive enables them, and Active also
      // forces a full reference update.
      switch (value)
      {
        case DocumentState.Inert:
        case DocumentState.Closing:
        case DocumentState.Closed:
          References.Enabled = false;
          break;
        case DocumentState.Inactive:
          References.Enabled = true;
          break;
        case DocumentState.Active:
          References.Enabled = true;
          References.TriggerFullUpdate();
          break;
        default:
          throw new InvalidOperationException("Unrecognised document state assigned: " + value.ToString());
      }

      StateChanged?.Invoke(this, new DocumentStateEventArgs(this, oldState, _state));
    }
  }
}
