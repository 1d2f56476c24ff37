using Grasshopper2.Parsing;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Types.Constraints {

  // the two-curve measure constraints: an equal ties measures of the same kind together,
  // a relation ties one measure to another by a factor and an offset.
  internal static class SketchRelations {

    /// <summary>
    /// An equal always re-aims, a relation always re-targets; any other constraint has no factor
    /// and offset to edit.
    /// </summary>
    public static bool CanEdit(Constraint constraint, ID host) {
      switch (constraint) {
        case Relation _:
          return true;
        case Equal equal when host.IsNone:
          // without a host curve only a pair can be re-aimed
          return equal.Curves.Length == 2;
        case Equal _:
          return true;
        default:
          return false;
      }
    }

    public static string Text(Constraint constraint) {
      return constraint is Relation r ? SketchMarkers.RelationText(r.Scale, r.Offset) : "=";
    }

    // signed terms give the offset, every other term the factor; a star before or after
    // a number marks it as a factor, and "=" terms are skipped.
    public static Result<(double Scale, double Offset)> Parse(string text, bool angle) {
      double? scale = null, offset = null;
      foreach (var term in Terms(text ?? string.Empty)) {
        if (term == "=") { continue; }
        // A lone "*" is both leading and trailing; the leading case wins, leaving an empty body
        // that fails below.
        bool starLeads = term[0] == '*', starTrails = term[term.Length - 1] == '*';
        // A star before a sign makes the term a factor, so "*-2" is a factor of minus two, not an
        // offset.
        bool sign = (term[0] == '+' || term[0] == '-') && !starLeads && !starTrails;
        string body = starLeads ? term.Substring(1) : starTrails ? term.Substring(0, term.Length - 1) : term;
        if (body.Length == 0) { return Result<(double, double)>.Fail("A sign needs a number after it.", text); }
        // an angular offset: a bare number means degrees, anything else is read as an angle
        var number = sign && angle ? Degrees(body) : Interpret.Number(Fragments.Create(body, Fragmentation.Default));
        if (!number.Success) { return Result<(double, double)>.Fail(number.Error, text); }
        if (sign) {
          if (offset.HasValue) { return Result<(double, double)>.Fail("Only one offset can be given.", text); }
          offset = number.Value;
          continue;
        }
        if (scale.HasValue) { return Result<(double, double)>.Fail("Only one factor can be given.", text); }
        // Zero is refused while negative factors pass, since only zero loses the tie between the
        // two measures.
        if (number.Value == 0) { return Result<(double, double)>.Fail("A factor of zero would fix the measure at the offset.", text); }
        scale = number.Value;
      }
      // Empty text or text of only "=" yields factor 1 and offset 0, which Retarget treats as
      // symmetrical.
      return Result<(double, double)>.Succeed((scale ?? 1, offset ?? 0), text);
    }

    // re-aims an equal or a relation at a new factor and offset; an equal over more than
    // two curves gives up the leaving curve to a new relation.
    public static Sketch Retarget(Sketch sketch, ID id, ID host, double scale, double offset) {
      // Exact comparison: only a typed 1 and 0 count, so 1.0000001 still makes a relation.
      bool symmetrical = scale == 1 && offset == 0;
      switch (sketch.FindConstraint(id)) {
        case Relation relation:
          if (symmetrical) {
            // a symmetrical relation between two distinct curves of the same measure kind
            // becomes an equal again
            var lhs = SketchSimplify.Folded(sketch, relation.First);
            if (lhs.HasValue && lhs.Value.Item2 != null) {
              var rhs = SketchSimplify.Folded(sketch, relation.Second);
              // Folding both sides must land on the same kind and on two different curves; a
              // relation of a curve to itself stays a relation.
              if (rhs.HasValue && rhs.Value.Item2 != null && lhs.Value.Item1 == rhs.Value.Item1 && lhs.Value.Item2.Id != rhs.Value.Item2.Id) {
                return sketch.Replace(new Equal(lhs.Value.Item1, new[] { lhs.Value.Item2, rhs.Value.Item2 }).WithId(id));
              }
            }
          }
          return sketch.Replace(relation.With(scale, offset));
        case Equal equal when symmetrical:
          // the new target fits the status quo: nothing changes, so nothing breaks
          return sketch;
        case Equal equal:
          // Returns null for an equal over three or more curves with no host, since there is then
          // no curve to single out.
          if (!CanEdit(equal, host)) { return null; }
          var curves = equal.Curves;
          var leaving = host.IsNone ? curves[0]
            : System.Linq.ImmutableArrayExtensions.FirstOrDefault(curves, curve => curve.Id == host);
          if (leaving == null) { return null; }
          // The entering curve is the first other curve, so with more than two curves the relation
          // ties to that one and the rest stay equal.
          var entering = System.Linq.ImmutableArrayExtensions.First(curves, curve => curve.Id != leaving.Id);
          var next = new Relation(Of(equal.Kind, leaving), Of(equal.Kind, entering), scale, offset);
          // A pair becomes the relation outright and keeps the equal's id, so references to it
          // still resolve.
          if (curves.Length == 2) { return sketch.Replace(next.WithId(id)); }
          var remaining = equal.Without(new System.Collections.Generic.HashSet<ID> { leaving.Id });
          return sketch.Replace(remaining).Add(next);
        default:
          return null;
      }
    }

    private static Measure Of(MeasureKind kind, Entity curve) {
      return kind == MeasureKind.Length ? Measure.Length(curve) : Measure.Radius(curve);
    }

    // degrees where the field says so; anything with its own unit still speaks it.
    private static Result<double> Degrees(string body) {
      var number = Interpret.Number(Fragments.Create(body, Fragmentation.Default));
      if (number.Success) { return number; }
      var angle = Interpret.Angle(Fragments.Create(body, Fragmentation.Default));
      // When neither reading works, the error reported is the number parser's, not the angle
      // parser's.
      return angle.Success ? Result<double>.Succeed(angle.Value.Degrees, body) : number;
    }

    // splits typed text into terms: a sign, an "=", a second star or anything after an "="
    // starts a new term. '×', 'x' and 'X' read as '*', '−' as '-'. A minus right after an
    // exponent marker stays with its number ("1e-3" is one term).
    private static System.Collections.Generic.IEnumerable<string> Terms(string text) {
      var current = new System.Text.StringBuilder();
      bool space = false;
      foreach (char typed in text) {
        char c = typed == '×' || typed == 'x' || typed == 'X' ? '*' : typed == '−' ? '-' : typed;
        if (char.IsWhiteSpace(c)) {
          space = current.Length > 0;
          continue;
        }
        // after a space a letter continues the term as its unit; anything else starts a new one
        if (space) {
          space = false;
          if (char.IsLetter(c)) { current.Append(' '); }
          else { yield return Flush(current); }
        }
        // "2e-3" keeps its minus, but so would a unit ending in e, such as "1 deg-2"... the check
        // only looks at the previous character.
        bool signing = c == '-' && current.Length > 0 && (current[current.Length - 1] == 'e' || current[current.Length - 1] == 'E' || current.Length == 1 && current[0] == '*');
        // Once a term starts with "=", every following character starts a new term, so "=" always
        // stands alone.
        if (current.Length > 0 && !signing && (c == '+' || c == '-' || c == '*' && HasStar(current) || c == '=' || current[0] == '=')) {
          yield return Flush(current);
        }
        current.Append(c);
      }
      if (current.Length > 0) { yield return Flush(current); }
    }

    private static bool HasStar(System.Text.StringBuilder current) {
      for (int i = 0; i < current.Length; i++) {
        if (current[i] == '*') { return true; }
      }
      return false;
    }

    private static string Flush(System.Text.StringBuilder current) {
      string s = current.ToString();
      current.Clear();
      return s;
    }
  }
}
