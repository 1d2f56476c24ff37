using System;
using Grasshopper2.Doc;
using System.Collections.Generic;
using System.Linq;


namespace Grasshopper2.UI.Canvas
{
    /// <summary>
    /// Represents the evolution of a document on a single tab.
    /// Each document on the stack was pushed when the last was no longer relevant.
    /// </summary>
    public sealed class DocumentStack
    {
        readonly Stack<StackDoc> _stack = new Stack<StackDoc>();

        sealed class StackDoc
        {
            public readonly Document Document;
            public readonly List<Action<Document>> Accept;
            public readonly List<Action<Document>> Reject;

            public StackDoc(Document doc)
            {
                Document = doc ?? throw new ArgumentNullException(nameof(doc));
                Accept = new List<Action<Document>>();
                Reject = new List<Action<Document>>();
            }
        }

        public DocumentStack(Document root)
        {
            Root = root ?? throw new ArgumentNullException(nameof(root));
        }

        /// <summary>
        /// The last document that isn't a preview.
        /// </summary>
        public Document Root { get; }

        /// <summary>
        /// The current doc for the tab.
        /// </summary>
        public Document Head
        {
            get
            {
                if (_stack.Count > 0)
                    return _stack.Peek().Document;
                return Root;
            }
        }
        
        /// <summary>
        /// Root always counts, so this is never below 1, e.g. two pushed documents give 3.
        /// </summary>
        public int Count => _stack.Count + 1;

        /// <summary>
        /// Iterate through each document in the stack.
        /// </summary>
        public IEnumerable<Document> Documents
        {
            get
            {
                // A snapshot is taken so the yields after it are not disturbed if the stack
                // changes while a caller is iterating. Order is newest first, with Root always
                // last.
                var array = _stack.ToArray();
                foreach (var stackdoc in array)
                    yield return stackdoc.Document;
                yield return Root;
            }
        }

        /// <summary>
        /// Checks whether any document in the stack needs to be saved.
        /// </summary>
        public bool ContainsUnsaved
        {
            get
            {
                // Check stack.
                foreach (var doc in _stack)
                    if (doc.Document.Modified && !doc.Document.IsEmpty)
                        return true;

                // Check root.
                if (Root.Modified && !Root.IsEmpty)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Registers a callback to occur when a document is accepted (when replacing with a
        /// new file, or closing the stack after being pushed).
        /// </summary>
        /// <param name="doc">Document to use as key.</param>
        /// <param name="callback">Method to call back on.</param>
        public bool RegisterAcceptHandler(Document doc, Action<Document> callback)
        {
            if (doc is null || callback is null)
                return false;
            // Only pushed documents can take handlers; Root never does, so registering against
            // Root returns false.
            foreach (var pair in _stack)
                if (pair.Document == doc)
                {
                    pair.Accept.Add(callback);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Registers a callback to occur when a document is not accepted (when closing the program).
        /// </summary>
        /// <param name="doc">Document to use as key.</param>
        /// <param name="callback">Method to call back on / remove pair from memory.</param>
        public bool RegisterRejectHandler(Document doc, Action<Document> callback)
        {
            if (doc is null || callback is null)
                return false;
            foreach (var pair in _stack)
                if (pair.Document == doc)
                {
                    pair.Reject.Add(callback);
                    return true;
                }
            return false;
        }

        internal void Push(Document doc)
        {
            if (doc is null)
                return;
            // Root and documents already on the stack are silently ignored, so each document
            // appears at most once.
            if (doc == Root)
                return;
            foreach (var x in _stack)
                if (doc == x.Document)
                    return;
            _stack.Push(new StackDoc(doc));
        }

        /// <summary>
        /// Root is never popped. An empty stack returns null and runs no callbacks. The handlers of
        /// the popped document run in the order they were registered.
        /// </summary>
        internal Document Pop(bool accept)
        {
            if (_stack.Count > 0)
            {
                var pair = _stack.Pop();
                if (accept)
                {
                    foreach (var callback in pair.Accept)
                        callback(pair.Document);
                }
                else
                {
                    foreach (var callback in pair.Reject)
                        callback(pair.Document);
                }
                return pair.Document;
            }
            return null;
        }
    }
}
