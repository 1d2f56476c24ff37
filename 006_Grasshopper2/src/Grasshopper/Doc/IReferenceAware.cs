/*
 * Expires references whose Guid passes a filter, for a Rhino document, returning an int.
 */
using Rhino;
using System;

namespace Grasshopper.Doc
{
    public interface IReferenceAware
    {
        int ExpireReferences(Func<Guid, bool> filter, RhinoDoc document);
    }
}
