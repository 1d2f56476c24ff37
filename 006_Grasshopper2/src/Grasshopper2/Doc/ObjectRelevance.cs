/*
 * Two-valued marker whose members take the implicit values 0 and 1.
 */
namespace Grasshopper2.Doc
{
    public enum ObjectRelevance
    {
        Primary,
        Auxiliary,
    }
}
