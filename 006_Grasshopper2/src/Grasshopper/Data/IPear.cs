/*
 * Exposes one stored item with its metadata. WithItem, WithMeta and MergeMetaData return an IPear
 * rather than void, and ToType returns a typed Pear.
 */
using System;
using Grasshopper.Data.Meta;

namespace Grasshopper.Data
{
    /// <summary>
    /// Items stored in a <see cref="ITree"/>.
    /// </summary>
    public interface IPear
    {
        object Item { get; }
        MetaData Meta { get; }

        bool IsEmpty { get; }
        Type Type { get; }

        IPear WithItem(object item);
        IPear WithMeta(MetaData data);
        IPear MergeMetaData(MetaData data, MergeBehaviour mergeBehaviour);

        Pear<T> ToType<T>();

        string FormatItem();
    }
}
