/*
 * Event data for an auto-save of a single document object, carrying the object, an id, the reason
 * and a result. The result starts as Failure and changes only when a handler calls SetResult, so a
 * raised event that no handler answers reports Failure.
 */
using System;

namespace Grasshopper2.Doc
{
    public class ObjectAutoSaveEventArgs : EventArgs
    {
        #region fields and constructors
        readonly AutoSaveReason _reason;
        AutoSaveResult _result;

        public ObjectAutoSaveEventArgs(IDocumentObject @object, AutoSaveReason reason, Guid id)
        {
            // A null object throws; the reason and id are taken as given.
            if (@object == null) { throw new ArgumentNullException(nameof(@object)); }
            Object = @object;

            _reason = reason;
            Id = id;

            _result = AutoSaveResult.Failure;
        }
        #endregion

        #region properties
        public IDocumentObject Object { get; }

        public Guid Id { get; }

        public AutoSaveReason Reason => _reason;

        public AutoSaveResult Result => _result;
        #endregion

        #region methods
        public void SetResult(AutoSaveResult result)
        {
            _result = result;
        }
        #endregion
    }
}
