namespace Grasshopper2.UI.Typography;

///<summary>Element of a paragraph layout.</summary>
public interface ITeXElement {
  /// <summary>
  /// Says which kind of layout element this is, so it can be handled without a type check.
  /// </summary>
  TeXType Type { get; }
}
