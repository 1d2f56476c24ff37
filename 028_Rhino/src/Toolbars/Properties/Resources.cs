using System.Drawing;
using System.IO;

namespace Toolbars.Properties
{
  /// <summary>
  /// The assembly's pictures. They are not in the repository: one plain picture and one plain icon
  /// (embedded as "Toolbars.Resources.plain.png" and ".ico") stand in for all of them.
  /// </summary>
  static class Resources
  {
    static Stream Resource(string name) => typeof(Resources).Assembly.GetManifestResourceStream("Toolbars.Resources." + name);

    static Bitmap Picture => new Bitmap(Resource("plain.png"));

    public static Bitmap CPlusPlus => Picture;
    public static Bitmap CSharp => Picture;
    public static Bitmap LeftMouseSimple => Picture;
    public static Bitmap RightMouseSimple => Picture;
    public static Bitmap copy24x24 => Picture;
    public static Bitmap help24x24 => Picture;
    public static Icon CPlusPlusIcon => new Icon(Resource("plain.ico"));
  }
}
