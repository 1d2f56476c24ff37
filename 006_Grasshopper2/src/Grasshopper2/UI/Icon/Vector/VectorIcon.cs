/*
 * Holds the elements of a vector icon, draws them, keeps per-category visibility, and writes them
 * back out as storage data or SVG text. The element array is fixed at construction, from a Builder
 * or from stored data. Icon state changes are passed to every element through Update, so shapes
 * and styles follow the icon's state values. Visibility lives in a second array that drawing uses
 * when it exists.
 */
using System;
using System.Text;
using System.Xml;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon.Vector {
  /// <summary>Represents a vector icon.</summary>
  [IoId("00000000-ba64-4792-9acf-45bd1328dfc9")]
  public class VectorIcon : AbstractIcon, IStorable {
    readonly VectorElement[] _elements;
    /// <summary>
    /// Either null (every element drawn) or an array with the same length as _elements, where a
    /// null entry hides the element at that index.
    /// </summary>
    VectorElement[] _hiddenOverride;
    /// <summary>
    /// Elements created without a category get this rank; ShowOnly always keeps them visible, and
    /// Hide ignores it.
    /// </summary>
    public const int NullRank = int.MinValue;

    /// <summary>Creates a new vector icon given the vector builder.</summary>
    public VectorIcon(Builder builder) : base(IconType.Vector) {
      if (builder == null)
        throw new ArgumentNullException(nameof(builder));
      this.Size = builder.Size;
      _elements = builder.ToElementArray();
      // Each builder state is registered on the icon and its current value is pushed to every
      // element right away, so elements start in step with the state.
      foreach (var state in builder.ToStateArray()) {
        AddState(state);
        foreach (var element in _elements)
          element.Update(state.Name, state.Value);
      }
    }

    /// <summary>Deserializes an icon from reader data.</summary>
    public VectorIcon(IReader reader) : base(IconType.Vector) {
      this.Size = reader.EtoSize("Size");
      _elements = reader.StorableArray<VectorElement>("Elements");
    }

    /// <summary>Serializes all icon information to writer data.</summary>
    public void Store(IWriter writer) {
      writer.EtoSize("Size", this.Size);
      writer.StorableArray("Elements", _elements);
    }

    /// <summary>Attempts to convert the icon to an svg string representation.</summary>
    public string ToSvgXml() {
      var document = new XmlDocument();
      var svg = document.CreateElement("svg");
      PopulateSvgRootNode(svg);

      var defs = document.CreateElement("defs");
      var main = document.CreateElement("g");
      // The group turns default paint off, so an element shows only the fill and stroke its own
      // style writes.
      main.SetAttribute("fill", "none");
      main.SetAttribute("stroke", "none");
      foreach (var element in _elements) {
        var node = element.SvgNode(document, defs);
        // A comment takes the place of an element that produces no path, so the output keeps one
        // node per element.
        if (node == null)
          node = document.CreateComment(string.Format("Icon element '({0},{1})' failed to create valid SVG.", element.Shape, element.Style));
        main.AppendChild(node);
      }
      svg.AppendChild(defs);
      svg.AppendChild(main);
      document.AppendChild(svg);

      var sb = new StringBuilder();
      var settings = new XmlWriterSettings {
        Indent = true,
        IndentChars = "  ",
        OmitXmlDeclaration = true,
        ConformanceLevel = ConformanceLevel.Fragment
      };
      using (var writer = XmlWriter.Create(sb, settings)) {
        document.WriteTo(writer);
      }
      // The root namespace attribute is written under a placeholder name in PopulateSvgRootNode
      // and renamed in the final text, so both strings must stay in step.
      return sb.ToString().Replace("eksemelenes", "xmlns");
    }

    void PopulateSvgRootNode(XmlElement node) {
      node.SetNumber(1.1f, "version");
      node.SetAttribute("baseProfile", "full");
      node.SetNumber(Size.Width, "width");
      node.SetNumber(Size.Height, "height");
      node.SetAttribute("eksemelenes", "http://www.w3.org/2000/svg");
    }

    #region Properties
    /// <summary>Gets the size of the icon.</summary>
    public Size Size { get; }
    #endregion

    #region Public methods
    /// <summary>Resets any changes made by <see cref="Show(int)"/>, <see cref="ShowOnly(int)"/>, and <see cref="Hide(int)"/>, making all icon elements visible.</summary>
    public void ShowAll() {
      _hiddenOverride = null;
    }

    /// <summary>Makes all icon elements of the specified category visible.</summary>
    public void Show(int rank) {
      lock (_elements) {
        // With no override every element is already visible, so there is nothing to show.
        if (_hiddenOverride == null)
          return;
        for (int i = 0; i < _hiddenOverride.Length; i++)
          if (_hiddenOverride[i] == null && _elements[i].Rank == rank)
            _hiddenOverride[i] = _elements[i];
      }
    }

    /// <summary>Hide all icon elements except for elements with the specified category.</summary>
    public void ShowOnly(int rank) {
      lock (_elements) {
        // A fresh override hides everything; then uncategorised elements and the requested rank
        // are put back.
        _hiddenOverride = new VectorElement[_elements.Length];
        Show(NullRank);
        Show(rank);
      }
    }

    /// <summary>Hides all icon elements of the specified category.</summary>
    public void Hide(int rank) {
      if (rank == NullRank)
        return;
      // The first Hide starts the override from the full element list, so only the requested rank
      // disappears.
      if (_hiddenOverride == null)
        _hiddenOverride = _elements.Duplicate();
      for (int i = 0; i < _hiddenOverride.Length; i++)
        if (_hiddenOverride[i] != null && _hiddenOverride[i].Rank == rank)
          _hiddenOverride[i] = null;
    }
    #endregion

    #region Overrides
    protected override void HandleStateChange(IconState state) {
      foreach (var element in _elements)
        element.Update(state.Name, state.Value);
    }

    protected override void DrawInternal(IconContext context) {
      if (_elements.Length == 0)
        return;
      context.SetupTransform(Size);
      // The field is read once, so a ShowAll or ShowOnly during drawing cannot switch arrays
      // partway through the loop; styles always come from _elements.
      var original = _hiddenOverride;
      if (original != null) {
        for (int i = 0; i < original.Length; i++)
          original[i]?.Shape.Draw(context, _elements[i].Style);
      }
      else {
        for (int i = 0; i < _elements.Length; i++)
          _elements[i].Shape.Draw(context, _elements[i].Style);
      }
    }
    #endregion
  }
}
