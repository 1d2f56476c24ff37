// Stand-in for the host SDK: Rhino.DocObjects.Tables.LayerTable, the layers of a document, in memory.
// A new document has one layer, "Default". Nested layers have full paths "parent::child".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.DocObjects.Tables
{
  public sealed class LayerTable : IEnumerable<Layer>
  {
    readonly List<Layer> m_layers = new List<Layer>();

    internal LayerTable(RhinoDoc doc)
    {
      Add("Default", Color.Black);
    }

    public int Count => m_layers.Count;
    public Layer this[int index] => FindIndex(index);

    public int CurrentLayerIndex { get; set; }
    public Layer CurrentLayer => FindIndex(CurrentLayerIndex);

    public int Add(Layer layer)
    {
      if (layer == null || string.IsNullOrEmpty(layer.Name) || layer.Name.Contains("::"))
        return -1;
      var parent = m_layers.FirstOrDefault(l => l.Id == layer.ParentLayerId && !l.IsDeleted);
      string path = parent == null ? layer.Name : parent.FullPath + "::" + layer.Name;
      if (FindByFullPath(path, -1) >= 0)
        return -1;
      var copy = new Layer
      {
        Name = layer.Name, Color = layer.Color, IsVisible = layer.IsVisible, IsLocked = layer.IsLocked,
        ParentLayerId = parent?.Id ?? Guid.Empty, FullPath = path, Index = m_layers.Count
      };
      m_layers.Add(copy);
      return copy.Index;
    }

    public int Add(string layerName, Color layerColor) => Add(new Layer { Name = layerName, Color = layerColor });

    /// <summary>Adds a layer with an unused default name ("Layer 01", "Layer 02", ...).</summary>
    public int Add()
    {
      int n = 1;
      while (FindByFullPath($"Layer {n:00}", -1) >= 0)
        n++;
      return Add($"Layer {n:00}", Color.Black);
    }

    /// <summary>Adds the layers of a "parent::child" path that are missing; the index of the last.</summary>
    public int AddPath(string layerPath, Color layerColor)
    {
      int index = -1;
      Guid parent = Guid.Empty;
      string path = null;
      foreach (var name in layerPath.Split(new[] { "::" }, StringSplitOptions.None))
      {
        path = path == null ? name : path + "::" + name;
        index = FindByFullPath(path, -1);
        if (index < 0)
          index = Add(new Layer { Name = name, Color = layerColor, ParentLayerId = parent });
        if (index < 0)
          return -1;
        parent = m_layers[index].Id;
      }
      return index;
    }

    public int AddPath(string layerPath) => AddPath(layerPath, Color.Black);

    public Layer FindIndex(int index) => index >= 0 && index < m_layers.Count && !m_layers[index].IsDeleted ? m_layers[index] : null;

    /// <summary>Deletes a layer of the table; the current layer is not deleted.</summary>
    public bool Delete(Guid layerId, bool quiet)
    {
      var layer = m_layers.FirstOrDefault(l => l.Id == layerId && !l.IsDeleted);
      if (layer == null || layer.Index == CurrentLayerIndex) return false;
      layer.IsDeleted = true;
      return true;
    }

    public Layer FindName(string layerName) => FindName(layerName, -1);

    public Layer FindName(string layerName, int startIndex) =>
      m_layers.Skip(Math.Max(0, startIndex)).FirstOrDefault(l => !l.IsDeleted && string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));

    public int FindByFullPath(string layerPath, int notFoundReturnValue) =>
      m_layers.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase))?.Index ?? notFoundReturnValue;

    public IEnumerator<Layer> GetEnumerator() => m_layers.Where(l => !l.IsDeleted).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
