/*
 * Holds a named byte payload for a build, given either directly or read from disk.
 */
using System.IO;

namespace RhinoCodePlatform.Projects.Plugin
{
  public class BuildFile
  {
    public string Name { get; }

    public byte[] Bytes { get; }

    public BuildFile(string name, byte[] bytes)
    {
      Name = name;
      Bytes = bytes;
    }

    public BuildFile(string path)
    {
      // Keeps only the file name, not its folder, and reads the whole file when constructed.
      Name = Path.GetFileName(path);
      Bytes = File.ReadAllBytes(path);
    }

    public override string ToString() => Name ?? string.Empty;
  }
}
