// Stand-in for the host SDK: Rhino.Input.ReplayHistoryData, what a command's ReplayHistory gets: the
// recorded inputs and the objects to update.
using System;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
  public class ReplayHistoryData
  {
    readonly HistoryRecord m_record;

    internal ReplayHistoryData(RhinoDoc doc, HistoryRecord record, ReplayHistoryResult[] results)
    {
      Document = doc;
      m_record = record;
      Results = results;
    }

    public RhinoDoc Document { get; }
    public ReplayHistoryResult[] Results { get; }

    public ObjRef GetRhinoObjRef(int id) =>
      m_record.m_values.TryGetValue(id, out var v) && v is Guid g && Document.Objects.Find(g) is RhinoObject obj ? new ObjRef(obj) : null;

    bool TryGet<T>(int id, out T value)
    {
      if (m_record.m_values.TryGetValue(id, out var v) && v is T t)
      {
        value = t;
        return true;
      }
      value = default;
      return false;
    }

    public bool TryGetInt(int id, out int value) => TryGet(id, out value);
    public bool TryGetBool(int id, out bool value) => TryGet(id, out value);
    public bool TryGetDouble(int id, out double value) => TryGet(id, out value);
    public bool TryGetVector3d(int id, out Vector3d value) => TryGet(id, out value);
  }
}
