using System;

namespace Grasshopper.Doc {
  /// <summary>
  /// Provides data for the <see cref="DocumentHierarchy.ParentChanged"/> event.
  /// </summary>
  public class ParentChangedEventArgs : EventArgs {
    /// <summary>
    /// Either parent may be null: a null old parent means the document was attached, a null new
    /// parent means it was detached.
    /// </summary>
    private readonly Document _newParent;

    /// <summary>
    /// Initializes a new instance of the <see cref="ParentChangedEventArgs"/> class.
    /// </summary>
    /// <param name="hierarchy">The document hierarchy.</param>
    /// <param name="oldParent">The old parent.</param>
    /// <param name="newParent">The new parent.</param>
    public ParentChangedEventArgs(DocumentHierarchy hierarchy, Document oldParent, Document newParent) {
      // Only the hierarchy is required; old and new parent are stored as given, and the raising
      // setter never passes two equal values.
      if (hierarchy == null) {
        throw new ArgumentNullException("hierarchy");
      }

      Hierarchy = hierarchy;
      OldParent = oldParent;
      _newParent = newParent;
    }

    /// <summary>
    /// Gets the document hierarchy.
    /// </summary>
    public DocumentHierarchy Hierarchy { get; }

    /// <summary>
    /// Gets the old parent.
    /// </summary>
    public Document OldParent { get; }

    /// <summary>
    /// Gets the new parent.
    /// </summary>
    public Document NewParent {
      get { return _newParent; }
    }
  }
}
