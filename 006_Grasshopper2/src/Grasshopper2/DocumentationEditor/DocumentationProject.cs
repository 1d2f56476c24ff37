using Eto.Drawing;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Drawing;
using System;

namespace Grasshopper2.DocumentationEditor
{
  /// <summary>
  /// Represents one documentation project. This holds a folder containing documentation content,
  /// the name drawn for it in the projects list, and the colour used to display it.
  /// </summary>
  internal sealed class DocumentationProject
  {
    /// <summary>
    /// Shade indices passed to OpenColor.Create: 7 for a dark display colour, 3 for a light one.
    /// </summary>
    private const int LightShade = 3;
    private const int DarkShade = 7;

    /// <summary>
    /// Null name or folder become empty strings, so Name and Folder are never null.
    /// </summary>
    public DocumentationProject(string name, string folder, OpenColor.Family family, bool dark)
    {
      Name = name ?? string.Empty;
      // The folder is trimmed and sanitized here, so the With copies normalise any new folder they
      // are given in the same way.
      Folder = Folders.SanitizeFolder(folder?.Trim()) ?? string.Empty;
      Family = family;
      Dark = dark;
    }

    /// <summary>
    /// Name drawn for the project in the projects list.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Folder containing the content, trimmed and sanitized.
    /// </summary>
    public string Folder { get; }

    /// <summary>
    /// Family of the colour used to display the project.
    /// </summary>
    public OpenColor.Family Family { get; }

    /// <summary>
    /// Whether the display colour is from the darker shades of the family.
    /// </summary>
    public bool Dark { get; }

    /// <summary>
    /// Colour used to display the project.
    /// </summary>
    public Color Colour => ColourOf(Family, Dark);

    /// <summary>
    /// Gets the display colour of a family, in its dark or light shade.
    /// </summary>
    public static Color ColourOf(OpenColor.Family family, bool dark)
    {
      return OpenColor.Create(family, dark ? DarkShade : LightShade);
    }

    /// <summary>
    /// Whether the folder of this project is the documentation authoring folder.
    /// </summary>
    public bool IsActive => SameFolder(Folder, Folders.DocumentationAuthoringFolder);

    /// <summary>
    /// Gets a copy of this project with a new name.
    /// </summary>
    public DocumentationProject WithName(string name)
    {
      return new DocumentationProject(name, Folder, Family, Dark);
    }

    /// <summary>
    /// Gets a copy of this project with a new folder.
    /// </summary>
    public DocumentationProject WithFolder(string folder)
    {
      return new DocumentationProject(Name, folder, Family, Dark);
    }

    /// <summary>
    /// Gets a copy of this project with a new colour.
    /// </summary>
    public DocumentationProject WithColour(OpenColor.Family family, bool dark)
    {
      return new DocumentationProject(Name, Folder, family, dark);
    }

    /// <summary>
    /// Whether two project folders are the same folder, once trimmed and sanitized,
    /// ignoring case.
    /// </summary>
    public static bool SameFolder(string? a, string? b)
    {
      // An empty or whitespace folder never matches, not even another empty folder, so a project
      // with no folder is never active.
      if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b))
        return false;
      a = Folders.SanitizeFolder(a!.Trim());
      b = Folders.SanitizeFolder(b!.Trim());
      // Both sides go through the same trimming and sanitizing as the constructor, so raw and
      // stored paths compare equal; case is ignored.
      return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public override string ToString() => $"{Name} ({Folder})";
  }
}
