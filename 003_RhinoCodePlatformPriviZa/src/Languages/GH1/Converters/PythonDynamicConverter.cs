/*
 * Accepts a value of any type and turns Rhino geometry value types into geometry objects. Lines,
 * arcs and circles become curves; boxes and bounding boxes become breps. Grasshopper wrappers are
 * unwrapped first, and then the exact runtime type picks one conversion. Unmatched values pass
 * through unchanged, and every path returns true, null included.
 */
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  public sealed class PythonDynamicConverter : ParamValueConverter, IGH_TypeHint
  {
    public PythonDynamicConverter()
      : base
      (
        new ParamConverterIdentity
          (
            new Guid("1c282eeb-dd16-439f-94e4-7d92b542fe8b"),
            "ghdoc Object",
            GHConfig.NameSpace
          ),
        ParamType.Any
      )
    {
      Category = "Python";
      Description = "rhinoscriptsyntax geometry";
    }

    public override bool Cast(ConvertDirection direction, object? data, out object? target)
    {
      if( data is null )
      {
        target = data;
        return true;
      }

      // Cast to data type before casting geometry.
      data = GooConverter.Cast(direction, data);
      // A value that unwraps to null also counts as success, with a null target.
      if( data is null )
      {
        target = data;
        return true;
      }

      var type = data.GetType();

      // Defaulting target to the unwrapped value lets unmatched types pass through as they are.
      target = data;
      // Types are compared exactly with ==, so only these struct types match.
      if( type == typeof( Line ) )
      {
        target = new LineCurve((Line) target);
      }
      else if( type == typeof( Arc ) )
      {
        target = new ArcCurve( (Arc) target );
      }
      else if( type == typeof( Circle ) )
      {
        // A Circle, like an Arc, becomes an ArcCurve.
        target = new ArcCurve( (Circle) target );
      }
      else if( type == typeof( Ellipse ) )
      {
        // NOTE: this upconversion to NurbsCurve is skipped for outputs.
        target = ConvertDirection.Outgoing == direction ? target : ((Ellipse) target).ToNurbsCurve();
      }
      else if( type == typeof( Box ) )
      {
        // A Box and a BoundingBox both become a Brep.
        target = Brep.CreateFromBox( (Box) target );
      }
      else if (type == typeof(BoundingBox))
      {
        target = Brep.CreateFromBox((BoundingBox) target);
      }
      else if( type == typeof( Rectangle3d ) )
      {
        // NOTE: this upconversion to NurbsCurve is skipped for outputs.
        target = ConvertDirection.Outgoing == direction ? target : ((Rectangle3d) target).ToNurbsCurve();
      }
      else if( type == typeof( Polyline ) )
      {
        target = new PolylineCurve( (Polyline) target );
      }

      return true;
    }

    #region IGH_TypeHint

    /// <inheritdoc />
    public Guid HintID => Id.Id;

    /// <inheritdoc />
    public bool Cast(object data, out object target) => Cast( ConvertDirection.Incoming, data, out target );

    #endregion
  }
}
