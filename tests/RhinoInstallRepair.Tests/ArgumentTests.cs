using System;
using System.IO;
using System.Reflection;

namespace RhinoInstallRepair.Tests
{
  public class ArgumentTests
  {
    // On this machine there are no Windows accounts: the program reads its options, finds it cannot
    // ask whether it runs elevated, and hands "FATAL" with exit code 1 to the --result-file it was given.
    [Fact]
    public void DryRunWritesTheFailureToTheResultFileAndExitsWithOne()
    {
      string result = Path.Combine(Path.GetTempPath(), "repair_result_" + Guid.NewGuid().ToString("N") + ".txt");
      MethodInfo main = Type.GetType("RhinoInstallRepair.Program, RhinoInstallRepair")
        .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
      try
      {
        int exit = (int)main.Invoke(null, new object[] { new[] { "--dry-run", "--no-pause", "--result-file", result } });

        Assert.Equal(1, exit);
        Assert.StartsWith("FATAL: Windows Principal", File.ReadAllText(result));
      }
      finally
      {
        File.Delete(result);
      }
    }
  }
}
