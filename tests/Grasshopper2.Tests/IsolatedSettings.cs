using System.IO;
using System.Runtime.CompilerServices;

namespace Grasshopper2Tests
{
  static class IsolatedSettings
  {
    // The node editor keeps its settings, recent files and last session under the user's folders and reopens
    // that session when its window opens: the tests get folders of their own, as a new user has.
    [ModuleInitializer]
    internal static void Init()
    {
      var folder = Directory.CreateTempSubdirectory("gh2-tests-").FullName;
      System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
      System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
    }
  }
}
