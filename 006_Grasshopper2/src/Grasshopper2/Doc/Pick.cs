/*
 * Six pick results; None is zero and so the default.
 */
namespace Grasshopper2.Doc
{
    public enum Pick
    {
        None,
        Wire,
        Inlet,
        Outlet,
        BackgroundObject,
        ForegroundObject
    }
}
