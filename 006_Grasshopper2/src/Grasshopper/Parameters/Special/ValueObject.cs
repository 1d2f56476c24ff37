/*
 * Holds a piece of user-typed text and turns it into a typed value that a solution can publish.
 * AssignTextAndValue stores the raw text and runs it through Interpret. Interpret tries each
 * interpreter allowed by the Parsers flags in a fixed order, so the first one that succeeds
 * decides the type. Rhino object ids are then swapped for geometry, Access is set and the
 * parameter expires. ProcessResult later wraps Value into a tree. Parser toggles in the input
 * panel, the edit dialog and deserialisation all reparse Text through the same path, and Store
 * writes only the text and flags, never the parsed value.
 */
using System;
using System.Linq;
using System.Numerics;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Core;
using Grasshopper.Types;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Toolbar;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using GrasshopperIO;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Expression = MathNet.Symbolics.Expression;
using Function = Grasshopper.Types.Functions.Function;
using Keys = Eto.Forms.Keys;


namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-8d8a-4ec9-b94f-c4d355341bd6")]
  public sealed class ValueObject : Parameter, ISolutionPriority
  {
    /// <summary>
    /// The content starts with a double quote, so Interpret takes its quoted-text branch: both
    /// quotes are stripped and Value becomes the prompt string without them.
    /// </summary>
    public ValueObject()
      : this("Value", "\"Double click to edit…\"", Parser.All) { }

    public ValueObject(string userName, string content, Parser interpretations)
      : base(new Nomen("Value", "Define one or more values via textual input.", "Params", "Input"), Access.Item)
    {
      // Nulls is always added to the requested flags, so typing "null" yields a null Value
      // whatever interpretations the caller asked for; the reader constructor does the same.
      Parsers = interpretations | Parser.Nulls;

      UserName = userName;
      // Parsers must be assigned before this call because the parse depends on the flags; this
      // call also sets Access.
      AssignTextAndValue(content);
    }

    protected override IAttributes CreateAttributes() => new ValueObjectAttributes(this);

    /// <summary>
    /// Only acts when the dialog is confirmed. The current Text is offered as the starting content,
    /// and the solution is restarted only when the parameter belongs to a document.
    /// </summary>
    public void ShowInputWindow()
    {
      if (Dialogs.ShowEditBox("Edit Custom Value", "Specify a custom value.", Text, false, out var content))
      {
        AssignTextAndValue(content);
        Document?.Solution.Start();
      }
    }

    /// <summary>
    /// Only applies when the attributes are ValueObjectAttributes. The ideal width is measured with
    /// the italic form of the skin's word font, 16 units are added as padding, and the current
    /// height is kept.
    /// </summary>
    public void ScaleToIdealWidth(Skin skin)
    {
      if (Attributes is ValueObjectAttributes voa)
      {
        voa.ComputeWidths(skin.Shape.FontWord.ToEtoFont().Italicize(), out _, out var w);
        voa.Size = new SizeF(w + 16, voa.Size.Height);
        OnDisplayChanged();
      }
    }

    /// <summary>
    /// Converts Value into tree form before the base processing runs. Lists arrive as a twig and
    /// become a one-twig tree. Range results are already trees and pass through as they are.
    /// Anything else, including a null Value, becomes a single pear.
    /// </summary>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      switch (Value)
      {
        case ITwig twig:
          intermediateResult.SetTree(Garden.ITreeFromITwigs(new[] { twig }));
          break;
        case ITree tree:
          intermediateResult.SetTree(tree);
          break;
        default:
          // A value that is already a pear, such as geometry found from a Rhino id, is used as it
          // is, so its id metadata is kept instead of being wrapped again.
          var pear = Value as IPear ?? Garden.IPear(Value);
          intermediateResult.SetTree(Garden.ITreeFromIPears(new[] { pear }));
          break;
      }

      return base.ProcessResult(solution, intermediateResult);
    }

    /// <summary>
    /// The text exactly as it was typed, untrimmed; it is the only content that gets serialised.
    /// </summary>
    public string Text { get; private set; }

    /// <summary>
    /// The parsed result of Text. It is null for empty text or for "null", and otherwise is
    /// whatever type the winning interpreter produced.
    /// </summary>
    public object Value { get; private set; }

    public void AssignTextAndValue(string text)
    {
      // Empty text skips parsing entirely, resetting Access to a single item and expiring.
      if (string.IsNullOrEmpty(text))
      {
        Text = string.Empty;
        Value = null;
        Access = Access.Item;
        Expire();
        return;
      }

      // Text keeps the input untouched, while Interpret works on a trimmed copy.
      Text = text;
      var parser = Interpret(text, Parsers, out var value);
      switch (parser)
      {
        // Both the Guids and the Objects interpreters produce a Guid. When the active Rhino
        // document holds an object with that id, the Guid is replaced by a geometry pear;
        // otherwise the bare Guid stays as the value.
        case Parser.Guids:
        case Parser.Objects:
        {
          var id = (Guid)value;
          var pear = RhinoObjectIdToPear(id);
          if (pear != null) value = pear;
          break;
        }
      }

      Value = value;
      // Only list results are twigs, so only they switch the parameter to twig access; every other
      // type, including range trees, uses item access.
      Access = value is ITwig ? Access.Twig : Access.Item;
      Expire();
    }

    /// <summary>
    /// Returns null when there is no active document, when the id is not found, or when the object
    /// type is not one of the listed cases. Each pear carries the id as metadata. Curves are
    /// narrowed to the most specific type available: LineCurve gives Line, PolylineCurve gives
    /// Polyline, ArcCurve gives Arc, and anything else stays a generic Curve.
    /// </summary>
    private static IPear RhinoObjectIdToPear(Guid id)
    {
      var doc = RhinoDoc.ActiveDoc;
      if (doc == null) return null;

      var obj = doc.Objects.Find(id);
      if (obj == null) return null;

      var meta = MetaData.Empty.Add(StandardNames.Rhino.Id, id);
      switch (obj.ObjectType)
      {
        case Rhino.DocObjects.ObjectType.Point:
          return new Pear<Point3d>(((Rhino.Geometry.Point) obj.Geometry).Location, meta);
        case Rhino.DocObjects.ObjectType.Curve:
          var curve = (Rhino.Geometry.Curve) obj.Geometry;
          if (curve is LineCurve lc) return new Pear<Line>(lc.Line, meta);
          if (curve is PolylineCurve pc) return new Pear<Polyline>(pc.ToPolyline(), meta);
          if (curve is ArcCurve ac) return new Pear<Arc>(ac.Arc, meta);
          return new Pear<Rhino.Geometry.Curve>(curve, meta);
        case Rhino.DocObjects.ObjectType.Surface:
        // Surfaces and polysurfaces are both cast directly to Brep, while extrusions need an
        // explicit ToBrep conversion.
        case Rhino.DocObjects.ObjectType.PolysrfFilter:
          return new Pear<Brep>((Brep) obj.Geometry, meta);
        case Rhino.DocObjects.ObjectType.Extrusion:
          return new Pear<Brep>(((Rhino.Geometry.Extrusion) obj.Geometry).ToBrep(), meta);
        case Rhino.DocObjects.ObjectType.SubD:
          return new Pear<SubD>((SubD) obj.Geometry, meta);
        case Rhino.DocObjects.ObjectType.Mesh:
          return new Pear<Rhino.Geometry.Mesh>((Rhino.Geometry.Mesh) obj.Geometry, meta);
      }

      return null;
    }

    /// <summary>
    /// Setting these flags does not reparse Text by itself; UpdateParserFlag calls
    /// AssignTextAndValue after each change.
    /// </summary>
    public Parser Parsers { get; set; }

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendParsers(panel);
    }

    /// <summary>
    /// Builds four bars of push toggles. Each toggle starts in the state of its flag and routes
    /// clicks to UpdateParserFlag with that same flag. Ranges and Nulls have no toggle here, so
    /// they keep whatever state the constructor or the stored file gave them.
    /// </summary>
    private void AppendParsers(InputPanel panel)
    {
      bool On(Parser flag) => Parsers.HasFlag(flag);
      // @formatter:off
      using (panel.BeginCategory("Parsers"))
      {
        var numericBar = new Bar { ElementHeight = 24 };
        numericBar.AddPushOption(StandardIcons.Parameters.Boolean(), @"Numeric.Booleans//Try and interpret contents as a boolean value. Possible constants include 'true', 'false', 'yes', and 'no'.", On(Parser.Booleans), x => UpdateParserFlag(x, Parser.Booleans), Keys.None).OnColour = OpenColor.Cyan5;
        numericBar.AddPushOption(StandardIcons.Parameters.Numeric(), @"Numeric.Numbers//Try and interpret contents as a numeric value. Use decimal points to force non-integer numbers.", On(Parser.Numbers), x => UpdateParserFlag(x, Parser.Numbers), Keys.None).OnColour = OpenColor.Cyan4;
        numericBar.AddPushOption(StandardIcons.Parameters.Angle(), @"Numeric.Angles//Try and interpret contents as an angle value. Suffix a number with an angular unit such as 'deg', 'degrees' or 'rad'.", On(Parser.Angles), x => UpdateParserFlag(x, Parser.Angles), Keys.None).OnColour = OpenColor.Cyan3;
        numericBar.AddSpacer("Numeric", "Spacer");
        numericBar.AddPushOption(StandardIcons.Parameters.Function(), @"Numeric.Functions//Try and interpret contents as a univariate function of x. For example 'sin(x)' or '0.3*x*x'", On(Parser.Functions), x => UpdateParserFlag(x, Parser.Functions), Keys.None).OnColour = OpenColor.Cyan2;
        panel.Add(new BarControl(numericBar));

        var vectorBar = new Bar { ElementHeight = 24 };
        vectorBar.AddPushOption(StandardIcons.Parameters.Interval(), @"Vectors.Intervals//Try and interpret contents as a numeric interval. Intervals can be written in the form '(4, 9)' or '2 to 5.5'.", On(Parser.Intervals), x => UpdateParserFlag(x, Parser.Intervals), Keys.None).OnColour = OpenColor.Teal5;
        vectorBar.AddSpacer("Vectors", "Spacer");
        vectorBar.AddPushOption(StandardIcons.Parameters.Vector(), @"Vectors.Vectors//Try and interpret contents as a three-dimensional vector. The standard world vectors 'x', '-y', etc. are supported, as well as vectors in the form (4, 6, -2) and vec(0.2, 0.1, 0.0).", On(Parser.Vectors), x => UpdateParserFlag(x, Parser.Vectors), Keys.None).OnColour = OpenColor.Teal4;
        vectorBar.AddPushOption(StandardIcons.Parameters.Point(), @"Vectors.Points//Try and interpret contents as a three-dimensional point. Points are denoted using three comma separated numbers surrounded by parentheses.", On(Parser.Points), x => UpdateParserFlag(x, Parser.Points), Keys.None).OnColour = OpenColor.Teal3;
        vectorBar.AddPushOption(StandardIcons.Parameters.Plane(), @"Vectors.Planes//Try and interpret contents as a three-dimensional plane. Only the standard word planes 'XY', 'YZ' etc. are supported.", On(Parser.Planes), x => UpdateParserFlag(x, Parser.Planes), Keys.None).OnColour = OpenColor.Teal2;
        panel.Add(new BarControl(vectorBar));

        var timeBar = new Bar { ElementHeight = 24 };
        timeBar.AddPushOption(StandardIcons.Parameters.Time(), @"Time.Times//Try and interpret contents as a time value.", On(Parser.Times), x => UpdateParserFlag(x, Parser.Times), Keys.None).OnColour = OpenColor.Lime5;
        timeBar.AddPushOption(StandardIcons.Parameters.Date(), @"Time.Dates//Try and interpret contents as a date value.", On(Parser.Dates), x => UpdateParserFlag(x, Parser.Dates), Keys.None).OnColour = OpenColor.Lime4;
        timeBar.AddSpacer();
        timeBar.AddPushOption(StandardIcons.Parameters.Surface(), @"ID.Object Names//Try and interpret contents as a reference to a named Rhino object.", On(Parser.Objects), x => UpdateParserFlag(x, Parser.Objects), Keys.None).OnColour = OpenColor.Lime3;
        timeBar.AddPushOption(StandardIcons.Parameters.Guid(), @"ID.Identifiers//Try and interpret contents as a 128-bit identifier.", On(Parser.Guids), x => UpdateParserFlag(x, Parser.Guids), Keys.None).OnColour = OpenColor.Lime2;
        panel.Add(new BarControl(timeBar));

        var colourBar = new Bar { ElementHeight = 24 };
        colourBar.AddPushOption(StandardIcons.Parameters.Colour(), @"Colour.Colours//Try and interpret contents as a colour. Both named colours such as 'cyan' and 'Orange8' and channel notation 'rgb(0.3, 0.5, 1.0)' are supported.", On(Parser.Colours), x => UpdateParserFlag(x, Parser.Colours), Keys.None).OnColour = OpenColor.Yellow5;
        colourBar.AddPushOption(StandardIcons.Parameters.Gradient(), @"Colour.Gradients//Try and interpret contents as a colour gradient.", On(Parser.Gradients), x => UpdateParserFlag(x, Parser.Gradients), Keys.None).OnColour = OpenColor.Yellow4;
        colourBar.AddSpacer();
        colourBar.AddPushOption(StandardIcons.Parameters.Tuple(), @"Sets.Tuples//Try and interpret contents as a tuple of values. Tuples consist of comma separated named values surrounded by curly braces such as '{a:3, b:false, x:(4, 6, 2)}'", On(Parser.Tuples), x => UpdateParserFlag(x, Parser.Tuples), Keys.None).OnColour = OpenColor.Orange5;
        colourBar.AddPushOption(StandardIcons.Parameters.Lambda(), @"Sets.Lists//Try and interpret contents as a list of values. Lists consist of comma separated values surrounded by square brackets such as '[3, 5, true, yellow]'", On(Parser.Lists), x => UpdateParserFlag(x, Parser.Lists), Keys.None).OnColour = OpenColor.Orange4;
        panel.Add(new BarControl(colourBar));
      }
      // @formatter:on
    }

    /// <summary>
    /// Records an undo step, flips one flag on or off, reparses the current text under the new
    /// flags and restarts the solution.
    /// </summary>
    private void UpdateParserFlag(bool state, Parser flag)
    {
      void TrackUndo(VerbNoun name) => Document?.Undo.Do(name, new PropertyAction(this, nameof(Parsers), Effects.ExpireSolution));

      if (state)
      {
        // The undo record is created while Parsers still holds its previous value, before the flag
        // is altered.
        TrackUndo(("Enable", flag.ToString()));
        Parsers |= flag;
      }
      else
      {
        TrackUndo(("Disable", flag.ToString()));
        Parsers &= ~flag;
      }

      // Reparses the existing Text so that Value and Access reflect the new set of
      // interpretations.
      AssignTextAndValue(Text);
      Document?.Solution.Start();
    }

    /// <summary>
    /// Returns the interpreter that produced the value; null, quoted and fallback results all
    /// report Text. The order of the checks is the precedence. With all flags on, "true" is a
    /// boolean before it can be anything else, and "x" becomes the world X vector rather than the
    /// identity function, because Vectors is tried before Functions. Likewise "(4, 6, -2)" fails as
    /// an interval and is then taken as a point before Vectors is reached.
    /// </summary>
    public static Parser Interpret(string text, Parser parsers, out object value)
    {
      value = text;
      if (string.IsNullOrWhiteSpace(text))
      {
        // Whitespace-only input yields an empty string, not null; only AssignTextAndValue maps
        // truly empty text to a null Value.
        value = string.Empty;
        return Parser.Text;
      }

      if (parsers.HasFlag(Parser.Nulls) && string.Equals(text.Trim(), "null", StringComparison.OrdinalIgnoreCase))
      {
        value = null;
        return Parser.Text;
      }

      var name = text.Trim();
      var first = name[0];
      var last = name[name.Length - 1];

      // A leading quote forces plain text, and a closing quote is optional. Whitespace inside the
      // quotes is kept, so the input "  \" a \"  " gives " a ".
      if (first == '\"')
      {
        name = name.Substring(1);

        if (name.EndsWith("\""))
          name = name.Substring(0, name.Length - 1);

        value = name;
        return Parser.Text;
      }

      // List elements are parsed with Lists removed from the flags, so an element that is itself
      // bracketed is not parsed as a nested list.
      if (parsers.HasFlag(Parser.Lists) && 
          first == '[' && last == ']' &&
          InterpretList(name, parsers & ~Parser.Lists, out var list))
      {
        value = list;
        return Parser.Lists;
      }

      // Tuple contents are handed on with Lists removed from the flags and Tuples still set.
      if (parsers.HasFlag(Parser.Tuples) &&
          first == '{' && last == '}' &&
          InterpretTuple(name, parsers & ~Parser.Lists, out var tuple))
      {
        value = tuple;
        return Parser.Tuples;
      }

      // Ranges are tried before booleans and numbers, so text matching the range pattern is never
      // offered to the number parsers.
      if (parsers.HasFlag(Parser.Ranges) &&
          InterpretRange(name, out var range))
      {
        value = range;
        return Parser.Ranges;
      }

      if (parsers.HasFlag(Parser.Booleans) &&
          InterpretBoolean(name, out var b))
      {
        value = b;
        return Parser.Booleans;
      }

      // A decimal point decides which numeric form is tried first. "5.0" contains a dot and
      // becomes a double. "5" has no dot, so it is tried as a BigInteger first, simplified, and
      // only falls back to double if the integer parse fails.
      if (parsers.HasFlag(Parser.Numbers))
      {
        // Prioritize double precision
        if (name.Contains("."))
        {
          if (InterpretNumber(name, out var d))
          {
            value = d;
            return Parser.Numbers;
          }

          if (InterpretInteger(name, out var bi))
          {
            value = bi.Simplify();
            return Parser.Numbers;
          }
        }
        else
        {
          if (InterpretInteger(name, out var bi))
          {
            value = bi.Simplify();
            return Parser.Numbers;
          }

          if (InterpretNumber(name, out var d))
          {
            value = d;
            return Parser.Numbers;
          }
        }
      }
      
      if (parsers.HasFlag(Parser.Angles) &&
          InterpretAngle(name, out var angle))
      {
        value = angle;
        return Parser.Angles;
      }

      if (parsers.HasFlag(Parser.Times) &&
          InterpretTime(name, out var timeSpan))
      {
        value = timeSpan;
        return Parser.Times;
      }

      if (parsers.HasFlag(Parser.Dates) &&
          InterpretDate(name, out var dateTime))
      {
        value = dateTime;
        return Parser.Dates;
      }

      if (parsers.HasFlag(Parser.Intervals) &&
          InterpretInterval(name, out var interval))
      {
        value = interval;
        return Parser.Intervals;
      }

      if (parsers.HasFlag(Parser.Points) && 
          InterpretPoint( name, out var point))
      {
        value = point;
        return Parser.Points;
      }

      if (parsers.HasFlag(Parser.Vectors) &&
          InterpretVector(name, out var vector))
      {
        value = vector;
        return Parser.Vectors;
      }

      if (parsers.HasFlag(Parser.Planes) &&
          InterpretPlane( name, out var plane))
      {
        value = plane;
        return Parser.Planes;
      }

      if (parsers.HasFlag(Parser.Guids) &&
          InterpretGuid(name, out var guid))
      {
        value = guid;
        return Parser.Guids;
      }

      if (parsers.HasFlag(Parser.Objects) &&
          InterpretObject(name, out var oid))
      {
        value = oid;
        return Parser.Objects;
      }

      if (parsers.HasFlag(Parser.Colours) && 
          InterpretColour(name, out var colour))
      {
        value = colour;
        return Parser.Colours;
      }

      if (parsers.HasFlag(Parser.Gradients) &&
          InterpretGradient(name, out var stops))
      {
        value = stops;
        return Parser.Gradients;
      }

      if (parsers.HasFlag(Parser.Functions) &&
          InterpretFunction(name, out var function))
      {
        value = function;
        return Parser.Functions;
      }

      // The unquoted fallback returns the trimmed text, unlike the quoted branch, which keeps
      // inner whitespace.
      value = text.Trim();
      return Parser.Text;
    }
    
    /// <summary>
    /// Matching is case-insensitive through ToLowerInvariant, and only these six words are
    /// accepted. "1" and "0" are not booleans here, so they fall through to the number parsers.
    /// </summary>
    private static bool InterpretBoolean(string text, out bool value)
    {
      switch (text.ToLowerInvariant())
      {
        case "no":
        case "off":
        case "false":
          value = false;
          return true;
        case "yes":
        case "on":
        case "true":
          value = true;
          return true;
        default:
          value = false;
          return false;
      }
    }

    /// <summary>
    /// Both numeric helpers forward to Maths.Parse; the overload is picked by the out type, double
    /// here and BigInteger below.
    /// </summary>
    private static bool InterpretNumber(string text, out double value)
    {
      return Maths.Parse(text, out value);
    }

    private static bool InterpretInteger(string text, out BigInteger value)
    {
      return Maths.Parse(text, out value);
    }

    private static bool InterpretAngle(string text, out Angle value)
    {
      return Angle.TryParse(text, out value);
    }

    /// <summary>
    /// The named meal words map to fixed hours after midnight, for example "elevenses" gives
    /// 11:00:00. Any other text goes to TimeSpan.TryParse with current-culture rules. By those
    /// rules a bare "12" would mean twelve days, but that text only gets here when Numbers is off.
    /// </summary>
    private static bool InterpretTime(string text, out TimeSpan value)
    {
      if (string.Equals(text, "breakfast", StringComparison.OrdinalIgnoreCase))
      {
        value = TimeSpan.FromHours(7.0);
        return true;
      }
      if (string.Equals(text, "second breakfast", StringComparison.OrdinalIgnoreCase))
      {
        value = TimeSpan.FromHours(9.0);
        return true;
      }
      if (string.Equals(text, "elevenses", StringComparison.OrdinalIgnoreCase))
      {
        value = TimeSpan.FromHours(11.0);
        return true;
      }
      if (string.Equals(text, "noon", StringComparison.OrdinalIgnoreCase))
      {
        value = TimeSpan.FromHours(12.0);
        return true;
      }
      if (string.Equals(text, "lunch", StringComparison.OrdinalIgnoreCase) ||
          string.Equals(text, "luncheon", StringComparison.OrdinalIgnoreCase))
      {
        value = TimeSpan.FromHours(13.0);
        return true;
      }
      if (string.Equals(text, "dinner", StringComparison.OrdinalIgnoreCase))
      {
        value = TimeSpan.FromHours(18.0);
        return true;
      }
      if (string.Equals(text, "supper", StringComparison.OrdinalIgnoreCase))
      {
        value = TimeSpan.FromHours(21.0);
        return true;
      }

      if (TimeSpan.TryParse(text, out value))
        return true;
      
      value = default;
      return false;
    }

    /// <summary>
    /// "now" and "utcnow" keep the clock time, while "today", "yesterday" and "tomorrow" give local
    /// midnight. All of them are evaluated at parse time, so the stored value stays fixed until the
    /// text is reparsed by a flag toggle, an edit or a load.
    /// </summary>
    private static bool InterpretDate(string text, out DateTime value)
    {
      if (string.Equals(text, "now", StringComparison.OrdinalIgnoreCase))
      {
        value = DateTime.Now;
        return true;
      }

      if (string.Equals(text, "utcnow", StringComparison.OrdinalIgnoreCase))
      {
        value = DateTime.UtcNow;
        return true;
      }

      if (string.Equals(text, "today", StringComparison.OrdinalIgnoreCase))
      {
        var now = DateTime.Now;
        value = new DateTime(now.Year, now.Month, now.Day);
        return true;
      }

      if (string.Equals(text, "yesterday", StringComparison.OrdinalIgnoreCase))
      {
        var now = DateTime.Now;
        value = new DateTime(now.Year, now.Month, now.Day) - TimeSpan.FromDays(1.0);
        return true;
      }

      if (string.Equals(text, "tomorrow", StringComparison.OrdinalIgnoreCase))
      {
        var now = DateTime.Now;
        value = new DateTime(now.Year, now.Month, now.Day) + TimeSpan.FromDays(1.0);
        return true;
      }

      if (DateTime.TryParse(text, out value))
        return true;

      value = default;
      return false;
    }
    
    private static bool InterpretPoint(string text, out Point3d value)
    {
      if (string.Equals(text, "origin", StringComparison.OrdinalIgnoreCase))
      {
        value = Point3d.Origin;
        return true;
      }

      // The prefix checks run in sequence on the shortened text. Tracing "pt: 1, 2": "pt" is
      // removed, the ": " is trimmed away and InterpretCoordinate yields the point (1, 2, 0).
      if (text.StartsWith("point", StringComparison.OrdinalIgnoreCase))
        text = text.Substring(5);
      if (text.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
        text = text.Substring(2);
      if (text.StartsWith("p", StringComparison.OrdinalIgnoreCase))
        text = text.Substring(1);

      // Trim runs before TrimStart, so a space after ':' or '=' survives. That is harmless because
      // InterpretCoordinate trims each part.
      text = text.Trim().TrimStart(':', '=');
      
      if (InterpretCoordinate(text, out var x, out var y, out var z))
      {
        value = new Point3d(x, y, z);
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// The world axis names and their negations are matched case-insensitively first. Otherwise one
    /// of the prefixes "vector", "vec" or "v" is removed and the rest is read as coordinates, so
    /// "vec(0.2, 0.1, 0.0)" gives that vector.
    /// </summary>
    private static bool InterpretVector(string text, out Vector3d value)
    {
      switch (text.ToLowerInvariant())
      {
        case "xaxis":
        case "x-axis":
        case "x":
          value = Vector3d.XAxis;
          return true;

        case "-xaxis":
        case "-x":
        case "-x-axis":
          value = -Vector3d.XAxis;
          return true;

        case "yaxis":
        case "y-axis":
        case "y":
          value = Vector3d.YAxis;
          return true;

        case "-yaxis":
        case "-y":
        case "-y-axis":
          value = -Vector3d.YAxis;
          return true;

        case "zaxis":
        case "z-axis":
        case "z":
          value = Vector3d.ZAxis;
          return true;

        case "-zaxis":
        case "-z":
        case "-z-axis":
          value = -Vector3d.ZAxis;
          return true;
      }

      if (text.StartsWith("vector", StringComparison.OrdinalIgnoreCase))
        text = text.Substring(6);
      if (text.StartsWith("vec", StringComparison.OrdinalIgnoreCase))
        text = text.Substring(3);
      if (text.StartsWith("v", StringComparison.OrdinalIgnoreCase))
        text = text.Substring(1);

      text = text.Trim().TrimStart(':', '=');
      
      if (InterpretCoordinate(text, out var x, out var y, out var z))
      {
        value = new Vector3d(x, y, z);
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Surrounding parentheses are optional. Exactly two or three comma-separated numbers are
    /// required, and z defaults to zero: "1,2" gives (1, 2, 0), while "1,2,3,4" fails. Every output
    /// is zero when the count is wrong or either of the first two numbers fails.
    /// </summary>
    private static bool InterpretCoordinate(string text, out double x, out double y, out double z)
    {
      if (text.StartsWith("(") && text.EndsWith(")"))
      {
        text = text.Substring(1, text.Length - 2);
      }

      var parts = text.Split(',');
      if (parts.Length >= 2 && parts.Length <= 3 &&
          InterpretNumber(parts[0].Trim(), out x) &&
          InterpretNumber(parts[1].Trim(), out y))
      {
        z = 0.0;
        if (parts.Length == 3 && !InterpretNumber(parts[2].Trim(), out z))
        {
          return false;
        }

        return true;
      }

      x = 0.0;
      y = 0.0;
      z = 0.0;
      return false;
    }

    /// <summary>
    /// Names are matched case-insensitively. The xz, yx and zy planes are built at the origin, with
    /// the first named axis as the plane's X direction and the second as its Y direction.
    /// </summary>
    private static bool InterpretPlane(string text, out Plane value)
    {
      switch (text.ToLowerInvariant())
      {
        case "xy":
        case "world":
        case "worldxy":
          value = Plane.WorldXY;
          return true;
        case "xz":
        case "worldxz":
          value = new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis);
          return true;
        case "yx":
        case "worldyx":
          value = new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.XAxis);
          return true;
        case "yz":
        case "worldyz":
          value = Plane.WorldYZ;
          return true;
        case "zx":
        case "worldzx":
          value = Plane.WorldZX;
          return true;
        case "zy":
        case "worldzy":
          value = new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.YAxis);
          return true;
        default:
          value = default;
          return false;
      }
    }

    /// <summary>
    /// The comma form needs exactly two numbers. The word form needs " to " with spaces, appearing
    /// after the first character. The endpoints are not reordered, so "9, 4" gives an interval that
    /// starts at 9 and ends at 4.
    /// </summary>
    private static bool InterpretInterval(string text, out Interval value)
    {
      text = text.RemoveSurroundingBraces();

      if (text.Contains(","))
      {
        var parts = text.Split(',');
        if (parts.Length == 2 &&
            InterpretNumber(parts[0].Trim(), out var num0) &&
            InterpretNumber(parts[1].Trim(), out var num1))
        {
          value = new Interval(num0, num1);
          return true;
        }
      }

      var toIndex = text.IndexOf(" to ", StringComparison.OrdinalIgnoreCase);
      if (toIndex > 0)
      {
        var left = text.Substring(0, toIndex);
        var right = text.Substring(toIndex + 4);
        if (InterpretNumber(left.Trim(), out var num0) &&
            InterpretNumber(right.Trim(), out var num1))
        {
          value = new Interval(num0, num1);
          return true;
        }
      }
      
      value = default;
      return false;
    }

    private static bool InterpretGuid(string text, out Guid value)
    {
      return Guid.TryParse(text, out value);
    }

    /// <summary>
    /// Scans every active, locked, hidden and normal object that has a name, and sorts matches into
    /// four tiers: exact name, case-insensitive name, wildcard, and case-insensitive wildcard.
    /// Within a tier a later object overwrites an earlier match. The assignments after the loop
    /// then let a stronger tier override a weaker one. Only the id is returned; AssignTextAndValue
    /// turns it into geometry.
    /// </summary>
    private static bool InterpretObject(string text, out Guid value)
    {
      value = default;

      var doc = RhinoDoc.ActiveDoc;
      if (doc == null) return false;

      var case0 = Guid.Empty;
      var case1 = Guid.Empty;
      var case2 = Guid.Empty;
      var case3 = Guid.Empty;

      var settings = new ObjectEnumeratorSettings
      {
        ActiveObjects = true, 
        LockedObjects = true, 
        HiddenObjects = true, 
        NormalObjects = true
      };

      foreach(var rhinoObject in doc.Objects.GetObjectList(settings))
      {
        var name = rhinoObject.Attributes.Name;
        if (string.IsNullOrEmpty(name))
          continue;

        if (string.Equals(text, name, StringComparison.Ordinal))
          case0 = rhinoObject.Id;
        else if (string.Equals(text, name, StringComparison.OrdinalIgnoreCase))
          case1 = rhinoObject.Id;
        else if (name.WildcardMatch(text, StringComparison.Ordinal))
          case2 = rhinoObject.Id;
        else if (name.WildcardMatch(text, StringComparison.OrdinalIgnoreCase))
          case3 = rhinoObject.Id;
      }

      if (case3 != default) value = case3;
      if (case2 != default) value = case2;
      if (case1 != default) value = case1;
      if (case0 != default) value = case0;
      return value != default;
    }

    private static bool InterpretColour(string text, out Colour value)
    {
      // A parse result other than the default counts as success, and HDR channel values are
      // allowed. On failure the output colour is null.
      if (ColourConversions.TryParseColour(text, out var result, allowHdr: true) != default(ColourConversions.ParseResult))
      {
        value = Colour.FromEto(result);
        return true;
      }

      value = null;
      return false;
    }

    private static bool InterpretGradient(string text, out Gradient value)
    {
      return Gradient.TryParse(text, out value);
    }

    /// <summary>
    /// The MathNet infix parser is tried first, with any exceptions swallowed, and its result is
    /// converted through ToFunction. If that parse or conversion fails, the Grasshopper expression
    /// engine is tried instead, and its result is accepted only when "x" is the only undeclared
    /// name. For example, "a*x" parses as infix, but ToFunction rejects the identifier "a"; the
    /// expression fallback then sees the undeclared "a" and returns false.
    /// </summary>
    private static bool InterpretFunction(string text, out Function function)
    {
      function = null;

      try
      {
        var pf = MathNet.Symbolics.Infix.TryParse(text);
        var e = pf?.Value;
        if (e != null)
        {
          function = ToFunction(e);
          if (function != null) return true;
        }
      }
      catch
      {
        // Ignored intentionally, the infix parser has a tendency to throw
      }

      var erhino = Grasshopper.Expressions.Expression.TryCreate(text);
      if (erhino != null)
      {
        foreach (var und in erhino.Undeclareds)
        {
          if (!string.Equals(und, "x", StringComparison.Ordinal))
            return false;
        }

        function = new ExpressionFunction(erhino);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Recursively maps a symbolic expression onto function objects and returns null for any shape
    /// it cannot express. Only sums and products of exactly two terms are handled, so a longer sum
    /// or product fails here and the text is left to the expression fallback. The only identifiers
    /// accepted are x, e and pi.
    /// </summary>
    private static Function ToFunction(Expression expression)
    {
      // x
      if (IsJustX(expression))
        return new IdentityFunction();

      // identifiers
      if (expression is Expression.Identifier i)
      {
        switch (i.Item.Item.Trim().ToLowerInvariant())
        {
          case "e":
            return new ScalarFunction(Math.E);
          case "pi":
          case "π":
            return new ScalarFunction(Math.PI);
          default:
            return null;
        }
      }

      // constants
      if (expression is Expression.Constant c)
      {
        if (c.Item.IsE)
          return new ScalarFunction(Math.E);
        if (c.Item.IsPi)
          return new ScalarFunction(Math.PI);
        return null;
      }

      // numbers
      if (expression is Expression.Number n)
      {
        // Exact numbers are converted to double, so exact rational values lose precision at this
        // step.
        return new ScalarFunction((double) n.Item);
      }

      if (expression is Expression.Approximation a)
      {
        if (a.Item.IsReal)
          return new ScalarFunction(a.Item.RealValue);
        return null;
      }

      // sum
      if (expression is Expression.Sum sum)
      {
        if (sum.Item.Length == 2)
        {
          var f0 = ToFunction(sum.Item[0]);
          var f1 = ToFunction(sum.Item[1]);
          if (f0 != null && f1 != null)
            return new AdditionFunction(f0, f1);
        }
        return null;
      }

      // product
      if (expression is Expression.Product prod)
      {
        if (prod.Item.Length == 2)
        {
          var f0 = ToFunction(prod.Item[0]);
          var f1 = ToFunction(prod.Item[1]);
          if (f0 != null && f1 != null)
            return new MultiplicationFunction(f0, f1);
        }
        return null;
      }

      // power
      if (expression is Expression.Power pow)
      {
        // (function)^(scalar)

        var b = ToFunction(pow.Item1);
        if (b == null)
          return null;
        
        // The exponent must reduce to a constant. An exponent of -1 becomes the reciprocal 1/b, 0
        // becomes the constant 1, 1 returns the base itself, and any other constant gives a
        // general power. A variable exponent, as in 2^x, returns null.
        var ep = ToFunction(pow.Item2);
        if (ep is ScalarFunction e)
        {
          if (e.A == -1.0)
            return new DivisionFunction(1.0, b);
          if (e.A == 0.0)
            return new ScalarFunction(1.0);
          if (e.A == 1.0)
            return b;

          return new ExponentiationFunction(b, ep);
        }
        return null;
      }

      // function
      if (expression is Expression.Function fun)
      {
        // Only abs, sin and cos are supported. Sine and cosine of plain x map directly, other
        // arguments are chained inside them, and any other function gives null.
        var o = fun.Item1;
        if (o.IsAbs)
        {
          var p = ToFunction(fun.Item2);
          if (p != null) return new AbsoluteFunction(p, 0.0);
        }
        else if (o.IsSin)
        {
          if (IsJustX(fun.Item2))
            return new SineFunction();
          var p = ToFunction(fun.Item2);
          if (p != null) return new ChainFunction(new SineFunction(), p);
        }
        else if (o.IsCos)
        {
          if (IsJustX(fun.Item2))
            return new CosineFunction();
          var p = ToFunction(fun.Item2);
          if (p != null) return new ChainFunction(new CosineFunction(), p);
        }
      }

      return null;
    }

    /// <summary>
    /// Only lowercase "x" counts; after trimming, "X" is treated as an unknown identifier.
    /// </summary>
    private static bool IsJustX(Expression expression)
    {
      return expression is Expression.Identifier i && string.Equals(i.Item.Item.Trim(), "x", StringComparison.Ordinal);
    }

    /// <summary>
    /// The wildcard check requires at least one character before "..". Integer arrays are preferred
    /// over double arrays, and any parse exception is treated as no match. The result is a tree,
    /// which ProcessResult passes through unchanged.
    /// </summary>
    private static bool InterpretRange(string text, out ITree range)
    {
      if (text.WildcardMatch("?*..*"))
      {
        try
        {
          Range.ParseRangeExpression(text, out var intArrays, out var doubleArrays);
          if (intArrays != null)
          {
            range = Garden.TreeFromArrays(intArrays);
            return true;
          }

          if (doubleArrays != null)
          {
            range = Garden.TreeFromArrays(doubleArrays);
            return true;
          }
        }
        catch
        {
          // Intentionally ignored, interpretation error
        }
      }
      range = null;
      return false;
    }

    /// <summary>
    /// Always succeeds once the brackets match, because each element that fails every interpreter
    /// still becomes text. Commas inside string literals, block comments, parentheses and square
    /// brackets are masked, so "[3, (1,2), true]" splits into three elements. An empty list "[]"
    /// yields one element holding an empty string.
    /// </summary>
    private static bool InterpretList(string text, Parser interpretations, out ITwig list)
    {
      list = null;

      text = text.Trim();
      if (text[0] != '[' || text[text.Length - 1] != ']')
        return false;

      text = text.Substring(1, text.Length - 2);

      var mask = Prose.MaskString(text, Prose.MaskPattern.CsStringLiteral, Prose.MaskPattern.CsBlockComment, Prose.MaskPattern.Parentheses, Prose.MaskPattern.SquareBrackets);
      var indices = text.FindAll(mask, ',');

      string[] parts;
      if (indices.Length == 0)
        parts = new[] { text };
      else
        parts = text.Split(indices, SplitOptions.SegmentsBetweenIndices);

      var pears = new IPear[parts.Length];
      for (var i = 0; i < parts.Length; i++)
      {
        Interpret(parts[i], interpretations, out var value);
        pears[i] = Garden.IPear(value);
      }
      list = Garden.ITwigFromPears(pears);
      return true;
    }

    private static bool InterpretTuple(string text, Parser interpretations, out NTuple tuple)
    {
      return NTuple.TryParse(text, interpretations, out tuple);
    }

    #region IO

    /// <summary>
    /// The base reads the shared state, then the flags are restored with Nulls forced on. Value is
    /// then rebuilt by reparsing the stored text, so object names, ids and words such as "today"
    /// are resolved against the document and clock at load time.
    /// </summary>
    public ValueObject(IReader reader) : base(reader)
    {
      var flags = reader.Integer32(nameof(Parsers));
      Parsers = (Parser)flags;
      Parsers |= Parser.Nulls; // Make sure nulls are always parsed.

      AssignTextAndValue(reader.String(nameof(Text)));
    }

    /// <summary>
    /// Writes only the text, with null stored as empty, and the flags as an integer. Value is never
    /// written, because the reader constructor reparses it from Text.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String(nameof(Text), Text ?? string.Empty);
      writer.Integer32(nameof(Parsers), (int) Parsers);
    }

    #endregion
  }
}
