/*
 * Limits script parameter values to a set of Rhino object types, plus a bit mask of annotation
 * types for annotation objects. The filters come from explicit values, from non-public properties
 * of a contextual parameter read by reflection, or from a serialized ConstraintGeometry. After
 * setting them, each of these paths clears the Extrusion bit, so extrusions are judged by the
 * Surface and Brep bits instead. TryCreateParameter picks a Grasshopper parameter that fits a
 * single accepted type. TryCreateGoo, which the base class calls for every item it converts, wraps
 * raw Rhino values or checks existing goo against the filters. Write stores the filters in the
 * same ConstraintGeometry shape that Read loads.
 */
using System.Reflection;
using System.Text;

using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

/// <summary>
/// Represents a constraint based on the Grasshopper <see cref="IGH_Goo"/> <see cref="ObjectType"/>.
/// </summary>
public sealed class GH_GeometricGooConstraint : ParamConstraint
{
  #region fields

  /// <summary>
  /// Accepted object types as flags. The constructors that set this field and Read then call
  /// ResetFlags, so it never keeps the Extrusion bit after them.
  /// </summary>
  ObjectType _geomTypes;
  /// <summary>
  /// Annotation mask in which bit n accepts the annotation type whose numeric value is n. The goo
  /// filter looks at it only when the Annotation object flag is set.
  /// </summary>
  long _anotTypes;

  #endregion

  #region constructors

  /// <summary>
  /// Used by TryReadConstraint. Both filters stay zero until Read fills them.
  /// </summary>
  [DataConstructor]
  GH_GeometricGooConstraint() { }

  public GH_GeometricGooConstraint(ObjectType objTypes, long annotationTypes)
  {
    _geomTypes = objTypes;
    _anotTypes = annotationTypes;

    ResetFlags();
  }

  /// <summary>
  /// The filters are read by reflection from non-public instance properties. If either property is
  /// absent, GetProperty returns null and the call throws NullReferenceException.
  /// </summary>
  public GH_GeometricGooConstraint(IGH_ContextualParameter geomParam)
  {
    Type type = geomParam.GetType();

    _geomTypes = (ObjectType)type.GetProperty("GeometryFilter", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(geomParam);
    // The boxed value is unboxed as int and then widened to long, so a property that returns a
    // boxed long would throw InvalidCastException here.
    _anotTypes = (int)type.GetProperty("AnnotationTypeFilter", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(geomParam);

    ResetFlags();
  }

  #endregion

  #region methods

  public override bool TryCreateParameter(out IGH_Param param)
  {
    // With no object type accepted, a generic object parameter is offered instead of a geometry
    // one.
    if (_geomTypes == ObjectType.None)
    {
      param = new Param_GenericObject();
      return true;
    }

    // A case matches only when exactly one flag is set. A mix such as Curve together with Brep
    // falls to the default and gives Param_Geometry.
    switch (_geomTypes)
    {
      case ObjectType.Point:
        param = new Param_Point();
        return true;

      case ObjectType.PointSet:
        param = new Param_PointCloud();
        return true;

      case ObjectType.Curve:
        param = new Param_Curve();
        return true;

      case ObjectType.Surface:
        param = new Param_Surface();
        return true;

      case ObjectType.Brep:
        param = new Param_Brep();
        return true;

      case ObjectType.Extrusion:
        param = new Param_Extrusion();
        return true;

      case ObjectType.Mesh:
        param = new Param_Mesh();
        return true;

      case ObjectType.SubD:
        param = new Param_SubD();
        return true;

      case ObjectType.InstanceReference:
        param = new Param_InstanceReference();
        return true;

      case ObjectType.TextDot:
        param = new Param_TextDot();
        return true;

      case ObjectType.Hatch:
        param = new Param_Hatch();
        return true;

      // The whole mask is compared with single bits, so only a mask holding exactly one annotation
      // bit picks a specific parameter. For example, Aligned alone gives Param_LinearDimension,
      // while Aligned together with Rotated matches no case and gives Param_Geometry.
      case ObjectType.Annotation:
        switch (_anotTypes)
        {
          case 1L << (int)AnnotationType.Aligned:
          case 1L << (int)AnnotationType.Rotated:
            param = new Param_LinearDimension();
            return true;

          case 1L << (int)AnnotationType.Angular:
          case 1L << (int)AnnotationType.Angular3pt:
            param = new Param_AngularDimension();
            return true;

          case 1L << (int)AnnotationType.Diameter:
          case 1L << (int)AnnotationType.Radius:
            param = new Param_RadialDimension();
            return true;

          case 1L << (int)AnnotationType.Ordinate:
            param = new Param_OrdinateDimension();
            return true;

          case 1L << (int)AnnotationType.CenterMark:
            param = new Param_Centermark();
            return true;

          case 1L << (int)AnnotationType.Text:
            param = new Param_TextEntity();
            return true;

          case 1L << (int)AnnotationType.Leader:
            param = new Param_Leader();
            return true;

          default:
            param = new Param_Geometry();
            return true;
        }

      default:
        param = new Param_Geometry();
        return true;
    }
  }

  protected override bool TryCreateGoo(object value, out IGH_Goo goo)
  {
    // A null value returns true with goo still null, so the caller appends a null item.
    goo = null;

    // yes we let you through
    if (value is null)
      return true;

    if (value is IGH_Goo gooValue)
    {
      ObjectType type = ObjectType.None;
      // Existing goo is unwrapped only to learn its object type. The goo object itself is returned
      // unchanged and is never wrapped again.
      object obj = gooValue.ScriptVariable();

      if (obj is GeometryBase geomBase)
        type = geomBase.ObjectType;
      else if (obj is Point2d || obj is Point2f || obj is Point3d || obj is Point3f || obj is Point4d)
        type = ObjectType.Point;

      // HasFlag(None) is always true, so goo whose value is neither geometry nor a point passes
      // any filter. With the Extrusion bit cleared, an extrusion passes when Surface or Brep is accepted.
      if (PassesObjectFilter(type) || (type == ObjectType.Extrusion && (PassesObjectFilter(ObjectType.Surface) || PassesObjectFilter(ObjectType.Brep))))
      {
        goo = gooValue;
        return true;
      }

      return false;
    }

    // Raw values take the first case that matches, so a subtype must come before its base type.
    // Only Point3d is wrapped here; other point structs reach the default and are rejected unless
    // they come already wrapped in goo.
    switch (value)
    {
      case Point3d point3: // always create GH_Point
        {
          if (PassesObjectFilter(ObjectType.Point))
          {
            goo = new GH_Point(point3);
            return true;
          }

          return false;
        }

      case PointCloud pointCloud:
        {
          if (PassesObjectFilter(ObjectType.PointSet))
          {
            goo = new GH_PointCloud(pointCloud);
            return true;
          }

          return false;
        }

      case Curve curve:
        {
          if (PassesObjectFilter(ObjectType.Curve))
          {
            goo = new GH_Curve(curve);
            return true;
          }

          return false;
        }

      // Kept before the Surface case, since an Extrusion is also a Surface and would otherwise be
      // wrapped as GH_Surface; with the Extrusion bit cleared it passes when Surface or Brep is accepted.
      case Extrusion extrusion:
        {
          if (PassesObjectFilter(ObjectType.Surface) || PassesObjectFilter(ObjectType.Brep))
          {
            goo = new GH_Extrusion(extrusion);
            return true;
          }

          return false;
        }

      case Surface surface:
        {
          if (PassesObjectFilter(ObjectType.Surface))
          {
            goo = new GH_Surface(surface);
            return true;
          }

          return false;
        }

      case Brep brep:
        {
          if (PassesObjectFilter(ObjectType.Brep))
          {
            goo = new GH_Brep(brep);
            return true;
          }

          return false;
        }

      case SubD subD:
        {
          if (PassesObjectFilter(ObjectType.SubD))
          {
            goo = new GH_SubD(subD);
            return true;
          }

          return false;
        }

      case Mesh mesh:
        {
          if (PassesObjectFilter(ObjectType.Mesh))
          {
            goo = new GH_Mesh(mesh);
            return true;
          }

          return false;
        }

      case Hatch hatch:
        {
          if (PassesObjectFilter(ObjectType.Hatch))
          {
            goo = new GH_Hatch(hatch);
            return true;
          }

          return false;
        }

      case TextDot textDot:
        {
          if (PassesObjectFilter(ObjectType.TextDot))
          {
            goo = new GH_TextDot(textDot);
            return true;
          }

          return false;
        }

      // Each annotation case requires the Annotation object flag and the mask bit for that
      // instance's own AnnotationType.
      case TextEntity textEntity:
        {
          if (PassesAnnotationFilter(textEntity))
          {
            goo = new GH_TextEntity(textEntity);
            return true;
          }

          return false;
        }

      case Leader leader:
        {
          if (PassesAnnotationFilter(leader))
          {
            goo = new GH_Leader(leader);
            return true;
          }

          return false;
        }

      case AngularDimension anguralDimension:
        {
          if (PassesAnnotationFilter(anguralDimension))
          {
            goo = new GH_AngularDimension(anguralDimension);
            return true;
          }

          return false;
        }

      case LinearDimension linearDimension:
        {
          if (PassesAnnotationFilter(linearDimension))
          {
            goo = new GH_LinearDimension(linearDimension);
            return true;
          }

          return false;
        }

      case RadialDimension radialDimension:
        {
          if (PassesAnnotationFilter(radialDimension))
          {
            goo = new GH_RadialDimension(radialDimension);
            return true;
          }

          return false;
        }

      case OrdinateDimension ordinateDimension:
        {
          if (PassesAnnotationFilter(ordinateDimension))
          {
            goo = new GH_OrdinateDimension(ordinateDimension);
            return true;
          }

          return false;
        }

      case Centermark centermark:
        {
          if (PassesAnnotationFilter(centermark))
          {
            goo = new GH_Centermark(centermark);
            return true;
          }

          return false;
        }

      // Any other raw type, such as a Point3f or a string, fails the constraint.
      default:
        return false;
    }
  }

  /// <summary>
  /// HasFlag needs every bit of the argument to be set and returns true for None. With a filter of
  /// None, every nonzero type therefore fails.
  /// </summary>
  bool PassesObjectFilter(ObjectType geomType) => _geomTypes.HasFlag(geomType);

  bool PassesAnnotationFilter(AnnotationBase annotation)
  {
    if (_geomTypes.HasFlag(ObjectType.Annotation))
    {
      // This is the bit for the annotation's own type: a type with numeric value 3 gives 8, and
      // that bit must be set in the mask.
      long flags = 1 << (int)annotation.AnnotationType;
      if ((_anotTypes & flags) == flags)
        return true;
    }

    return false;
  }

  /// <summary>
  /// Lists the set object flags in enum order, then each set annotation bit as
  /// "Annotation-&lt;type&gt;", all joined by commas after "Objects: ". A named value that spans
  /// several bits is listed only if all its bits are set. Annotation bits are listed even when the
  /// Annotation object flag is clear.
  /// </summary>
  public override string ToString()
  {
    StringBuilder sb = new("Objects: ");

    // The two loops share this flag, so the first annotation entry still gets a separator when
    // object names came before it.
    bool addSeparator = false;
    foreach (ObjectType type in Enum.GetValues(typeof(ObjectType)))
    {
      if (type == ObjectType.None)
        continue;

      if (type == ObjectType.Annotation)
        continue;

      if (_geomTypes.HasFlag(type))
      {
        if (addSeparator)
          sb.Append(", ");

        sb.Append(type.ToString());
        addSeparator = true;
      }
    }

    foreach (AnnotationType type in Enum.GetValues(typeof(AnnotationType)))
    {
      if (type == AnnotationType.Unset)
        continue;

      long flags = 1 << (int)type;
      if ((_anotTypes & flags) == flags)
      {
        if (addSeparator)
          sb.Append(", ");

        sb.Append(ObjectType.Annotation.ToString());
        sb.Append('-');
        sb.Append(type.ToString());
        addSeparator = true;
      }
    }

    return sb.ToString();
  }

  void ResetFlags()
  {
    const ObjectType extrusionType = ObjectType.Extrusion;
    // Once this bit is cleared, extrusions pass through the Surface or Brep checks in
    // TryCreateGoo. A filter that held only Extrusion becomes None, and TryCreateParameter then
    // gives a generic object parameter.
    _geomTypes &= ~extrusionType;
  }

  #endregion

  #region (de)serializer

  public static bool TryReadConstraint(IReader reader, out IParamConstraint script)
  {
    script = null;

    // Any exception thrown while reading is logged, and the method returns false with script null.
    try
    {
      GH_GeometricGooConstraint constraint = new();
      constraint.Read(reader);

      script = constraint;
      return true;
    }
    catch (Exception exception)
    {
      RhinoCode.Logger.Error($"Error deserializing {typeof(GH_GeometricGooConstraint)} | {exception}");
    }

    return false;
  }

  public override void Read(IReader reader)
  {
    ConstraintGeometry constraint = new();
    constraint.Read(reader);

    // ConstraintGeometry carries the object filter as a long, which is cast back to the flags enum
    // here.
    _geomTypes = (ObjectType)constraint.ObjectTypeFilter;
    _anotTypes = constraint.AnnotationTypeFilter;

    ResetFlags();
  }

  /// <summary>
  /// This writes the filter after Extrusion was cleared, so a read and write round trip never
  /// restores that bit.
  /// </summary>
  public override void Write(IWriter writer) =>
    new ConstraintGeometry((long)_geomTypes, _anotTypes).Write(writer);

  #endregion
}
