/*
 * Indexers that read bare items by twig and item index, path and item index, site, or flat index;
 * the generic form hides each with a typed version.
 */
namespace Grasshopper.Data
{
    public interface IItemAccessor
    {
        object this[int twigIndex, int itemIndex] { get; }
        object this[Path path, int itemIndex] { get; }
        object this[Site site] { get; }
        object this[int flatIndex] { get; }
    }

    public interface IItemAccessor<T> : IItemAccessor
    {
        new T this[int twigIndex, int itemIndex] { get; }
        new T this[Path path, int itemIndex] { get; }
        new T this[Site site] { get; }
        new T this[int flatIndex] { get; }
    }
}
