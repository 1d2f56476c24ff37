using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Grasshopper2.Extensions;
using Grasshopper2.Parsing;

using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
  // Variable (per-length) fillet radii for freeform blending tangent components
  //  (chamfer / fillet / blend-fillet). The notation follows the
  //  'edgeIndex : (lengths) -> (radii)' scheme, one entry per edge (boundary chain):
  //      '2 : (0%, 50% ,100%) -> (1, 0.5, 1)'
  //      '5 : (0.16L, -0.16L, -1L) -> (.25 , 1, .5)'
  //  '%' and (the rarely needed) '‰' indicate an editable normalised length
  //  (0 - 100%), 'L' an editable physical length
  internal sealed class VariableRadii
  {
    public VariableRadii(int edgeIndex, params VariableRadius[] radii)
    {
      // Every instance holds at least one radius, which ToString and AppendToDictionary expect.
      if (ArrayEx.IsNullOrEmpty(radii)) throw new ArgumentException("At least one radius is required.", nameof(radii));

      EdgeIndex = edgeIndex;
      Radii = radii;
    }

    public int EdgeIndex { get; }

    public VariableRadius[] Radii { get; }

    public override string ToString()
    {
      var culture = CultureInfo.InvariantCulture;
      var sb = new StringBuilder();

      // Invariant culture keeps '.' as the decimal mark, so the text parses back the same way on
      // any machine.
      sb.Append(EdgeIndex.ToString(culture)).Append(": (");
      for (int i = 0; i < Radii.Length; i++)
      {
        if (i > 0) sb.Append(", ");
        var length = Radii[i];
        // Normalised lengths are always written as percent, even when they were entered in per
        // mille. For example, 0.005 becomes '0.5%'.
        if (length.Normalised) sb.Append((100.0 * length.Length).ToString("0.###", culture)).Append('%');
        else sb.Append(length.Length.ToString("0.#######", culture)).Append('L');
      }
      sb.Append(") -> (");
      for (int i = 0; i < Radii.Length; i++)
      {
        if (i > 0) sb.Append(", ");
        sb.Append(Radii[i].Radius.ToString("0.########", culture));
      }
      sb.Append(')');

      return sb.ToString();
    }

    // Parses a features notation, e.g. '2 : (0%, 50% ,100%) -> (1, 0.5, 1)'
    public static bool TryParse(string notation, out VariableRadii radii, out string error)
    {
      radii = null;
      error = null;

      if (string.IsNullOrWhiteSpace(notation)) {
        error = "Variable fillet notation may not be empty.";
        return false;
      }

      // Edge index (before the ':' separator)
      int colon = notation.IndexOf(':');
      if (colon < 0) {
        error = "Expected ':' separating the edge index from the lengths and radii groups.";
        return false;
      }

      // The first ':' splits the text. Any later colon stays in the payload and fails in the
      // groups.
      string indexText = notation.Substring(0, colon).Trim();
      string payload = notation.Substring(colon + 1).Trim();

      if (!int.TryParse(indexText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int edgeIndex)) {
        error = "'" + indexText + "' is not a valid edge index.";
        return false;
      }

      if (string.IsNullOrWhiteSpace(payload)) {
        error = "Expected '(lengths) -> (radii)' after ':'.";
        return false;
      }

      // The separating arrow ('->' or the Unicode '→')
      int arrow;
      int arrowLength;
      int arrow1 = payload.IndexOf("->", StringComparison.Ordinal);
      int arrow2 = payload.IndexOf('→');
      // The earlier of the two arrow forms wins when both appear.
      if (arrow1 >= 0 && (arrow2 < 0 || arrow1 < arrow2)) {
        arrow = arrow1;
        arrowLength = 2;
      }
      else if (arrow2 >= 0) {
        arrow = arrow2;
        arrowLength = 1;
      }
      else {
        error = "Expected '->' or '→' between the lengths and radii groups.";
        return false;
      }

      // The arrow's own length is used here because '->' is two characters and '→' is one.
      string lengthsPart = payload.Substring(0, arrow).Trim();
      string radiiPart = payload.Substring(arrow + arrowLength).Trim();

      // Strip the parenthesis from both groups
      if (!TryStripParentheses(lengthsPart, out string lengthsText)) {
        error = "Lengths group must be wrapped in parentheses, e.g. '(0%, 50%, 100%)'.";
        return false;
      }

      if (!TryStripParentheses(radiiPart, out string radiiText)) {
        error = "Radii group must be wrapped in parentheses, e.g. '(0.5, 1.0, 0.5)'.";
        return false;
      }

      // Split the groups
      string[] lengthTokens = lengthsText.Split(',');
      string[] radiiTokens = radiiText.Split(',');

      // Splitting empty text gives one empty token, which is how an empty group shows up here.
      if (lengthTokens.Length == 1 && string.IsNullOrWhiteSpace(lengthTokens[0])) {
        error = "The lengths group is empty; at least one length value is required.";
        return false;
      }

      if (radiiTokens.Length == 1 && string.IsNullOrWhiteSpace(radiiTokens[0])) {
        error = "The radii group is empty; at least one radius value is required.";
        return false;
      }

      // Lengths and radii pair up by position, so the counts must match before any value is
      // parsed.
      if (lengthTokens.Length != radiiTokens.Length) {
        error = $"The number of lengths ({lengthTokens.Length}) must match the number of radii ({radiiTokens.Length}).";
        return false;
      }

      // Parse the individual values
      var parsed = new VariableRadius[lengthTokens.Length];
      for (int i = 0; i < lengthTokens.Length; i++) {
        // Parsing stops at the first bad pair and reports its 1-based position.
        if (!TryParseLength(lengthTokens[i], out double length, out bool normalised, out string lengthError)) {
          error = $"Invalid length at position {i + 1}: {lengthError}";
          return false;
        }

        if (!TryParseRadius(radiiTokens[i], out double radius, out string radiusError)) {
          error = $"Invalid radius at position {i + 1}: {radiusError}";
          return false;
        }

        parsed[i] = new VariableRadius(length, radius, normalised);
      }

      radii = new VariableRadii(edgeIndex, parsed);
      return true;
    }

    // Strips a single enclosing pair of parenthesis. Returns the inner content
    private static bool TryStripParentheses(string text, out string inner)
    {
      inner = null;
      text = text.Trim();

      // Only the outermost pair is removed. Nested parentheses stay in the inner text and fail
      // later as numbers.
      if (text.Length < 2 || text[0] != '(' || text[text.Length - 1] != ')') return false;

      inner = text.Substring(1, text.Length - 2);
      return true;
    }

    // Parses a single length: '50%' (normalised), '50‰' (normalised) or
    //  '12.34L' (physical)
    private static bool TryParseLength(string text, out double length, out bool normalised, out string error)
    {
      length = 0;
      normalised = false;
      error = null;

      if (string.IsNullOrWhiteSpace(text)) {
        error = "the value is empty.";
        return false;
      }

      if (!TryReadSuffixed(text, out double value, out char unit, out error)) return false;

      switch (unit) {
        case '%':
          normalised = true;
          length = value; // Already a normalised value
          return true;
        case '‰': // U+2030 PER MILLE SIGN
          normalised = true;
          length = value; // Already a normalised value
          return true;
        case 'L':
          normalised = false;
          length = value; // Physical length
          return true;
        // A bare number is rejected as a length, because TryReadSuffixed leaves its unit as '\0'.
        default:
          error = "expected '%' for normalised lengths or 'L' for physical lengths.";
          return false;
      }
    }

    // Splits a trailing unit ('%', '‰' or 'L') off a numeric expression.
    private static bool TryReadSuffixed(string text, out double value, out char unit, out string error)
    {
      value = 0;
      unit = '\0';
      error = null;

      var fragments = Fragments.Create(text, Fragmentation.Default)
        .Reduced; // Ignore whitespaces

      var body = fragments.Body;
      if (body.Length == 0) {
        error = "the value is empty.";
        return false;
      }

      var last = body[body.Length - 1];
      double factor = 1.0;

      // '12.34%', '12.34‰'
      if (last is SymbolFragment symbol && (symbol.Symbol == '%' || symbol.Symbol == '‰')) {
        unit = symbol.Symbol;
        // The unit is folded into the value, so '50%' yields 0.5 and '5‰' yields 0.005.
        factor = symbol.Symbol == '%' ? 0.01 : 0.001;
        fragments = fragments.Before(symbol);
      }
      // '12.34L'
      else if (last is WordFragment word && word.Is("L", StringComparison.InvariantCultureIgnoreCase)) {
        unit = 'L';
        fragments = fragments.Before(word);
      }

      // Without a recognised suffix, the whole text is read as a plain number and unit stays '\0'.
      var number = Interpret.Number(fragments);
      if (!number.Success) {
        error = number.Error;
        return false;
      }

      value = number.Value * factor;
      return true;
    }

    // Parses a single radius value
    private static bool TryParseRadius(string text, out double radius, out string error)
    {
      radius = 0;
      error = null;

      if (string.IsNullOrWhiteSpace(text)) {
        error = "the value is empty.";
        return false;
      }

      // A radius value may carry a unit ('2.5L') as well, although it will usually be omitted ('2.5')
      if (!TryReadSuffixed(text, out radius, out _, out error)) return false;

      return true;
    }

    // Distributes this entry's variable radii across a boundary chain which
    //  may span multiple edges. 'starts' and 'lengths' hold the physical start
    //  position and length of each chain edge. Each chain edge receives its own
    //  (position, radius) entries.
    public void AppendToDictionary(BrepEdge[] chain, bool[] reversed, Dictionary<int, IList<BrepEdgeFilletDistance>> dic, List<Point3d> markers, List<string> errors)
    {
      var lists = new IList<BrepEdgeFilletDistance>[chain.Length];
      var starts = new double[chain.Length];
      var lengths = new double[chain.Length];

      // Inserts a radius position along the global chain at the given arc length,
      //  expressed as an edge normalised parameter in the direction of travel.
      //  Returns the edge normalised parameter used.
      double Place(int y, double @as, double radius)
      {
        // Local position (0 - 1) along chain edge 'y', expressed in its Rhino orientation
        double localOrientation = lengths[y] > 0 ? ((@as - starts[y]) / lengths[y]).Clip(0.0, 1.0) : 0.0;
        // The chain runs opposite to this edge's own direction, so the local fraction is mirrored
        // before it is turned into an edge parameter.
        if (reversed[y]) localOrientation = 1.0 - localOrientation;

        // Edge parameter at the normalised length along the entire edge
        chain[y].NormalizedLengthParameter(localOrientation, out double parameter);

        lists[y].Add(new BrepEdgeFilletDistance(parameter, radius));
        return parameter;
      }

      double total = 0.0;
      for (int y = 0; y < chain.Length; y++) {
        // Find or add this chain edge's fillet distances list
        if (!dic.TryGetValue(chain[y].EdgeIndex, out lists[y])) {
          lists[y] = new List<BrepEdgeFilletDistance>();
          dic.Add(chain[y].EdgeIndex, lists[y]);
        }

        // starts[y] is the cumulative arc length of all earlier chain edges. Place and the vertex
        // loop rely on it.
        starts[y] = total;
        lengths[y] = chain[y].GetLength();
        total += lengths[y];
      }

      // Positions of the variable radii along the global chain, prepared from the length notation.
      var @as = new List<double>();    // Arc lengths (global native)
      var radius = new List<double>(); // Radii
      foreach (var length in Radii) {
        // Negative radii are clamped to zero, both for placement and for vertex interpolation.
        double r = Math.Max(0.0, length.Radius);

        double normalised;
        if (length.Normalised) {
          // Normalised lengths are stored as fractions by this point, so the valid range is 0 to
          // 1.
          if (length.Length < 0 || length.Length > 1) {
            errors.Add($"Normalised length on edge '{EdgeIndex}' is outside the (0% - 100%) range.");
            continue;
          }
          normalised = length.Length;
        }
        else {
          // A length beyond the whole chain in either direction is reported and skipped, and the
          // remaining entries are still placed.
          if (Math.Abs(length.Length) > total) {
            errors.Add($"Physical length on edge '{EdgeIndex}' exceeds the edge length itself.");
            continue;
          }

          // Negative lengths count from the end of the chain
          if (length.Length < 0)
            normalised = 1.0 + (length.Length / total);
          else
            normalised = length.Length / total;

          normalised = normalised.Clip(0.0, 1.0);
        }

        double position = normalised * total;

        // Resolve the position to the chain edge that carries it (at a shared
        //  vertex, the earlier chain edge).
        int chainEdge = 0;
        // Strict '>' keeps a position that lands exactly on a shared vertex on the earlier chain
        // edge. Only the last edge can take positions past its own end.
        while (chainEdge < chain.Length - 1 && position > starts[chainEdge] + lengths[chainEdge])
          chainEdge++;

        // Place returns the edge parameter so the marker can be put at the same point the radius
        // was placed.
        double edgeParameter = Place(chainEdge, position, r);
        markers.Add(chain[chainEdge].PointAt(edgeParameter));

        @as.Add(position);
        radius.Add(r);
      }

      // If every entry was rejected, there is nothing to interpolate at the vertices, so they get
      // no entries.
      if (@as.Count == 0) return;

      // Vertex radii: a vertex where two chain edges meet receives the value
      //  the variable radii imply there, interpolated linearly between the
      //  closest variable radii to either side of it.
      for (int y = 1; y < chain.Length; y++) {
        double @as2 = starts[y];

        // Closest variable radii to either side of this vertex (if any)
        int left = -1, right = -1;
        for (int i = 0; i < @as.Count; i++) {
          if (@as[i] <= @as2 && (left < 0 || @as[i] > @as[left])) left = i;
          if (@as[i] >= @as2 && (right < 0 || @as[i] < @as[right])) right = i;
        }

        double r;
        // When left is -1, every variable radius lies beyond this vertex. Since the list is not
        // empty, right is then always set.
        if (left < 0) r = radius[right];
        else if (right < 0 || @as[right] - @as[left] <= 0) r = radius[left];
        else {
          // For example, a radius of 1 at arc length 2 and 3 at arc length 6 give, at a vertex at
          // 3, k = 0.25 and r = 1.5.
          double k = (@as2 - @as[left]) / (@as[right] - @as[left]);
          r = radius[left] + k * (radius[right] - radius[left]);
        }

        // Both edges that meet at the vertex get the same radius there, so the fillet is
        // continuous across the shared corner.
        Place(y - 1, @as2, r);
        Place(y, @as2, r);
      }
    }
  }

  // A single length expression: '50%' (normalised), '50‰' (normalised) or
  //  '12.34L' (physical length), alongside its '= 1.23' radius
  internal readonly struct VariableRadius
  {
    public VariableRadius(double length, double radius, bool normalised)
    {
      Length = length;
      Radius = radius;
      Normalised = normalised;
    }

    public double Length { get; }
    public double Radius { get; }
    public bool Normalised { get; }

    public override string ToString()
    {
      var culture = CultureInfo.InvariantCulture;
      return Normalised ?
        $"{(100.0 * Length).ToString("0.###", culture)}% = {Radius.ToString("0.########", culture)}" :
        $"{Length.ToString("0.#######", culture)}L = {Radius.ToString("0.########", culture)}";
    }
  }
}
