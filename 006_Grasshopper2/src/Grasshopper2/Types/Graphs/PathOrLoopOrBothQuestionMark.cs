/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace Grasshopper2.Types.Graphs
{
  internal sealed class PathOrLoopOrBothQuestionMark
  { }
}
