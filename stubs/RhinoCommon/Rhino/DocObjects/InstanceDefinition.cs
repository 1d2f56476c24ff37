// Stand-in for the host SDK: Rhino.DocObjects.InstanceDefinition, a block definition of a document:
// its name and the objects it holds, in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.DocObjects
{
  public class InstanceDefinition
  {
    internal readonly List<RhinoObject> m_objects = new List<RhinoObject>();

    internal InstanceDefinition(RhinoDoc doc, int index)
    {
      Document = doc;
      Index = index;
      Id = Guid.NewGuid();
    }

    internal RhinoDoc Document { get; }
    public int Index { get; }
    public Guid Id { get; }
    public string Name { get; internal set; } = string.Empty;
    public string Description { get; internal set; } = string.Empty;
    public bool IsDeleted { get; internal set; }
    public InstanceDefinitionUpdateType UpdateType { get; internal set; }
    public string SourceArchive { get; internal set; } = string.Empty;

    public RhinoObject[] GetObjects() => m_objects.ToArray();

    /// <summary>A picture of the block from the view: drawing is the display pipeline's work, which is not here (null).</summary>
    public System.Drawing.Bitmap CreatePreviewBitmap(Rhino.Display.DefinedViewportProjection definedViewportProjection, System.Drawing.Size bitmapSize) => null;
    public int ObjectCount => m_objects.Count;
    public RhinoObject Object(int index) => index >= 0 && index < m_objects.Count ? m_objects[index] : null;

    /// <summary>0 when this definition does not use the other one; else the nesting depth at which it does (1 = directly).</summary>
    public int UsesDefinition(int otherIdefIndex)
    {
      int best = 0;
      foreach (var iref in m_objects.OfType<InstanceObject>())
      {
        if (iref.InstanceDefinition == null || iref.InstanceDefinition == this)
          continue;
        int depth = iref.InstanceDefinition.Index == otherIdefIndex ? 1 : iref.InstanceDefinition.UsesDefinition(otherIdefIndex) is int d && d > 0 ? d + 1 : 0;
        if (depth > 0 && (best == 0 || depth < best))
          best = depth;
      }
      return best;
    }
  }
}
