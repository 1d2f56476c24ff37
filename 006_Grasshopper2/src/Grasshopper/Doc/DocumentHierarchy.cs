using System;
using System.Collections.Generic;

namespace Grasshopper.Doc {
  /// <summary>
  /// Each document owns one hierarchy; parent and child links must stay mutual, which only
  /// AddChildDocument and RemoveChildDocument keep, since setting Parent alone never touches any
  /// child list.
  /// </summary>
  public class DocumentHierarchy {
    private Document _parent;
    private readonly List<Document> _children;

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentHierarchy"/> class.
    /// </summary>
    /// <param name="document">The current document.</param>
    internal DocumentHierarchy(Document document) {
      if (document == null) {
        throw new ArgumentNullException("document");
      }

      Document = document;
      // Starts with zero capacity, as most documents have no children.
      _children = new List<Document>(0);
    }

    /// <summary>
    /// Occurs when current document's parent document has changed.
    /// </summary>
    public event EventHandler<ParentChangedEventArgs> ParentChanged;

    /// <summary>
    /// Occurs when a child document was added to the current document.
    /// </summary>
    public event EventHandler<ChildAddedEventArgs> ChildAdded;

    /// <summary>
    /// Occurs when a child document was removed from the current document.
    /// </summary>
    public event EventHandler<ChildRemovedEventArgs> ChildRemoved;

    /// <summary>
    /// Gets a value indicating whether the current document has a parent document.
    /// </summary>
    public bool HasParent {
      get { return _parent != null; }
    }

    /// <summary>
    /// Gets a value indicating whether the current document has child documents.
    /// </summary>
    public bool HasChildren {
      get { return _children.Count > 0; }
    }

    /// <summary>
    /// Gets the number of child documents.
    /// </summary>
    public int ChildCount {
      get { return _children.Count; }
    }

    /// <summary>
    /// Gets the depth of current document in its document hierarchy.
    /// </summary>
    public int Depth {
      get {
        if (_parent == null) {
          return 0;
        }

        // Recursive walk up: a document under a root under nothing has depth 2. A cycle would
        // overflow the stack.
        return _parent.Hierarchy.Depth + 1;
      }
    }

    /// <summary>
    /// Gets the topmost document in the document hierarchy.
    /// </summary>
    public DocumentHierarchy Root {
      get {
        if (_parent == null) {
          return this;
        }

        return _parent.Hierarchy.Root;
      }
    }

    /// <summary>
    /// Gets the current document.
    /// </summary>
    public Document Document { get; }

    /// <summary>
    /// Gets or sets the parent document.
    /// </summary>
    public Document Parent {
      get { return _parent; }
      set {
        Document oldParent = _parent;
        Document newParent = value;

        // Setting the same parent again raises no event; object.Equals also makes null to null a
        // no-op.
        if (object.Equals(oldParent, newParent)) {
          return;
        }

        _parent = value;
        ParentChanged?.Invoke(this, new ParentChangedEventArgs(this, oldParent, newParent));
      }
    }

    /// <summary>
    /// Gets collection of child documents.
    /// </summary>
    public IEnumerable<Document> Children {
      get { return _children; }
    }

    /// <summary>
    /// Gets collection of parent documents in hierarchical order.
    /// </summary>
    public IEnumerable<Document> AllParents {
      get {
        Document doc = _parent;
        while (true) {
          if (doc == null) {
            yield break;
          }

          yield return doc;
          doc = doc.Hierarchy.Parent;
        }
      }
    }

    /// <summary>
    /// Gets collection of child documents in hierarchical order.
    /// </summary>
    public IEnumerable<Document> AllChildren {
      get {
        foreach (Document child in _children) {
          // Depth-first, pre-order: each child comes before its own descendants, e.g. A, A1, A2,
          // B.
          yield return child;

          foreach (Document c in child.Hierarchy.AllChildren) {
            yield return c;
          }
        }
      }
    }

    /// <summary>
    /// Get all documents in the hierarchy.
    /// </summary>
    public IEnumerable<Document> AllDocumentsInHierarchy {
      get {
        // Return the root document as our first document
        DocumentHierarchy h = Root;
        // Starts from the root, so siblings and cousins are included, not just descendants of this
        // document.
        yield return h.Document;

        // Breadth-first: do not recurse down to all children but return them level by level
        Queue<Document> childrenQueue = new Queue<Document>();
        foreach (Document child in h._children) {
          childrenQueue.Enqueue(child);
        }

        while (childrenQueue.Count > 0) {
          Document doc = childrenQueue.Dequeue();
          yield return doc;

          foreach (Document child in doc.Hierarchy._children) {
            childrenQueue.Enqueue(child);
          }
        }
      }
    }
    
    /// <summary>
    /// Determines whether the given document is a parent of the current document.
    /// </summary>
    /// <param name="document">The document to test.</param>
    /// <returns>
    /// <c>true</c> if the given document is a parent of the current document;
    /// otherwise, <c>false</c>.
    /// </returns>
    public bool IsParent(Document document) {
      if (document == null) {
        throw new ArgumentNullException("document");
      }

      foreach (Document doc in AllParents) {
        if (object.Equals(doc, document)) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines whether the given document is a child of the current document.
    /// </summary>
    /// <param name="document">The document to test.</param>
    /// <param name="recursive">
    /// <c>true</c> to enable search within child documents; otherwise, <c>false</c>.
    /// </param>
    /// <returns>
    /// <c>true</c> if the given document is a child of the current document;
    /// otherwise, <c>false</c>.
    /// </returns>
    public bool IsChild(Document document, bool recursive) {
      // Returns false early for a leaf; a null document is otherwise simply never matched.
      if (_children.Count == 0) {
        return false;
      }

      if (recursive) {
        foreach (Document doc in AllChildren) {
          if (object.Equals(doc, document)) {
            return true;
          }
        }
      }
      else {
        foreach (Document child in Children) {
          if (object.Equals(child, document)) {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Determines whether current document is directly or indirectly related to the given document.
    /// </summary>
    /// <param name="document">The document to test.</param>
    /// <returns>
    /// <c>true</c> if current document is directly or indirectly related to the given document;
    /// otherwise, <c>false</c>.
    /// </returns>
    public bool IsRelated(Document document) {
      // True also for the current document itself, since the root's tree contains it.
      foreach (Document doc in AllDocumentsInHierarchy) {
        if (object.Equals(doc, document)) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Adds the given document to the collection of child documents.
    /// </summary>
    /// <param name="child">The child document to add.</param>
    /// <returns>
    /// <c>true</c> if given document was added successfully to the collection; otherwise, <c>false</c>.
    /// </returns>
    public bool AddChildDocument(Document child) {
      if (child == null) {
        throw new ArgumentNullException("child");
      }

      // A document cannot be its own child.
      if (object.Equals(child, Document)) {
        return false;
      }

      // Refusing an ancestor prevents a cycle, which would make Depth, Root and AllParents loop
      // forever. Descendants are not checked here.
      if (IsParent(child)) {
        return false;
      }

      // A document has at most one parent, so it is detached from its old parent first; detaching
      // raises ChildRemoved there before ChildAdded fires here.
      if (child.Hierarchy.HasParent && !child.Hierarchy.Parent.Hierarchy.RemoveChildDocument(child)) {
        throw new InvalidOperationException("Could not remove child document.");
      }

      _children.Add(child);
      // The child list is updated before Parent is set, so ParentChanged handlers already see the
      // child listed under its new parent.
      child.Hierarchy.Parent = Document;
      ChildAdded?.Invoke(this, new ChildAddedEventArgs(this, child));
      return true;
    }

    /// <summary>
    /// Removes the given document from the collection of child documents
    /// if it is existing in this collection.
    /// </summary>
    /// <param name="child">The child document to remove.</param>
    /// <returns>
    /// <c>true</c> if the given document is successfully removed;
    /// otherwise, <c>false</c>.
    /// </returns>
    public bool RemoveChildDocument(Document child) {
      if (child == null) {
        throw new ArgumentNullException("child");
      }

      int index = -1;
      // Only the first match is removed; a duplicate entry would stay listed with its parent
      // already cleared.
      for (int i = 0; i < _children.Count; i++) {
        if (object.Equals(_children[i], child)) {
          index = i;
          break;
        }
      }

      if (index < 0) {
        return false;
      }

      // The parent link is cleared while the child is still in the list, so ParentChanged handlers
      // still see it among the children; only then is it removed and ChildRemoved raised.
      child.Hierarchy.Parent = null;
      _children.RemoveAt(index);
      ChildRemoved?.Invoke(this, new ChildRemovedEventArgs(this, child));
      return true;
    }
  }
}
