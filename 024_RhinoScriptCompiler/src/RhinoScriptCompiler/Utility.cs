using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace RhinoScriptCompiler
{
  static class Utility
  {
    /// <summary>
    /// Resource types, either Plugin code template or Rhino Script Command code template.
    /// </summary>
    public enum ResourceType
    {
      CompilerPluginTemplate,
      GrasshopperCommandTemplate,
      PythonCommandTemplate,
      RhinoScriptCommandTemplate,
      RhinoScriptLibraryTemplate
    }

    /// <summary>
    /// Gets the text from an embedded resource inside the RhinoScriptCompiler.exe.
    /// </summary>
    /// <param name="type">Resource type to extract from the assembly.</param>
    /// <returns>The text of the embedded resource.</returns>
    public static string GetResource(ResourceType type)
    {
      var names = typeof(Utility).Assembly.GetManifestResourceNames();
      foreach (var name in names)
      {
        // The match is on the suffix "Resources.<member name>.txt", so renaming an enum member
        // breaks the lookup. The first matching resource wins.
        if (name.EndsWith(string.Format("Resources.{0}.txt", type)))
        {
          var reader = new StreamReader(typeof(Utility).Assembly.GetManifestResourceStream(name));
          string rc = reader.ReadToEnd();
          reader.Close();
          return rc;
        }
      }
      // Reached when no embedded resource name ends with the expected suffix.
      throw new Exception("unable to find resource");
    }

    /// <summary>
    /// Create a deterministic Guid based on a text seed.
    /// </summary>
    /// <param name="text">Seed.</param>
    /// <returns>A new deterministic guid based on a hash of the seed, or <c>Guid.Empty</c> if <c>text</c> is <b>null</b> or empty.</returns>
    public static Guid StringToGuid(string text)
    {
      if (string.IsNullOrEmpty(text))
        return Guid.Empty;

      var sha256 = new SHA256Managed();
      byte[] encoded = sha256.ComputeHash(Encoding.UTF8.GetBytes(text));
      // SHA-256 gives 32 bytes and the Guid constructor needs exactly 16, so only the first 16 are
      // kept. The same text always yields the same Guid.
      if (encoded.Length != 16)
        Array.Resize(ref encoded, 16);

      return new Guid(encoded);
    }

    /// <summary>
    /// From an absolute path to a file on disk, return the relative path from the project directory to that file.
    /// </summary>
    /// <param name="path">An absolute path to a file on the system.</param>
    public static string RelativePath(CompilerProject project, string path)
    {
      var project_path = new FileInfo(project.ConfigFilePath);
      var rc = new Uri(path);
      var project_dir = project_path.DirectoryName;
      // Without a trailing separator the Uri treats the last folder as a file, and the relative
      // path would be computed from its parent.
      if(!project_dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
        project_dir += Path.DirectorySeparatorChar;
      var cfg_path = new Uri(project_dir);
      // MakeRelativeUri returns an escaped path with forward slashes, e.g. "scripts/my%20cmd.py"
      // becomes "scripts\my cmd.py" on Windows.
      return Uri.UnescapeDataString(cfg_path.MakeRelativeUri(rc).ToString().Replace('/', Path.DirectorySeparatorChar));
    }

    /// <summary>
    /// Extracts Rhino compatible DLLs from this assembly and writes them to disk.
    /// </summary>
    /// <param name="directory">Target directory.</param>
    /// <returns>Successfully extracted DLLs as an array of strings with paths on the disk.</returns>
    public static string[] ExtractRhinoReferences(string directory)
    {
      var extracted_references = new List<string>();

      // make sure target directory exists
      if (!Directory.Exists(directory))
        Directory.CreateDirectory(directory);

      var executing = Assembly.GetExecutingAssembly();
      var resources = executing.GetManifestResourceNames();
      foreach (var resource in resources)
      {
        if (resource.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
        {
          var stream = executing.GetManifestResourceStream(resource);

          // For "Ns.Folder.RhinoCommon.dll" the second-last dot gives "RhinoCommon.dll". With only
          // one dot the search returns -1 and the whole name is kept.
          int n = resource.LastIndexOf('.');
          n = resource.LastIndexOf('.', n - 1);
          string dllname = resource.Substring(n + 1);

          string path = Path.Combine(directory, dllname);
          // FileMode.Create overwrites an existing file of the same name.
          var fs = new FileStream(path, FileMode.Create);
          stream.CopyTo(fs);
          fs.Close();

          extracted_references.Add(path);
        }
      }
      return extracted_references.ToArray();
    }
  }
}
