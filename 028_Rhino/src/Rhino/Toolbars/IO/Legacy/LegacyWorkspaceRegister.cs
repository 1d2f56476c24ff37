/*
 * Declares an empty workspace register with no state or members.
 */
namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyWorkspaceRegister
    {
    }
}
