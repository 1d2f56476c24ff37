/*
 * Holds an icon as an ordered list of vector elements, each with a shape, a style and an optional
 * rank. The icon can be drawn, stored, exported as SVG text, or emitted as C# source that rebuilds
 * it through a Builder. Icon state changes are passed to every element's Update, so styles follow
 * state values. A separate hidden-override array, indexed like the elements, lets ranks be shown
 * or hidden; drawing uses it when present and the full list otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;
using Eto.Drawing;
using Rhino;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Represents an icon composed out of vector drawing primitives, using the <see cref="IVectorShape"/>.
  /// </summary>
  [IoId("00000000-ba64-4792-9acf-45bd1328dfc9")]
  public class VectorIcon : AbstractIcon, IStorable
  {
    private readonly VectorElement[] _elements;
    /// <summary>
    /// Null means every element is drawn. Otherwise it has the same length as _elements, and a null
    /// slot hides the element at that index.
    /// </summary>
    private VectorElement[] _hiddenOverride;

    /// <summary>
    /// Rank of elements that belong to no category. Hide ignores this rank, and ShowOnly always
    /// keeps these elements visible.
    /// </summary>
    public const int NullRank = int.MinValue;

    public VectorIcon([NotNull] Builder builder) : base(IconType.Vector)
    {
      if (builder == null)
        throw new ArgumentNullException(nameof(builder));

      Size = builder.Size;
      _elements = builder.ToElementArray();

      // Each state is registered and then pushed to every element, so the elements start at the
      // states' initial values.
      foreach (var state in builder.ToStateArray())
      {
        AddState(state);
        foreach (var element in _elements)
          element.Update(state.Name, state.Value);
      }
    }

    public VectorIcon([NotNull] IReader reader) : base(IconType.Vector)
    {
      Size = reader.EtoSize(nameof(Size));
      _elements = reader.StorableArray<VectorElement>("Elements");
    }

    #region Sizes, Layers, Properties

    public Size Size { get; }

    #endregion

    public void Store(IWriter writer)
    {
      writer.EtoSize(nameof(Size), Size);
      writer.StorableArray("Elements", _elements);
    }

    public string ToSvgXml()
    {
      var document = new XmlDocument();

      var svgNode = document.CreateElement("svg");
      PopulateSvgRootNode(svgNode);

      var defsNode = document.CreateElement("defs");

      // Setting fill and stroke to none on the enclosing group keeps SVG from painting its default
      // black fill on elements whose style leaves the fill out.
      var masterGroup = document.CreateElement("g");
      {
        masterGroup.SetAttribute("fill", "none");
        masterGroup.SetAttribute("stroke", "none");
      }

      foreach (var element in _elements)
      {
        // defsNode is passed along so styles can add gradient definitions; these end up ahead of
        // the group that refers to them.
        var node = element.SvgNode(document, defsNode);
        if (node == null)
          node = document.CreateComment($"Icon element '({element.Shape},{element.Style})' failed to create valid SVG.");
        masterGroup.AppendChild(node);
      }

      svgNode.AppendChild(defsNode);
      svgNode.AppendChild(masterGroup);
      document.AppendChild(svgNode);

      var sb = new StringBuilder();
      var xws = new XmlWriterSettings()
      {
        Indent = true,
        IndentChars = "  ",
        OmitXmlDeclaration = true,
        ConformanceLevel = ConformanceLevel.Fragment
      };
      using (var sw = XmlWriter.Create(sb, xws))
        document.WriteTo(sw);
      // In the serialized text, every occurrence of the attribute name set in PopulateSvgRootNode
      // is replaced by xmlns.
      return sb.ToString().Replace("eksemelenes", "xmlns");
    }

    private void PopulateSvgRootNode(XmlElement node)
    {
      // Root node attributes:
      node.SetNumber(1.1f, "version");
      node.SetAttribute("baseProfile", "full");
      node.SetNumber(Size.Width, "width");
      node.SetNumber(Size.Height, "height");
      node.SetAttribute("eksemelenes", "http://www.w3.org/2000/svg");
    }

    #region Draw State Overrides

    public void ShowAll() => _hiddenOverride = null;

    /// <summary>
    /// Without an override every element is already visible, so nothing changes. Otherwise, only
    /// hidden slots whose element has the given rank are refilled.
    /// </summary>
    public void Show(int rank)
    {
      lock (_elements)
      {
        if (_hiddenOverride == null)
          return;
        for (var i = 0; i < _hiddenOverride.Length; i++)
          if (_hiddenOverride[i] == null && _elements[i].Rank == rank)
            _hiddenOverride[i] = _elements[i];
      }
    }

    public void ShowOnly(int rank)
    {
      lock (_elements)
      {
        // Starts from an all-hidden array, then re-shows the unranked elements and the requested
        // rank. For ranks [NullRank, 1, 2], ShowOnly(2) leaves [e0, hidden, e2].
        _hiddenOverride = new VectorElement[_elements.Length];
        Show(NullRank);
        Show(rank);
      }
    }

    public void Hide(int rank)
    {
      if (rank == NullRank)
        return;

      if (_hiddenOverride == null)
        _hiddenOverride = _elements.Duplicate();

      for (var i = 0; i < _hiddenOverride.Length; i++)
        if (_hiddenOverride[i] != null && _hiddenOverride[i].Rank == rank)
          _hiddenOverride[i] = null;
    }

    #endregion

    protected override void HandleStateChange(IconState state)
    {
      foreach (var element in _elements)
        element.Update(state.Name, state.Value);
    }

    protected override void DrawInternal(IconContext context)
    {
      if (_elements.Length == 0)
        return;
      context.SetupTransform(Size);
      // The field is read once, so a concurrent ShowAll cannot swap out the array partway through
      // the loop.
      var elements = _hiddenOverride;
      if (elements != null)
      {
        for (var i = 0; i < elements.Length; i++)
          elements[i]?.Shape.Draw(context, _elements[i].Style);
        return;
      }
      for (var i = 0; i < _elements.Length; i++)
        _elements[i].Shape.Draw(context, _elements[i].Style);
    }

    #region Code Generation

    public string GenerateCsCode([NotNull] string @namespace, [NotNull] string @class, [NotNull] string method)
    {
      var code = new CodeBuilder();

      code.AddLine("using System;");
      code.AddLine("using Eto.Drawing;");
      code.AddLine("using Grasshopper.Extensions;");
      code.AddLine("using Grasshopper.UI.Icon;");
      code.AddLine("using Grasshopper.UI.Icon.Vector;");
      code.AddLine();

      code.AddLine("namespace " + @namespace);
      using (code.Scope())
      {
        code.AddLine("public static class " + @class);

        using (code.Scope())
        {
          code.AddLine("/// <summary>");
          code.AddLine("/// Create the standard " + @class + "." + method + " icon.");
          code.AddLine("/// </summary>");
          code.AddLine("public static IIcon " + method + "()");

          using (code.Scope())
            GenerateCsBody(code);
        }
      }

      return code.ToString();
    }

    [NotNull]
    public void GenerateCsBody([NotNull] CodeBuilder code)
    {
      code.AddLine($"var {"builder"} = new {"Builder"}({Size.Width}, {Size.Height});");
      code.AddLine();

      GenerateStateList(code, "builder");
      GenerateRankComment(code);
      GenerateShapeList(code, "builder");

      code.AddLine("return new VectorIcon(builder);");
    }

    /// <summary>
    /// Generates code for all unique sates, and initializes them.
    /// </summary>
    private void GenerateStateList(CodeBuilder code, string builder)
    {
      var empty = true;
      foreach (var state in States)
      {
        if (empty)
        {
          empty = false;
          code.AddLine("// Register all icon states first.");
        }
        // States spanning 0 to 1 use the short name-only call. Other ranges emit a full IconState
        // with invariant-culture numbers, so decimals always print with a period.
        if (state.Minimum.Equals(0.0) && state.Maximum.Equals(1.0))
          code.AddLine(builder + ".State(\"" + state.Name + "\");");
        else
          code.AddLine($"{builder}.{"State"}(new IconState(\"{state.Name}\", {state.Minimum.ToString(CultureInfo.InvariantCulture)}, {state.Maximum.ToString(CultureInfo.InvariantCulture)}, {state.Value.ToString(CultureInfo.InvariantCulture)}));");
      }
      if (!empty)
        code.AddLine();
    }

    /// <summary>
    /// Emits a comment only when some element has a rank. Ranks 2, 1, 2 give a count of three and
    /// the line "Category indices: 1, 2".
    /// </summary>
    private void GenerateRankComment(CodeBuilder code)
    {
      var set = new HashSet<int>();
      var count = 0;
      foreach (var element in _elements)
        if (element.Rank != NullRank)
        {
          count++;
          set.Add(element.Rank);
        }

      if (count == 0)
        return;

      var rank = set.ToArray();
      System.Array.Sort(rank);

      if (count == 1)
        code.AddLine("// This icon contains " + count.ToEnglishNumeral(" ") + " hideable element.");
      else
        code.AddLine("// This icon contains " + count.ToEnglishNumeral(" ") + " hideable elements.");
      code.AddLine("// Category indices: " + string.Join(", ", rank));
      code.AddLine();
    }

    [NotNull]
    private void GenerateShapeList(CodeBuilder code, string builder)
    {
      var usings = GenerateElementUsings(builder);
      if (usings.Length == 0)
        return;

      var i = 0;
      do
      {
        var j = i;
        // Extends j over the following null entries, so i..j is one run of elements with identical
        // usings. For example, [A, null, null, B] gives runs 0..2 and 3..3.
        for (var k = i + 1; k < usings.Length; k++)
        {
          if (usings[k] != null)
            break;
          j = k;
        }
        foreach (var ustring in usings[i])
          code.AddLine(ustring);

        // A single element is built indented under its using lines. A run is wrapped in braces so
        // that all its builds share those usings.
        if (i == j)
          using (code.Indent())
            _elements[i].Shape.Build(code, builder);
        else
          using (code.Scope())
            for (var k = i; k <= j; k++)
              _elements[k].Shape.Build(code, builder);
        code.AddLine();

        i = j + 1;
      } while (i < usings.Length);
    }

    private string[][] GenerateElementUsings(string builder)
    {
      var strings = new string[_elements.Length][];
      for (var i = 0; i < _elements.Length; i++)
      {
        strings[i] = _elements[i].Style.UsingStatements(builder);

        // The rank line is prepended so that a change of rank alone also starts a new using block.
        if (_elements[i].Rank != NullRank)
          strings[i] = strings[i].Insert(0, $"{builder}.{"WithRank"}({_elements[i].Rank})");
      }

      // Walking backwards compares each entry with its unmodified predecessor. For A, A, A,
      // indices 2 and 1 both become null, whereas a forward pass would compare index 2 against an
      // already nulled index 1.
      for (var i = strings.Length - 1; i > 0; i--)
        if (strings[i].EntrywiseEquals(strings[i - 1]))
          strings[i] = null;

      return strings;
    }

    #endregion
  }
}
