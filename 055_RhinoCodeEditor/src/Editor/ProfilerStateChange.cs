/*
 * Kinds of profiler state change, from no change through started, changed and stopped to reset.
 */
namespace RhinoCodeEditor.Editor
{
  enum ProfilerStateChange
  {
    NoChange,
    Started,
    Changed,
    Stopped,
    Reset
  }
}
