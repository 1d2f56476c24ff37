/*
 * Event data for a document object moving from one document to another, carrying the object and
 * both documents. Only the object is checked for null; either document is stored as given and may
 * be null.
 */
using System;

namespace Grasshopper2.Doc
{
    public class ObjectDocumentEventArgs : EventArgs
    {
        #region fields and constructors
        readonly Document _newDocument;

        public ObjectDocumentEventArgs(IDocumentObject @object, Document oldDocument, Document newDocument)
        {
            if (@object == null) { throw new ArgumentNullException(nameof(@object)); }
            Object = @object;

            OldDocument = oldDocument;
            _newDocument = newDocument;
        }
        #endregion

        #region properties
        public IDocumentObject Object { get; }

        public Document OldDocument { get; }

        public Document NewDocument => _newDocument;
        #endregion
    }
}
