/*
 * Turns SVG text into a VectorIcon by walking the XML tree and replaying each supported element as
 * drawing calls on a Builder. FromXml sets the icon size from the root element, then
 * ProcessChildren recurses through groups, carrying a Pres value that each element overrides with
 * its own fill, stroke, width and opacity settings. Before each shape is emitted, SetStyle copies
 * the resolved Pres onto the builder's current fill and edge. Path data is split into tokens and
 * converted into line and cubic Bezier segments; quadratic curves and elliptical arcs are turned
 * into cubics first. Paints named with the gh: or gh-special: prefix, or currentColor, map onto
 * SpecialColour values instead of fixed colours.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;


namespace Grasshopper2.UI.Icon.Vector {
  /// <summary>Imports SVG provided at design time, mapping it onto Grasshopper's vector icon system.</summary>
  public static class SvgIcon {
    /// <summary>
    /// Paints starting with either prefix (case-insensitive) name a SpecialColour, e.g.
    /// "gh:Foreground"; the text after the first colon is the enum name.
    /// </summary>
    const string SpecialPrefixShort = "gh:";
    const string SpecialPrefixLong = "gh-special:";

    /// <summary>
    /// Each match is either a single command letter or a number with optional sign, decimal part
    /// and exponent. Separators (spaces, commas) are never matched, so "M10-5" yields "M", "10",
    /// "-5".
    /// </summary>
    static readonly Regex PathToken = new Regex(@"[MmLlHhVvCcSsQqTtAaZz]|[-+]?(?:\d*\.\d+|\d+\.?\d*)(?:[eE][-+]?\d+)?", RegexOptions.Compiled);

    /// <summary>
    /// Presentation state inherited down the tree. It is a struct, so each call to
    /// ApplyPresentation changes a copy, and a child's settings never leak back to its parent or
    /// siblings. The Special flags mark paints built from a SpecialColour; opacity is only applied
    /// when they are false.
    /// </summary>
    struct Pres {
      public Kel Fill;
      public bool HasFill;
      public bool FillSpecial;
      public Kel Stroke;
      public bool HasStroke;
      public bool StrokeSpecial;
      public float StrokeWidth;
      /// <summary>
      /// With no paint attributes at all, shapes are filled with the foreground special colour and
      /// get no edge; the stroke width starts at 1.
      /// </summary>
      public static Pres Default => new Pres { Fill = Kel.Make(SpecialColour.Foreground), HasFill = true, FillSpecial = true, Stroke = null, HasStroke = false, StrokeSpecial = false, StrokeWidth = 1f };
    }

    /// <summary>Builds a Grasshopper icon from SVG text.</summary>
    public static VectorIcon FromXml(string svg) {
      if (string.IsNullOrWhiteSpace(svg))
        throw new ArgumentException("SVG content is empty.", nameof(svg));
      // Malformed XML throws from XDocument.Parse before any building starts.
      var doc = XDocument.Parse(svg);
      var root = doc.Root ?? throw new ArgumentException("SVG document has no root element.", nameof(svg));
      ReadSize(root, out var width, out var height);
      var builder = new Builder(width, height);
      ProcessChildren(root, builder, Pres.Default);
      return new VectorIcon(builder);
    }

    /// <summary>Locates an embedded SVG resource by name fragment (case-insensitive), and returns an icon.</summary>
    public static VectorIcon FromResource(Assembly assembly, string nameFragment) {
      if (assembly == null)
        throw new ArgumentNullException(nameof(assembly));
      if (string.IsNullOrWhiteSpace(nameFragment))
        throw new ArgumentException("Name fragment is empty.", nameof(nameFragment));
      // The name fragment is matched as a substring, and if several resources match, the first
      // name in manifest order is used.
      var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.IndexOf(nameFragment, StringComparison.OrdinalIgnoreCase) >= 0);
      if (name == null)
        throw new InvalidOperationException($"No embedded SVG resource matching '{nameFragment}'.");
      using (var stream = assembly.GetManifestResourceStream(name) ?? throw new InvalidOperationException($"Resource stream not found for '{name}'."))
      using (var reader = new StreamReader(stream))
        return FromXml(reader.ReadToEnd());
    }

    /// <summary>
    /// Resolves one element's paint on top of the inherited state p. A value in the style attribute
    /// beats the presentation attribute of the same name, and an absent value keeps the inherited
    /// one. For example, style="fill:none" with fill="red" gives no fill.
    /// </summary>
    static Pres ApplyPresentation(XElement el, Pres p) {
      var style = ParseStyle((string)el.Attribute("style"));
      string Get(string key) => style.TryGetValue(key, out var v) ? v : (string)el.Attribute(key);

      var fillStr = Get("fill");
      if (fillStr != null) {
        fillStr = fillStr.Trim();
        // "none" switches the fill off for this element and, by inheritance, its descendants,
        // until a descendant sets a fill again.
        if (IsNone(fillStr)) {
          p.HasFill = false;
          p.FillSpecial = false;
        }
        else {
          p.FillSpecial = IsSpecialPaint(fillStr);
          p.Fill = ParsePaint(fillStr);
          p.HasFill = true;
        }
      }
      var strokeStr = Get("stroke");
      if (strokeStr != null) {
        strokeStr = strokeStr.Trim();
        if (IsNone(strokeStr)) {
          p.HasStroke = false;
          p.StrokeSpecial = false;
        }
        else {
          p.StrokeSpecial = IsSpecialPaint(strokeStr);
          p.Stroke = ParsePaint(strokeStr);
          p.HasStroke = true;
        }
      }
      var swStr = Get("stroke-width");
      // Only the leading number is used, so "2px" gives 2; if nothing parses, the inherited width
      // stays.
      if (swStr != null && TryParseLength(swStr, out var sw))
        p.StrokeWidth = sw;

      var foStr = Get("fill-opacity");
      // Opacity scales the colour's current alpha: fill="#FF0000" with fill-opacity="0.5" gives
      // half alpha. Values are clamped to 0..1, and special paints are left untouched.
      if (foStr != null && p.HasFill && !p.FillSpecial && TryParseLength(foStr, out var fo))
        p.Fill = Kel.Make(p.Fill.Value.WithA(p.Fill.Value.A * Clamp01(fo)));
      var soStr = Get("stroke-opacity");
      if (soStr != null && p.HasStroke && !p.StrokeSpecial && TryParseLength(soStr, out var so))
        p.Stroke = Kel.Make(p.Stroke.Value.WithA(p.Stroke.Value.A * Clamp01(so)));

      return p;
    }

    /// <summary>
    /// Must run before every builder draw call, because the builder's current fill, edge and order
    /// are shared across all shapes. allowFill is false for open shapes (line, polyline), so they
    /// get only an edge.
    /// </summary>
    static void SetStyle(Builder b, Pres p, bool allowFill) {
      b.CurrentFill = (allowFill && p.HasFill) ? Fill.Make(p.Fill) : null;
      b.CurrentEdge = p.HasStroke ? Edge.Make(p.Stroke, (Nem)p.StrokeWidth) : null;
      b.CurrentOrder = FillEdgeOrder.FillFirst;
    }

    /// <summary>
    /// Elements are matched by local name only, so any namespace prefix is ignored. Names not
    /// listed (for example defs, use or text) are skipped along with their children.
    /// </summary>
    static void ProcessChildren(XElement parent, Builder b, Pres inherited) {
      foreach (var el in parent.Elements()) {
        // Presentation is resolved before the switch, so a group passes its resolved paint to
        // everything inside it.
        var p = ApplyPresentation(el, inherited);
        switch (el.Name.LocalName) {
          case "g":
            ProcessChildren(el, b, p);
            break;
          case "rect":
            EmitRect(el, b, p);
            break;
          case "circle":
            EmitCircle(el, b, p);
            break;
          case "ellipse":
            EmitEllipse(el, b, p);
            break;
          case "line":
            EmitLine(el, b, p);
            break;
          case "polyline":
            EmitPoly(el, b, p, close: false);
            break;
          case "polygon":
            EmitPoly(el, b, p, close: true);
            break;
          case "path":
            EmitPath(el, b, p);
            break;
          // These carry no geometry; style blocks are not read, so only inline style attributes
          // and presentation attributes affect paint.
          case "metadata":
          case "title":
          case "style":
            break;
        }
      }
    }

    static void EmitRect(XElement el, Builder b, Pres p) {
      float x = F(el, "x", 0f), y = F(el, "y", 0f), w = F(el, "width", 0f), h = F(el, "height", 0f);
      // Zero or negative sizes draw nothing, and missing attributes count as 0, so a rect without
      // width is skipped.
      if (w <= 0 || h <= 0)
        return;
      SetStyle(b, p, true);
      b.Box(x, y, x + w, y + h);
    }

    static void EmitCircle(XElement el, Builder b, Pres p) {
      float cx = F(el, "cx", 0), cy = F(el, "cy", 0), r = F(el, "r", 0);
      if (r <= 0)
        return;
      SetStyle(b, p, true);
      b.Circle(cx, cy, r);
    }

    static void EmitEllipse(XElement el, Builder b, Pres p) {
      float cx = F(el, "cx", 0), cy = F(el, "cy", 0), rx = F(el, "rx", 0), ry = F(el, "ry", 0);
      if (rx <= 0 || ry <= 0)
        return;
      SetStyle(b, p, true);
      b.Ellipse(cx, cy, rx, ry);
    }

    static void EmitLine(XElement el, Builder b, Pres p) {
      float x1 = F(el, "x1", 0), y1 = F(el, "y1", 0), x2 = F(el, "x2", 0), y2 = F(el, "y2", 0);
      // A line is never filled, even when a fill is inherited.
      SetStyle(b, p, false);
      b.Line(x1, y1, x2, y2);
    }

    static void EmitPoly(XElement el, Builder b, Pres p, bool close) {
      var pts = ParsePoints((string)el.Attribute("points"));
      // A single point cannot form a segment. ParsePoints drops a trailing odd number, so "1 2 3"
      // gives one point and nothing is drawn.
      if (pts.Count < 2)
        return;
      // A polygon is closed by repeating its first point; it is then the only poly form that may
      // be filled.
      if (close)
        pts.Add(pts[0]);
      SetStyle(b, p, close);
      b.Polyline(pts.ToArray());
    }

    static void EmitPath(XElement el, Builder b, Pres p) {
      var subpaths = ParsePathData((string)el.Attribute("d"));
      if (subpaths.Count == 0)
        return;
      SetStyle(b, p, true);
      // All subpaths of one path share the style set above, and each becomes its own curve.
      foreach (var segs in subpaths) {
        if (segs.Count == 0)
          continue;
        b.Curve(new Que(segs.ToArray()));
      }
    }

    #region Path parsing

    /// <summary>
    /// Parses SVG path data into subpaths, each a list of line or Bezier segments. cur is the pen
    /// position, start is where the current subpath began (the target of Z), and the last control
    /// points feed the S and T reflections.
    /// </summary>
    static List<List<IShape>> ParsePathData(string d) {
      var subpaths = new List<List<IShape>>();
      if (string.IsNullOrWhiteSpace(d))
        return subpaths;

      var tokens = new List<string>();
      foreach (Match m in PathToken.Matches(d))
        tokens.Add(m.Value);

      int i = 0;
      char cmd = '\0';
      // prev holds the command that ran in the previous loop pass; S and T use it to decide
      // whether to reflect a control point.
      char prev = '\0';
      PointF cur = new PointF(0, 0);
      PointF start = new PointF(0, 0);
      PointF lastCubicCtrl = new PointF(0, 0);
      PointF lastQuadCtrl = new PointF(0, 0);
      var segs = new List<IShape>();

      // Closes the running segment list; an empty list is not added, so repeated M commands
      // produce no empty subpaths.
      void EndSub() {
        if (segs.Count > 0) {
          subpaths.Add(segs);
          segs = new List<IShape>();
        }
      }
      // Numbers are parsed with the invariant culture so "1.5" reads the same whatever the user's
      // locale.
      float Num() => float.Parse(tokens[i++], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
      // An arc flag is a single 0 or 1 digit and may run straight into the next number.
      bool Flag() {
        string t = tokens[i];
        // The number regex reads "1110" as one token; here the first Flag takes '1' and leaves
        // "110", the second takes '1' and leaves "10", which Num then reads as the end x.
        if (t.Length > 1 && (t[0] == '0' || t[0] == '1')) {
          tokens[i] = t.Substring(1);
          return t[0] == '1';
        }
        return Num() != 0f;
      }
      // True for any token except a single letter, i.e. for numbers; false at the end of the token
      // list.
      bool NextIsNumber() => i < tokens.Count && (tokens[i].Length != 1 || !char.IsLetter(tokens[i][0]));
      PointF Reflect(PointF ctrl, PointF about) => new PointF(2 * about.X - ctrl.X, 2 * about.Y - ctrl.Y);

      while (i < tokens.Count) {
        string tok = tokens[i];
        // A number with no new command letter repeats the current command (SVG implicit
        // repetition). Numbers before any command are skipped one at a time.
        if (tok.Length == 1 && char.IsLetter(tok[0])) {
          cmd = tok[0];
          i++;
        }
        else if (cmd == '\0') {
          i++;
          continue;
        }
        bool rel = char.IsLower(cmd);

        switch (char.ToUpperInvariant(cmd)) {
          case 'M': {
            // After a moveto, further coordinate pairs are linetos (relative if m was relative),
            // which is why cmd is switched to L or l.
            if (NextIsNumber()) {
              float nx = Num();
              float ny = Num();
              var np = rel ? new PointF(cur.X + nx, cur.Y + ny) : new PointF(nx, ny);
              EndSub();
              cur = np;
              start = np;
              cmd = rel ? 'l' : 'L';
            }
            break;
          }
          case 'L': {
            if (!NextIsNumber())
              break;
            // In relative form every point in a command is offset from cur as it stood before the
            // command, not from the previous point read.
            var p = ReadPoint(Num, rel, cur);
            segs.Add(Lin.Make(new Grasshopper2.Eto.Drawing.LineF(cur, p)));
            cur = p;
            break;
          }
          case 'H': {
            if (!NextIsNumber())
              break;
            float x = Num();
            var p = new PointF(rel ? cur.X + x : x, cur.Y);
            segs.Add(Lin.Make(new Grasshopper2.Eto.Drawing.LineF(cur, p)));
            cur = p;
            break;
          }
          case 'V': {
            if (!NextIsNumber())
              break;
            float y = Num();
            var p = new PointF(cur.X, rel ? cur.Y + y : y);
            segs.Add(Lin.Make(new Grasshopper2.Eto.Drawing.LineF(cur, p)));
            cur = p;
            break;
          }
          case 'C': {
            if (!NextIsNumber())
              break;
            var c1 = ReadPoint(Num, rel, cur);
            var c2 = ReadPoint(Num, rel, cur);
            var p = ReadPoint(Num, rel, cur);
            segs.Add(Bow.Make(new Grasshopper2.Eto.Drawing.BezierF(cur, c1, c2, p)));
            lastCubicCtrl = c2;
            cur = p;
            break;
          }
          case 'S': {
            if (!NextIsNumber())
              break;
            // The first control point mirrors the last one through the current point only if the
            // previous command was C or S; e.g. control (1,2) about cur (3,3) gives (5,4).
            // Otherwise it equals cur.
            var c1 = char.ToUpperInvariant(prev) == 'C' || char.ToUpperInvariant(prev) == 'S' ? Reflect(lastCubicCtrl, cur) : cur;
            var c2 = ReadPoint(Num, rel, cur);
            var p = ReadPoint(Num, rel, cur);
            segs.Add(Bow.Make(new Grasshopper2.Eto.Drawing.BezierF(cur, c1, c2, p)));
            lastCubicCtrl = c2;
            cur = p;
            break;
          }
          case 'Q': {
            if (!NextIsNumber())
              break;
            var qc = ReadPoint(Num, rel, cur);
            var p = ReadPoint(Num, rel, cur);
            // Quadratic curves are stored as cubics; the quadratic control point is kept so a
            // following T can mirror it.
            segs.Add(Bow.Make(QuadToCubic(cur, qc, p)));
            lastQuadCtrl = qc;
            cur = p;
            break;
          }
          case 'T': {
            if (!NextIsNumber())
              break;
            // Mirrored only after Q or T, otherwise cur. The point actually used is stored, so
            // chains of T keep reflecting.
            var qc = char.ToUpperInvariant(prev) == 'Q' || char.ToUpperInvariant(prev) == 'T' ? Reflect(lastQuadCtrl, cur) : cur;
            var p = ReadPoint(Num, rel, cur);
            segs.Add(Bow.Make(QuadToCubic(cur, qc, p)));
            lastQuadCtrl = qc;
            cur = p;
            break;
          }
          case 'A': {
            if (!NextIsNumber())
              break;
            float arx = Num();
            float ary = Num();
            float rot = Num();
            bool large = Flag();
            bool sweep = Flag();
            float ex = Num();
            float ey = Num();
            // Radii, rotation and flags are passed through unchanged; only the end point is made
            // absolute here.
            var p = rel ? new PointF(cur.X + ex, cur.Y + ey) : new PointF(ex, ey);
            foreach (var bz in ArcToCubics(cur, arx, ary, rot, large, sweep, p))
              segs.Add(Bow.Make(bz));
            cur = p;
            break;
          }
          case 'Z': {
            // Z adds a closing line only if the pen is not already at the start, then starts a
            // fresh subpath from that start point.
            if (!cur.Equals(start))
              segs.Add(Lin.Make(new Grasshopper2.Eto.Drawing.LineF(cur, start)));
            cur = start;
            EndSub();
            // Numbers after Z have no meaning and are skipped so they are not taken as Z repeats.
            while (NextIsNumber())
              i++;
            break;
          }
          // Unreachable for letters the token regex accepts, but it ensures the loop always
          // advances.
          default:
            i++;
            break;
        }
        // Updated even when a command consumed no numbers.
        prev = cmd;
      }
      EndSub();
      return subpaths;
    }

    static PointF ReadPoint(Func<float> num, bool rel, PointF cur) {
      float x = num();
      float y = num();
      return rel ? new PointF(cur.X + x, cur.Y + y) : new PointF(x, y);
    }

    /// <summary>
    /// Converts an SVG elliptical arc from end point form to centre form, then approximates it with
    /// cubic Beziers, one per quarter turn or less. An arc with equal end points gives no segments;
    /// a zero radius gives a straight segment as a single cubic.
    /// </summary>
    static List<BezierF> ArcToCubics(PointF p0, float rx, float ry, float angleDeg, bool large, bool sweep, PointF p1) {
      var result = new List<BezierF>();
      if (p0.Equals(p1))
        return result;
      double r1 = Math.Abs(rx), r2 = Math.Abs(ry);
      if (r1 == 0 || r2 == 0) {
        result.Add(new BezierF(p0, p0, p1, p1));
        return result;
      }
      double phi = angleDeg * Math.PI / 180.0, cos = Math.Cos(phi), sin = Math.Sin(phi);
      double dx = (p0.X - p1.X) / 2.0, dy = (p0.Y - p1.Y) / 2.0;
      double x1 = cos * dx + sin * dy, y1 = -sin * dx + cos * dy;
      double lambda = x1 * x1 / (r1 * r1) + y1 * y1 / (r2 * r2);
      // Radii too small to reach p1 are scaled up uniformly just enough: lambda = 4 doubles both
      // radii.
      if (lambda > 1) {
        double s = Math.Sqrt(lambda);
        r1 *= s;
        r2 *= s;
      }
      double rxs = r1 * r1, rys = r2 * r2;
      double num = rxs * rys - rxs * y1 * y1 - rys * x1 * x1;
      double den = rxs * y1 * y1 + rys * x1 * x1;
      // The sign picks which of the two candidate centres is used, from the large-arc and sweep
      // flags; Max(0, …) keeps rounding error from taking the square root of a negative.
      double coef = Math.Sqrt(Math.Max(0, num / den)) * (large == sweep ? -1 : 1);
      double cxp = coef * r1 * y1 / r2, cyp = -coef * r2 * x1 / r1;
      double cx = cos * cxp - sin * cyp + (p0.X + p1.X) / 2.0;
      double cy = sin * cxp + cos * cyp + (p0.Y + p1.Y) / 2.0;
      double theta1 = Math.Atan2((y1 - cyp) / r2, (x1 - cxp) / r1);
      double theta2 = Math.Atan2((-y1 - cyp) / r2, (-x1 - cxp) / r1);
      double delta = theta2 - theta1;
      // Forces the angle span to run in the sweep direction, so it can grow past half a turn for
      // large arcs.
      if (sweep && delta < 0)
        delta += 2 * Math.PI;
      else if (!sweep && delta > 0)
        delta -= 2 * Math.PI;
      // A half turn (delta = π) gives n = 2; the small epsilon keeps an exact quarter turn at n =
      // 1 despite rounding.
      int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(delta) / (Math.PI / 2) - 1e-9));
      double step = delta / n;
      // Standard handle length for a circular arc of angle step: for a quarter turn k ≈ 0.5523 of
      // the radius.
      double k = 4.0 / 3.0 * Math.Tan(step / 4);
      PointF Map(double lx, double ly) => new PointF((float)(cx + cos * lx - sin * ly), (float)(cy + sin * lx + cos * ly));
      PointF from = p0;
      for (int j = 0; j < n; j++) {
        double a0 = theta1 + j * step, a1 = a0 + step;
        double ca0 = Math.Cos(a0), sa0 = Math.Sin(a0), ca1 = Math.Cos(a1), sa1 = Math.Sin(a1);
        var c1 = Map(r1 * ca0 - k * r1 * sa0, r2 * sa0 + k * r2 * ca0);
        var c2 = Map(r1 * ca1 + k * r1 * sa1, r2 * sa1 - k * r2 * ca1);
        // The last segment ends exactly on p1 instead of the computed point, so float error does
        // not open a gap.
        var to = j == n - 1 ? p1 : Map(r1 * ca1, r2 * sa1);
        result.Add(new BezierF(from, c1, c2, to));
        from = to;
      }
      return result;
    }

    /// <summary>
    /// Exact degree raise of a quadratic: each cubic control lies two thirds of the way towards qc.
    /// p0=(0,0), qc=(3,3), p1=(6,0) gives controls (2,2) and (4,2).
    /// </summary>
    static BezierF QuadToCubic(PointF p0, PointF qc, PointF p1) {
      var a = new PointF(p0.X + 2f / 3f * (qc.X - p0.X), p0.Y + 2f / 3f * (qc.Y - p0.Y));
      var b = new PointF(p1.X + 2f / 3f * (qc.X - p1.X), p1.Y + 2f / 3f * (qc.Y - p1.Y));
      return new BezierF(p0, a, b, p1);
    }
    #endregion

    #region Paint parsing

    static bool IsNone(string s) => string.Equals(s, "none", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// currentColor counts as special, so opacity attributes never change it.
    /// </summary>
    static bool IsSpecialPaint(string s) => s.StartsWith(SpecialPrefixShort, StringComparison.OrdinalIgnoreCase) || s.StartsWith(SpecialPrefixLong, StringComparison.OrdinalIgnoreCase) || string.Equals(s, "currentColor", StringComparison.OrdinalIgnoreCase);

    static Kel ParsePaint(string s) {
      s = s.Trim();
      if (string.Equals(s, "currentColor", StringComparison.OrdinalIgnoreCase))
        return Kel.Make(SpecialColour.Foreground);
      if (IsSpecialPaint(s)) {
        // An unknown name, or one that parses to SpecialColour.None, falls through to DeepPink.
        var name = s.Substring(s.IndexOf(':') + 1).Trim();
        if (Enum.TryParse(name, true, out SpecialColour sp) && sp != SpecialColour.None)
          return Kel.Make(sp);
        return Kel.Make(Colors.DeepPink);
      }
      // Anything Eto's Color.TryParse cannot read, such as gradient references, becomes DeepPink
      // instead of throwing.
      if (Color.TryParse(s, out var c))
        return Kel.Make(c);
      return Kel.Make(Colors.DeepPink);
    }
    #endregion

    #region Style / coordinate parsing

    static Dictionary<string, string> ParseStyle(string style) {
      var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      if (string.IsNullOrWhiteSpace(style))
        return d;
      foreach (var decl in style.Split(';')) {
        int colon = decl.IndexOf(':');
        // Declarations without a colon, or with the colon first, are ignored; a repeated key keeps
        // its last value.
        if (colon <= 0)
          continue;
        var key = decl.Substring(0, colon).Trim();
        var value = decl.Substring(colon + 1).Trim();
        if (key.Length > 0 && value.Length > 0)
          d[key] = value;
      }
      return d;
    }

    static List<PointF> ParsePoints(string s) {
      var pts = new List<PointF>();
      if (string.IsNullOrWhiteSpace(s))
        return pts;
      var nums = Regex.Matches(s, @"[-+]?(?:\d*\.\d+|\d+\.?\d*)(?:[eE][-+]?\d+)?");
      for (int i = 0; i + 1 < nums.Count; i += 2) {
        float x = float.Parse(nums[i].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        float y = float.Parse(nums[i + 1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        pts.Add(new PointF(x, y));
      }
      return pts;
    }

    /// <summary>
    /// Missing or non-numeric attributes give fallback; units are ignored, so "10px" and "10%" both
    /// give 10.
    /// </summary>
    static float F(XElement el, string name, float fallback) => TryParseLength((string)el.Attribute(name), out var v) ? v : fallback;

    static bool TryParseLength(string s, out float value) {
      value = 0f;
      if (string.IsNullOrWhiteSpace(s))
        return false;
      // Anchored at the start only, so trailing units or text are allowed and only the leading
      // number counts.
      var match = Regex.Match(s.Trim(), @"^[-+]?(?:\d*\.\d+|\d+\.?\d*)(?:[eE][-+]?\d+)?");
      return match.Success && float.TryParse(match.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    static float Clamp01(float v) => v < 0f ? 0f : (v > 1f ? 1f : v);

    /// <summary>
    /// A viewBox with exactly four numbers sets the size from its width and height, rounded and at
    /// least 1; its origin is not used. Otherwise the width and height attributes are used, each
    /// defaulting to 24.
    /// </summary>
    static void ReadSize(XElement root, out int width, out int height) {
      var vb = (string)root.Attribute("viewBox");
      if (!string.IsNullOrWhiteSpace(vb)) {
        var nums = Regex.Matches(vb, @"[-+]?(?:\d*\.\d+|\d+\.?\d*)(?:[eE][-+]?\d+)?");
        if (nums.Count == 4) {
          width = Math.Max(1, (int)Math.Round(double.Parse(nums[2].Value, System.Globalization.CultureInfo.InvariantCulture)));
          height = Math.Max(1, (int)Math.Round(double.Parse(nums[3].Value, System.Globalization.CultureInfo.InvariantCulture)));
          return;
        }
      }
      width = TryParseLength((string)root.Attribute("width"), out var w) ? Math.Max(1, (int)Math.Round(w)) : 24;
      height = TryParseLength((string)root.Attribute("height"), out var h) ? Math.Max(1, (int)Math.Round(h)) : 24;
    }
    #endregion
  }
}
