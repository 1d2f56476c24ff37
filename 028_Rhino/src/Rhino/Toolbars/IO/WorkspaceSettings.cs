/*
 * Declares an empty internal class with no members or behavior.
 */
namespace Rhino.Toolbars.IO
{
    internal class WorkspaceSettings
    {
    }
}
