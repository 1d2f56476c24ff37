/*
 * Exposes a read-only parent document object through one property.
 */
namespace Grasshopper.Doc
{
    public interface IDocumentParent
    {
        IDocumentObject ParentObject { get; }
    }
}
