/*
 * Builds Grasshopper parameter objects that match the value type of a script parameter or a
 * converter, then copies persistent data into them. The public CreateParameter overloads call
 * TryCreateParameter. It uses ParseType to unwrap the element type for list and tree access. It
 * sends IGH_Goo types to TryCreateParamFromGooType and other types to TryCreateParamFromType, and
 * the callers fall back to a generic object parameter when nothing matches. When the fixed checks
 * fail, both matchers can scan the registered parameter types through GetGHParams. Persistent data
 * is copied by reflection, because the generic data type of the target parameter is known only at
 * run time.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using Rhino.Display;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace RhinoCodePlatform.PriviZa.Languages.GH1
{
  public static class Grasshopper1Extensions_Param
  {
    #region public
    /// <summary>
    /// A typed parameter is tried first, and a Param_GenericObject is used only when no type
    /// matches. Persistent data from the script parameter is copied in both cases; a failed copy is
    /// logged and the parameter is still returned.
    /// </summary>
    public static IGH_Param CreateParameter(this GH.ScriptParam scriptParam, int majorVersion = -1)
    {
      if (TryCreateParameter(scriptParam, out var param, majorVersion))
      {
        TrySetPersistentData(param, scriptParam);
        return param;
      }
      param = new Param_GenericObject();
      TrySetPersistentData(param, scriptParam);
      return param;
    }

    /// <summary>
    /// Items in the given tree whose type does not fit the data type of the new parameter are
    /// dropped during the copy in SetPersistentData.
    /// </summary>
    public static IGH_Param CreateParameter(this IParamValueConverter converter, GH_Structure<IGH_Goo> data, int majorVersion = -1)
    {
      var param = converter.CreateParameter(majorVersion);
      TrySetPersistentData(param, data);
      return param;
    }

    public static IGH_Param CreateParameter(this IParamValueConverter converter, int majorVersion = -1)
    {
      // Only a FilePathConverter asks for the path kind, which turns a string target into
      // Param_FilePath instead of Param_String.
      var kind = converter is Converters.FilePathConverter
        ? GH.ScriptParamKind.PathString
        : GH.ScriptParamKind.Default;

      if (TryCreateParameter(converter.TargetType.Type, out var param, kind, majorVersion))
        return param;
      return new Param_GenericObject { MutableNickName = false } ;
    }

    public static bool TryCreateParameter(this GH.ScriptParam scriptParam, out IGH_Param param, int majorVersion = -1)
    {
      // With list or tree access the element type is matched, so a value type of List<Curve> is
      // looked up as Curve.
      return TryCreateParameter(ParseType(((Param)scriptParam).ValueType.Type, scriptParam.Access),
        out param, scriptParam.Kind, majorVersion);
    }
    #endregion public
    #region private
    private static bool TryCreateParameter(Type type, out IGH_Param param,
      GH.ScriptParamKind kind = GH.ScriptParamKind.Default, int majorVersion = -1)
    {
      param = null;
      // -1 stands for the running Rhino's major version, so callers that pass nothing get matching
      // for the host they run in.
      majorVersion = -1 == majorVersion ? Rhino.RhinoApp.Version.Major : majorVersion;
      // GetInterface finds the interface by name on any implementing type, so GH_Number and other
      // goo classes take the goo path.
      if (null != type.GetInterface(nameof(IGH_Goo)))
        return TryCreateParamFromGooType(type, majorVersion, kind, out param);
      return TryCreateParamFromType(type, majorVersion, kind, out param);
    }

    private static Type ParseType(Type type, GH.ScriptParamAccess access)
    {
      // Only list or tree access on a generic type is unwrapped; item access or a non-generic
      // collection type returns the type unchanged.
      if (access > GH.ScriptParamAccess.Item && type.IsGenericType)
      {
        var genericTypes = type.GetGenericArguments();
        if (null != genericTypes && genericTypes.Length >= 1)
          return genericTypes[0];
      }
      return type;
    }

    private static bool TryCreateParamFromGooType(Type gooType, int majorVersion, GH.ScriptParamKind kind, out IGH_Param param)
    {
      param = null;
      // From version 8 the goo type is matched directly. The checks test IsAssignableFrom from the
      // goo type's side, so a goo base class of GH_Boolean also lands on Param_Boolean because
      // that check comes first.
      if (majorVersion >= 8)
      {
        // Some Goo types don't have a known data type that we can get, so we need to check for them specifically.
        if (gooType.IsAssignableFrom(typeof(GH_Boolean)))
        {
          param = new Param_Boolean { MutableNickName = false };
          return true;
        }
        if (gooType.IsAssignableFrom(typeof(GH_Number)))
        {
          param = new Param_Number { MutableNickName = false };
          return true;
        }
        if (gooType.IsAssignableFrom(typeof(GH_Integer)))
        {
          param = new Param_Integer { MutableNickName = false };
          return true;
        }
        if (gooType.IsAssignableFrom(typeof(GH_String)))
        {
          param = GH.ScriptParamKind.PathString != kind
            ? new Param_String { MutableNickName = false }
            : new Param_FilePath { MutableNickName = false };
          return true;
        }

        // Matching here needs exact type equality, so a subclass of a registered goo type does not
        // match; the first hit in proxy order wins and its fresh instance is returned.
        foreach (var p in GetGHParams())
        {
          if (p.Type == gooType)
          {
            param = p;
            return true;
          }
        }

        // Param stays null, which makes the public callers fall back to a generic object
        // parameter.
        return false;
      }
      // Get the data type for the Goo type and use that instead.
      if (TryGetDataTypeFromGoo(gooType, out var dataType) &&
        TryCreateParamFromType(dataType, majorVersion, kind, out param))
        return true;

      // Before version 8 this fails when the goo cannot be instantiated, when its wrapped type
      // cannot be read, or when that wrapped type maps to no parameter.
      return false;
    }

    /// <summary>
    /// Each check asks whether a value of the listed type can be assigned to the declared type, and
    /// the first hit wins. A declared GeometryBase is caught at Param_Geometry, so the later Brep,
    /// Curve, Mesh, SubD and Surface checks only see types that GeometryBase cannot be assigned to.
    /// </summary>
    private static bool TryCreateParamFromType(Type type, int majorVersion, GH.ScriptParamKind kind, out IGH_Param param)
    {
      param = null;
      // Below version 7 no parameter is made, and the callers use their generic fallback.
      if (majorVersion < 7)
        return false;
      // Object returns false here and leaves the declared type to the caller's generic fallback.
      if (type.IsAssignableFrom(typeof(object)))
        return false;
      if (type.IsAssignableFrom(typeof(bool)))
      {
        param = new Param_Boolean { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(int)))
      {
        param = new Param_Integer { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(double)))
      {
        param = new Param_Number { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(string)))
      {
        if (kind == GH.ScriptParamKind.PathString)
          param = new Param_FilePath { MutableNickName = false };
        else
          param = new Param_String { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Guid)))
      {
        param = new Param_Guid { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Color)))
      {
        param = new Param_Colour { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(System.Numerics.Complex)))
      {
        param = new Param_Complex { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Interval)))
      {
        param = new Param_Interval { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Transform)))
      {
        param = new Param_Transform { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Vector3d)))
      {
        param = new Param_Vector { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Point3d)))
      {
        param = new Param_Point { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Box)))
      {
        param = new Param_Box { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Plane)))
      {
        param = new Param_Plane { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Rectangle3d)))
      {
        param = new Param_Rectangle { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Circle)))
      {
        param = new Param_Circle { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Line)))
      {
        param = new Param_Line { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Arc)))
      {
        param = new Param_Arc { MutableNickName = false };
        return true;
      }
      // The Point3d list converter is asked after the single Point3d check and before the geometry
      // checks, so it sees only types that the earlier checks rejected.
      if (Converters.Point3dListConverter.TryCreateParamFromType(type, out param))
      {
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.GeometryBase)))
      {
        param = new Param_Geometry { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Brep)))
      {
        param = new Param_Brep { MutableNickName = false };
        return true;
      }
      // A Polyline declared type also maps to Param_Curve.
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Curve)) ||
        type.IsAssignableFrom(typeof(Rhino.Geometry.Polyline)))
      {
        param = new Param_Curve { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Mesh)))
      {
        param = new Param_Mesh { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.SubD)))
      {
        param = new Param_SubD { MutableNickName = false };
        return true;
      }
      if (type.IsAssignableFrom(typeof(Rhino.Geometry.Surface)))
      {
        param = new Param_Surface { MutableNickName = false };
        return true;
      }
      // Version 7 stops here. From version 8 on, exact matches for more primitives follow: float,
      // long and ulong map to Param_Number, and uint, short, ushort and char map to Param_Integer.
      if (majorVersion < 8)
        return false;

      if (typeof(bool) == type)
      {
        param = new Param_Boolean { MutableNickName = false };
        return true;
      }
      if (typeof(float) == type || typeof(double) == type ||
        typeof(long) == type || typeof(ulong) == type)
      {
        param = new Param_Number { MutableNickName = false };
        return true;
      }
      if (typeof(int) == type || typeof(uint) == type ||
        typeof(short) == type || typeof(ushort) == type || typeof(char) == type)
      {
        param = new Param_Integer { MutableNickName = false };
        return true;
      }
      if (typeof(object) == type)
      {
        param = new Param_GenericObject { MutableNickName = false };
        return true;
      }
      if (typeof(string) == type)
      {
        param = new Param_String { MutableNickName = false };
        return true;
      }
      // As a last resort, each registered parameter and its goo type are instantiated, and the
      // first parameter whose wrapped data type equals the declared type is returned.
      foreach (var p in GetGHParams())
      {
        if (TryGetDataTypeFromGoo(p.Type, out var dataType))
        {
          if (dataType == type)
          {
            param = p;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Reads the wrapped type from a default instance of the goo: first from a non-public ValueType
    /// instance property, then from the declared type of a non-public m_value field. It returns
    /// false for null, abstract or interface types, for non-goo types, when construction throws, or
    /// when neither member exists.
    /// </summary>
    private static bool TryGetDataTypeFromGoo(Type gooType, out Type dataType)
    {
      dataType = null;
      if (null == gooType || gooType.IsAbstract || gooType.IsInterface)
        return false;
      if (typeof(IGH_Goo).IsAssignableFrom(gooType))
      {
        try
        {
          var gooInst = (IGH_Goo)Activator.CreateInstance(gooType);
          var gooPropInfo = gooType.GetProperty("ValueType", BindingFlags.Instance | BindingFlags.NonPublic);

          if (null != gooPropInfo)
          {
            dataType = (Type)gooPropInfo.GetValue(gooInst);
            return true;
          }

          var gooFieldInfo = gooType.GetField("m_value", BindingFlags.Instance | BindingFlags.NonPublic);
          if (null != gooFieldInfo)
          {
            dataType = gooFieldInfo.FieldType;
            return true;
          }
        }
        catch // If we can't get an instance, There's no way to get the data its wrapping
        {
        }
      }
      return false;
    }

    private static readonly Type s_paramType = typeof(IGH_Param);

    /// <summary>
    /// Lazily yields a new instance of each registered concrete, non-generic parameter type that
    /// has a public parameterless constructor, no "_obsolete" in its name and Obsolete set to
    /// false. Each enumeration creates the instances again, and constructor failures are logged at
    /// debug level and skipped.
    /// </summary>
    private static IEnumerable<IGH_Param> GetGHParams()
    {
      var objectProxies = Grasshopper.Instances.ComponentServer.ObjectProxies;
      foreach (var objectProxy in objectProxies)
      {
        var type = objectProxy.Type;

        // Seek out only new IGH_Param components.
        if (!s_paramType.IsAssignableFrom(type))
          continue;
        if (type.IsGenericType || type.IsAbstract)
          continue;

        // Avoid dangeous cases where Activator.CreateInstance either hangs or errors.
        if (null == type.GetConstructor(Type.EmptyTypes))
          continue;
        // The name test ignores case.
        if (type.Name.ToLower().Contains("_obsolete"))
          continue;

        IGH_Param param = null;
        try
        {
          param = (IGH_Param)Activator.CreateInstance(type);
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Debug($"Error creating instance of {type} | {ex}");
        }
        if (null == param || param.Obsolete)
          continue;

        yield return param;
      }
    }

    /// <summary>
    /// Exceptions from the reflective copy are logged at error level and turned into a false
    /// result.
    /// </summary>
    private static bool TrySetPersistentData(IGH_Param param, GH_Structure<IGH_Goo> data)
    {
      try
      {
        SetPersistentData(param, data);
        return true;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error setting persistent data from to {param} | {e}");
      }
      return false;

    }

    /// <summary>
    /// Only a GH_ScriptParam carries persistent data; any other ScriptParam returns false without
    /// logging.
    /// </summary>
    private static bool TrySetPersistentData(IGH_Param param, GH.ScriptParam fromParam)
    {
      try
      {
        if (fromParam is Params.GH_ScriptParam ghFromParam)
        {
          SetPersistentData(param, ghFromParam.PersistentData);
          return true;
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error setting persistent data from {fromParam} to {param} | {e}");
      }
      return false;
    }

    private static readonly Type s_structPathType = typeof(GH_Path);

    /// <summary>
    /// Builds a GH_Structure of the parameter's own data type by reflection and copies every
    /// branch, including empty ones through EnsurePath. It then calls the parameter's public
    /// SetPersistentData overload for that exact structure type, and does nothing if there is no
    /// such overload. For a Param_Number target, GH_Number items are kept and GH_String items are
    /// dropped, but their branch remains.
    /// </summary>
    private static void SetPersistentData(IGH_Param param, GH_Structure<IGH_Goo> data)
    {
      var structType = typeof(GH_Structure<>).MakeGenericType(param.Type);
      var paramType = param.GetType();
      var setPersistentDataMethodInfo = paramType.GetMethod(nameof(Param_String.SetPersistentData),
        new Type[] { structType });

      if (null != setPersistentDataMethodInfo)
      {
        var instPersistentData = Activator.CreateInstance(structType);
        var ensurePathMethodInfo = structType.GetMethod(nameof(GH_Structure<IGH_Goo>.EnsurePath), new Type[] { s_structPathType });
        var appendMethodInfo = structType.GetMethod(nameof(GH_Structure<IGH_Goo>.Append), new Type[] { param.Type, s_structPathType });
        // Paths are walked in index order, so the source branch order is kept.
        for (int i = 0; data.PathCount > i; i++)
        {
          var p = data.Paths[i];
          ensurePathMethodInfo.Invoke(instPersistentData, new object[] { p });
          var goos = data.get_DataList(p);
          foreach (var goo in goos)
          {
            // No conversion is attempted: null items and items of other goo types, such as a
            // GH_Integer sent to a Param_Number, are skipped rather than cast.
            if (null != goo && param.Type.IsAssignableFrom(goo.GetType()))
              appendMethodInfo.Invoke(instPersistentData, new object[] { goo, p });
          }
        }
        setPersistentDataMethodInfo.Invoke(param, new object[] { instPersistentData });
      }
    }
    #endregion private
  }
}
