/*
 * Converters between Grasshopper 2 values and script parameter types. ParamConverter fixes each
 * converter's target ParamType from its type argument. The simple converters differ in identity
 * name and target type and cast through System.Convert, so null gives the Convert default (0,
 * false or an empty string) and a value Convert cannot handle raises its exception instead of
 * returning false. PythonDynamicConverter unwraps values and turns geometry structs into curve or
 * Brep objects, and FilePathConverter resolves relative paths against a base file URI.
 */
using System;
using System.Linq;

using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using ConvertDirection = Rhino.Runtime.Code.Execution.ConvertDirection;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters;

public abstract class ParamConverter<TTarget> : ParamValueConverter
{
  protected ParamConverter(ParamConverterIdentity id) : base(id, new ParamType(typeof(TTarget)))
  {
  }
}

public class AnyDoubleConverter : ParamConverter<double>
{
  public AnyDoubleConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "double (float in Python)", "teltera.gh2.rhino"))
  {
    Category = category;
  }
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = Convert.ToDouble(data);
    return true;
  }
}

public class AnyStringConverter : ParamConverter<string>
{
  public AnyStringConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "string (str in Python)", "teltera.gh2.rhino"))
  {
    Category = category;
  }
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = Convert.ToString(data);
    return true;
  }
}

public sealed class PythonDynamicConverter : ParamValueConverter
{
  public PythonDynamicConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "ghdoc Object", "teltera.converter.gh2"), ParamType.Any)
  {
    Category = category;
    Description = "rhinoscriptsyntax geometry";
    TypeName = Id.Name;
  }

  /// <summary>
  /// Null passes through, as does a null left after PearConverter.Cast; other values are matched by
  /// exact type, so a type not listed is returned unchanged and the method always reports success.
  /// </summary>
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    if (data is null)
    {
      target = data;
      return true;
    }

    data = PearConverter.Cast(direction, data);

    if (data is null)
    {
      target = data;
      return true;
    }

    Type type = data.GetType();
    target = data;

    if (type == typeof(Line))
    {
      target = new LineCurve((Line)target);
    }
    else if (type == typeof(Arc))
    {
      target = new ArcCurve((Arc)target);
    }
    else if (type == typeof(Circle))
    {
      target = new ArcCurve((Circle)target);
    }
    else if (type == typeof(Ellipse))
    {
      // Ellipse and Rectangle3d stay as structs on the way into a script and become NURBS curves
      // only on the way out, while the other listed types are wrapped in both directions.
      target = ConvertDirection.Incoming == direction ? target : ((Ellipse)target).ToNurbsCurve();
    }
    else if (type == typeof(Box))
    {
      target = Brep.CreateFromBox((Box)target);
    }
    else if (type == typeof(BoundingBox))
    {
      target = Brep.CreateFromBox((BoundingBox)target);
    }
    else if (type == typeof(Rectangle3d))
    {
      target = ConvertDirection.Incoming == direction ? target : ((Rectangle3d)target).ToNurbsCurve();
    }
    else if (type == typeof(Polyline))
    {
      target = new PolylineCurve((Polyline)target);
    }

    return true;
  }
}

public sealed class FilePathConverter : ParamConverter<string>
{
  private readonly Uri _baseUri;

  public FilePathConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "File Path", "teltera.gh2.rhino"))
  {
    Category = category;
    Description = "Contains a file path. Ensures paths are absolute based on document location";
  }

  /// <summary>
  /// Copies identity, category and description from an existing converter and binds a base URI,
  /// which must be an absolute file URI or the constructor throws.
  /// </summary>
  public FilePathConverter(FilePathConverter converter, Uri baseUri) : base(converter.Id)
  {
    Category = converter.Category;
    Description = converter.Description;

    if (!baseUri.IsFile)
    {
      throw new Rhino.Runtime.Code.Storage.InvalidFileUriException(baseUri);
    }

    if (!baseUri.IsAbsoluteUri)
    {
      throw new Rhino.Runtime.Code.Storage.InvalidAbsoluteUriException(baseUri);
    }
    _baseUri = baseUri;
  }

  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = null;

    if (data is null)
    {
      target = data;
      return true;
    }

    // A wrapped pear is unwrapped to its item before the value is turned into a string.
    if (data is global::Grasshopper2.Data.IPear pear)
    {
      data = pear.Item;
    }

    string path = Convert.ToString(data);

    if (path is null)
      return false;

    Uri uri = path.ToUri();

    // A path that ToUri cannot turn into a URI fails the cast with target left null.
    if (uri is null)
      return false;

    // The raw path is kept when it is relative and no base URI was bound, as with the first
    // constructor.
    target = path;

    if (uri.IsAbsoluteUri)
    {
      target = uri.ToNormPath();
    }
    else if(_baseUri is not null)
    {
       target = new Uri(_baseUri, uri).ToNormPath();
    }
    return true;
  }
}

public class FloatConverter : ParamConverter<float>
{
  public FloatConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "float", "teltera.gh2.rhino"))
  {
    Category = category;
  }
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    // Narrowing to float loses precision, e.g. 0.1 as a double becomes the nearest single value.
    target = Convert.ToSingle(data);
    return true;
  }
}

public class IntConverter : ParamConverter<int>
{
  public IntConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "int", "teltera.gh2.rhino"))
  {
    Category = category;
  }
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
    target = Convert.ToInt32(data);
    return true;
  }
}

public class PythonFloatConverter : ParamConverter<double>
{
  /// <summary>
  /// Maps the Python name float, matched exactly, to typeof(double).Name, which is Double; any
  /// other name returns false.
  /// </summary>
  public static bool TryConvertTypeName(string typeName, out string dotnetTypeName)
  {
    dotnetTypeName = null;

    if ("float" == typeName)
    {
      dotnetTypeName = typeof(double).Name;
      return true;
    }

    return false;
  }

  public PythonFloatConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "float", "teltera.gh2.rhino"))
  {
    Category = category;
    TypeName = "float";
  }

  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = Convert.ToDouble(data);
    return true;
  }
}

public class PythonStringConverter : ParamConverter<string>
{
  /// <summary>
  /// Same mapping for the Python name str, giving String.
  /// </summary>
  public static bool TryConvertTypeName(string typeName, out string dotnetTypeName)
  {
    dotnetTypeName = null;

    if ("str" == typeName)
    {
      dotnetTypeName = typeof(string).Name;
      return true;
    }

    return false;
  }

  public PythonStringConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "str", "teltera.gh2.rhino"))
  {
    Category = category;
    TypeName = "str";
  }
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = Convert.ToString(data);
    return true;
  }
}

public class StringConverter : ParamConverter<string>
{
  public StringConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "string", "teltera.gh2.rhino"))
  {
    Category = category;
  }
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = Convert.ToString(data);
    return true;
  }
}

public class BooleanConverter : ParamConverter<bool>
{
  public BooleanConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "bool", "teltera.gh2.rhino"))
  {
    Category = category;
  }
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    // Numbers convert as nonzero true, and strings must spell true or false, or Convert.ToBoolean
    // throws.
    target = Convert.ToBoolean(data);
    return true;
  }
}

public class DoubleConverter : ParamConverter<double>
{
  public DoubleConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "double", "teltera.gh2.rhino"))
  {
    Category = category;
  }
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = Convert.ToDouble(data);
    return true;
  }
}
