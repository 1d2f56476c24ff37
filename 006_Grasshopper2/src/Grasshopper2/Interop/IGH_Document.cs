using System.Collections.Generic;

namespace Grasshopper2.Interop
{
    /// <summary>
    /// Thin dynamic wrapper around a v1 <c>IGH_Document</c> instance.
    /// </summary>
    public sealed class IGH_Document
    {
        public IGH_Document(object underlying)
        {
            // A null document is rejected here so the dynamic member accesses below never dispatch
            // on null.
            Underlying = underlying ?? throw new System.ArgumentNullException(nameof(underlying));
        }

        public object Underlying { get; }

        public string FilePath => ((dynamic)Underlying).FilePath;
        public int ObjectCount => ((dynamic)Underlying).Objects.Count;

        /// <summary>
        /// Enumerate the elements of the underlying Grasshopper 1
        /// document's <c>Objects</c> collection, each wrapped for v2.
        /// Elements for which no wrapper is created are skipped.
        /// </summary>
        public IEnumerable<IGH_DocumentObject> Objects
        {
            get
            {
                Grasshopper1 interop = Grasshopper1.Instance;
                // Each access re-enumerates the live v1 Objects collection, so results reflect the
                // document's current contents and are produced lazily per iteration.
                foreach (dynamic v1 in ((dynamic)Underlying).Objects)
                {
                    // CreateWrapper may return null for objects it cannot wrap; those are dropped,
                    // so the yielded count can be lower than ObjectCount.
                    dynamic wrapped = interop.CreateWrapper(v1);
                    if (wrapped != null) yield return wrapped;
                }
            }
        }

        /// <summary>
        /// Wires from the underlying v1 doc.
        /// </summary>
        public IEnumerable<Doc.WireEnds> Wires =>
            Grasshopper1.Instance.HarvestWires(this);
    }
}
