/*
 * Abstract base for stencils that hold a Paths set and gather values for ToTree. Each setter here
 * throws unless a subclass overrides it; SetPear and the SetArray overloads route into SetItem and
 * SetTwig, so overriding those two also handles pears and arrays.
 */
using System;
using Grasshopper.Collections;
using Grasshopper.Parameters;
using Grasshopper.Types;
using Grasshopper.Data.Meta;

namespace Grasshopper.Data
{
    internal abstract class Stencil : IStencil
    {
        protected readonly Paths _paths;

        public abstract Access StencilAccess { get; }

        public abstract ITree ToTree();

        protected Stencil(Paths paths)
        {
            // A null Paths set is rejected here, so subclasses can use _paths without a null
            // check.
            _paths = paths ?? throw new ArgumentNullException(nameof(paths));
        }

        public virtual void SetItem(int twigIndex, int itemIndex, object item)
        {
            SetItem(twigIndex, itemIndex, item, null);
        }

        public virtual void SetItem(int twigIndex, int itemIndex, object item, MetaData meta)
        {
            throw new Exception($"This stencil is not set up to handle individual values.");
        }

        public virtual void SetPear(int twigIndex, int itemIndex, IPear pear)
        {
            // Empty pears are skipped, so SetItem is not called for that index.
            if (pear.IsEmpty)
                return;
            SetItem(twigIndex, itemIndex, pear.Item, pear.Meta);
        }

        public virtual void SetTwig(int twigIndex, ITwig twig)
        {
            throw new Exception($"This stencil is not set up to accept entire twigs.");
        }

        public virtual void SetArray(int twigIndex, Array items)
        {
            // The three SetArray overloads differ only in whether meta and null arrays are
            // supplied; missing ones pass as null.
            SetTwig(twigIndex, Garden.ITwigFromList(items, null, null));
        }

        public virtual void SetArray(int twigIndex, Array items, MetaData[] metas)
        {
            SetTwig(twigIndex, Garden.ITwigFromList(items, metas, null));
        }

        public virtual void SetArray(int twigIndex, Array items, MetaData[] metas, bool[] nulls)
        {
            SetTwig(twigIndex, Garden.ITwigFromList(items, metas, nulls));
        }

        public virtual void SetTree(int pathIndex, ITree tree)
        {
            throw new Exception($"This stencil is not set up to accept entire trees.");
        }
    }
}
