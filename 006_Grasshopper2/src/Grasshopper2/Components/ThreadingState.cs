/*
 * MultiThreaded is 0, so an unset ThreadingState field reads as multi-threaded.
 */
namespace Grasshopper2.Components;

public enum ThreadingState
{
  MultiThreaded = 0,
  SingleThreaded = 1,
  UiSingleThreaded = 2
}
