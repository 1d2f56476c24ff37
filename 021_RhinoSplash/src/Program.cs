using System.Diagnostics;

namespace RhinoSplash
{
  static class Program
  {
    /// <summary>
    /// Traces the splash's steps to the debugger's output.
    /// </summary>
    public static void DebugTrace(string line)
    {
      Debug.WriteLine("RhinoSplash: " + line);
    }
  }
}
