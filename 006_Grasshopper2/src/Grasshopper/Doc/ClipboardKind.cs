/*
 * Three clipboard kinds; Global is zero and so the default.
 */
namespace Grasshopper.Doc
{
    public enum ClipboardKind
    {
        Global,

        Local,

        Instance,
    }
}
