/*
 * Answers symbol searches and example requests for the Grasshopper2 component SDK from a fixed
 * catalogue held in memory. The constructor builds two read-only stores once: an array of
 * reference entries and a case-insensitive dictionary of sample component code. LookupSymbol trims
 * the query and rewrites American spellings into British through NormaliseSpelling. It then scores
 * every entry with Score, keeps only positive scores, sorts them highest first and returns the top
 * results as AiDocHit values. GetExample is a plain key lookup into the sample dictionary. Nothing
 * is mutated after construction; every query reads the same two stores.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Grasshopper2.Components.Descriptive
{
  /// <summary>
  /// Curated, hand-maintained reference for the Grasshopper2 component SDK.
  /// No reflection: this is a small set of high-value entries that actually
  /// tell the LLM how to write a working component.
  /// </summary>
  public sealed class InMemoryAiSdkDocs : IAiSdkDocs
  {
    /// <summary>
    /// Every entry that LookupSymbol can return. Each query scans the whole array, so array order
    /// has no effect on the ranking, only on which order equal-scored entries start in before
    /// sorting.
    /// </summary>
    private readonly Entry[] _entries;
    /// <summary>
    /// Sample component source text keyed by topic name, such as "curve-input". Entry summaries
    /// refer to these keys by name, so renaming a key here also means updating those summaries.
    /// </summary>
    private readonly Dictionary<string, string> _examples;

    /// <summary>
    /// Builds both stores eagerly, so the first LookupSymbol or GetExample call does no setup. Each
    /// instance gets its own arrays and dictionary, because both builder methods create new objects
    /// on every call.
    /// </summary>
    public InMemoryAiSdkDocs()
    {
      // BuildEntries is expression-bodied and returns a freshly allocated array each time. The
      // field is readonly, so the catalogue cannot be swapped after construction.
      _entries  = BuildEntries();
      // The dictionary comes back already configured with StringComparer.OrdinalIgnoreCase, and
      // GetExample relies on that comparer.
      _examples = BuildExamples();
    }

    /// <summary>
    /// Returns at most max hits, best first, and never null. Worked example for "GetItem": the
    /// GetItem entry scores 40 for the name substring plus 10 because its summary mentions GetItem,
    /// giving 50. GetItemArray scores 40 for the name only. Several parameter and broker entries
    /// score 10 because their summaries quote access.GetItem. With max = 2 the result is GetItem
    /// followed by GetItemArray.
    /// </summary>
    public AiDocHit[] LookupSymbol(string query, int max)
    {
      // A blank query or a non-positive max returns an empty array before any scoring runs.
      // Because of this guard, NormaliseSpelling and Score never receive a null or whitespace-only
      // needle from this path.
      if (string.IsNullOrWhiteSpace(query) || max <= 0)
        return Array.Empty<AiDocHit>();

      // UK <-> US English. Let a query spelled with American spelling still
      // hit the British-named GH2 entries (colour, neighbour, etc.) and
      // vice versa, by rewriting it into the GH2 house style first.
      var needle = NormaliseSpelling(query.Trim());

      // Pairs each surviving entry with its score so the sort below can order by score without
      // rescoring.
      var scored = new List<(int score, Entry entry)>();
      // Linear scan over every entry. The cost grows with the catalogue size times the length of
      // the summaries being searched.
      foreach (var entry in _entries)
      {
        // A score of zero means no name, summary or topic matched, and that entry is left out of
        // the results entirely.
        int score = Score(entry, needle);
        if (score > 0)
          scored.Add((score, entry));
      }

      // The comparison is written b-against-a, so higher scores come first. List.Sort is not a
      // stable sort, so entries with equal scores can come out in any order. For example, a query
      // of "random" gives both RandomParameter and RandomEngine a score of 70.
      scored.Sort((a, b) => b.score.CompareTo(a.score));

      // Clamps the result size. For instance, max = 10 with only 3 matches yields 3 hits, and no
      // matches yields a zero-length array rather than null.
      int take = Math.Min(max, scored.Count);
      // Sized exactly to the number of hits returned, so callers never see trailing null slots.
      var hits = new AiDocHit[take];
      // Copies only the top take entries in sorted order. Everything ranked below max is dropped.
      for (int i = 0; i < take; i++)
      {
        // The score is discarded at this point. Callers receive the ordering only, not the
        // numbers.
        var entry = scored[i].entry;
        // Signature is returned but never searched by Score, so text that appears only in a
        // signature cannot make an entry match.
        hits[i] = new AiDocHit(entry.FullName, entry.Signature, entry.Summary, entry.Topics);
      }
      return hits;
    }

    /// <summary>
    /// Returns the sample source text for a topic key, or null when the key is unknown. The
    /// spelling rewrite is not applied here, so "color-input" misses while "colour-input" and
    /// "Colour-Input " both hit.
    /// </summary>
    public string GetExample(string topic)
    {
      // Guards the Trim call below. A null topic returns null, the same result as an unknown key.
      if (topic is null) return null;
      // Trimming lets keys padded with spaces still match. Lowercasing is redundant with the
      // dictionary's case-insensitive comparer but does not change the result. On a miss,
      // TryGetValue leaves code as null, and that null is returned.
      _examples.TryGetValue(topic.Trim().ToLowerInvariant(), out var code);
      return code;
    }

    // -- Scoring ---------------------------------------------------------

    // Matches 'ize' only when at least three word characters precede it, so
    // suffixes such as initialize or normalize are caught while a bare 'ize'
    // token is left alone.
    private static readonly Regex IzeEnding =
      new Regex(@"(?<=\w{3,})ize", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Rewrites the query into the British spellings used by the entries. The replacements are
    /// ordinal and case-sensitive, so only all-lowercase and leading-capital forms are covered. For
    /// example, "Color" becomes "Colour" and "gray" becomes "grey", but "COLOR" passes through
    /// unchanged. Because of that, an all-caps American query still misses British-spelled entries
    /// even though Score compares case-insensitively. Null or empty input is returned unchanged.
    /// </summary>
    private static string NormaliseSpelling(string query)
    {
      // The GH2 SDK reads predominantly in British: colour, neighbour,
      // initialise. Users routinely write American spellings - Color,
      // neighbor, Initialize - which then miss every entry phrased in
      // British. Rewrite the query into the SDK's own spelling.
      if (string.IsNullOrEmpty(query)) return query;

      // Each Replace returns a new string, so the result is reassigned step by step.
      var normalised = query;
      // Also rewrites the spelling inside longer words. For example, "colors" becomes "colours"
      // and "colorize" becomes "colourize" before the ize step runs. An input already spelled
      // "colour" contains no "color" substring, so it is never doubled.
      normalised = normalised.Replace("color", "colour");
      // Handles the leading-capital form found in type names. For example, "ColorParameter"
      // becomes "ColourParameter", which then equals that entry's name suffix and earns the
      // 40-point substring score.
      normalised = normalised.Replace("Color", "Colour");
      // Rewrites "gray" to "grey", matching the British spelling used in entry text such as the
      // "Grey" ramp listed in the StandardGradients summary.
      normalised = normalised.Replace("gray", "grey");
      // Leading-capital counterpart of the previous line. "Gray" becomes "Grey", so a query
      // written in type-name style such as "GrayRamp" becomes "GreyRamp".
      normalised = normalised.Replace("Gray", "Grey");
      // "neighbor" does not occur inside "neighbour", so applying this rewrite to an already
      // British query leaves it untouched.
      normalised = normalised.Replace("neighbor", "neighbour");
      // Leading-capital form. For example, "NeighborCount" becomes "NeighbourCount".
      normalised = normalised.Replace("Neighbor", "Neighbour");
      // '-ize' -> '-ise', keeping the case of each letter. SDK symbol and
      // topic names use British spelling (initialise, initialised,
      // initialising), so a query phrased 'Initialize' would otherwise miss
      // those entries. IzeEnding only rewrites the suffix after three or
      // more word characters, unlike a plain String.Replace.
      normalised = IzeEnding.Replace(normalised, m =>
        new string(new[] {
          char.IsUpper(m.Value[0]) ? 'I' : 'i',
          char.IsUpper(m.Value[1]) ? 'S' : 's',
          char.IsUpper(m.Value[2]) ? 'E' : 'e' }));

      // Runs after the word replacements, so a chain such as "Colorize" ends as "Colourise": the
      // colour rewrite happens first, then the ize suffix is rewritten.
      return normalised;
    }

    /// <summary>
    /// Sums fixed weights: 100 for an exact full-name match, 40 for a full-name substring, 10 for a
    /// summary substring, and 20 for each topic equal to the needle. All comparisons ignore case.
    /// Example for "random": RandomEngine's name contains it (40), its summary mentions it (10),
    /// and it has a "random" topic (20), for a total of 70. ContinuousDistributionParameter gets
    /// only the summary and topic points, for 30.
    /// </summary>
    private static int Score(Entry entry, string needle)
    {
      // Lowercased once per entry for the two substring checks. The equality checks compare the
      // original needle with OrdinalIgnoreCase instead.
      var loweredNeedle = needle.ToLowerInvariant();
      // Stays 0 when nothing matches, which tells LookupSymbol to drop the entry.
      int score = 0;

      // Needs the complete namespaced name, for example "Grasshopper2.Parameters.Access". A bare
      // "Access" does not get this bonus.
      if (string.Equals(entry.FullName, needle, StringComparison.OrdinalIgnoreCase))
        score += 100;

      // An exact match also satisfies this substring test, so an exact full-name query scores at
      // least 140. A short needle like "tube" earns 40 from both TubeParameter and
      // Types.Shapes.Tube.
      if (entry.FullName.ToLowerInvariant().Contains(loweredNeedle))
        score += 40;

      // Summary matches are plain substrings, so very short needles hit many entries at 10 points
      // each. This is also how entries that only mention a symbol in their prose, such as those
      // quoting access.GetItem, rank below the symbol's own entry.
      if (entry.Summary.ToLowerInvariant().Contains(loweredNeedle))
        score += 10;

      // Every topic is checked, so one entry can collect 20 points more than once if the same
      // topic is listed twice in its array.
      foreach (var topic in entry.Topics)
      {
        // Requires a whole-topic match. For example, "twig" earns the GetItemArray topic bonus,
        // but "twigs" does not, although it may still match summaries as a substring.
        if (string.Equals(topic, needle, StringComparison.OrdinalIgnoreCase))
          score += 20;
      }

      // The total is unbounded above, but in practice it is a few hundred at most, well within int
      // range.
      return score;
    }

    /// <summary>
    /// Immutable record of one catalogue item: a name, a signature, a description and search
    /// keywords. Score and LookupSymbol read all four fields but only FullName, Summary and Topics
    /// affect ranking.
    /// </summary>
    private sealed class Entry
    {
      /// <summary>
      /// Performs no validation. Score dereferences FullName, Summary and Topics for every entry,
      /// so each of them must be non-null or every LookupSymbol call would throw.
      /// </summary>
      public Entry(string fullName, string signature, string summary, string[] topics)
      {
        FullName = fullName;
        Signature = signature;
        Summary = summary;
        Topics = topics;
      }

      /// <summary>
      /// Used both as the search target for exact and substring matches and as the identifier
      /// returned in each hit.
      /// </summary>
      public string FullName { get; }
      /// <summary>
      /// Passed through to AiDocHit for display only. Score never looks at it.
      /// </summary>
      public string Signature { get; }
      /// <summary>
      /// Searched as a lowercased substring worth 10 points, and returned verbatim in each hit.
      /// </summary>
      public string Summary { get; }
      /// <summary>
      /// The stored array itself is exposed and handed to AiDocHit. Topics score only on exact,
      /// case-insensitive equality with the whole needle, so they should be short single tokens
      /// such as "twig" or "colour".
      /// </summary>
      public string[] Topics { get; }
    }

    /// <summary>
    /// The catalogue is grouped as follows: the base class, data-access methods, the Access enum,
    /// standard parameter classes, curve and surface converters, and Grasshopper2-native value
    /// types. New entries should carry lowercase topic keywords that users are likely to type as
    /// the whole query. Keep British spellings in the text and topics, since NormaliseSpelling
    /// rewrites queries toward them. Any example key mentioned in a summary must exist in
    /// BuildExamples.
    /// </summary>
    private static Entry[] BuildEntries() => new[]
    {
      new Entry(
        fullName: "Grasshopper2.Components.Descriptive.AiComponentLogic",
        signature: "public abstract class AiComponentLogic { IParameter[] CreateInputParameters(); IParameter[] CreateOutputParameters(); void Execute(IDataAccess access); }",
        summary: "Base class the generated component logic must subclass. Implement the three abstract methods and provide a public parameterless constructor.",
        topics: new[] { "framework", "contract", "logic" }),

      new Entry(
        fullName: "Grasshopper2.Components.IDataAccess.GetItem",
        signature: "bool GetItem<T>(int index, out T value)",
        summary: "Reads a single value from the input at the given index. Returns false if no value is available (in which case the out value is default). NOTE: out-parameter style; do NOT write `var x = access.GetItem<T>(0)`.",
        topics: new[] { "data-access", "input", "execute" }),

      new Entry(
        fullName: "Grasshopper2.Components.IDataAccess.GetItemArray",
        signature: "bool GetItemArray<T>(int index, out T[] items)",
        summary: "Shorthand for reading an Access.Twig input as a flat T[]. The input parameter MUST be declared Access.Twig -- this method throws AccessException on Access.Item or Access.Tree inputs. Equivalent to GetTwig<T> followed by extracting twig.Item(i) into an array.",
        topics: new[] { "data-access", "input", "twig", "list", "execute" }),

      new Entry(
        fullName: "Grasshopper2.Components.IDataAccess.GetTree",
        signature: "bool GetTree<T>(int index, out Tree<T> tree)",
        summary: "Reads a data tree from the input at the given index. Use this when the input parameter was declared with Access.Tree.",
        topics: new[] { "data-access", "input", "tree", "execute" }),

      new Entry(
        fullName: "Grasshopper2.Components.IDataAccess.SetItem",
        signature: "void SetItem(int index, object value)",
        summary: "Writes a single value to the output at the given index. Pass the value boxed as object; the framework re-types it for the output parameter.",
        topics: new[] { "data-access", "output", "execute" }),

      new Entry(
        fullName: "Grasshopper2.Components.IDataAccess.SetTree",
        signature: "void SetTree(int index, ITree tree)",
        summary: "Writes a full data tree to the output at the given index.",
        topics: new[] { "data-access", "output", "tree", "execute" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Access",
        signature: "public enum Access { Item, Twig, Tree }",
        summary: "Controls how a parameter receives data. Item = single value per branch, Twig = array per branch, Tree = the whole tree at once. Pick the lowest level that suffices.",
        topics: new[] { "parameters", "access" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.NumberParameter",
        signature: "public NumberParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for double-precision floating-point numbers. Use for any non-integer numeric input/output.",
        topics: new[] { "parameters", "number", "double" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.IntegerParameter",
        signature: "public IntegerParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for 32-bit signed integers.",
        topics: new[] { "parameters", "integer", "int" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.BooleanParameter",
        signature: "public BooleanParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for true/false values.",
        topics: new[] { "parameters", "boolean", "bool" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.Point3Parameter",
        signature: "public Point3Parameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for 3D points (Rhino.Geometry.Point3d).",
        topics: new[] { "parameters", "point" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.VectorParameter",
        signature: "public VectorParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for 3D vectors (Rhino.Geometry.Vector3d).",
        topics: new[] { "parameters", "vector" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.LineParameter",
        signature: "public LineParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for line segments (Rhino.Geometry.Line struct). Pass a Line directly to SetItem -- do not wrap in LineCurve.",
        topics: new[] { "parameters", "line" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.ArcParameter",
        signature: "public ArcParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for circular arcs (Rhino.Geometry.Arc struct). Pass an Arc directly to SetItem -- do not wrap in ArcCurve.",
        topics: new[] { "parameters", "arc" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.CircleParameter",
        signature: "public CircleParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for circles (Rhino.Geometry.Circle struct). Pass a Circle directly to SetItem -- do not convert to a curve.",
        topics: new[] { "parameters", "circle" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.PolylineParameter",
        signature: "public PolylineParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for polylines (Rhino.Geometry.Polyline class). Pass a Polyline directly to SetItem -- do not wrap in PolylineCurve.",
        topics: new[] { "parameters", "polyline" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.RectangleParameter",
        signature: "public RectangleParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for axis-aligned rectangles (Rhino.Geometry.Rectangle3d struct). Pass a Rectangle3d directly to SetItem.",
        topics: new[] { "parameters", "rectangle" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.TriangleParameter",
        signature: "public TriangleParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for triangles -- uses Grasshopper2.Types.Shapes.Triangle (a GH-native struct), NOT Rhino.Geometry.Triangle3d. Common LLM trap. Use `using Grasshopper2.Types.Shapes;` and pass the GH Triangle directly.",
        topics: new[] { "parameters", "triangle" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.TubeParameter",
        signature: "public TubeParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for tube surfaces -- uses Grasshopper2.Types.Shapes.Tube (a GH-native struct), NOT any Rhino.Geometry surface type. Common LLM trap. Use `using Grasshopper2.Types.Shapes;` and pass the GH Tube directly.",
        topics: new[] { "parameters", "tube", "surface" }),

      new Entry(
        fullName: "Grasshopper2.Types.Shapes.Triangle",
        signature: "public readonly struct Triangle",
        summary: "Grasshopper2-native triangle type. Do NOT confuse with Rhino.Geometry.Triangle3d -- they are different types. TriangleParameter expects this GH-native Triangle.",
        topics: new[] { "types", "shapes", "triangle" }),

      new Entry(
        fullName: "Grasshopper2.Types.Shapes.Tube",
        signature: "public readonly struct Tube",
        summary: "Grasshopper2-native tube primitive (struct). Do NOT confuse with any Rhino.Geometry surface type. TubeParameter expects this GH-native Tube.",
        topics: new[] { "types", "shapes", "tube", "surface" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.CurveParameter",
        signature: "public CurveParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Heterogeneous parameter for ANY curve-like value -- Line, Arc, Circle, Polyline, Rectangle3d, Triangle, plus every Rhino.Geometry.Curve subclass (NurbsCurve, PolyCurve, etc.). The underlying value is stored loosely. WRITING: SetItem accepts any of these types directly. READING: do NOT use access.GetItem<Curve> -- it compiles but silently misses Line/Arc/Polyline/etc. Read as object and convert via CurveBroker.ToRhinoCurve. (For inputs you KNOW will be a particular concrete type, use that type's dedicated parameter instead -- LineParameter, ArcParameter, PolylineParameter, etc.)",
        topics: new[] { "parameters", "curve" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.MeshParameter",
        signature: "public MeshParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for Rhino meshes.",
        topics: new[] { "parameters", "mesh" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.TextParameter",
        signature: "public TextParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for strings.",
        topics: new[] { "parameters", "text", "string" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.AngleParameter",
        signature: "public AngleParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for angles -- wraps Grasshopper2.Types.Numeric.Angle (a GH-native struct that carries a value plus its unit), NOT a plain double. Use `using Grasshopper2.Types.Numeric;`.",
        topics: new[] { "parameters", "angle", "numeric" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.ComplexParameter",
        signature: "public ComplexParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for complex numbers -- wraps System.Numerics.Complex. Use `using System.Numerics;`. NOT a GH-native type.",
        topics: new[] { "parameters", "complex", "numeric" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.NumericParameter",
        signature: "public NumericParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Loosely-typed numeric parameter; stores assorted numeric-like values as object. For ordinary doubles prefer NumberParameter and for integers IntegerParameter -- use NumericParameter only when the numeric type is genuinely mixed/unknown.",
        topics: new[] { "parameters", "numeric", "number" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.GenericParameter",
        signature: "public GenericParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Untyped parameter that accepts any data type without prejudice. Use when the input/output is genuinely polymorphic; read values back as object via GetItem<object>.",
        topics: new[] { "parameters", "generic", "object" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.DateTimeParameter",
        signature: "public DateTimeParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for System.DateTime values.",
        topics: new[] { "parameters", "datetime", "date" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.TimeSpanParameter",
        signature: "public TimeSpanParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for System.TimeSpan durations.",
        topics: new[] { "parameters", "timespan", "duration" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.GuidParameter",
        signature: "public GuidParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for System.Guid values.",
        topics: new[] { "parameters", "guid", "id" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.ColourParameter",
        signature: "public ColourParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for colours -- wraps Grasshopper2.Types.Colour.Colour (a GH-native class), NOT System.Drawing.Color. Common LLM trap. Use `using Grasshopper2.Types.Colour;` (note British spelling). Read directly with `access.GetItem<Colour>` -- the wrapped type is concrete, no broker is needed. See the `colour-input` Explanation example for a full read-and-write round-trip.",
        topics: new[] { "parameters", "colour", "color" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.Point2Parameter",
        signature: "public Point2Parameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for 2D points (Rhino.Geometry.Point2d). For 3D points use Point3Parameter; for n-dimensional points use PointNParameter.",
        topics: new[] { "parameters", "point", "point2d" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.PointNParameter",
        signature: "public PointNParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for n-dimensional points -- wraps Grasshopper2.Types.Coordinates.NPoint (a GH-native struct), NOT Rhino.Geometry.Point3d. Use `using Grasshopper2.Types.Coordinates;`.",
        topics: new[] { "parameters", "point", "npoint" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.PlaneParameter",
        signature: "public PlaneParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for planes (Rhino.Geometry.Plane struct).",
        topics: new[] { "parameters", "plane" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.IntervalParameter",
        signature: "public IntervalParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for numeric intervals/domains (Rhino.Geometry.Interval struct).",
        topics: new[] { "parameters", "interval", "domain" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.TransformParameter",
        signature: "public TransformParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for 4x4 transformation matrices (Rhino.Geometry.Transform struct).",
        topics: new[] { "parameters", "transform", "matrix" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.BoxParameter",
        signature: "public BoxParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for oriented boxes (Rhino.Geometry.Box struct).",
        topics: new[] { "parameters", "box" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.SphereParameter",
        signature: "public SphereParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for spheres (Rhino.Geometry.Sphere struct). Pass a Sphere directly to SetItem -- do not convert to a surface.",
        topics: new[] { "parameters", "sphere" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.MeshFacetParameter",
        signature: "public MeshFacetParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for a single mesh face -- wraps Rhino.Geometry.MeshFace (note: the parameter is named 'Facet' but the value type is MeshFace).",
        topics: new[] { "parameters", "mesh", "face" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.TextDotParameter",
        signature: "public TextDotParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for text dots / annotation dots (Rhino.Geometry.TextDot).",
        topics: new[] { "parameters", "textdot", "annotation" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.SurfaceParameter",
        signature: "public SurfaceParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Heterogeneous parameter for ANY surface-like value -- Rhino.Geometry.Surface, Brep, SubD, Box, BoundingBox, Sphere, Cage, Tube (GH-native). Data is stored loosely as object. WRITING: SetItem accepts any of these directly. READING: do NOT use access.GetItem<Surface> or access.GetItem<Brep> -- they compile but silently miss the other supported subtypes. Read as object and convert via SurfaceBroker.ToBrep / ToSurface / ToNurbsSurface / ToSubD depending on the shape you need. (For analytic primitives the caller can guarantee, use the dedicated parameter -- SphereParameter, BoxParameter -- instead.)",
        topics: new[] { "parameters", "surface", "brep" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.CurveBroker",
        signature: "public static class CurveBroker { public static Curve ToRhinoCurve(object datum); public static IEnumerable<Curve> ToRhinoCurves(IEnumerable<object> data); }",
        summary: "Converter for the heterogeneous CurveParameter. Use after `access.GetItem<object>(idx, out var datum)` to coerce the boxed value into a Rhino.Geometry.Curve regardless of whether the upstream value was a Line, Arc, Circle, Polyline, Rectangle3d, Triangle, or an actual Curve subclass. Returns null if the value isn't curve-like. Pair the lookup `LookupSymbol(\"CurveParameter\")` with this one. See the `curve-input` Explanation example for working code.",
        topics: new[] { "broker", "curve", "convert", "torhinocurve", "curveparameter" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.CurveBroker.ToRhinoCurve",
        signature: "public static Curve ToRhinoCurve(object datum)",
        summary: "Coerce any curve-like object pulled from a CurveParameter (Line, Arc, Circle, Polyline, Rectangle3d, Triangle, or any Rhino Curve subclass) into a Rhino.Geometry.Curve. Returns null for null or non-curve input. Standard primitives get a fresh wrapper (LineCurve, ArcCurve, PolylineCurve, ...); Curve inputs are returned as-is.",
        topics: new[] { "broker", "curve", "convert", "torhinocurve" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.SurfaceBroker",
        signature: "public static class SurfaceBroker { ToBrep(object); ToBreps(IEnumerable<object>); ToSurface(object, out string failure); ToNurbsSurface(object, out string warning, out string error); ToSubD(object, out string failure); }",
        summary: "Converter for the heterogeneous SurfaceParameter. Use after `access.GetItem<object>(idx, out var datum)` to coerce the boxed value into the shape your component needs. ToBrep handles every supported subtype (Surface, Brep, SubD, Box, BoundingBox, Sphere, Cage, Tube) -- pick this unless you specifically need Surface, NurbsSurface, or SubD. The single-surface and single-subd converters report a reason string when conversion isn't possible (e.g. multi-face brep). See the `surface-input` Explanation example.",
        topics: new[] { "broker", "surface", "brep", "subd", "convert", "tobrep", "tosurface", "tosubd", "tonurbssurface", "surfaceparameter" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.SurfaceBroker.ToBrep",
        signature: "public static Brep ToBrep(object datum)",
        summary: "Coerce any surface-like object pulled from a SurfaceParameter (Surface, Brep, SubD, Box, BoundingBox, Sphere, Cage, GH Tube) into a Rhino.Geometry.Brep. Returns null if the value isn't surface-like. This is the safe default conversion -- pick ToSurface / ToNurbsSurface / ToSubD only when you specifically need that shape.",
        topics: new[] { "broker", "surface", "brep", "convert", "tobrep" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.SurfaceBroker.ToSurface",
        signature: "public static Surface ToSurface(object datum, out string failure)",
        summary: "Coerce any surface-like object into a single Rhino.Geometry.Surface. Multi-face Breps and SubDs cannot be reduced to a single Surface and return null with a populated failure string. Use AddError(\"...\", failure) to surface the reason to the user when the conversion fails.",
        topics: new[] { "broker", "surface", "convert", "tosurface" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.SurfaceBroker.ToSubD",
        signature: "public static SubD ToSubD(object datum, out string failure)",
        summary: "Coerce any surface-like object into a Rhino.Geometry.SubD. Multi-face Breps and arbitrary Surfaces may fail; the failure string reports why.",
        topics: new[] { "broker", "surface", "subd", "convert", "tosubd" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.ViewParameter",
        signature: "public ViewParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for viewport definitions -- wraps Rhino.DocObjects.ViewportInfo, NOT a Rhino.Display view. Use `using Rhino.DocObjects;`.",
        topics: new[] { "parameters", "view", "viewport" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.TextPatternParameter",
        signature: "public TextPatternParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for text patterns; the backing value type is a plain System.String holding the pattern text.",
        topics: new[] { "parameters", "text", "pattern" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.RegionParameter",
        signature: "public RegionParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for two-dimensional regions -- wraps Grasshopper2.Types.Shapes.Region (a GH-native class), NOT a Rhino curve or hatch. Use `using Grasshopper2.Types.Shapes;`.",
        topics: new[] { "parameters", "region", "shapes" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.CageParameter",
        signature: "public CageParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for deformation cages -- wraps Grasshopper2.Types.Shapes.Cage (a GH-native class), NOT a Rhino morph control. Use `using Grasshopper2.Types.Shapes;`.",
        topics: new[] { "parameters", "cage", "shapes" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.DeformParameter",
        signature: "public DeformParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for spatial deformations -- wraps Grasshopper2.Types.Shapes.Deform (a GH-native abstract class modelling a space morph), NOT Rhino.Geometry.SpaceMorph. Use `using Grasshopper2.Types.Shapes;`.",
        topics: new[] { "parameters", "deform", "morph", "shapes" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.CurveLocusParameter",
        signature: "public CurveLocusParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for a point sampled along a curve -- wraps Grasshopper2.Types.Shapes.CurveLocus (a GH-native struct), NOT a Rhino curve or point. Use `using Grasshopper2.Types.Shapes;`.",
        topics: new[] { "parameters", "curvelocus", "shapes" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.SurfaceLocusParameter",
        signature: "public SurfaceLocusParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for a point sampled on a surface -- wraps Grasshopper2.Types.Shapes.SurfaceLocus (a GH-native class), NOT a Rhino surface or point. Use `using Grasshopper2.Types.Shapes;`.",
        topics: new[] { "parameters", "surfacelocus", "shapes" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.FieldParameter",
        signature: "public FieldParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for spatial fields -- wraps Grasshopper2.Types.Fields.Field (a GH-native abstract class). Use `using Grasshopper2.Types.Fields;`.",
        topics: new[] { "parameters", "field", "fields" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.FunctionParameter",
        signature: "public FunctionParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for callable functions -- wraps Grasshopper2.Types.Functions.Function (a GH-native abstract class), NOT a System.Delegate or Func<>. Use `using Grasshopper2.Types.Functions;`.",
        topics: new[] { "parameters", "function", "functions" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.GraphParameter",
        signature: "public GraphParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for function graphs / remapping curves -- wraps Grasshopper2.Types.Graphs.Graph (a GH-native class), NOT a Rhino curve. Use `using Grasshopper2.Types.Graphs;`.",
        topics: new[] { "parameters", "graph", "graphs" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.GradientParameter",
        signature: "public GradientParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for colour gradients -- wraps Grasshopper2.Types.Colour.Gradient (a GH-native abstract class). Use `using Grasshopper2.Types.Colour;`.",
        topics: new[] { "parameters", "gradient", "colour" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.LanguageParameter",
        signature: "public LanguageParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for a natural-language selector -- wraps the Grasshopper2.Types.Linguistic.Language enum. Use `using Grasshopper2.Types.Linguistic;`.",
        topics: new[] { "parameters", "language", "linguistic" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.RandomParameter",
        signature: "public RandomParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for random-number engines -- wraps Grasshopper2.Types.Random.RandomEngine (a GH-native struct), NOT System.Random. Use `using Grasshopper2.Types.Random;`. IMPORTANT: when your component needs randomness, accept a single RandomParameter input INSTEAD of an int seed parameter. The wrapped RandomEngine bundles both the algorithm choice and the seed, and the canvas ships a 'Random Engine' source component the user already knows how to wire in. Read with `access.GetItem<RandomEngine>(idx, out var r)` and call `r.CreateInstance()` to obtain a configured System.Random for use in Execute. Naming convention: 'Random' / 'R'. See the `random-input` Explanation example for the full pattern.",
        topics: new[] { "parameters", "random", "engine", "seed" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.ContinuousDistributionParameter",
        signature: "public ContinuousDistributionParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for continuous probability distributions -- wraps Grasshopper2.Types.Random.ContinuousDistribution (a GH-native struct). Use `using Grasshopper2.Types.Random;`. Defined in DistributionParameter.cs.",
        topics: new[] { "parameters", "distribution", "random" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.DiscreteDistributionParameter",
        signature: "public DiscreteDistributionParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for discrete probability distributions -- wraps Grasshopper2.Types.Random.DiscreteDistribution (a GH-native struct). Use `using Grasshopper2.Types.Random;`. Defined in DistributionParameter.cs.",
        topics: new[] { "parameters", "distribution", "random" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.TupleParameter",
        signature: "public TupleParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for n-tuples -- wraps Grasshopper2.Types.NTuple (a GH-native class). Note the name mismatch: parameter is 'Tuple' but the value type is NTuple, NOT System.Tuple/ValueTuple. Use `using Grasshopper2.Types;`.",
        topics: new[] { "parameters", "tuple", "ntuple" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.PathParameter",
        signature: "public PathParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for data-tree paths -- wraps Grasshopper2.Data.Path (a GH-native class), NOT System.IO.Path or a file path string. Common LLM trap. Use `using Grasshopper2.Data;`.",
        topics: new[] { "parameters", "path", "data" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.SiteParameter",
        signature: "public SiteParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for tree-location sites -- wraps Grasshopper2.Data.Site (a GH-native class describing a path plus index), NOT a geographic location. Use `using Grasshopper2.Data;`.",
        topics: new[] { "parameters", "site", "data" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.MetaDataParameter",
        signature: "public MetaDataParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for metadata records -- wraps Grasshopper2.Data.Meta.MetaData (a GH-native class). Use `using Grasshopper2.Data.Meta;`.",
        topics: new[] { "parameters", "metadata", "meta" }),

      new Entry(
        fullName: "Grasshopper2.Parameters.Standard.MetaNameParameter",
        signature: "public MetaNameParameter(string name, string userName, string info, Access access = Access.Tree)",
        summary: "Parameter for metadata names/keys -- wraps Grasshopper2.Data.Meta.MetaName (a GH-native class), NOT a plain string. Use `using Grasshopper2.Data.Meta;`.",
        topics: new[] { "parameters", "metaname", "meta" }),

      new Entry(
        fullName: "Grasshopper2.Types.Numeric.Angle",
        signature: "public struct Angle",
        summary: "Grasshopper2-native angle struct (value plus unit). AngleParameter expects this type; do NOT substitute a plain double. Namespace Grasshopper2.Types.Numeric.",
        topics: new[] { "types", "numeric", "angle" }),

      new Entry(
        fullName: "Grasshopper2.Types.Coordinates.NPoint",
        signature: "public readonly struct NPoint",
        summary: "Grasshopper2-native n-dimensional point struct. PointNParameter expects this type. Do NOT confuse with Rhino.Geometry.Point3d. Namespace Grasshopper2.Types.Coordinates.",
        topics: new[] { "types", "coordinates", "npoint" }),

      new Entry(
        fullName: "Grasshopper2.Types.Colour.Colour",
        signature: "public class Colour { Space Space; double this[int channel]; int ChannelCount; float Alpha; Colour WithAlpha(float); Colour WithSpace(Space); Eto.Drawing.Color ToEto(); static FromRgb/FromRgbLinear/FromHsl/FromHsv/FromHsp/FromCmy/FromCmyk/FromXyz/FromYxy/FromLab/FromEto/FromGdi; implicit operator Colour(Eto.Drawing.Color); implicit operator Colour(System.Drawing.Color) }",
        summary: "Grasshopper2-native colour class. ColourParameter expects this type, NOT System.Drawing.Color. Namespace Grasshopper2.Types.Colour (British spelling). WRITING (construct from numbers): use the static factories matching the source colour space -- FromRgb(r,g,b), FromHsv(h,s,v), FromHsl(h,s,l), FromLab(L,a,b) for CIE L*a*b*, FromXyz(x,y,z) for CIE XYZ, FromYxy(Y,x,y), FromCmyk(c,m,y,k). Each takes an optional float alpha (default 1.0). Channel values are double; ranges follow the space convention (RGB/HSV 0..1, Lab L 0..100 a,b -128..127). FromEto/FromGdi wrap an existing Eto.Drawing.Color or System.Drawing.Color -- there is also an implicit conversion from both, so a Color literal can be assigned to a Colour variable directly. READING (extract numbers from a Colour): there is NO .R/.G/.B property. Channels are accessed via the indexer colour[0], colour[1], colour[2] (and colour[3] for CMYK), but only in whatever Space the colour currently happens to be in -- call colour.WithSpace(Space.Rgb) first if you specifically need RGB channels (WithSpace is a no-op when the colour is already in that space). The Space property reports the current space, and ChannelCount is 3 for everything except CMYK and Icon. Alpha is exposed as a separate float property. For a System.Drawing.Color or Eto.Drawing.Color round-trip, call ToEto() to get an Eto.Drawing.Color (which has .R/.G/.B/.A as floats in 0..1 and .Rb/.Gb/.Bb/.Ab as bytes). See the `colour-input` Explanation example for a full round-trip.",
        topics: new[] { "types", "colour", "color", "lab", "cielab", "hsv", "hsl", "rgb", "xyz", "cmyk", "fromlab", "fromrgb", "fromhsv", "fromhsl", "withspace", "toeto", "indexer", "channel", "alpha", "space", "read" }),

      new Entry(
        fullName: "Grasshopper2.Types.Colour.Gradient",
        signature: "public abstract class Gradient { public bool ColourAt(double t, out Colour colour); public Color ColourAt(double t); }",
        summary: "Grasshopper2-native colour-gradient abstract class. GradientParameter expects this type. Namespace Grasshopper2.Types.Colour. Sample with `ColourAt(t, out Colour c)` to get a GH Colour, or `ColourAt(t)` to get an Eto Color. Parameter t is mapped through the gradient's Mapping (which defaults to 0..1). Standard built-in gradients (Spectrum, Heat, Fire, Turbo, etc.) live on the static class StandardGradients.",
        topics: new[] { "types", "colour", "gradient", "colourat", "sample" }),

      new Entry(
        fullName: "Grasshopper2.Types.Colour.StandardGradients",
        signature: "public static class StandardGradients { public static Gradient GetStandardGradient(string name); plus ~90 named static properties }",
        summary: "Catalogue of built-in gradients. Look one up by name with `StandardGradients.GetStandardGradient(\"Spectrum\")` (case-insensitive, spaces optional). Single-hue ramps: Grey, Red, Green, Blue, Purple, Pink, Orange, Gold, YellowGreen, Teal, RoyalBlue. Spectral / heat: Spectrum, Hue, Heat, Fire, Blackbody, Turbo, Traffic, Divergent, Garish, BlueSienna. Cartographic / scientific: Bathymetry, GlobalRelief, Earth, Soil, Thermal, Haline, Speed, Phase, Curl, Delta, Balance, Dense, Deep, Ice, Matter, Oxy, Solar, Tempo, Logarithmic. Discontinuous bands: Zebra, Spectral 6, Paired 10, Mixed 12, Rainbow 18. Themed: HappyHappy, Candy, SousVideSteak, HortusBotanicus, GaneshasBlessing, ChocolateMoose, IcecreamFromItaly, NerdFlirt, GoodNewsBadNews. Seasonal: Spring, Summer, Autumn, Winter, Sunrise, Forest. Colour-blindness simulations: Protanopia, Deuteranomialia, Tritanopia. Returns null for unknown names.",
        topics: new[] { "types", "colour", "gradient", "standard", "preset", "spectrum", "heat", "fire", "turbo", "rainbow" }),

      new Entry(
        fullName: "Grasshopper2.Types.Colour.NamedPalette",
        signature: "public sealed class NamedPalette { public static NamedPalette StandardFullPalette; public static NamedPalette StandardCorePalette; public NamedColour Find(string name); public NamedColour FindFuzzy(string text, out int distance); }",
        summary: "The Grasshopper named-colour catalogue. Use `NamedPalette.StandardFullPalette.Find(\"Magenta\")` to look up a colour by name; returns a NamedColour with a `.Colour` of type Eto.Drawing.Color (wrap with `Colour.FromEto(...)` for a GH Colour). StandardFullPalette includes 1300+ entries from sources like Ridgway, X11, Pantone, and named CSS colours; StandardCorePalette is the principal-importance subset. Find returns null on miss; FindFuzzy returns the nearest match with Damerau-Levenshtein distance. IMPORTANT: when a user mentions a colour by name (e.g. 'Magenta', 'Cerulean'), prefer this catalogue over System.Drawing.KnownColor -- the Grasshopper palette is curated and the official one for the host.",
        topics: new[] { "types", "colour", "palette", "named", "namedcolour", "magenta", "standardpalette" }),

      new Entry(
        fullName: "Grasshopper2.Types.Shapes.Region",
        signature: "public sealed partial class Region",
        summary: "Grasshopper2-native 2D region class. RegionParameter expects this type, NOT a Rhino curve or hatch. Namespace Grasshopper2.Types.Shapes.",
        topics: new[] { "types", "shapes", "region" }),

      new Entry(
        fullName: "Grasshopper2.Types.Shapes.Cage",
        signature: "public sealed class Cage",
        summary: "Grasshopper2-native deformation-cage class. CageParameter expects this type. Namespace Grasshopper2.Types.Shapes.",
        topics: new[] { "types", "shapes", "cage" }),

      new Entry(
        fullName: "Grasshopper2.Types.Shapes.Deform",
        signature: "public abstract class Deform",
        summary: "Grasshopper2-native spatial-deformation abstract class (space morph). DeformParameter expects this type, NOT Rhino.Geometry.SpaceMorph. Namespace Grasshopper2.Types.Shapes.",
        topics: new[] { "types", "shapes", "deform" }),

      new Entry(
        fullName: "Grasshopper2.Types.Shapes.CurveLocus",
        signature: "public readonly struct CurveLocus",
        summary: "Grasshopper2-native struct: a parameter location on a curve. CurveLocusParameter expects this type. Namespace Grasshopper2.Types.Shapes.",
        topics: new[] { "types", "shapes", "curvelocus" }),

      new Entry(
        fullName: "Grasshopper2.Types.Shapes.SurfaceLocus",
        signature: "public sealed class SurfaceLocus",
        summary: "Grasshopper2-native class: a parameter location on a surface. SurfaceLocusParameter expects this type. Namespace Grasshopper2.Types.Shapes.",
        topics: new[] { "types", "shapes", "surfacelocus" }),

      new Entry(
        fullName: "Grasshopper2.Types.Fields.Field",
        signature: "public abstract class Field",
        summary: "Grasshopper2-native spatial-field abstract class. FieldParameter expects this type. Namespace Grasshopper2.Types.Fields.",
        topics: new[] { "types", "fields", "field" }),

      new Entry(
        fullName: "Grasshopper2.Types.Functions.Function",
        signature: "public abstract class Function",
        summary: "Grasshopper2-native callable-function abstract class. FunctionParameter expects this type, NOT System.Delegate/Func<>. Namespace Grasshopper2.Types.Functions.",
        topics: new[] { "types", "functions", "function" }),

      new Entry(
        fullName: "Grasshopper2.Types.Graphs.Graph",
        signature: "public sealed class Graph",
        summary: "Grasshopper2-native function-graph class (remapping curve). GraphParameter expects this type, NOT a Rhino curve. Namespace Grasshopper2.Types.Graphs.",
        topics: new[] { "types", "graphs", "graph" }),

      new Entry(
        fullName: "Grasshopper2.Types.Linguistic.Language",
        signature: "public enum Language",
        summary: "Grasshopper2-native natural-language enum. LanguageParameter expects this type. Namespace Grasshopper2.Types.Linguistic.",
        topics: new[] { "types", "linguistic", "language" }),

      new Entry(
        fullName: "Grasshopper2.Types.Random.RandomEngine",
        signature: "public readonly struct RandomEngine { Engine Algorithm; int Seed; System.Random CreateInstance(); static RandomEngine Default; }",
        summary: "Grasshopper2-native random-number engine struct. RandomParameter expects this type, NOT System.Random. Namespace Grasshopper2.Types.Random. Bundles a generator algorithm (Maths.Engine) with an integer seed. Call CreateInstance() to materialise a configured System.Random for use inside Execute -- do this once per solve and reuse the returned instance for every NextDouble/NextInt call you need. RandomEngine.Default returns a sensible fallback (Xoshiro256, seed 0). When a component needs randomness, declare a single RandomParameter input rather than asking the user for an int seed -- the canvas ships a 'Random Engine' source component that emits this type, which lets users swap algorithms without recompiling the consumer.",
        topics: new[] { "types", "random", "engine", "seed", "createinstance" }),

      new Entry(
        fullName: "Grasshopper2.Types.Random.ContinuousDistribution",
        signature: "public struct ContinuousDistribution",
        summary: "Grasshopper2-native continuous probability distribution struct. ContinuousDistributionParameter expects this type. Namespace Grasshopper2.Types.Random.",
        topics: new[] { "types", "random", "distribution" }),

      new Entry(
        fullName: "Grasshopper2.Types.Random.DiscreteDistribution",
        signature: "public struct DiscreteDistribution",
        summary: "Grasshopper2-native discrete probability distribution struct. DiscreteDistributionParameter expects this type. Namespace Grasshopper2.Types.Random.",
        topics: new[] { "types", "random", "distribution" }),

      new Entry(
        fullName: "Grasshopper2.Types.NTuple",
        signature: "public sealed class NTuple",
        summary: "Grasshopper2-native n-tuple class. TupleParameter expects this type, NOT System.Tuple or ValueTuple. Namespace Grasshopper2.Types.",
        topics: new[] { "types", "tuple", "ntuple" }),

      new Entry(
        fullName: "Grasshopper2.Data.Path",
        signature: "public sealed class Path",
        summary: "Grasshopper2-native data-tree path class. PathParameter expects this type. Do NOT confuse with System.IO.Path. Namespace Grasshopper2.Data.",
        topics: new[] { "types", "data", "path" }),

      new Entry(
        fullName: "Grasshopper2.Data.Site",
        signature: "public sealed class Site",
        summary: "Grasshopper2-native tree-location class (path plus item index). SiteParameter expects this type. Namespace Grasshopper2.Data.",
        topics: new[] { "types", "data", "site" }),

      new Entry(
        fullName: "Grasshopper2.Data.Meta.MetaData",
        signature: "public sealed class MetaData",
        summary: "Grasshopper2-native metadata-record class. MetaDataParameter expects this type. Namespace Grasshopper2.Data.Meta.",
        topics: new[] { "types", "meta", "metadata" }),

      new Entry(
        fullName: "Grasshopper2.Data.Meta.MetaName",
        signature: "public sealed class MetaName",
        summary: "Grasshopper2-native metadata-name/key class. MetaNameParameter expects this type, NOT a plain string. Namespace Grasshopper2.Data.Meta.",
        topics: new[] { "types", "meta", "metaname" }),
    };

    /// <summary>
    /// Samples are stored as verbatim strings, so embedded quotation marks are written doubled.
    /// Keys are compared with OrdinalIgnoreCase. Because the initializer uses the indexer form, a
    /// repeated key would silently replace the earlier sample instead of throwing. Some samples are
    /// complete classes deriving from AiComponentLogic, while "list-input" holds only method bodies
    /// and "default-values" leaves out CreateOutputParameters and Execute.
    /// </summary>
    private static Dictionary<string, string> BuildExamples() => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
      ["simple-component"] =
@"// A minimal component that adds two numbers.
using Grasshopper2.Components;
using Grasshopper2.Components.Descriptive;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

public sealed class Logic : AiComponentLogic
{
  public override IParameter[] CreateInputParameters() => new IParameter[]
  {
    new NumberParameter(""A"", ""A"", ""First addend"", Access.Item),
    new NumberParameter(""B"", ""B"", ""Second addend"", Access.Item),
  };

  public override IParameter[] CreateOutputParameters() => new IParameter[]
  {
    new NumberParameter(""Sum"", ""Sum"", ""A + B"", Access.Item),
  };

  public override void Execute(IDataAccess access)
  {
    if (!access.GetItem<double>(0, out var a)) return;
    if (!access.GetItem<double>(1, out var b)) return;
    access.SetItem(0, a + b);
  }
}
",

      ["default-values"] =
@"// Optionally seeding persistent defaults on input parameters so a freshly
// placed component produces visible output without any wiring. Chain
// `.Set(value)` (or `.Set(v1, v2, v3)` for Access.Twig) on the constructor.
//
// Only do this for simple, easily-constructed types AND when you can pick a
// value that fits the parameter's role in this specific component -- a
// 'Radius' should default to a believable radius for the geometry the
// component produces, a 'Twist' to a visible twist, etc. Generic placeholders
// (0.0, 1.0, Point3d.Origin) are NOT useful here; the host has its own
// fallback for those.
//
// Skip `.Set(...)` for complex / heterogeneous types (CurveParameter,
// SurfaceParameter, MeshParameter, BrepParameter, ...) and for any parameter
// where you can't think of a default that's better than a generic placeholder.
using Grasshopper2.Components;
using Grasshopper2.Components.Descriptive;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

public sealed class Logic : AiComponentLogic
{
  public override IParameter[] CreateInputParameters() => new IParameter[]
  {
    // Simple types with a defaulted-role value.
    new NumberParameter(""Radius"", ""R"", ""Cylinder radius"", Access.Item).Set(5.0),
    new NumberParameter(""Height"", ""H"", ""Cylinder height"", Access.Item).Set(10.0),
    new IntegerParameter(""Sides"", ""N"", ""Polygon sides"", Access.Item).Set(6),
    new BooleanParameter(""Capped"", ""C"", ""Close the ends"", Access.Item).Set(true),
    new Point3Parameter(""Base"", ""B"", ""Base point"", Access.Item).Set(Point3d.Origin),
    new AngleParameter(""Twist"", ""T"", ""Twist over height"", Access.Item).Set(Angle.FromDegrees(15)),

    // Access.Twig default -- pass a small list so the user sees list behaviour.
    new NumberParameter(""Layers"", ""L"", ""Sample heights"", Access.Twig).Set(0.0, 0.25, 0.5, 0.75, 1.0),

    // No `.Set(...)` -- a CurveParameter has no concise default and the host's
    // fallback handles it. Same applies for SurfaceParameter, MeshParameter etc.
    new CurveParameter(""Rail"", ""Cv"", ""Optional rail curve"", Access.Item),
  };

  // ... CreateOutputParameters / Execute omitted for brevity.
}
",

      ["list-input"] =
@"// Sum a list of numbers. Input is declared Access.Twig so it accepts a collection;
// GetItemArray<T> is the convenient shorthand for reading a Twig as a flat T[].
public override IParameter[] CreateInputParameters() => new IParameter[]
{
  new NumberParameter(""Values"", ""V"", ""Numbers to sum"", Access.Twig),
};

public override IParameter[] CreateOutputParameters() => new IParameter[]
{
  new NumberParameter(""Total"", ""T"", ""Sum of the values"", Access.Item),
};

public override void Execute(IDataAccess access)
{
  if (!access.GetItemArray<double>(0, out var values)) return;
  double total = 0;
  foreach (var v in values) total += v;
  access.SetItem(0, total);
}
",

      ["curve-input"] =
@"// Reading a curve out of a CurveParameter. The parameter is heterogeneous --
// the upstream value might be a Line, Arc, Circle, Polyline, Rectangle3d,
// Triangle, or any Rhino Curve subclass. access.GetItem<Curve> compiles but
// only catches actual Curve instances and silently drops the rest. Read as
// object and convert through CurveBroker.ToRhinoCurve instead.
using Grasshopper2.Components;
using Grasshopper2.Components.Descriptive;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Rhino.Geometry;

public sealed class Logic : AiComponentLogic
{
  public override IParameter[] CreateInputParameters() => new IParameter[]
  {
    new CurveParameter(""Curve"", ""C"", ""Any curve-like value"", Access.Item),
  };

  public override IParameter[] CreateOutputParameters() => new IParameter[]
  {
    new NumberParameter(""Length"", ""L"", ""Length of the curve"", Access.Item),
  };

  public override void Execute(IDataAccess access)
  {
    if (!access.GetItem<object>(0, out var datum)) return;

    var curve = CurveBroker.ToRhinoCurve(datum);
    if (curve is null)
    {
      access.AddError(""Not curve-like"", ""The input value could not be converted to a Rhino curve."");
      return;
    }

    access.SetItem(0, curve.GetLength());
  }
}
",

      ["surface-input"] =
@"// Reading a surface-like value out of a SurfaceParameter. Same heterogeneous-
// parameter pattern as curves: the upstream could be a Surface, Brep, SubD,
// Box, BoundingBox, Sphere, Cage, or a GH Tube. Read as object and convert
// through SurfaceBroker. ToBrep is the safe default; use ToSurface /
// ToNurbsSurface / ToSubD only if you specifically need that shape (those
// converters also return a failure string explaining why a conversion didn't
// work, e.g. ""multi-face brep"").
using Grasshopper2.Components;
using Grasshopper2.Components.Descriptive;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Rhino.Geometry;

public sealed class Logic : AiComponentLogic
{
  public override IParameter[] CreateInputParameters() => new IParameter[]
  {
    new SurfaceParameter(""Surface"", ""S"", ""Any surface-like value"", Access.Item),
  };

  public override IParameter[] CreateOutputParameters() => new IParameter[]
  {
    new NumberParameter(""Area"", ""A"", ""Surface area"", Access.Item),
  };

  public override void Execute(IDataAccess access)
  {
    if (!access.GetItem<object>(0, out var datum)) return;

    var brep = SurfaceBroker.ToBrep(datum);
    if (brep is null)
    {
      access.AddError(""Not surface-like"", ""The input value could not be converted to a Brep."");
      return;
    }

    var props = AreaMassProperties.Compute(brep);
    if (props is null) return;
    access.SetItem(0, props.Area);
  }
}
",

      ["colour-input"] =
@"// Reading a colour out of a ColourParameter and writing one back out.
// ColourParameter stores Grasshopper2.Types.Colour.Colour, NOT System.Drawing.Color.
// The wrapped type is concrete, so GetItem<Colour> is the direct read -- no broker.
//
// To extract RGB numbers from a Colour: there is NO .R/.G/.B property. Use the
// indexer, but only after ensuring the colour is in the space you expect by
// calling WithSpace -- a Colour can be stored in any of several spaces (RGB,
// HSV, HSL, Lab, ...) and the indexer reads the channels of whichever space
// the colour currently lives in. WithSpace is a no-op when the colour is
// already in that space, so the call is safe to make unconditionally.
//
// To write a Colour back: use the From* factories, or rely on the implicit
// conversion from System.Drawing.Color / Eto.Drawing.Color.
using Grasshopper2.Components;
using Grasshopper2.Components.Descriptive;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;

public sealed class Logic : AiComponentLogic
{
  public override IParameter[] CreateInputParameters() => new IParameter[]
  {
    new ColourParameter(""Colour"", ""C"", ""Any colour"", Access.Item),
  };

  public override IParameter[] CreateOutputParameters() => new IParameter[]
  {
    new ColourParameter(""Inverted"", ""I"", ""Channel-inverted colour"", Access.Item),
  };

  public override void Execute(IDataAccess access)
  {
    if (!access.GetItem<Colour>(0, out var input)) return;

    // Ensure we're reading from RGB channels regardless of the upstream space.
    var rgb = input.WithSpace(Space.Rgb);
    var r = rgb[0];   // 0..1
    var g = rgb[1];
    var b = rgb[2];

    // Manipulate the channels in numeric form, then rebuild via FromRgb.
    // Carry the alpha across explicitly -- FromRgb defaults to 1.0 otherwise.
    var inverted = Colour.FromRgb(1.0 - r, 1.0 - g, 1.0 - b, input.Alpha);

    access.SetItem(0, inverted);
  }
}
",

      ["random-input"] =
@"// Consuming randomness in a component. GH2's convention is NOT to expose a raw
// int seed -- declare a single RandomParameter and let the user wire the canvas's
// 'Random Engine' source component into it. The RandomEngine struct bundles
// both the algorithm and the seed, and calling CreateInstance() on it returns
// a configured System.Random ready to use.
//
// Read the engine once at the top of Execute, materialise the System.Random
// once, and reuse it for the entire solve -- do NOT create a new System.Random
// per loop iteration.
using System;
using Grasshopper2.Components;
using Grasshopper2.Components.Descriptive;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Random;

public sealed class Logic : AiComponentLogic
{
  public override IParameter[] CreateInputParameters() => new IParameter[]
  {
    new IntegerParameter(""Count"", ""N"", ""How many numbers to draw"", Access.Item),
    new RandomParameter(""Random"", ""R"", ""Random engine controlling algorithm and seed"", Access.Item),
  };

  public override IParameter[] CreateOutputParameters() => new IParameter[]
  {
    new NumberParameter(""Values"", ""V"", ""Pseudo-random numbers in [0, 1)"", Access.Twig),
  };

  public override void Execute(IDataAccess access)
  {
    if (!access.GetItem<int>(0, out var count)) return;
    if (!access.GetItem<RandomEngine>(1, out var engineSpec)) return;

    if (count <= 0)
    {
      access.SetTwig(0, Garden.TwigEmpty<double>());
      return;
    }

    var rng = engineSpec.CreateInstance();
    var token = access.Solution.Token;
    var values = new double[count];
    for (var i = 0; i < count; i++)
    {
      if ((i & 0xFF) == 0) token.ThrowIfCancellationRequested();
      values[i] = rng.NextDouble();
    }

    access.SetTwig(0, Garden.TwigFromList(values));
  }
}
",
    };
  }
}
