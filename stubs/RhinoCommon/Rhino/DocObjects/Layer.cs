// Stand-in for the host SDK: Rhino.DocObjects.Layer, a layer of a document or model file, in memory.
using System;
using System.Drawing;

namespace Rhino.DocObjects
{
  public class Layer
  {
    public Layer() { }

    public int Index { get; internal set; } = -1;
    public bool HasIndex => Index >= 0;
    public Guid Id { get; internal set; } = Guid.NewGuid();
    internal Guid ParentLayerId { get; set; }
    public string Name { get; set; } = string.Empty;

    /// <summary>Names of the parents and this layer joined by "::"; set when the layer joins a table.</summary>
    public string FullPath { get; internal set; } = string.Empty;

    public Color Color { get; set; } = Color.Black;
    public bool IsVisible { get; set; } = true;
    public bool IsLocked { get; set; }
    public bool IsDeleted { get; internal set; }
    public ComponentStatus ComponentStatus => new ComponentStatus(!IsVisible, IsLocked);
    public int RenderMaterialIndex { get; set; } = -1;

    Collections.ArchivableDictionary m_userDictionary;
    public Collections.ArchivableDictionary UserDictionary => m_userDictionary ??= new Collections.ArchivableDictionary();
  }
}
