/*
 * Defines six named solution states with fixed integer values zero through five.
 */
namespace Grasshopper2.Doc
{
    public enum SolutionState
    {
        Required = 0,
        Running = 1,
        Ending = 2,
        Completed = 3,
        Cancelled = 4,
        Faulted = 5,
    }
}
