/*
 * Two task kinds; Cold is zero and so the default.
 */
namespace Grasshopper.Doc
{
    public enum ComputeTaskKind
    {
        Cold,
        Hot
    }
}
