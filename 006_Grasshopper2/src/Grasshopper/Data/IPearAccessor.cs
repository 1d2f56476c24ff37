/*
 * Mirrors the four IItemAccessor indexers: by twig and item index, path and item index, site, or
 * flat index. They return pears (item plus metadata) instead of bare items. The generic variant
 * hides each indexer with one that returns Pear<T>. Both interfaces are hidden from editor
 * completion.
 */
using System.ComponentModel;

namespace Grasshopper.Data
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IPearAccessor
    {
        IPear this[int twigIndex, int itemIndex] { get; }
        IPear this[Path path, int itemIndex] { get; }
        IPear this[Site site] { get; }
        IPear this[int flatIndex] { get; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IPearAccessor <T> : IPearAccessor
    {
        new Pear<T> this[int twigIndex, int itemIndex] { get; }
        new Pear<T> this[Path path, int itemIndex] { get; }
        new Pear<T> this[Site site] { get; }
        new Pear<T> this[int flatIndex] { get; }
    }
}
