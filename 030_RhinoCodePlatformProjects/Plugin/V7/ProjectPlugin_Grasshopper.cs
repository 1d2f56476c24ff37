using System;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// The component library of a script project built for Rhino 7 hosts: each component holds its Python 2
  /// script (see ProjectComponent_Base).
  /// </summary>
  public sealed class ProjectPlugin_Grasshopper : GH_AssemblyInfo
  {
    public override string Name => "[[ASSEMBLY-NAME]]";

    public override string Description => "[[ASSEMBLY-DESCRIPTION]]";

    public override Guid Id => new Guid("[[ASSEMBLY-UUID]]");

    public override string AuthorName => "[[ASSEMBLY-AUTHOR-NAME]]";

    public override string AuthorContact => "[[ASSEMBLY-AUTHOR-EMAIL]]";

    public override string Version => "[[ASSEMBLY-VERSION]]";

    public override Bitmap Icon => GetIcon("[[ASSEMBLY-ICON]]");

    /// <summary>
    /// The editor's tab of the components, and its icon.
    /// </summary>
    public static string Category => "[[ASSEMBLY-CATEGORY]]";

    public static Bitmap CategoryIcon => GetIcon("[[ASSEMBLY-CATEGORY-ICON]]");

    /// <summary>
    /// The icon of an image's data (Base64); null when the build gave no image.
    /// </summary>
    public static Bitmap GetIcon(string data)
    {
      byte[] bytes;
      try
      {
        bytes = Convert.FromBase64String(data);
      }
      catch (FormatException)
      {
        return null;
      }
      return new Bitmap(new MemoryStream(bytes));
    }
  }
}
