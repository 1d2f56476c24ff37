/*
 * Converts values into a Rhino Point3dList and also serves as a Grasshopper type hint that reuses
 * the same Cast. Its static helpers let callers create a list-access point parameter for matching
 * script types and write a script's point output back to Grasshopper. Cast recognises polyline
 * curves, polylines and any other enumerable, in that order. It gives up on everything else.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

using RhinoCodePlatform.GH;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  // ReSharper disable once UnusedMember.Global
  /// <summary>
  /// Point3dList converter.
  /// Very limited.
  /// Primarily here to convert Polyline into List&lt;Point3d&gt; to match GHPython behaviour.
  /// </summary>
  public sealed class Point3dListConverter : ParamValueConverter, IGH_TypeHint
  {
    public static bool TryCreateParamFromType(Type type, out IGH_Param param)
    {
      param = null;

      // The match also holds for base types of Point3dList, so a script type of object gets a
      // point list parameter too.
      if( type.IsAssignableFrom( typeof( Point3dList ) ) )
      {
        param = new Param_Point { Access = GH_ParamAccess.list };
        return true;
      }

      return false;
    }

    public static bool TrySetData(RunContext context, ScriptParam scriptParam, IGH_DataAccess dataAccess, int index)
    {
      // Both checks must pass: the script parameter's type must accept a Point3dList, and the
      // named output must be readable as IEnumerable<Point3d>; otherwise dataAccess is left
      // untouched.
      if
      (
        scriptParam.ValueType.Type.IsAssignableFrom( typeof( Point3dList ) ) &&
        context.Outputs.TryGet<IEnumerable<Point3d>>( scriptParam.Name, out var output )
      )
      {
        dataAccess.SetDataList( index, output );
        return true;
      }

      return false;
    }

    public Point3dListConverter()
      : base(new ParamConverterIdentity(new Guid("b2ea84da-7a94-4144-9f7a-63167abd77e3"), "Point3dList", GHConfig.NameSpace),
             new ParamType(typeof(Point3dList)))
    {
      Category = "Rhino.A";

      var param = new Param_Point();
      // The point parameter is created only to borrow its icon.
      Image = ConverterUtils.GetParamImage( param, null );
      Description = $"Converts to collection of three-dimensional points.\nPrimarily to convert Polyline into list of points to match legacy GHPython behaviour.\nThis is only supported in Rhino >= 8.7";
    }

    public override bool Cast(ConvertDirection direction, object? data, out object? target)
    {
      target = null;
      switch ( data )
      {
        // Points are copied one by one for indices 0 to PointCount - 1, so a curve with 4 points
        // gives a list of 4.
        case PolylineCurve polylineCurve:
          var curvePoints = new Point3dList();
          for( int i = 0; i < polylineCurve.PointCount; ++i )
            curvePoints.Add( polylineCurve.Point( i ) );
          target = curvePoints;
          return true;

        // A Polyline is itself an enumerable of points, so it must be matched before the general
        // enumerable case.
        case Polyline polyline:
          target = new Point3dList(polyline);
          return true;

        case System.Collections.IEnumerable enumerable:
          // OfType keeps only Point3d items, so [point, "a", point] yields two points and an empty
          // sequence yields an empty list.
          target = new Point3dList( enumerable.OfType<Point3d>() );
          return true;

        // Null and non-enumerable values end here with target left null.
        default:
          return false;
      }
    }

    #region IGH_TypeHint

    /// <inheritdoc />
    public Guid HintID => Id.Id;

    /// <inheritdoc />
    public bool Cast(object data, out object target) => Cast( ConvertDirection.Incoming, data, out target );

    #endregion
  }
}
