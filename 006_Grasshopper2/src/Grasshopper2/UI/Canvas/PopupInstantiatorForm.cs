/*
 * Shows a borderless popup on the canvas in which typed text either becomes a ready-made object or
 * is matched against registered objects and snippets. Each text change runs UpdateSearch. It first
 * tries the Try* parsers in a fixed order, where the first non-null result wins and is listed at
 * the top. Then it fills the remaining rows from the proxy and snippet search, resizing the form
 * each time. Enter or a click calls InsertObject, which drops the indicated item into the document
 * at the point captured when the popup opened, starts a solution and closes the form.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parsing;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;
using Rhino.Geometry;
using Point = Eto.Drawing.Point;
using Notation = Grasshopper2.Parsing.Notation;

namespace Grasshopper2.UI.Canvas
{
  public sealed class PopupInstantiatorForm : Form
  {
    /// <summary>
    /// Point the popup was opened at, kept in control coordinates so that ResizePopup can map it to
    /// the screen again on every resize.
    /// </summary>
    readonly Canvas _canvas;
    readonly PointF _controlPoint;
    /// <summary>
    /// The same point in content coordinates, computed once in the constructor and used as the drop
    /// location for inserted objects and snippets.
    /// </summary>
    readonly PointF _contentPoint;

    readonly TextBox _searchBox;
    readonly PopupSearchResults _results;

    /// <summary>
    /// Width shared by the results list and the search box, and passed to the popup frame.
    /// </summary>
    const int ContentWidth = 250;

    const float CardRadius = 8;
    const int CardInset = 4;
    /// <summary>
    /// Vertical gap between the results list and the search box, used both by the layout and by the
    /// height and position sums in ResizePopup.
    /// </summary>
    const int SearchGap = 4;

    public PopupInstantiatorForm(Canvas canvas, PointF controlPoint, string initialSearch)
    {
      _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));

      _controlPoint = controlPoint;
      // Mapped here rather than at insert time, so objects land where the popup was opened.
      _contentPoint = canvas.Map(controlPoint, CoordinateSystem.Control, CoordinateSystem.Content);

      Resizable = false;
      ShowActivated = true;
      ShowInTaskbar = false;

      WindowStyle = WindowStyle.None;

      _searchBox = CreateSearchBox(initialSearch);
      _results = new PopupSearchResults { CornerRadius = 4 };
      _results.MouseDown += ResultMouseDownHandler;

      var panel = new StackLayout(new StackLayoutItem(_results, true), new StackLayoutItem(_searchBox))
      {
        Spacing = SearchGap,
        Padding = 0,
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
      };

      // The initial size only reserves room for the search box; ResizePopup replaces it once
      // results exist.
      Skinning.BorderlessPopup.Dress(this, panel, 
        new Size(ContentWidth, HeightDueToSearch), CardRadius, CardInset);

      _searchBox.Focus();
      LostFocus += LostFocusHandler;
      // ResizePopup runs once now and again after loading, when control sizes are final; Shown
      // triggers the first search so any initial text is listed straight away.
      LoadComplete += (_, __) => ResizePopup();
      Shown += (_, __) => UpdateSearch();
      ResizePopup();
    }

    TextBox CreateSearchBox(string initialSearch)
    {
      var box = new TextBox
      {
        Text = initialSearch ?? string.Empty,
        PlaceholderText = "Search",
        ToolTip = "Type '?' to see shortcut notations.",
        TextAlignment = TextAlignment.Center
      };

      // Puts the caret after the initial text so typing extends it rather than replacing it.
      box.Selection = new Range<int>(box.Text.Length, box.Text.Length);
      box.KeyDown += TextKeyDownHandler;
      box.KeyUp += TextKeyUpHandler;
      box.TextChanged += (_, __) => UpdateSearch();

      // The preferred height is stored on the box because HeightDueToSearch reads it when sizing
      // and positioning the form.
      box.Height = (int)box.GetPreferredSize().Height;
      box.Width = ContentWidth;

      return box;
    }

    void UpdateSearch()
    {
      string? text = _searchBox.Text;
      // Results are rebuilt from scratch on every text change.
      _results.Clear();

      var currentGuid = Guid.Empty;
      if (IsSpecialCode(text, out var obj))
      {
        _results.LoadObjects(obj);
        // Remembers the IO id of the special object's type, so the proxy search below does not
        // list a second entry for that type.
        currentGuid = GrasshopperIO.IO.GetIoId(obj.GetType());
      }

      // Collects the best of up to 12 candidates from both the proxy search and the snippet
      // search.
      var max = new Maths.MaximumSearchMultiple<object>(12);

      string[] terms = ObjectProxies.SanitiseSearchQuery(text, out bool requestAllMatch, out bool finalWild);
      if (!terms.IsNullOrEmpty())
      {
        ObjectProxies.Search(terms, requestAllMatch, finalWild, max);
        SnippetServer.Search(terms, max);
      }

      foreach (object match in max.Values)
      {
        if (match is ObjectProxy proxy && proxy.Id != currentGuid)
          _results.LoadProxies(proxy);

        else if (match is Snippet snippet)
          _results.LoadSnippets(snippet);

        // The special object counts toward the 12 rows, so at most 11 search matches appear
        // alongside it.
        if (_results.Count == 12)
          break;
      }

      _results.InvalidateSafe();
      ResizePopup();
    }

    bool IsSpecialCode(string text, out IDocumentObject? obj)
    {
      // Only this prefix check uses the lowered, trimmed text; the Try* methods below receive the
      // original text and normalise it themselves.
      string loweredLabel = text.ToLowerInvariant().Trim();

      // Weird special case.
      if (loweredLabel is "midp" or "midpo" or "midpoi" or "midpoin" or "midpoint")
      {
        // Any prefix from "midp" to "midpoint" produces this component, renamed so its title
        // matches the search.
        obj = ObjectProxies.TryEmit<Component>(new Guid("{00000000-e97e-4a5b-9a83-1e0a9d953b0d}"));
        obj!.ModifyNameAndInfo("Curve Mid Point", obj.Nomen.Info);
        return true;
      }

      obj = null;
      if (string.IsNullOrEmpty(text))
        return false;

      // Order matters because the first match wins. For example, "//x" becomes a value object
      // before TryArithmetic could read it as division. Also, "-5" parses as a number in
      // TryNumberSlider, so it never reaches the minus branch of TryArithmetic.
      obj = TryValueObject(text);
      if (obj is not null) return true;

      obj = TryTextualValue(text);
      if (obj is not null) return true;

      obj = TryScribble(text);
      if (obj is not null) return true;

      obj = TryTrigComponent(text);
      if (obj is not null) return true;

      obj = TryGateComponent(text);
      if (obj is not null) return true;

      obj = TryColourSwatch(text);
      if (obj is not null) return true;

      obj = TryNumericValue(text);
      if (obj is not null) return true;

      obj = TryCoordinateValue(text);
      if (obj is not null) return true;

      obj = TryNumericRange(text);
      if (obj is not null) return true;

      obj = TryNumberSlider(text);
      if (obj is not null) return true;

      obj = TryArithmetic(text);
      if (obj is not null) return true;

      obj = TryProtractor(text);
      if (obj is not null) return true;

      return false;
    }

    IDocumentObject? TryValueObject(string text)
    {
      text = text.Trim();
      // Either "//" or "\\" introduces a value expression; "// 1+2" passes "1+2" to the
      // ValueObject. With nothing after the prefix, a data panel is returned instead.
      if (text.StartsWith("//") || text.StartsWith(@"\\"))
      {
        text = text.Substring(2).Trim();
        if (string.IsNullOrEmpty(text))
          return new DataPanelObject();

        var valueObject = new ValueObject("Val", text, Notation.All);
        valueObject.ScaleToIdealWidth();
        return valueObject;
      }

      // Braces become a square-bracket list: "{1, 2}" turns into "[1, 2]". A missing closing brace
      // is tolerated.
      if (text.StartsWith("{"))
      {
        text = text.Substring(1).Trim();
        if (text.EndsWith("}"))
          text = text.Substring(0, text.Length - 1).Trim();

        text = "[" + text + "]";
        var valueObject = new ValueObject("Val", text, Notation.All);
        valueObject.ScaleToIdealWidth();
        return valueObject;
      }

      return null;
    }

    IDocumentObject? TryTextualValue(string text)
    {
      if (!text.Trim().StartsWith("\""))
        return null;

      // Everything up to and including the first quote is dropped, and TrimEnd then removes every
      // trailing quote. So "\"hi\"" gives hi, while text with whitespace after the closing quote
      // keeps that quote.
      int idx = text.IndexOf('\"');
      text = text.Substring(idx + 1);
      text = text.TrimEnd('\"');

      return new TextInputObject { OneEntryPerLine = false, Contents = text };
    }

    IDocumentObject? TryScribble(string text)
    {
      text = text.Trim();
      if (!text.StartsWith("~"))
        return null;

      // "~ note" becomes a scribble reading "note".
      text = text.Substring(1).Trim();
      return new ScribbleObject(text);
    }

    IDocumentObject? TryArithmetic(string text)
    {
      // Argument reads the captured text, so the "<=" and ">=" adjustments below are visible to
      // it. It skips the first remaining character and parses the rest as one value, returning
      // null when only the operator was typed.
      object? Argument()
      {
        // Eat the first character and try and parse what's left 'till the end.
        if (text.Length > 1)
          return Interpret.Sniff(Fragments.Create(text.Substring(1).Trim(), Fragmentation.Default), Notation.SingleValue, out var _).Value;

        return null;
      }

      if (string.IsNullOrWhiteSpace(text))
        return null;

      text = text.Trim();

      // Plus comp.
      if (text[0] == '+')
      {
        // The typed operand becomes the persistent data of the second input. "+3" therefore yields
        // an addition component whose second input holds 3.
        var plus = ObjectProxies.TryEmit<Component>(new Guid("{00000000-4b09-48ad-8e17-7bf15f340f08}"));
        if (plus is not null)
          plus.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] { Argument() });

        return plus;
      }

      // Minus comp.
      if (text[0] == '-')
      {
        var minus = ObjectProxies.TryEmit<Component>(new Guid("{00000000-4df7-44d6-b140-3ab347045980}"));
        if (minus is not null)
          minus.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] { Argument() });

        return minus;
      }

      // Multiplication comp.
      if (text[0] == '*' || text[0] == '×')
      {
        var mul = ObjectProxies.TryEmit<Component>(new Guid("{00000000-2183-4076-b7ae-8b24c62d7bf4}"));
        if (mul is not null)
          mul.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] { Argument() });

        return mul;
      }

      // Division comp.
      if (text[0] == '/' || text[0] == '÷')
      {
        var div = ObjectProxies.TryEmit<Component>(new Guid("{00000000-5c63-43e7-8740-9f9a14ed2a45}"));
        if (div is not null)
          div.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] { Argument() });

        return div;
      }

      // Less than comp.
      if (text[0] == '<')
      {
        // Dropping one character turns "<=5" into "=5", so Argument skips the "=" and parses 5. As
        // a result, "<" and "<=" yield the same component.
        if (text.StartsWith("<="))
          text = text.Substring(1);

        var less = ObjectProxies.TryEmit<Component>(new Guid("{00000000-741d-4a04-8f21-9f0eb4f41550}"));
        if (less is not null)
          less.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] { Argument() });

        return less;
      }

      // More than comp.
      if (text[0] == '>')
      {
        if (text.StartsWith(">="))
          text = text.Substring(1);

        var more = ObjectProxies.TryEmit<Component>(new Guid("{00000000-a7fe-4edf-b07f-c55602ce3c88}"));
        if (more is not null)
          more.Parameters.Input(1).PersistentDataWeak = Garden.TreeFromList(new[] { Argument() });

        return more;
      }

      return null;
    }

    IDocumentObject? TryNumericValue(string text)
    {
      text = text.Trim();

      // Succeeds only when the whole trimmed text is consumed by the parse and the parsed value is
      // a BigInteger; other numeric forms fall through to later parsers.
      if (Maths.ParseNumberAt(text, 0, out int index, out object value)
       && index == text.Length && value is BigInteger)
      {
        var bigInt = (BigInteger)value;
        return new NumericParameter { ExoticFilter = NumericFilter.BigInteger, PersistentDataWeak = Data.Tree<object>.Empty.Add(Data.Path.Zero, bigInt) };
      }

      return null;
    }

    IDocumentObject? TryNumericRange(string text)
    {
      text = text.Trim();

      // Only text with something on both sides of ".." is tried as a range expression.
      if (!text.WildcardMatch("?*..?*"))
        return null;

      try
      {
        var ranges = RangeNotation.ParseRangeExpression(text);
        if (ranges.IsNullOrEmpty()) return null;

        var tree = RangeNotation.ToTree(ranges);

        // The parameter type follows the element type of the tree that RangeNotation produces:
        // int, BigInteger or double.
        if (tree is Tree<int> intTree)
          return new IntegerParameter { PersistentData = intTree };

        else if (tree is Tree<BigInteger> biTree)
          return new NumericParameter { PersistentDataWeak = biTree };

        if (tree is Tree<double> doubleTree)
          return new NumberParameter { PersistentData = doubleTree };
      }
      catch
      {
      }

      return new IntegerParameter();
    }

    IDocumentObject? TryCoordinateValue(string text)
    {
      // Strips the outer bracket pair; it is only called after both ends have been checked.
      Fragments Interior() => Fragments.Create(text.Substring(1, text.Length - 2), Fragmentation.Default);

      text = text.Trim();

      // Parentheses mean a point and square brackets mean a vector, for example "(1,2,3)" or
      // "[0,0,1]". Braces never arrive here because TryValueObject handles them first.
      if (text.StartsWith("(", StringComparison.Ordinal) && text.EndsWith(")", StringComparison.Ordinal))
      {
        var result = Interpret.Point3(Interior());
        if (result.Success)
        {
          var pointP = new Point3Parameter();
          pointP.Set(result.Value);
          return pointP;
        }
      }

      if (text.StartsWith("[", StringComparison.Ordinal) && text.EndsWith("]", StringComparison.Ordinal))
      {
        var result = Interpret.Vector3(Interior());
        if (result.Success)
        {
          var vecP = new VectorParameter();
          vecP.Set(result.Value);
          return vecP;
        }
      }

      return null;
    }

    IDocumentObject? TryNumberSlider(string text)
    {
      text = text.Trim();

      UiNumber? number = null;

      // Attempt to see if there's a single number in the string, so 3.1415, etc.
      if (ParseNumberIncludingDecimals(text, out decimal value, out int decimals))
      {
        if (value == Decimal.Zero)
          number = new UiNumber(decimals, Decimal.Zero, Decimal.Zero, Decimal.One);

        else if (value < Decimal.Zero)
          number = new UiNumber
          (
            decimals,
            value,
            value.NextOrderOfMagnitude(),
            Decimal.Zero
          );

        else
          number = new UiNumber
          (
            decimals,
            value,
            Decimal.Zero,
            value.NextOrderOfMagnitude()
          );
      }
      else if
      (
        text.WildcardMatch("?*<*")
        // Now see if these are two or three numbers separated by single chevrons.
      )
      {
        // "a<b" sets min and max with the value midway between them, and "a<v<b" sets an explicit
        // value. Any other number of parts leaves number null.
        string[] halves = text.Split('<');
        switch (halves.Length)
        {
          case 1:
            return TryNumberSlider(halves[0]);

          case 2:
            if
            (
              ParseNumberIncludingDecimals(halves[0].Trim(), out decimal min, out int minDec) &&
              ParseNumberIncludingDecimals(halves[1].Trim(), out decimal max, out int maxDec)
            )
            {
              // Reversed bounds are swapped, so "10<3" gives a 3 to 10 slider with value 6.5. The
              // decimal count is the larger of the two inputs.
              Maths.Sort(ref min, ref max);

              number = new UiNumber
              (
                Maths.Max(minDec, maxDec),
                ((min + max) / 2),
                min,
                max
              );
            }
            break;

          case 3:
            if
            (
              ParseNumberIncludingDecimals(halves[0].Trim(), out decimal start, out int startDec) &&
              ParseNumberIncludingDecimals(halves[1].Trim(), out decimal cur, out int curDec) &&
              ParseNumberIncludingDecimals(halves[2].Trim(), out decimal end, out int endDec)
            )
            {
              Maths.Sort(ref start, ref end);

              // An out-of-range current value is clamped: "0<12<10" gives a 0 to 10 slider set to
              // 10.
              cur = cur.Clip(start, end);

              number = new UiNumber
              (
                Maths.Max(startDec, curDec, endDec),
                cur,
                start,
                end
              );
            }
            break;
        }
      }

      if (number is null)
        return null;

      return new NumberSliderObject("x", number);
    }

    static bool ParseNumberIncludingDecimals(string text, out decimal value, out int decimals)
    {
      // Decimal parsing is tried first so the decimal count comes from the exact value; it is
      // clipped to 0 to 12 places.
      if (decimal.TryParse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo,
                           out value))
      {
        decimals = value.DecimalPrecision().Clip(0, 12);
        return true;
      }

      // The double fallback accepts only magnitudes below decimal.MaxValue, so the cast below
      // cannot overflow. Its decimal count is estimated from the text instead.
      if (double.TryParse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo,
                          out double doubleVal) && Math.Abs(doubleVal) < (double)decimal.MaxValue)
      {
        decimals = Maths.EstimateDecimals(text).Clip(0, 12);
        value = (decimal)doubleVal;
        return true;
      }

      value = default;
      decimals = 0;
      return false;
    }

    IDocumentObject? TryProtractor(string text)
    {
      if (Angle.TryParse(text.Trim(), out var angle))
      {
        // Only these four angle kinds produce a protractor; any other kind falls through to null.
        switch (angle.Kind)
        {
          case AngleKind.Degree:
          case AngleKind.Grade:
          case AngleKind.Radian:
          case AngleKind.Seximal:
            return new ProtractorObject("ang", angle);
        }
      }

      return null;
    }

    IDocumentObject? TryColourSwatch(string text)
    {
      var result = Interpret.Colour(Fragments.Create(text, Fragmentation.Default));
      // A colour parse only counts when it succeeds and yields a value.
      if (result.Success && result.Value != null!)
      {
        return new ColourSwatchObject("col", result.Value, "Standard Full");
      }

      return null;
    }

    IDocumentObject? TryFunctionEditor(string text)
    {
      if (!text.StartsWith("f(x)=") && !text.StartsWith("f(x) ="))
        return null;

      try
      {
        int i = text.IndexOf("=");
        text = text.Substring(i + 1);
        string clean = text.Replace(" ", string.Empty);

        if (clean.StartsWith("cos", StringComparison.OrdinalIgnoreCase))
          return new FunctionEditorObject("f", new CosineFunction());

        if (clean.StartsWith("sin", StringComparison.OrdinalIgnoreCase))
          return new FunctionEditorObject("f", new CosineFunction(1.0, 1.0, Math.PI / 2, 0.0));
      }
      catch
      {
        /* Do nowt */
      }

      return new FunctionEditorObject ();
    }

    IDocumentObject? TryGateComponent(string text)
    {
      IDocumentObject? Create(string op)
      {
        // The operator name is passed to the constructor of the proxy's type, so one component
        // type serves all six gates.
        var proxy = ObjectProxies.FindById(new Guid("{00000000-0f4d-4cde-bbd0-abcc7dfc6f77}"));
        if (proxy is not null)
        {
          var obj = Activator.CreateInstance(proxy.Type, op) as IDocumentObject;
          if (obj is not null)
            return obj;
        }

        return null;
      }

      text = text.ToUpperInvariant();

      // The text is compared exactly after upper-casing and is not trimmed, so "and" matches but "
      // and" does not.
      if (text == "AND" || text == "NAND" || text == "OR" || text == "NOR" || text == "XOR" || text == "XNOR")
        return Create(text);

      return null;
    }

    IDocumentObject? TryTrigComponent(string text)
    {
      IDocumentObject? Create(string func)
      {
        func = func.ToLowerInvariant();

        // Names beginning with "a" (the inverse forms, trigonometric and hyperbolic) use one
        // proxy, and all others use the second. The chosen name is passed to the type's
        // constructor.
        var proxy = ObjectProxies.FindById(func.StartsWith("a") ? new Guid("{00000000-8ba3-4e3c-91a0-0b2590d4bf51}") : new Guid("{00000000-23eb-4169-9bd8-53a383b66b8b}"));

        if (proxy is not null)
        {
          var obj = Activator.CreateInstance(proxy.Type, func) as IDocumentObject;
          if (obj is not null)
            return obj;
        }

        return null;
      }

      // Aliases are normalised before Create is called, so "ArcCos" lowers to "arccos" and creates
      // "acos", which then selects the inverse proxy.
      switch (text.ToLowerInvariant())
      {
        // Normal functions
        case "sin":
        case "sine":
          return Create("sin");
        case "cos":
        case "cosine":
          return Create("cos");
        case "tan":
        case "tangent":
          return Create("tan");
        case "sec":
        case "secant":
          return Create("sec");
        case "csc":
        case "cosecant":
          return Create("csc");
        case "cot":
        case "cotangent":
          return Create("cot");

        // Inverse trigonometry
        case "asin":
        case "arcsin":
        case "arcsine":
          return Create("asin");
        case "acos":
        case "arccos":
        case "arccosine":
          return Create("acos");
        case "atan":
        case "arctan":
        case "arctangent":
          return Create("atan");
        case "asec":
        case "arcsec":
        case "arcsecant":
          return Create("asec");
        case "acsc":
        case "arccsc":
        case "arccosecant":
          return Create("acsc");
        case "acot":
        case "arccot":
        case "arccotangent":
          return Create("acot");

        // Hyperbolic trig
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

        // Inverse hyperbolic trig
        case "arcsinh":
        case "asinh":
          return Create("asinh");
        case "arccosh":
        case "acosh":
          return Create("acosh");
        case "arctanh":
        case "atanh":
          return Create("atanh");
        case "arcsech":
        case "asech":
          return Create("asech");
        case "arccsch":
        case "acsch":
          return Create("acsch");
        case "arccoth":
        case "acoth":
          return Create("acoth");

        default:
          return null;
      }
    }

    /// <summary>
    /// Setting the property resizes and repaints only when the value actually changes, so repeated
    /// key events do not cause repeated layout.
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

    void TextKeyDownHandler(object? sender, KeyEventArgs e)
    {
      // Hints appear while '?' is held: this handler turns them on and marks every key handled, so
      // the '?' is not typed, and the next key-up turns them off.
      if (e.IsChar && e.KeyChar == '?')
        ShowHints = true;

      if (ShowHints)
      {
        e.Handled = true;
        return;
      }

      switch (e.Key)
      {
        // Arrow, Home and End keys move the selection in the results list while focus stays in the
        // search box.
        case Keys.Down:
          _results.SelectNext();
          e.Handled = true;
          break;

        case Keys.Up:
          _results.SelectPrev();
          e.Handled = true;
          break;

        case Keys.Home:
          _results.SelectFirst();
          e.Handled = true;
          break;

        case Keys.End:
          _results.SelectLast();
          e.Handled = true;
          break;

        case Keys.Enter:
          {
          // Intentionally here to invoke a crash for logging purposes.
          if (_searchBox.Text.ToLowerInvariant() == "crash!")
              throw new InvalidOperationException("You asked for this crash, you got it.");
            if (_searchBox.Text.ToLowerInvariant() == "stackoverflow!")
              StackOverflowRecursion(0);

            // Enter inserts whatever the results list indicates, the same as a click on the list.
            InsertObject();
            e.Handled = true;
            break;
          }

        // Escape closes the popup without inserting anything.
        case Keys.Escape:
          e.Handled = true;
          Close();
          break;
      }

      static void StackOverflowRecursion(long count) => StackOverflowRecursion(count + 1);
    }

    void TextKeyUpHandler(object? sender, KeyEventArgs e)
    {
      if (ShowHints)
      {
        ShowHints = false;
        e.Handled = true;
        return;
      }
    }

    void ResultMouseDownHandler(object? sender, MouseEventArgs e)
    {
      InsertObject();
    }

    void ResizePopup()
    {
      // Common considerations.
      int CardShadowPad = BorderlessPopup.ShadowMargin;
      // The results list takes 26 pixels per row, with at least one row reserved. While hints
      // show, the taller of the results and the hints is used.
      int ackHeight = HeightDueToResults;
      int hintHeight = Math.Max(ackHeight, _results.HintHeight);
      int searchHeight = HeightDueToSearch;

      // Size the form.
      int combinedHeight = ShowHints ? hintHeight + SearchGap + searchHeight : ackHeight + SearchGap + searchHeight;
      var frame = BorderlessPopup.FrameSize(new Size(ContentWidth, combinedHeight), CardInset);

      int innerOffset = CardInset + CardShadowPad;
      // The control point is re-mapped to the screen on each call, so the popup follows the
      // canvas's current screen position.
      Point controlLoc = _canvas.Map(_controlPoint, CoordinateSystem.Control, CoordinateSystem.Screen).ToPoint();
      // The form is centred horizontally on the point. Vertically, the search box is centred on it
      // with the results above. For example, a 24-pixel box and three rows put the top at pointY -
      // 12 - 4 - 78 - innerOffset.
      int x = controlLoc.X - frame.Width / 2;
      int y = controlLoc.Y - searchHeight / 2 - SearchGap - ackHeight - innerOffset;
      Location = new Point(x, y);

      if (Content is not null)
        Content.Size = frame;

      ClientSize = frame;
    }

    /// <summary>
    /// An empty result list still reserves one 26-pixel row.
    /// </summary>
    int HeightDueToResults => Math.Max(1, _results.Count) * 26;
    /// <summary>
    /// The search box is given at least 20 pixels even if its preferred height is smaller.
    /// </summary>
    int HeightDueToSearch => Math.Max(20, _searchBox.Height);

    void InsertObject()
    {
      // Only one of the two outputs is used: an object takes priority over a snippet. The popup
      // closes even when nothing is indicated.
      _results.IndicatedObject(out var obj, out var snippet);
      if (obj is not null)
      {
        var doc = _canvas.Document;
        doc.Methods.DropObject(obj, _contentPoint, null);
        // A solution is started after the drop so the new item is computed straight away.
        doc.Solution.Start();
      }
      else if (snippet is not null)
      {
        var doc = _canvas.Document;
        doc.Methods.DropSnippet(snippet, _contentPoint);
        doc.Solution.Start();
      }

      // The handler is detached before closing, so the focus change caused by Close does not call
      // Close a second time.
      LostFocus -= LostFocusHandler;
      Close();
    }

    /// <summary>
    /// Clicking anywhere outside the popup dismisses it without inserting anything.
    /// </summary>
    void LostFocusHandler(object? sender, EventArgs e)
    {
      Close();
    }
  }
}
