/*
 * Keeps the identity's image as a toolkit image set: the constructor starts it as the shared empty
 * set, a plain image set handed to OnImageSet is wrapped, ReadImage accepts only a toolkit set,
 * and WriteImage emits the image only when it or its toolbar icons hold an image.
 */
using RhinoCodePlatform.GH.Display;
using RhinoCodePlatform.Projects.Toolbars;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// Toolkit construct for project metadata
  /// </summary>
  public sealed class PriviZaProjectIdentity : ProjectIdentity
  {
    public new PriviZaProjectIdentityImageSet Image
    {
      get => (PriviZaProjectIdentityImageSet)base.Image;
      set => base.Image = value;
    }

    public PriviZaProjectIdentity()
    {
      base.Image = PriviZaProjectIdentityImageSet.Empty;
    }

    protected override void OnImageSet()
    {
      if (m_image is PriviZaProjectIdentityImageSet)
        return;
      // Wrapping copies only the base images, so the package, project, Grasshopper 1 and toolbar
      // icons start empty afterwards.
      m_image = new PriviZaProjectIdentityImageSet(m_image);
    }

    protected override void ReadImage(IReader reader, string name)
    {
      if (reader.TryRead<PriviZaProjectIdentityImageSet>(name, out var image))
      {
        m_image = image;
        return;
      }
    }

    protected override void WriteImage(IWriter writer, string name)
    {
      if (m_image.HasImage || ((PriviZaProjectIdentityImageSet) m_image).ToolbarIcons?.HasImage == true)
        writer.Write(name, m_image);
    }
  }
}
