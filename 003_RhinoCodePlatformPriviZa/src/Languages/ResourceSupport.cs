/*
 * Reads resources embedded in the assembly that holds RuntimeSupport, named '<assembly
 * name>.Languages.Resources.<name>'. The byte and text readers both open their stream through
 * GetLanguageResourceStream. GetIcon builds its own name under an Icons folder with a '.png'
 * suffix and returns the image as a Bitmap.
 */
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Reflection;

using Rhino.Runtime.Code;

namespace RhinoCodePlatform.PriviZa.Languages
{
  public static partial class ResourceSupport
  {
    static readonly Assembly s_assembly;

    static ResourceSupport()
    {
      s_assembly = typeof(RuntimeSupport).Assembly;
    }

    public static byte[] GetEmbeddedBinarySource(string name)
    {
      using var stream = GetLanguageResourceStream(name);
      using var fs = new MemoryStream();
      
      stream.CopyTo(fs);
      return fs.ToArray();
    }

    public static string GetEmbeddedSource(string name)
    {
      using var stream = GetLanguageResourceStream(name);
      return new StreamReader(stream).ReadToEnd();
    }

    public static Stream GetLanguageResourceStream(string name)
    {
      string resourceName = $"{s_assembly.GetName().Name}.Languages.Resources.{name}";
      return s_assembly.GetManifestResourceStream(resourceName);
    }

    public static Bitmap GetIcon(string name)
    {
      // An empty name returns null before any lookup.
      if (string.IsNullOrEmpty(name))
        return null;

      string assemblyName = s_assembly.GetName().Name;
      try
      {
        using var stream = s_assembly.GetManifestResourceStream($"{assemblyName}.Languages.Resources.Icons.{name}.png");
        return new Bitmap(Image.FromStream(stream));
      }
      catch (Exception error)
      {
        // Any exception while opening or decoding the icon is logged and turned into null.
        RhinoCode.Logger.Error($"Error reading resource \"{name}\" from assembly {assemblyName} | {error}");
        return null;
      }
    }
  }
}
