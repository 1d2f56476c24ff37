using System.IO;

namespace TextComponents.Properties
{
  /// <summary>
  /// The resource accessors the files call (the generated designer class and its .resx are not in the
  /// repository): each reads the named resource embedded in this assembly, null when it is absent.
  /// </summary>
  internal static class Resources
  {
    internal static byte[] TextLibrary => Read("TextLibrary.ghicon");

    private static byte[] Read(string name)
    {
      var assembly = typeof(Resources).Assembly;
      var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name));
      if (resource is null)
        return null;
      using var stream = assembly.GetManifestResourceStream(resource);
      using var memory = new MemoryStream();
      stream.CopyTo(memory);
      return memory.ToArray();
    }
  }
}
