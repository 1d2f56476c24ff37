// Stand-in for the host SDK: Rhino.DocObjects.Tables.MaterialTable, the materials of a document, in
// memory. Index -1 (and any index not in the table) is the default material.
using System.Collections.Generic;

namespace Rhino.DocObjects.Tables
{
  public sealed class MaterialTable
  {
    readonly List<Material> m_materials = new List<Material>();
    readonly Material m_default = new Material();

    internal MaterialTable() { }

    public Material this[int index] => index >= 0 && index < m_materials.Count ? m_materials[index] : m_default;

    /// <summary>Adds a copy of the material; its index.</summary>
    public int Add(Material material)
    {
      m_materials.Add(material.Duplicate());
      return m_materials.Count - 1;
    }

    /// <summary>The index of a material with the same settings, or -1.</summary>
    public int Find(Material material, bool ignoreDeletedMaterials) => m_materials.FindIndex(m => m.SameAs(material));
  }
}
