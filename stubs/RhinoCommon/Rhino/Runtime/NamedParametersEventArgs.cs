// Stand-in for the host SDK: Rhino.Runtime.NamedParametersEventArgs, named values passed to and from a
// named callback (see HostUtils.ExecuteNamedCallback), kept in a dictionary.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Runtime
{
  public class NamedParametersEventArgs : EventArgs, IDisposable
  {
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public NamedParametersEventArgs() { }

    public void Set(string name, bool value) => m_values[name] = value;
    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, uint value) => m_values[name] = value;
    public void Set(string name, double value) => m_values[name] = value;
    public void Set(string name, string value) => m_values[name] = value;
    public void Set(string name, Guid value) => m_values[name] = value;
    public void Set(string name, Arc value) => m_values[name] = value;
    public void Set(string name, Vector3d value) => m_values[name] = value;
    public void Set(string name, IEnumerable<Guid> values) => m_values[name] = values.ToArray();
    public void Set(string name, IEnumerable<uint> values) => m_values[name] = values.ToArray();
    public void Set(string name, IEnumerable<Point3d> values) => m_values[name] = values.ToArray();
    public void SetWindowHandle(string name, IntPtr value) => m_values[name] = value;

    bool TryGet<T>(string name, out T value)
    {
      if (m_values.TryGetValue(name, out var o) && o is T t)
      {
        value = t;
        return true;
      }
      value = default;
      return false;
    }

    public bool TryGetBool(string name, out bool value) => TryGet(name, out value);
    public bool TryGetInt(string name, out int value) => TryGet(name, out value);
    public bool TryGetUnsignedInt(string name, out uint value) => TryGet(name, out value);
    public bool TryGetDouble(string name, out double value) => TryGet(name, out value);
    public bool TryGetString(string name, out string value) => TryGet(name, out value);
    public bool TryGetGuid(string name, out Guid value) => TryGet(name, out value);
    public bool TryGetGuids(string name, out Guid[] value) => TryGet(name, out value);
    public bool TryGetUints(string name, out uint[] value) => TryGet(name, out value);
    public bool TryGetPoint(string name, out Point3d value) => TryGet(name, out value);
    public bool TryGetPoints(string name, out Point3d[] value) => TryGet(name, out value);
    public bool TryGetVector(string name, out Vector3d value) => TryGet(name, out value);
    public bool TryGetPlane(string name, out Plane value) => TryGet(name, out value);
    public bool TryGetLine(string name, out Line value) => TryGet(name, out value);
    public bool TryGetGeometry(string name, out GeometryBase[] value) => TryGet(name, out value);
    public bool TryGetWindowHandle(string name, out IntPtr value) => TryGet(name, out value);
    /// <summary>The serial number of the document of the window the host names.</summary>
    public bool TryGetWindowRuntimeSerialNumber(out uint value) => TryGet("RhinoDocRuntimeSerialNumber", out value);

    /// <summary>
    /// Only clears the values here; RhinoCommon's frees a native parameter list.
    /// </summary>
    public void Dispose() => m_values.Clear();
  }
}
