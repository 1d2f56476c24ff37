/*
 * Gives Python scripts a process-wide Escape flag and a way to turn sequences into Point3d values.
 * The static constructor hooks the Escape key event once. The handler sets the flag only when
 * Rhino is not inside a get prompt for the active document. EscapePressed lets pending events run
 * before it reads the flag, and can clear it. Coerce3dPointFromEnumerables turns a non-string
 * IEnumerable into a point through Enumerable and TryConvertToDouble.
 */
using System.Collections;
using System.Globalization;

using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Runtime;

namespace RhinoCodePlatform.PriviZa.Languages
{
  public sealed class TelteRaPythonHost
  {
    private static bool m_bEscapePressed;
    static TelteRaPythonHost()
    {
      RhinoApp.EscapeKeyPressed += OnEscapeKey;
    }

    private static void OnEscapeKey(object sender, EventArgs e)
    {
      if (!m_bEscapePressed && !RhinoGet.InGet(RhinoDoc.ActiveDoc))
        m_bEscapePressed = true;
    }

    public static void ResetEscape()
    {
      m_bEscapePressed = false;
    }

    public static bool EscapePressed(bool reset)
    {
      // Waiting first lets queued key events reach OnEscapeKey before the flag is read.
      RhinoApp.Wait();
      bool escapePressed = m_bEscapePressed;
      if (reset)
        ResetEscape();
      return escapePressed;
    }

    /// <summary>
    /// Coerce IEnumerables into 3D points that are recognized as input
    /// by RhinoCommon functions like 'Rhino.Geometry.Point3d.Add'
    /// </summary>
    public static object Coerce3dPointFromEnumerables(object point)
    {
      // Strings are enumerable, so they are ruled out before the IEnumerable check.
      if (point is string)
        return null;

      if (point is IEnumerable)
        return Enumerable(point as IEnumerable);

      return null;
    }

    private static object Enumerable(IEnumerable point)
    {
      int n = 0;
      var point3d = new Point3d();
      foreach (var o in point)
      {
        if (n > 2)
        {
          n = -1;
          break;
        }
        if (o is double)
          point3d[n] = (double)o;
        else if (o is int)
          point3d[n] = (int)o;
        else if (TryConvertToDouble(o, out double val))
          point3d[n] = val;
        else
        {
          n = -1;
          break;
        }
        ++n;
      }
      // n counts accepted items, and a fourth item or an unconvertible one sets it to -1. Two
      // items give a point with Z at 0, so [1, 2] becomes (1, 2, 0); zero or one item returns
      // null.
      if (n < 2)
        return null;

      return point3d;
    }

    private static bool TryConvertToDouble(object o, out double val)
    {
      try
      {
        // Invariant culture keeps '1.5' parsing the same on every host.
        val = Convert.ToDouble(o, CultureInfo.InvariantCulture);
        return true;
      }
      catch (InvalidCastException)
      {
        val = double.NaN;
        return false;
      }
      catch (FormatException)
      {
        val = double.NaN;
        return false;
      }
      catch (OverflowException)
      {
        val = double.NaN;
        return false;
      }
    }
  }
}
