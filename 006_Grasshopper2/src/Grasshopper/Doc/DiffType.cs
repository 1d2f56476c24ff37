/*
 * Nine kinds of difference; values follow declaration order from zero.
 */
namespace Grasshopper.Doc
{
    public enum DiffType
    {
        Object,
        Shape,
        Data,
        Wire,
        Access,
        Preview,
        Enabled,
        Modifiers,
        Expression
    }
}
