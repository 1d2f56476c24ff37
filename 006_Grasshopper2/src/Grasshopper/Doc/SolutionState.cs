/*
 * Six solution states, valued in declaration order with Required at zero.
 */
namespace Grasshopper.Doc
{
    public enum SolutionState
    {
        Required,
        Running,
        Ending,
        Completed,
        Cancelled,
        Faulted
    }
}
