/*
 * Names two documents, with A as zero and B as one.
 */
namespace Grasshopper2.Doc
{
    public enum WhichDoc
    {
        A=0,
        B=1
    }
}
