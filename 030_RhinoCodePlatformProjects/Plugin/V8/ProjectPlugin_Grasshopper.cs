using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using Grasshopper.Kernel;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// The component library of script project [[PROJECT-UUID]]. The project, and the script of each
  /// component under the component's id, are embedded in Plugin.Data.resources; the scripting platform's
  /// project server reads them and solves the components (see ProjectComponent_Base).
  /// </summary>
  public sealed class ProjectPlugin_Grasshopper : GH_AssemblyInfo
  {
    static readonly Guid s_projectId = new Guid("[[PROJECT-UUID]]");

    static object s_project;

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
    /// The project, as the project server read it from the embedded data; null when no project server
    /// reads it.
    /// </summary>
    public static object Project
    {
      get
      {
        if (s_project == null)
        {
          var inputs = new Dictionary<string, object>
          {
            { "projectAssembly", typeof(ProjectPlugin_Grasshopper).Assembly },
            { "projectId", s_projectId },
            { "projectData", GetData("PROJECT-DATA") },
          };
          if (inputs["projectData"] != null && ProjectInterop.TryInvoke("plugins/v1/deserialize", inputs, out var output))
            s_project = output("project");
        }
        return s_project;
      }
    }

    /// <summary>
    /// The embedded data named <paramref name="key"/>, null when there is none.
    /// </summary>
    public static string GetData(string key)
    {
      using (var stream = typeof(ProjectPlugin_Grasshopper).Assembly.GetManifestResourceStream("Plugin.Data.resources"))
      {
        if (stream == null)
          return null;
        using (var reader = new ResourceReader(stream))
        {
          foreach (DictionaryEntry entry in reader)
          {
            if ((string)entry.Key == key)
              return entry.Value as string;
          }
        }
      }
      return null;
    }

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
