using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using System;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// Rhino project settings
  /// </summary>
  public class PriviZaProjectSettings : ProjectSettings
  {
    /// <summary>
    /// Param validity test
    /// </summary>
    public bool HasLayoutFile => m_layoutFile?.IsValidUri() ?? false;
    /// <summary>
    /// The Rhino UI layout file to be used by Grasshopper
    /// </summary>
    public Uri LayoutFile
    {
      get => m_layoutFile;
      // Null becomes the empty uri, so the getter never returns null.
      set => m_layoutFile = value ?? StorageExtensions.EmptyUri;
    }
    protected Uri m_layoutFile = StorageExtensions.EmptyUri;
    /// <summary>
    /// True if a layout should automatically be created of loaded/opened
    /// </summary>
    public bool GenerateLayoutFile { get; set; } = true;

    /// <summary>
    /// Element data serializer (required)
    /// </summary>
    [DataConstructor]
    public PriviZaProjectSettings() { }

    /// <summary>
    /// Create new project settings
    /// </summary>
    public PriviZaProjectSettings(ProjectPackageBuild buildTarget, ProjectPackageServer publishTarget)
      : base(buildTarget, publishTarget)
    { }

    /// <summary>
    /// Copy constructor
    /// </summary>
    public PriviZaProjectSettings(PriviZaProjectSettings settings)
      : base(settings)
    {
      GenerateLayoutFile = settings.GenerateLayoutFile;
      // Goes through the setter, so a null source value is stored as the empty uri.
      LayoutFile = settings.LayoutFile;
    }

    /// <inheritdoc/>
    public override void Read(IReader reader)
    {
      base.Read(reader);

      // Path strings that do not convert to a uri are ignored, leaving the current layout file.
      if (reader.TryReadString("ruiPath", out var path))
      {
        var ruiPath = path.ToUri();
        if (ruiPath != null)
          LayoutFile = ruiPath;
      }

      if (reader.TryReadBoolean("ruiAuto", out var auto))
        GenerateLayoutFile = auto;
    }

    /// <inheritdoc/>
    public override void Write(IWriter writer)
    {
      base.Write(writer);

      // Only a valid layout uri is saved, and ruiAuto is written only when false because true is
      // the default.
      if (HasLayoutFile)
        writer.WriteUri("ruiPath", LayoutFile);

      if (GenerateLayoutFile == false)
        writer.WriteBoolean("ruiAuto", false);
    }
  }
}
