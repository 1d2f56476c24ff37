using System;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Data
{
  /// <summary>
  /// Enumeration of supported strings that can be used when formatting a <see cref="ITwig"/>.
  /// </summary>
  public enum TwigFormatStyle
  {
    /// <summary>
    /// The twig path elements (topology) are shown as brackets, eg. <c>{1;2;3}</c>.
    /// </summary>
    Topology,

    /// <summary>
    /// The twig items are shown as simple list with curly brackets, eg. <c>{0, 10, 20}</c>.
    /// </summary>
    Array,

    /// <summary>
    /// The twig items are show as a tabular list with parentheses, eg. <c>(#0->0, #1->10, #2->20)</c>.
    /// </summary>
    List
  }
}
