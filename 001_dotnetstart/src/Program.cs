/*
 * Converts a native command-line pointer to a string, empty when the pointer is null, and starts
 * initialization with it.
 */
using System.Runtime.InteropServices;

namespace dotnetstart;

class Program
{
  public static void Main(string[] args)
  {
  }

  public static int Start(IntPtr arg, int argLength)
  {
    string cmdLine = string.Empty;

    if (arg != IntPtr.Zero)
    {
      cmdLine = Marshal.PtrToStringAuto(arg);
    }

    return DotNetInitialization.Start(cmdLine);
  }
}
