/*
 * Four ways a solution can end; Completed is zero, the default.
 */
namespace Grasshopper.Doc
{
    public enum SolutionCulmination
    {
        Completed,
        Aborted,
        TimeOut,
        Exception
    }
}
