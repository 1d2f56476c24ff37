/*
 * Event data naming a single document object, which must not be null.
 */
using System;

namespace Grasshopper2.Doc
{
    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(IDocumentObject @object)
        {
            Object = @object ?? throw new ArgumentNullException(nameof(@object));
        }

        public IDocumentObject Object { get; }
    }
}
