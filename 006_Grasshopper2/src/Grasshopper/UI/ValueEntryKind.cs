/*
 * Kinds of value entry: edit, path or make.
 */
namespace Grasshopper.UI
{
    public enum ValueEntryKind
    {
        Edit,
        Path,
        Make
    }
}
