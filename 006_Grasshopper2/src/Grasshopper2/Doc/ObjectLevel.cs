/*
 * Both equals Primary OR Subsidiary, value 3; None is zero.
 */
namespace Grasshopper2.Doc
{
    public enum ObjectLevel
    {
        None         = 0,
        Primary      = 1,
        Subsidiary   = 2,
        Both = Primary | Subsidiary
    }
}
