/*
 * Hidden is zero, so an unset value means Hidden.
 */
namespace Grasshopper.Doc
{
    public enum ObjectPreview
    {
        Hidden,
        Visible,
    }
}
