/*
 * A borderless popup that opens at a point on a canvas and turns typed text into a document object
 * to place there. Each keystroke reruns the search: the text is first tested against a chain of
 * shortcut parsers, and the first to recognise it supplies a ready-made object such as a value,
 * slider, colour swatch, point or trig component. Proxy search matches fill the rest of the list.
 * Enter or a mouse click drops the indicated object at the content point fixed when the popup
 * opened and starts a solution. Pressing Escape, or losing focus, closes the popup.
 */
using System;
using System.Linq;
using System.Numerics;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters.Special;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Numeric;
using Grasshopper.UI.Flex;
using Grasshopper.Undo;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.UI.Canvas
{
  public sealed class PopupInstantiatorForm : Form
  {
    /// <summary>
    /// Canvas that supplies the coordinate mapping, the skin used to size value objects, and the
    /// document that receives the dropped object.
    /// </summary>
    readonly Canvas       _canvas;
    /// <summary>
    /// Anchor in control coordinates; it is mapped to screen coordinates again on every resize, so
    /// the popup stays centred on it.
    /// </summary>
    readonly PointF       _controlPoint;
    /// <summary>
    /// Document position for the dropped object, mapped once at construction, so later canvas
    /// changes do not move the drop point.
    /// </summary>
    readonly PointF       _contentPoint;
    readonly TextBox      _searchBox;
    readonly PopupSearchResults _results;

    public PopupInstantiatorForm(Canvas canvas, PointF controlPoint)
    {
      _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
      _controlPoint = controlPoint;
      // The two mappings from the control point serve different uses: content coordinates for
      // placing the object, screen coordinates for placing the window.
      _contentPoint = canvas.Map(controlPoint, CoordinateSystem.Control, CoordinateSystem.Content);

      Resizable = false;
      ShowActivated = true;
      ShowInTaskbar = false;
      WindowStyle = WindowStyle.None;

      _searchBox = CreateSearchBox();
      _results = new PopupSearchResults();
      // Any mouse press on the results list inserts whatever the list currently indicates.
      _results.MouseDown += ResultMouseDownHandler;

      Padding = 0;
      Width = 250;
      // The results list takes all spare height and the search box sits beneath it, so when the
      // popup grows the results area is what expands.
      var layout = new StackLayout(new StackLayoutItem(_results, true), new StackLayoutItem(_searchBox))
                   {
                     Spacing = 0,
                     Padding = 0,
                     Orientation = Orientation.Vertical,
                     VerticalContentAlignment = VerticalAlignment.Stretch,
                     HorizontalContentAlignment = HorizontalAlignment.Stretch
                   };

      Content = layout;
      _searchBox.Focus();

      // Clicking elsewhere dismisses the popup. InsertObject detaches this handler before it
      // closes the form itself.
      LostFocus += LostFocusHandler;
      // Sizing and placement wait until the form is shown. After that, each search and each hint
      // toggle repeats them.
      Shown += (_, _) => ResizePopup();
    }

    TextBox CreateSearchBox()
    {
      var box = new TextBox
                {
                  PlaceholderText = "Search",
                  ToolTip = "Type '?' to see shortcut notations.",
                  TextAlignment = TextAlignment.Center
                };
      box.KeyDown += TextKeyDownHandler;
      box.KeyUp += TextKeyUpHandler;
      box.TextChanged += (_sender, _e) => UpdateSearch();
      return box;
    }

    void UpdateSearch()
    {
      var text = _searchBox.Text;
      _results.Clear();
      // A recognised shortcut goes first in the list, and proxies of the same identifier are
      // removed so it is not listed twice. The total is held to twelve: if 12 proxies come back
      // and none match, 11 are kept. If one is removed, the 11 left are kept as they are.
      if (IsSpecialCode(text, out var specialOption))
      {
        _results.LoadObjects(specialOption);
        var id = IO.GetIdentifier(specialOption.GetType(), false);
        var proxies = ObjectProxies.Search(text, 12);
        proxies = proxies.RemoveAll(search => search.Contents.Id == id);
        if (proxies.Length >= 12)
          Array.Resize(ref proxies, 11);
        _results.LoadProxies(proxies);
      }
      else
        _results.LoadProxies(ObjectProxies.Search(text, 12));
      ResizePopup();
    }

    /// <summary>
    /// The parsers run in a fixed order and the first non-null result wins, so earlier ones shadow
    /// later ones. For example, text starting with a quote never reaches the colour, numeric or
    /// slider parsers. Null or empty text is never special.
    /// </summary>
    bool IsSpecialCode(string text, out IDocumentObject obj)
    {
      obj = null;
      if (string.IsNullOrEmpty(text)) return false;

      if ((obj = TryValueObject(text)) != null) return true;
      if ((obj = TryTextualValue(text)) != null) return true;
      if ((obj = TryArithmetic(text)) != null) return true;
      if ((obj = TryTrigComponent(text)) != null) return true;
      if ((obj = TryColourSwatch(text)) != null) return true;
      if ((obj = TryNumericValue(text)) != null) return true;
      if ((obj = TryCoordinateValue(text)) != null) return true;
      if ((obj = TryNumericRange(text)) != null) return true;
      if ((obj = TryNumberSlider(text)) != null) return true;
      if ((obj = TryProtractor(text)) != null) return true;

      return false;
    }

    /// <summary>
    /// Two prefixes are recognised. Text after "//" or "\\" becomes a value expression as it
    /// stands. A leading "{" has an optional trailing "}" removed and the contents wrapped in
    /// square brackets, so "{1, 2}" and "{1, 2" both become "[1, 2]".
    /// </summary>
    IDocumentObject TryValueObject(string text)
    {
      text = text.Trim();
      if (text.StartsWith("//") || text.StartsWith(@"\\"))
      {
        text = text.Substring(2).Trim();

        var node = new ValueObject("Val", text, Parser.All);
        node.ScaleToIdealWidth(_canvas.Skin);
        return node;
      }

      if (text.StartsWith("{"))
      {
        text = text.Substring(1).Trim();
        if (text.EndsWith("}"))
          text = text.Substring(0, text.Length - 1).Trim();

        // The value object receives the brace list in square-bracket form.
        text = "[" + text + "]";
        var node = new ValueObject("Val", text, Parser.All);
        node.ScaleToIdealWidth(_canvas.Skin);
        return node;
      }

      return null;
    }

    /// <summary>
    /// The text is cut after its first double quote, then every trailing quote is trimmed. So "abc"
    /// becomes abc, and "a"" becomes a. Any leading spaces before the quote are dropped by the cut.
    /// </summary>
    IDocumentObject TryTextualValue(string text)
    {
      if (!text.Trim().StartsWith("\"")) return null;
      var idx = text.IndexOf('"');
      text = text.Substring(idx + 1);
      text = text.TrimEnd('"');
      return new TextInputObject()
             {
               MultiEntry = false,
               Contents = text
             };
    }

    /// <summary>
    /// An operator must be followed by a space and then something else. A bare "+ " trims to "+"
    /// and does not match. Each operator emits the component registered under a fixed id, and the
    /// interpreted remainder becomes persistent data on its input at index 1. If no proxy has that
    /// id, null is returned and the later parsers run.
    /// </summary>
    IDocumentObject TryArithmetic(string text)
    {
      // Method that converts remainder of text into an argument object
      object Argument()
      {
        // Argument reads the captured text after it has been trimmed, and skips the operator and
        // its following space.
        if (text.Length <= 2) return null;
        ValueObject.Interpret(text.Substring(2).Trim(), Parser.All, out var value);
        return value;
      }

      text = text.Trim();
      if (text.StartsWith("+ "))
      {
        var obj = ObjectProxies.FindById(new Guid("00000000-4b09-48ad-8e17-7bf15f340f08"))?.Emit(null);
        if (obj is Components.Component cmp)
        {
          cmp.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] {Argument()});
        }
        return obj;
      }
      if (text.StartsWith("- "))
      {
        var obj = ObjectProxies.FindById(new Guid("00000000-4df7-44d6-b140-3ab347045980"))?.Emit(null);
        if (obj is Components.Component cmp)
        {
          cmp.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] {Argument()});
        }
        return obj;
      }
      if (text.StartsWith("* ") || text.StartsWith("· ") || text.StartsWith("× "))
      {
        var obj = ObjectProxies.FindById(new Guid("00000000-2183-4076-b7ae-8b24c62d7bf4"))?.Emit(null);
        if (obj is Components.Component cmp)
        {
          cmp.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] {Argument()});
        }
        return obj;
      }
      if (text.StartsWith("/ ") || text.StartsWith("÷ "))
      {
        var obj = ObjectProxies.FindById(new Guid("00000000-5c63-43e7-8740-9f9a14ed2a45"))?.Emit(null);
        if (obj is Components.Component cmp)
        {
          cmp.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] {Argument()});
        }
        return obj;
      }

      return null;
    }

    /// <summary>
    /// This accepts the text only if the parse consumes the whole string and yields a BigInteger.
    /// In that case a numeric parameter filtered to BigInteger holds the value at path zero.
    /// Anything else falls through to the later parsers.
    /// </summary>
    IDocumentObject TryNumericValue(string text)
    {
      text = text.Trim();
      if (Maths.ParseNumberAt(text, 0, out var index, out var value))
      {
        if (index == text.Length && value is BigInteger bigInteger)
        {
          var param = new NumericParameter
                      {
                        ExoticFilter = NumericFilter.BigInteger,
                        PersistentDataWeak = Tree<object>.Empty.Add(Path.Zero, bigInteger)
                      };
          return param;
        }
      }
     
      return null;
    }

    IDocumentObject TryNumericRange(string text)
    {
      text = text.Trim();
      // Text needs at least one character on each side of "..". Once that matches, this parser
      // always returns an object. If the range cannot be parsed, or gives no arrays, it returns an
      // empty integer parameter, so the slider and protractor parsers are never reached for such
      // text.
      if (!text.WildcardMatch("?*..?*")) return null;

      try
      {
        Range.ParseRangeExpression(text, out var arrI, out var arrF);
        // Integer arrays are checked before floating-point ones, so an integer parameter is built
        // when both exist.
        if (arrI != null)
        {
          return new IntegerParameter()
                 {
                   PersistentData = Garden.TreeFromArrays(arrI)
                 };
        }

        if (arrF != null)
        {
          return new NumberParameter()
                 {
                   PersistentData = Garden.TreeFromArrays(arrF)
                 };
        }
      }
      catch { /* ignored */ }
      
      return new IntegerParameter();
    }

    IDocumentObject TryCoordinateValue(string text)
    {
      text = text.Trim();
      // Parentheses produce a point parameter and square brackets a vector parameter. Both parse
      // the inner text as a Point3d, and the vector reuses its X, Y and Z.
      if (text.StartsWith("(") && text.EndsWith(")"))
      {
        text = text.Substring(1, text.Length - 2);
        if (Point3d.TryParse(text, out var pt))
        {
          var point3d = new Point3Parameter();
          point3d.Set(pt); return point3d;
        }
      }

      if (text.StartsWith("[") && text.EndsWith("]"))
      {
        text = text.Substring(1, text.Length - 2);
        if (Point3d.TryParse(text, out var vec))
        {
          var vector = new VectorParameter();
          vector.Set(new Vector3d(vec.X, vec.Y, vec.Z));
          return vector;
        }
      }

      return null;
    }

    /// <summary>
    /// UiNumber is built here as (decimals, value, lower, upper). A single number gets a range from
    /// zero to the next order of magnitude, on the side of its own sign. Zero gets 0 to 1.
    /// </summary>
    IDocumentObject TryNumberSlider(string text)
    {
      text = text.Trim();
      UiNumber ui = null;

      // Single value slider...
      if (ParseNumberIncludingDecimals(text, out var value, out var decimals))
      {
        if (value == 0.0m) ui = new UiNumber(decimals, 0, 0, 1);
        else if (value < 0.0m) ui = new UiNumber(decimals, value, -(-value.NextOrderOfMagnitude()), 0);
        else ui = new UiNumber(decimals, value, 0, value.NextOrderOfMagnitude());
      }

      // Full range slider...
      else if (text.WildcardMatch("?*<*"))
      {
        // Text that matched the '<' pattern splits into at least two parts. Four or more parts
        // leave ui null, and null is returned.
        var items = text.Split('<');
        var count = items.Length;
        switch (count)
        {
          case 1:
            return TryNumberSlider(items[0]);

          case 2:
            var condition0 = ParseNumberIncludingDecimals(items[0].Trim(), out var v2, out var b2);
            var condition1 = ParseNumberIncludingDecimals(items[1].Trim(), out var v3, out var b3);
            if (condition0 && condition1)
            {
              // Two bounds are sorted, the value starts at their midpoint, and the larger decimal
              // count is used. "5<1" gives range 1 to 5, value 3, and no decimals.
              Maths.Sort(ref v2, ref v3);
              ui = new UiNumber(Maths.Max(b2, b3), (v2+v3) / 2, v2, v3);
            }
            break;

          case 3:
            var condition00 = ParseNumberIncludingDecimals(items[0].Trim(), out var v00, out var b00);
            var condition11 = ParseNumberIncludingDecimals(items[1].Trim(), out var v11, out var b11);
            var condition22 = ParseNumberIncludingDecimals(items[2].Trim(), out var v22, out var b22);
            if (condition00 && condition11 && condition22)
            {
              // The outer bounds are sorted and the middle value is clipped into them. "0<12<10"
              // gives range 0 to 10 with value 10.
              Maths.Sort(ref v00, ref v22);
              v11 = v11.Clip(v00, v22);
              ui = new UiNumber(Maths.Max(b00, b11, b22), v11, v00, v22);
            }
            break;
        }
      }

      return ui is null ? null : new NumberSliderObject("x", ui);
    }

    /// <summary>
    /// Decimal parsing is tried first so that precision is exact. Double is the fallback and also
    /// accepts exponent forms such as "1e3". The magnitude check keeps the decimal cast from
    /// overflowing. Decimal counts are clipped to 0 through 12.
    /// </summary>
    static bool ParseNumberIncludingDecimals(string text, out decimal value, out int decimals)
    {
      if (decimal.TryParse(text, out value))
      {
        decimals = value.DecimalPrecision().Clip(0, 12);
        return true;
      }
      if (double.TryParse(text, out var fvalue) && Math.Abs(fvalue) < (double)decimal.MaxValue)
      {
        decimals = Maths.EstimateDecimals(text).Clip(0, 12);
        value = (decimal) fvalue;
        return true;
      }

      value = default;
      decimals = 0;
      return false;
    }

    IDocumentObject TryProtractor(string text)
    {
      // Only turns, degrees, seximal and radians produce a protractor. Angles of any other kind
      // return null.
      if (Angle.TryParse(text.Trim(), out var ang))
      {
        switch (ang.Kind)
        {
          case AngleKind.Turns:
          case AngleKind.Degrees:
          case AngleKind.Seximal:
          case AngleKind.Radians:
            return new ProtractorObject("ang", ang);
        }
      }

      return null;
    }

    IDocumentObject TryColourSwatch(string text)
    {
      // The parse source picks the palette name given to the swatch. Any other source yields null.
      switch (ColourConversions.TryParseColour(text.Trim(), out var col, false, false))
      {
        case ColourParseSource.Standard:
          return new ColourSwatchObject("col", col, "Standard Full", false);
        case ColourParseSource.OpenColor:
          return new ColourSwatchObject("col", col, "OpenColor", false);
        case ColourParseSource.Eto:
          return new ColourSwatchObject("col", col, "X11/Html", false);
      }

      return null;
    }

    IDocumentObject TryFunctionEditor(string text)
    {
      // Short-circuit the most common calls...
      if (!text.StartsWith("f(x)=") && !text.StartsWith("f(x) =")) return null;

      try
      {
        var index = text.IndexOf("=");
        text = text.Substring(index + 1);
        var test = text.Replace(" ", string.Empty);
        if (test.StartsWith("cos", StringComparison.OrdinalIgnoreCase))
        {
          var func = new CosineFunction();
          return new FunctionEditorObject("f", func);
        }
        if (test.StartsWith("sin", StringComparison.OrdinalIgnoreCase))
        {
           var func = new CosineFunction(1, 1, Math.PI / 2, 0);
          return new FunctionEditorObject("f", func);
        }
      }
      catch
      {
        // Ignore (if the input is INSANE)
      }

      return new FunctionEditorObject();
    }

    /// <summary>
    /// The text is matched without trimming, in lower case. Each alias is turned into its short
    /// function name. Names starting with "a" use one component id and all others use a second id.
    /// That name is passed to the proxy type's constructor.
    /// </summary>
    IDocumentObject TryTrigComponent(string text)
    {
      IDocumentObject Create(string func)
      {
        func = func.ToLowerInvariant();
        var id = func.StartsWith("a") ? new Guid("00000000-8ba3-4e3c-91a0-0b2590d4bf51") : new Guid("00000000-23eb-4169-9bd8-53a383b66b8b");
        var component = ObjectProxies.FindById(id);
        if (component != null)
        {
          if (Activator.CreateInstance(component.Type, func) is IDocumentObject con)
            return con;
        }

        return null;
      }

      switch (text.ToLowerInvariant())
      {
        // General trig functions...
        case "sin": case "sine":
          return Create("sin");
        case "cos": case "cosine":
          return Create("cos");
        case "tan": case "tangent": 
          return Create("tan");
        case "sec": case "secant": 
          return Create("sec");
        case "csc": case "cosecant": 
          return Create("csc");
        case "cot": case "cotangent": 
          return Create("cot");

        // Arc trig functions...
        case "asin": case "arcsin": case "arcsine": 
          return Create("asin");
        case "acos": case "arccos": case "arccosine": 
          return Create("acos");
        case "atan": case "arctan": case "arctangent": 
          return Create("atan");
        case "asec": case "arcsec": case "arcsecant": 
          return Create("asec");
        case "acsc": case "arccsc": case "arccosecant": 
          return Create("acsc");
        case "acot": case "arccot": case "arccotangent": 
          return Create("acot");
        
        // Hyperbolic trig functions...
        case "sinh":
          return Create("sinh");
        case "cosh": 
          return Create("cosh");
        case "tanh": 
          return Create("tanh");
        case "sech": 
          return Create("sech");
        case "csch": 
          return Create("csch");
        case "coth": 
          return Create("coth");

        // Arc-Hyperbolic trig functions...
        case "arcsinh": case "asinh": 
          return Create("asinh");
        case "arccosh": case "acosh": 
          return Create("acosh");
        case "arctanh": case "atanh": 
          return Create("atanh");
        case "arcsech": case "asech": 
          return Create("asech");
        case "arccsch": case "acsch": 
          return Create("acsch");
        case "arccoth": case "acoth": 
          return Create("acoth");
      }

      return null;
    }

    /// <summary>
    /// Setting the same value again does nothing. A change resizes the popup, since the hint area
    /// can be taller than the results, and then repaints the list.
    /// </summary>
    bool ShowHints
    {
      get => _results.ShowHints;
      set
      {
        if (value == _results.ShowHints)
          return;
        _results.ShowHints = value;
        ResizePopup();
        _results.Invalidate();
      }
    }

    void TextKeyDownHandler(object sender, KeyEventArgs e)
    {
      // A '?' key switches hints on and is swallowed. While hints are shown, every key-down is
      // swallowed and the next key-up hides them again.
      if (e.IsChar && e.KeyChar == '?') ShowHints = true;
      if (ShowHints)
      {
        e.Handled = true;
        return;
      }

      switch (e.Key)
      {
        case Keys.Up:
          _results.SelectNext();
          e.Handled = true;
          break;
        case Keys.Down:
          _results.SelectPrev();
          e.Handled = true;
          break;
        case Keys.PageDown:
          _results.SelectFirst();
          e.Handled = true;
          break;
        case Keys.PageUp:
          _results.SelectLast();
          e.Handled = true;
          break;

        // Typing either debug phrase and pressing Enter raises an exception or recurses without
        // end, before any insertion.
        case Keys.Enter:
          if (_searchBox.Text.ToLowerInvariant() == "crash!")
            throw new InvalidOperationException("You asked for this crash, you got it.");
          if (_searchBox.Text.ToLowerInvariant() == "stackoverflow!")
            StackOverflowRecursion(0);

          InsertObject();
          e.Handled = true;
          break;
        
        case Keys.Escape:
          e.Handled = true;
          Close();
          break;
      }
      
      // The counter only grows, and nothing ever stops the recursion.
      void StackOverflowRecursion(long count)
      {
        StackOverflowRecursion(count + 1);
      }
    }

    void TextKeyUpHandler(object sender, KeyEventArgs e)
    {
      if (!ShowHints) return;
      ShowHints = false;
      e.Handled = true;
    }

    void ResultMouseDownHandler(object sender, MouseEventArgs e)
    {
      InsertObject();
    }

    /// <summary>
    /// The popup is centred horizontally on the anchor, with the search box centred vertically on
    /// it. The results stack above, and the top edge comes from the results height alone. With 5
    /// results rh is 130, so y is p.Y − sh/2 − 130. When hints make the form taller, the extra
    /// height extends downward.
    /// </summary>
    void ResizePopup()
    {
      var rh = HeightDueToResults;
      var hh = Math.Max(rh, _results.HintHeight);
      var sh = HeightDueToSearch;

      var h = ShowHints ? hh + sh : rh + sh;
      var p = _canvas.Map(_controlPoint, CoordinateSystem.Control, CoordinateSystem.Screen).ToPoint();
      var x = p.X - Width / 2;
      var y = p.Y - sh / 2 - rh;
      Location = new Eto.Drawing.Point(x, y);
      Height = h;
    }

    /// <summary>
    /// Each result row is 26 units high. An empty list still reserves one row.
    /// </summary>
    int HeightDueToResults => Math.Max(1, _results.Count) * 26;
    int HeightDueToSearch => Math.Max(20, _searchBox.Height);

    /// <summary>
    /// If nothing is indicated, the popup just closes. Otherwise the object is dropped at the
    /// content point saved at construction, and a solution is started. The focus handler is
    /// detached first so that focus lost while closing does not call Close a second time.
    /// </summary>
    void InsertObject()
    {
      var obj = _results.IndicatedObject;
      if (obj != null)
      {
        var doc = _canvas.Document;
        doc.Methods.DropObject(obj, _contentPoint, null);
        doc.Solution.Start();
      }

      LostFocus -= LostFocusHandler;
      Close();
    }

    void LostFocusHandler(object sender, EventArgs e)
    {
      Close();
    }
  }
}
