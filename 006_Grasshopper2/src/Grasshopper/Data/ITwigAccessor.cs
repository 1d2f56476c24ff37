/*
 * Reads twigs by index or path, and single pears by twig and item index. LongestLength is on the
 * non-generic interface only, and only that interface is hidden from editor completion.
 */
using System.ComponentModel;

namespace Grasshopper.Data
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface ITwigAccessor
    {
        ITwig this[int index] { get; }
        ITwig this[Path path] { get; }

        IPear this[int twigIndex, int itemIndex] { get; }

        int LongestLength { get; }
    }

    public interface ITwigAccessor <T> : ITwigAccessor
    {
        new Twig<T> this[int index] { get; }
        new Twig<T> this[Path path] { get; }

        new Pear<T> this[int twigIndex, int itemIndex] { get; }
    }
}
