// Stand-in for the host SDK: Rhino.Render.RenderMaterial, a render material; here made from a document
// material, whose settings it keeps.
using Rhino.DocObjects;

namespace Rhino.Render
{
  public class RenderMaterial : RenderContent
  {
    readonly Material m_material;

    RenderMaterial(Material material)
    {
      m_material = material.Duplicate();
    }

    /// <summary>A render material made from an imported material (not added to the document).</summary>
    public static RenderMaterial CreateImportedMaterial(Material material, RhinoDoc doc, bool reference) =>
      material == null ? null : new RenderMaterial(material);
  }
}
