/*
 * Maps CLR types to readable singular and plural nouns with an indefinite article, used to build
 * phrases such as "the curve". A static dictionary, filled with defaults in the static
 * constructor, holds one Name per type. AddName replaces entries, and Format reads them,
 * generating names for unknown types and storing those for non-pear types. Writes to the
 * dictionary happen under a private lock, while ContainsName and WriteCompleteNameTable read
 * without it.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using Eto.Drawing;
using Grasshopper;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Fields;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Numeric;
using Rhino.Geometry;
using Grasshopper.Data.Meta;

namespace Grasshopper.Types
{
  public static class Naming
  {
    /// <summary>
    /// Immutable naming record; the singular is required, and a missing plural or article is
    /// derived from the singular through Prose.
    /// </summary>
    private sealed class Name
    {
      internal Name(Type type, string singular, string plural, string indefiniteArticle)
      {
        if (type == null)
          throw new ArgumentNullException(nameof(type));
        if (string.IsNullOrWhiteSpace(singular))
          throw new ArgumentNullException(nameof(singular));
        if (string.IsNullOrWhiteSpace(plural))
          plural = (Prose.ToPlural(singular));
        if (string.IsNullOrWhiteSpace(indefiniteArticle))
          indefiniteArticle = Prose.DefaultArticle(singular);

        Type = type;
        Singular = singular;
        Plural = plural;
        Article = indefiniteArticle;
      }

      internal Type Type { get; }
      internal string Singular { get; }
      internal string Plural { get; }
      internal string Article { get; }
    }

    /// <summary>
    /// Keyed by exact Type; lookups do not walk base types, so a subclass of Curve without its own
    /// entry gets a generated name in Format.
    /// </summary>
    private static readonly Dictionary<Type, Name> _table;
    private static readonly object _lock;

    static Naming()
    {
      _table = new Dictionary<Type, Name>();
      _lock = new object();

      AddDefaultTypes();
    }

    public static bool ContainsName(Type type)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));
      // Read without the lock.
      return _table.ContainsKey(type);
    }

    /// <summary>
    /// Goes through Dictionary.Add in AddType, so it must run against a table that does not yet
    /// hold these types; a second call would throw at the first duplicate. Double and decimal share
    /// the noun "number".
    /// </summary>
    internal static void AddDefaultTypes()
    {
      lock (_lock)
      {
        AddType<bool>("boolean");
        AddType<byte>("byte");
        AddType<int>("integer");
        AddType<BigInteger>("limitless integer");
        AddType<float>("imprecise number");
        AddType<double>("number");
        AddType<decimal>("number");
        AddType<Complex>("complex");

        AddType<Guid>("identifier");
        AddType<string>("text");
        AddType<char>("character");
        AddType<Uri>("uri");

        // Time and stuff
        AddType<DateTime>("time");
        AddType<TimeSpan>("timespan");

        // Various grasshopper primitives
        AddType<Color>("colour");
        AddType<GeometryBase>("geometry");
        AddType<Rhino.Geometry.Matrix>("matrix");
        AddType<Transform>("transformation");
        AddType<SpaceMorph>("deformation");
        AddType<Quaternion>("quaternion");
        AddType<Interval>("interval");

        // Geometric primitives
        AddType<Point2d>("point2");
        AddType<Point2f>("imprecise point2");
        AddType<Point3d>("point3");
        AddType<Point3f>("imprecise point3");
        AddType<Point4d>("point4");
        AddType<Rhino.Geometry.Point>("point");
        AddType<PointCloud>("pointcloud");
        AddType<PointCloudItem>("pointcloud sample");

        AddType<Vector2f>("imprecise vector2");
        AddType<Vector2d>("vector2");
        AddType<Vector3f>("imprecise vector3");
        AddType<Vector3d>("vector3");

        AddType<Plane>("plane");
        AddType<ControlPoint>("control point");

        AddType<Circle>("circle");
        AddType<Arc>("arc");
        AddType<Ellipse>("ellipse");
        AddType<Line>("line");
        AddType<Ray3d>("ray");
        AddType<Polyline>("polyline");
        AddType<Rectangle3d>("rectangle");

        AddType<NurbsCurve>("nurbs curve");
        AddType<Curve>("curve");
        AddType<ArcCurve>("arc curve");
        AddType<LineCurve>("line curve");
        AddType<PolylineCurve>("polyline curve");
        AddType<BezierCurve>("bezier curve");
        AddType<PolyCurve>("polycurve");

        AddType<Cone>("cone");
        AddType<Sphere>("sphere");
        AddType<Cylinder>("cylinder");
        AddType<Torus>("torus");
        AddType<Surface>("surface");
        AddType<PlaneSurface>("plane surface");
        AddType<SumSurface>("sum surface");
        AddType<RevSurface>("revolution surface");
        AddType<NurbsSurface>("nurbs surface");
        AddType<Hatch>("hatch region");

        AddType<Brep>("brep");
        AddType<BrepFace>("brep face");
        AddType<BrepEdge>("brep edge");
        AddType<BrepTrim>("brep trim");
        AddType<BrepLoop>("brep loop");
        AddType<Extrusion>("extrusion");

        AddType<Mesh>("mesh");
        AddType<MeshFace>("mesh face");

        // Towards the "USD"-ification of Grasshopper:
        AddType<BoundingBox>("bounding box");
        AddType<Box>("box");

        // Facet in Ecosystem
        AddType<Angle>("angle");
        AddType<Fraction>("fraction");
        AddType<PowerMultiple>("exponent");
        AddType<Field>("field");
        AddType<Function>("function");

        // Meta data
        AddType<MetaData>("meta data");
      }
    }

    /// <summary>
    /// Called only while AddDefaultTypes holds _lock; neither overload takes a lock of its own.
    /// </summary>
    private static void AddType<T>(string singular)
    {
      AddType<T>(singular, null, null);
    }

    private static void AddType<T>(string singular, string plural, string article)
    {
      // Both singular and plural names get checked by the inner
      // constructor, so we don't need to worry about these here.
      _table.Add(typeof(T), new Name(typeof(T), singular, plural, article));
    }

    /// <summary>
    /// Produces a two-column listing, one line per registered type: the singular with an indefinite
    /// article, padded, then the plural, both capitalised. The column width is at least 10, widened
    /// to the longest singular entry, plus 5; a longest entry of 19 characters gives width 24, so a
    /// 9-character entry is followed by 15 spaces.
    /// </summary>
    internal static string WriteCompleteNameTable()
    {
      int indent = 10;
      var singles = new List<string>(_table.Count);
      var plurals = new List<string>(_table.Count);

      // First gather all names, and determine the indent space required.
      foreach (var val in _table.Values)
      {
        var s = Format(val.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.Indefinite, Prose.GrammarCasing.Upper);
        var p = Format(val.Type, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper);

        singles.Add(s);
        plurals.Add(p);

        indent = Math.Max(indent, s.Length);
      }
      indent += 5;

      // Then write text lines:
      var text = new StringBuilder();
      for (int i = 0; i < singles.Count; i++)
      {
        int space = indent - singles[i].Length;
        string line = singles[i] + new string(' ', space) + plurals[i];
        text.AppendLine(line);
      }

      return text.ToString();
    }

    /// <summary>
    /// Uses the lower-cased CLR type name as the singular, so a type named PolyMesh becomes
    /// "polymesh", with plural and article derived.
    /// </summary>
    public static void AddName(Type type)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      // All this allocation work seems rather unnecessary, but it's just so 
      // difficult to avoid it when it comes to specifying "optional" string arguments.
      AddName(type, type.Name.ToLowerInvariant(), null, null);
    }

    /// <summary>
    /// Replaces any existing entry for the type. The Name is built before the removal, so a blank
    /// singular throws ArgumentNullException and leaves the table unchanged.
    /// </summary>
    public static void AddName(Type type, string singular, string plural, string indefiniteArticle)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      lock (_lock)
      {
        var n = new Name(type, singular, plural, indefiniteArticle);
        _table.Remove(type);
        _table.Add(type, n);
      }
    }

    public static string Format<T>(Prose.GrammarNumber number = Prose.GrammarNumber.Singular, Prose.GrammarArticle article = Prose.GrammarArticle.None, Prose.GrammarCasing casing = Prose.GrammarCasing.Lower)
    {
      return Format(typeof(T), number, article, casing);
    }

    /// <summary>
    /// Looks up the type's Name, generating one when absent, then composes the article, grammatical
    /// number and casing into one string.
    /// </summary>
    public static string Format(Type type, Prose.GrammarNumber number = Prose.GrammarNumber.Singular, Prose.GrammarArticle article = Prose.GrammarArticle.None, Prose.GrammarCasing casing = Prose.GrammarCasing.Lower)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      // A missing type is added to the table under the lock, like AddName.
      Name name;
      bool found;
      lock (_lock)
        found = _table.TryGetValue(type, out name);
      // Pear types are named after their first generic argument, formatted recursively in lower
      // case, so a pear of int becomes "pear of integer" and "pears of integer"; these generated
      // names are not stored in the table.
      if (!found)
      {
        // Try pears first.
        if (typeof(IPear).IsAssignableFrom(type))
        {
          var items = type.GenericTypeArguments;
          if (items.IsNullOrEmpty())
            name = new Name(type, "pear", "pears", "a");
          else
            name = new Name(type, "pear of " + Format(items[0], casing: Prose.GrammarCasing.Lower), "pears of " + Format(items[0], casing: Prose.GrammarCasing.Lower), "a");
        }

        // If I get stuck, try the assistants.
        else
        {
          // Other types use the type assistant's name or else the CLR type name, and are cached;
          // the ContainsKey check keeps an entry added by another thread between the two lock
          // sections instead of throwing on Add.
          var assistant = TypeAssistantServer.FindByType(type);
          if (assistant != null)
            name = new Name(type, assistant.Name, null, null);
          else
            name = new Name(type, type.Name, null, null);

          lock (_lock)
            if (!_table.ContainsKey(type))
              _table.Add(type, name);
        }
      }

      string article4real = string.Empty;

      // Definite and Indefinite set a prefix and jump via goto to None, which appends the singular
      // or plural noun; Definite, Singular and Upper for Curve give "The curve", and AllUpper
      // gives "THE CURVE".
      switch (article)
      {
        case Prose.GrammarArticle.Definite:
          article4real = "the ";
          goto case Prose.GrammarArticle.None;

        case Prose.GrammarArticle.Indefinite:
          article4real = name.Article + " ";
          goto case Prose.GrammarArticle.None;

        case Prose.GrammarArticle.None:

          switch (number)
          {
            case Prose.GrammarNumber.Singular:
              article4real += name.Singular;
              break;
            case Prose.GrammarNumber.Plural:
              article4real += name.Plural;
              break;
            default:
              throw new ArgumentOutOfRangeException(nameof(number), number, null);
          }

          // Guards the Upper branch, which reads the first character.
          if (article4real.Length == 0)
            return article4real;

          // Casing values other than Upper and AllUpper leave the text as composed.
          switch (casing)
          {
            case Prose.GrammarCasing.Upper:

              string grrrr1 = article4real[0].ToString();
              string grrrr2 = article4real.Substring(1);
              article4real = grrrr1.ToUpperInvariant() + grrrr2;

              break;
            case Prose.GrammarCasing.AllUpper:

              article4real = article4real.ToUpperInvariant();
              break;
            case Prose.GrammarCasing.Lower:
              break;
          }
          return article4real;

        default:
          throw new ArgumentOutOfRangeException(nameof(article), article, null);
      }
    }
  }
}
