using System;

namespace Grasshopper.Doc {
  /// <summary>
  /// Provides data for the <see cref="DocumentHierarchy.ChildAdded"/> event.
  /// </summary>
  public class ChildAddedEventArgs : EventArgs {
    /// <summary>
    /// The child may be null; only the hierarchy is checked.
    /// </summary>
    private readonly Document _child;

    /// <summary>
    /// Initializes a new instance of the <see cref="ChildAddedEventArgs"/> class.
    /// </summary>
    /// <param name="hierarchy">The document hierarchy.</param>
    /// <param name="child">The child that was added.</param>
    public ChildAddedEventArgs(DocumentHierarchy hierarchy, Document child) {
      // A null hierarchy is rejected so handlers can always rely on Hierarchy; the child passed in
      // is stored unchecked.
      if (hierarchy == null) {
        throw new ArgumentNullException("hierarchy");
      }

      Hierarchy = hierarchy;
      _child = child;
    }

    /// <summary>
    /// Gets the document hierarchy.
    /// </summary>
    public DocumentHierarchy Hierarchy { get; }

    /// <summary>
    /// Gets the document that was added to the hierarchy.
    /// </summary>
    public Document Child {
      get { return _child; }
    }
  }
}
