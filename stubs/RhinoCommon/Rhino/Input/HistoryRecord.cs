// Stand-in for the host SDK: Rhino.Input.HistoryRecord, the inputs a command records with the objects it
// makes, so the host can run it again (ReplayHistory) when those inputs change.
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
  public class HistoryRecord
  {
    internal readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public HistoryRecord(Command command, int version)
    {
      Command = command;
      Version = version;
    }

    internal Command Command { get; }
    internal int Version { get; }

    public bool SetObjRef(int id, ObjRef value) => Set(id, value?.ObjectId);
    public bool SetInt(int id, int value) => Set(id, value);
    public bool SetBool(int id, bool value) => Set(id, value);
    public bool SetDouble(int id, double value) => Set(id, value);
    public bool SetVector3d(int id, Vector3d value) => Set(id, value);

    bool Set(int id, object value)
    {
      m_values[id] = value;
      return true;
    }
  }
}
