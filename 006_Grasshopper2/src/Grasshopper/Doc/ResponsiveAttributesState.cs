/*
 * Values for IResponsiveAttributes.ResponsiveState; None is the zero default.
 */
namespace Grasshopper.Doc
{
    public enum ResponsiveAttributesState
    {
        None,
        Captured
    }
}
