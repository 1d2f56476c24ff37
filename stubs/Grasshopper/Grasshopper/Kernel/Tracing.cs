// Stand-in for the older node editor's SDK: the editor's trace of failed assertions (each with its id);
// here they go to the error stream.
using System;

namespace Grasshopper.Kernel
{
  public static class Tracing
  {
    public static void Assert(Guid id, string message) => Console.Error.WriteLine("Assertion " + id.ToString("B") + " failed: " + message);
  }
}
