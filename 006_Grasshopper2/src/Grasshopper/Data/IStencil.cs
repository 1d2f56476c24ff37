using Grasshopper.Data.Meta;
using Grasshopper.Parameters;
using System;

namespace Grasshopper.Data
{
    /// <summary>
    /// Represents a <see cref="ITree"/> prototype, describing its shape (<see cref="Paths"/>) as well as its topology.
    /// </summary>
    public interface IStencil
    {
        /// <summary>
        /// StencilAccess states how the stencil is meant to be filled, whether item by item, twig
        /// by twig or by tree.
        /// </summary>
        Access StencilAccess { get; }

        /// <summary>
        /// Writes fill a slot the stencil already holds; twigIndex and itemIndex address its
        /// prebuilt shape.
        /// </summary>
        void SetItem(int twigIndex, int itemIndex, object item);
        void SetItem(int twigIndex, int itemIndex, object item, MetaData meta);
        void SetPear(int twigIndex, int itemIndex, IPear pear);
        void SetTwig(int twigIndex, ITwig twig);
        void SetArray(int twigIndex, Array items);
        void SetArray(int twigIndex, Array items, MetaData[] metas);
        /// <summary>
        /// The metas and nulls arrays run parallel to items, one entry per item.
        /// </summary>
        void SetArray(int twigIndex, Array items, MetaData[] metas, bool[] nulls);

        /// <summary>
        /// Takes a path index rather than a twig index, so a whole subtree is placed under one path
        /// of the stencil.
        /// </summary>
        void SetTree(int pathIndex, ITree tree);

        /// <summary>
        /// Builds the finished tree from whatever has been set.
        /// </summary>
        ITree ToTree();
    }

    /// <summary>
    /// Represents a <see cref="ITree"/> prototype, describing its shape (<see cref="Paths"/>) as well as its topology.
    /// </summary>
    public interface IStencil<T> : IStencil
    {
        /// <summary>
        /// Typed overloads; ToTreeOfT returns the tree already typed.
        /// </summary>
        void SetItem(int twigIndex, int itemIndex, T item);
        void SetItem(int twigIndex, int itemIndex, T item, MetaData meta);
        void SetPear(int twigIndex, int itemIndex, Pear<T> pear);
        void SetTwig(int twigIndex, Twig<T> twig);
        void SetArray(int twigIndex, T[] items);
        void SetArray(int twigIndex, T[] items, MetaData[] metas);
        void SetArray(int twigIndex, T[] items, MetaData[] metas, bool[] nulls);

        Tree<T> ToTreeOfT();
    }
}
