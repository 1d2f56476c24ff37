/*
 * Objects that expire references to items in a Rhino document, choosing ids with a Guid predicate
 * and a retain flag, and returning a bool.
 */
using System;
using Rhino;
using Rhino.DocObjects;

namespace Grasshopper2.Doc
{
  public interface IReferenceAware
  {
    bool ExpireReferences(Func<Guid, bool> filter, RhinoDoc document, bool retainReferences);
  }
}
