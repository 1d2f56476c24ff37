/*
 * Static helpers and extension methods shared by the constraint UI. They turn object references
 * into constraint identifiers, reach native curve routines through pointers, pick themed SVG icons
 * and clean names for option lists. Others build display names for constrained objects, provide
 * small geometry and list helpers, and pack an Eto icon into a Windows ICO stream. Lookups by
 * document serial or object id return null or an empty string when the document or object is
 * missing.
 */
namespace ConstraintsUI
{
  using ConstraintsUI.ConstraintsSDK;
  using Eto.Drawing;
  using Rhino;
  using Rhino.DocObjects;
  using Rhino.Geometry;
  using Rhino.Geometry.Intersect;
  using Rhino.PlugIns;
  using Rhino.Resources;
  using Rhino.Runtime;
  using Rhino.Runtime.InteropWrappers;
  using Rhino.UI;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;

  static class Utils
  {
    public static ConstraintObjectIdentifier ConstraintIdentifierFromObjRef(this ObjRef objRef)
    {
      return new ConstraintObjectIdentifier
      {
        ObjectId = objRef.ObjectId,
        ComponentIndex = objRef.GeometryComponentIndex
      };
    }

    /// <summary>
    /// Returns null when the native call finds no curve for the component index, or when the
    /// geometry it wraps is not a Curve.
    /// </summary>
    public static Curve CurveFromPolyCurveComponentIndex(PolyCurve polyCurve, ComponentIndex componentIndex)
    {
      IntPtr ptrCurve = UnsafeNativeMethods.CurveFromPolyCurveComponentIndex(polyCurve.NonConstPointer(), ref componentIndex);
      if (ptrCurve == IntPtr.Zero)
        return null;
      GeometryBase geom = GeometryBase.CreateGeometryHelper(ptrCurve, null);
      return geom as Curve;
    }

    public static Eto.Drawing.Image SvgImageFromResource(string resource, int size)
    {
      return SvgImageFromResource(resource, new Size(size, size));
    }

    /// <summary>
    /// In dark mode it first tries the name with "_darkmode" inserted before its last four
    /// characters, so "Point.svg" becomes "Point_darkmode.svg". It falls back to the plain name
    /// when that icon is missing. Names shorter than four characters make Insert throw.
    /// </summary>
    public static Eto.Drawing.Image SvgImageFromResource(string resource, Size size)
    {
      if (HostUtils.RunningInDarkMode)
      {
        var resourceDark = resource.Insert(resource.Length - 4, "_darkmode");
        var iconDark = Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(resourceDark, size);
        if (iconDark != null)
          return iconDark;
      }

      return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(resource, size);
    }

    /// <summary>
    /// Names left empty after sanitizing get defaultName plus a counter that counts only those
    /// replacements. For example, {"a b", "!!", ""} with "Item" yields {"ab", "Item0", "Item1"}. A
    /// null entry makes SanitizeName throw.
    /// </summary>
    public static string[] SanitizeNamesForOptionsList(string[] names, string defaultName)
    {
      var newNames = new List<string>(names);
      int otherNameIndex = 0;

      for (int i = 0; i < newNames.Count; i++)
      {
        newNames[i] = SanitizeName(newNames[i]);
        if (string.IsNullOrEmpty(newNames[i]))
        {
          string other = defaultName + otherNameIndex.ToString();
          otherNameIndex++;
          newNames[i] = other;
        }
      }

      return newNames.ToArray();
    }

    public static string SanitizeName(string name)
    {
      for (var i = 0; i < name.Length; i++)
      {
        if (!char.IsLetterOrDigit(name[i]))
        {
          name = name.Remove(i, 1);
          // Steps back so the character that slid into position i is checked too; "a-b c" becomes
          // "abc".
          i--;
        }
      }
      return name;
    }

    /// <summary>
    /// XORs every one of the 16 bytes with the same value, so applying it twice with the same hash
    /// returns the original Guid.
    /// </summary>
    public static Guid GuidXor(Guid id, byte hash)
    {
      byte[] bytes = id.ToByteArray();

      for (int i = 0; i < bytes.Length; i++)
      {
        bytes[i] = (byte)(bytes[i] ^ hash);
      }

      return new Guid(bytes);
    }

    public static Eto.Drawing.Image GetObjectIcon(Guid objectId, uint docSerial, int size)
    {
      var doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);

      if (doc == null)
        return null;

      var obj = doc.Objects.Find(objectId);

      return GetObjectIcon(obj, size);
    }

    public static Eto.Drawing.Image GetObjectIcon(RhinoObject rhinoObject, int size)
    {
      if (rhinoObject == null)
        return null;

      var geom = rhinoObject.Geometry;

      // Curves are tested as linear, then arc, then polyline, so a straight polyline gets the line
      // icon. Geometry other than points and curves has no icon.
      if (geom is Rhino.Geometry.Point)
      {
        return SvgImageFromResource(ResourceIds.PointSvg, size);
      }
      else if (geom is Curve curve)
      {
        if (curve.IsLinear())
          return SvgImageFromResource(ResourceIds.Svg_LinesSmallSvg, size);
        else if (curve.IsArc())
          return SvgImageFromResource(ResourceIds.Svg_ArcSmallSvg, size);
        else if (curve.IsPolyline())
          return SvgImageFromResource(ResourceIds.Svg_LinesMainCurveDrawingPolylineSmallSvg, size);
        else
          return SvgImageFromResource(ResourceIds.Svg_CurveSmallSvg, size);
      }

      return null;
    }

    public static Point3d[] GetParticlePoints(this Curve curve, double tolerance)
    {
      var pts = new SimpleArrayPoint3d();

      // A null curve gives an empty array.
      if (curve != null)
        UnsafeNativeMethods.TryGetCurveParticlePoints(curve.ConstPointer(), pts.NonConstPointer(), tolerance);

      return pts.ToArray();
    }

    public static string GeometryString(this RhinoObject rhObject)
    {
      if (rhObject == null)
        return "";

      if (rhObject.Geometry == null)
        return "";

      if (rhObject.Geometry is Curve curve)
      {
        // PolyCurve is checked before the shape tests, so even a straight polycurve reports "Poly
        // curve".
        if (rhObject.Geometry is PolyCurve)
          return "Poly curve";

        if (curve.IsLinear())
          return "Line curve";

        if (curve.IsArc())
          return "Arc curve";

        if (curve.IsPolyline())
          return "Polyline";

        return rhObject.ObjectType.ToString();
      }

      return rhObject.ObjectType.ToString();
    }

    public static string GetIdentifierName(ConstraintObjectIdentifier identifier, uint docSerial)
    {
      // An unset identifier reads "Unset identifier", and a missing document or object gives an
      // empty string.
      if (!identifier.IsSet)
        return "Unset identifier";

      string displayStr = "";

      RhinoDoc doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);
      if (doc == null)
        return displayStr;

      RhinoObject obj = doc.Objects.Find(identifier.ObjectId);
      if (obj == null)
        return displayStr;

      displayStr = obj.Name;

      // An unnamed object is described by its geometry, for example "Unnamed line curve". A
      // sub-object adds a one-based segment number, so component index 0 reads ", segment 1".
      if (string.IsNullOrEmpty(displayStr))
      {
        displayStr = "Unnamed " + obj.GeometryString().ToLower();
      }

      if (identifier.IsSubObject)
      {
        displayStr += ", segment " + (identifier.ComponentIndex.Index + 1).ToString();
      }

      return displayStr;
    }

    public static bool TryGetLine(this Curve curve, out Line line)
    {
      if (curve.IsLinear())
      {
        line = new Line(curve.PointAtStart, curve.PointAtEnd);
        return true;
      }

      line = Line.Unset;
      return false;
    }

    public static Size ToEto(this System.Drawing.Size size)
    {
      return new Size(size.Width, size.Height);
    }

    /// <summary>
    /// Adds start, center and end, the same per-arc order that ArcOffset expects.
    /// </summary>
    public static void AddArcPoints(this List<Point3d> pts, Arc arc)
    {
      pts.Add(arc.StartPoint);
      pts.Add(arc.Center);
      pts.Add(arc.EndPoint);
    }

    public static void AddLinePoints(this List<Point3d> pts, Line line)
    {
      pts.Add(line.From);
      pts.Add(line.To);
    }

    /// <summary>
    /// Returns false and leaves the list untouched when an index is out of range or both indices
    /// are equal.
    /// </summary>
    public static bool Swap<T>(this IList<T> list, int indexOne, int indexTwo)
    {
      if (indexOne >= 0 && indexTwo >= 0 && indexOne < list.Count && indexTwo < list.Count && indexOne != indexTwo)
      {
        T tmp = list[indexOne];
        list[indexOne] = list[indexTwo];
        list[indexTwo] = tmp;

        return true;
      }

      return false;
    }

    public static System.Drawing.Icon ConvertIcon(Eto.Drawing.Icon icon)
    {
      var bitmap = new Eto.Drawing.Bitmap(icon);

      byte[] iconBytes = null;
      using (var inStream = new MemoryStream())
      {
        bitmap.Save(inStream, Eto.Drawing.ImageFormat.Png);
        iconBytes = inStream.ToArray();
      }

      // Writes a one-image ICO container around the PNG bytes. A 6-byte header plus one 16-byte
      // directory entry make 22 bytes, which is why the image data offset is 22.
      using (var outStream = new MemoryStream())
      using (var writer = new BinaryWriter(outStream))
      {
        writer.Write((short)0);   //Reserved
        writer.Write((short)1);   //Type = ICON
        writer.Write((short)1);   //Number of images

        // The byte casts keep only the low 8 bits, so a 256-pixel side is stored as 0, which the
        // ICO format reads as 256.
        byte width = (byte)bitmap.Width;
        byte height = (byte)bitmap.Height;
        writer.Write(width);      //Width
        writer.Write(height);     //Height
        writer.Write((byte)0);    //Colors, 0-->256
        writer.Write((byte)0);    //Reserved
        writer.Write((short)0);   //Planes
        writer.Write((short)32);  //Bit count, for 32 bit images
        writer.Write(iconBytes.Length); //Bytes in resource
        writer.Write(22);               //Image offset

        writer.Write(iconBytes);
        outStream.Position = 0;

        return new System.Drawing.Icon(outStream);
      }
    }

    public static int ClosestPointInSet(this Point3d[] pts, Point3d ptTest, out Point3d ptClosest)
    {
      ptClosest = Point3d.Unset;

      if (pts == null || pts.Length == 0)
        return -1;

      double minDist = double.MaxValue;
      var iMin = -1;

      for (int i = 0; i < pts.Length; i++)
      {
        double dist = pts[i].DistanceTo(ptTest);
        // The strict less-than keeps the first of equally close points. Null or empty input
        // returns -1 and leaves ptClosest Unset.
        if (dist < minDist)
        {
          iMin = i;
          minDist = dist;
        }
      }

      ptClosest = pts[iMin];

      return iMin;
    }

    public static bool IsConntected(Curve curveOne, Curve curveTwo, double tolerance,
      out double paramOnOne, out double paramOnTwo)
    {
      // Both parameters start Unset and are filled by the native call, whose return value tells
      // whether the curves connect within tolerance.
      paramOnOne = paramOnTwo = RhinoMath.UnsetValue;
      bool rc = UnsafeNativeMethods.Constraints_CurvesAreConnected(curveOne.ConstPointer(), curveTwo.ConstPointer(), ref paramOnOne, ref paramOnTwo, tolerance);

      return rc;
    }

    /// <summary>
    /// One plane per named view, each through the origin. Front spans world X and Z, and Right
    /// spans world Y and Z.
    /// </summary>
    public static readonly Dictionary<string, Plane> DefaultPlanes = new Dictionary<string, Plane>
    {
      { "*World Top*", Plane.WorldXY},
      { "*World Front*", new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis)},
      { "*World Right*", new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis)}
    };
  }
}
