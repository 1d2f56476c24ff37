/*
 * Helpers shared by the Grasshopper converters. They build image sets from a parameter's icon,
 * reword parameter descriptions, choose how a value should be expanded, and attempt a conversion
 * through an optional list converter. The three-argument GetExpandKind handles Python tuples by
 * depth and otherwise defers to the two-argument overload. That overload tests types in a fixed
 * order, so specific cases win before the general dictionary and enumerable checks. No state is
 * kept between calls.
 */
using System.Collections;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  internal static class ConverterUtils
  {
    const string IPY_TUPLE = "IronPython.Runtime.PythonTuple";

    public static ImageSet GetParamImage(IGH_Param param, string icon)
    {
      // When the icon lookup yields null, the parameter's own 24x24 icon is used; the one image
      // then fills both entries of the set.
      var light = new ImageInstance<System.Drawing.Bitmap>( ResourceSupport.GetIcon( icon ) ?? param.Icon_24x24 );
      return new( light, light );
    }

    public static ImageSet GetParamImage(IGH_Param param)
    {
      var light = new ImageInstance<System.Drawing.Bitmap>( param.Icon_24x24 );
      return new( light, light );
    }

    public static string GetParamDescription(IGH_Param param)
    {
      string description = param.Description;
      if( string.IsNullOrWhiteSpace( description ) )
        return string.Empty;

      // For example "Contains a collection of points" becomes "Converts to collection of points";
      // text without that phrase is returned unchanged.
      return description.Replace( "Contains a collection", "Converts to collection" );
    }

    public static ExpandKind GetExpandKind(object? data, int depth, bool expandCollections)
    {
      if( data is null )
        return ExpandKind.Item;

      if( data.GetType().FullName.Contains( IPY_TUPLE ) )
      {
        // Only a top-level tuple (depth 0) is expanded as an enumerable; nested tuples stay single
        // items.
        return depth is 0
          ? ExpandKind.Enumerable
          : ExpandKind.Item;
      }

      return GetExpandKind( data, expandCollections );
    }
    public static ExpandKind GetExpandKind(object? data, bool expandCollections)
    {
      if( data is null )
        return ExpandKind.Item;

      // Without a depth, tuples are never expanded.
      if( data.GetType().FullName.Contains( IPY_TUPLE ) )
        return ExpandKind.Item;

      // Exclude iterables, also treat string as a single item.
      if ( data is string )
        return ExpandKind.Item;

      // Geometry that is IEnumerable<Point3d> that should be treated as a single item.
      if( data is Polyline || data is PointCloud || data is ParticleSystem )
        return ExpandKind.Item;

      // Expand Structure only when coming from GH; this is being left here for now.
      if( data is IGH_Structure )
        return ExpandKind.GH_Struct;

      if (data is IGH_DataTree)
        return ExpandKind.GH_DataTree;

      // Show dictionaries as single item unless explicitly requested.
      if( data is IDictionary )
      {
        // Dictionaries are also IEnumerable, so this branch must stay ahead of the enumerable test
        // below or they would be expanded as plain sequences.
        if( !expandCollections )
          return ExpandKind.Item;

        return ExpandKind.Dictionary;
      }

      if ( data is IEnumerable )
      {
        if( !expandCollections )
          return ExpandKind.Item;

        return ExpandKind.Enumerable;
      }

      return ExpandKind.Item;
    }

    /// <summary>
    /// Returns true only when a converter is given, CanCast accepts the data and Cast succeeds;
    /// with a null converter the result is false and converted is null.
    /// </summary>
    public static bool TryConvertRhinoList(IRhinoListConverter? converter, ConvertDirection direction, object? data, out object? converted)
    {
      converted = null;
      if( converter is not null && converter.CanCast( data ) && converter.Cast( direction, data, out converted ) )
      {
        return true;
      }

      return false;
    }
  }
}
