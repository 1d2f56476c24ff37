// Stand-in for the host SDK: Rhino.FileIO.File3dmLayerTable, the layers of a model file, in memory.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;

namespace Rhino.FileIO
{
  public class File3dmLayerTable : IEnumerable<Layer>
  {
    readonly List<Layer> m_layers = new List<Layer>();

    internal File3dmLayerTable() { }

    public int Count => m_layers.Count;

    public int AddLayer(string name, Color color)
    {
      var layer = new Layer { Name = name, FullPath = name, Color = color, Index = m_layers.Count };
      m_layers.Add(layer);
      return layer.Index;
    }

    /// <summary>Adds the layer as the file's default layer when the file has no layers yet; else the first layer's index.</summary>
    public int AddDefaultLayer(string name, Color color) => m_layers.Count == 0 ? AddLayer(name, color) : 0;

    public Layer FindIndex(int index) => index >= 0 && index < m_layers.Count ? m_layers[index] : null;

    public IEnumerator<Layer> GetEnumerator() => m_layers.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
