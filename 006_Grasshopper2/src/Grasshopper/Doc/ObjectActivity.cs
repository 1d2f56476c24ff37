/*
 * Disabled is zero, so an unset value means Disabled.
 */
namespace Grasshopper.Doc
{
    public enum ObjectActivity
    {
        Disabled,
        Enabled
    }
}
