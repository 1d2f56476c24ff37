/*
 * Extends an image set with four more icon slots (package, project, Grasshopper 1 and legacy
 * toolbar icons) and serializes them alongside the base images. Constructors either start the
 * slots empty, copy them from another toolkit set, or take them as arguments. Reading restores a
 * slot only if its key is present, and writing emits a slot only when it holds an image, so an
 * empty slot is written as an absent key.
 */
using RhinoCodePlatform.GH.Display;
using RhinoCodePlatform.Projects.Toolbars;
using RhinoCodePlatform.Projects.UI;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// Toolkit image set
  /// </summary>
  public class PriviZaProjectIdentityImageSet : ImageSet
  {
    /// <summary>
    /// Shared instance used as the identity's starting image; the data constructor sets all four
    /// slots to their empty sets.
    /// </summary>
    public static PriviZaProjectIdentityImageSet Empty { get; } = new PriviZaProjectIdentityImageSet();

    public RenderedSet PackageIcon { get; protected set; }
    public RenderedSet ProjectIcon { get; protected set; }
    public RenderedSet GH1Icon { get; protected set; }
    public ILegacyBitmapSet ToolbarIcons { get; protected set; }

    /// <summary>
    /// Element data serializer (required)
    /// </summary>
    [DataConstructor]
    protected PriviZaProjectIdentityImageSet() : base()
    {
      PackageIcon = RenderedSet.Empty;
      ProjectIcon = RenderedSet.Empty;
      GH1Icon = RenderedSet.Empty;
      ToolbarIcons = LegacyBitmapSet.Empty;
    }

    /// <summary>
    /// Copies only the base images; the four icon members start empty.
    /// </summary>
    public PriviZaProjectIdentityImageSet(ImageSet imageSet) : base(imageSet)
    {
      PackageIcon = RenderedSet.Empty;
      ProjectIcon = RenderedSet.Empty;
      GH1Icon = RenderedSet.Empty;
      ToolbarIcons = LegacyBitmapSet.Empty;
    }

    public PriviZaProjectIdentityImageSet(PriviZaProjectIdentityImageSet imageSet) : base(imageSet)
    {
      PackageIcon = imageSet.PackageIcon;
      ProjectIcon = imageSet.ProjectIcon;
      GH1Icon = imageSet.GH1Icon;
      ToolbarIcons = imageSet.ToolbarIcons;
    }

    /// <summary>
    /// This overload does not assign ToolbarIcons, so it stays null; Write and the identity's
    /// WriteImage test it with a null-conditional check.
    /// </summary>
    public PriviZaProjectIdentityImageSet(
      PriviZaProjectIdentityImageSet imageSet,
      RenderedSet packageIcon,
      RenderedSet projectIcon,
      RenderedSet gh1Icon
      ) : base(imageSet)
    {
      PackageIcon = packageIcon;
      ProjectIcon = projectIcon;
      GH1Icon = gh1Icon;
    }

    public PriviZaProjectIdentityImageSet(
      PriviZaProjectIdentityImageSet imageSet,
      RenderedSet packageIcon,
      RenderedSet projectIcon,
      RenderedSet gh1Icon,
      ILegacyBitmapSet toolbarIcons
      ) : base(imageSet)
    {
      PackageIcon = packageIcon;
      ProjectIcon = projectIcon;
      GH1Icon = gh1Icon;
      ToolbarIcons = toolbarIcons;
    }

    public override void Read(IReader reader)
    {
      base.Read(reader);

      // A slot keeps its current value when its key is missing, so an icon that was not written
      // reads back as the constructor's empty default.
      if (reader.TryRead<RenderedSet>("packageIcon", out var package))
        PackageIcon = package;
      if (reader.TryRead<RenderedSet>("projectIcon", out var project))
        ProjectIcon = project;
      // The Grasshopper 1 icon is stored under the key categoryIcon.
      if (reader.TryRead<RenderedSet>("categoryIcon", out var gh1))
        GH1Icon = gh1;
      if (reader.TryRead<LegacyBitmapSet>("toolbarIcons", out var toolbar))
        ToolbarIcons = toolbar;
    }

    public override void Write(IWriter writer)
    {
      base.Write(writer);

      if (PackageIcon.HasImage)
        writer.Write("packageIcon", PackageIcon);
      if (ProjectIcon.HasImage)
        writer.Write("projectIcon", ProjectIcon);
      if (GH1Icon.HasImage)
        writer.Write("categoryIcon", GH1Icon);
      if (ToolbarIcons?.HasImage == true)
        writer.Write("toolbarIcons", ToolbarIcons);
    }
  }
}
