/*
 * Event data for a document object whose id changes, carrying the object with its old and new ids.
 * A null object throws; the ids are stored without checks.
 */
using System;

namespace Grasshopper2.Doc
{
    public class ObjectGuidEventArgs : EventArgs
    {
        #region fields and constructors
        readonly Guid _newId;

        public ObjectGuidEventArgs(IDocumentObject @object, Guid oldId, Guid newId)
        {
            if (@object == null) { throw new ArgumentNullException(nameof(@object)); }
            Object = @object;

            OldId = oldId;
            _newId = newId;
        }
        #endregion

        #region properties
        public IDocumentObject Object { get; }

        public Guid OldId { get; }

        public Guid NewId => _newId;
        #endregion
    }
}
