using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.EntryGrid
{
  /// <summary>
  /// Stores colours needed to draw an entry grid.
  /// </summary>
  public sealed class GridPalette
  {
    /// <summary>
    /// All colours are fixed when the palette is built, so theme changes after that are not picked
    /// up.
    /// </summary>
    public GridPalette()
    {
      Background = OsColours.WindowBackground;

      GridBack = SystemColors.ControlBackground;
      GridLine = OpenColor.Blue7;
      GridStripe = OpenColor.Red9;

      TextIndex = SystemColors.ControlText.WithA(0.3f);
      TextMutable = SystemColors.ControlText;
      // Immutable text is only slightly faded; a stronger fade was found unreadable in both light
      // and dark modes.
      TextImmutable = SystemColors.ControlText.WithA(0.9f); // 0.5 is unreadable in both light and dark modes ;c
      TextBlock = OpenColor.Blue2;

      HoverFill = OpenColor.Blue3;
      HoverEdge = OpenColor.Blue9;
      SelectionFill = OpenColor.Yellow3;
      SelectionEdge = OpenColor.YellowX;
    }

    /// <summary>  
    /// Gets the background colour.  
    /// </summary>
    public  Color Background { get; }

    /// <summary>  
    /// Gets the entry grid backing colour.  
    /// </summary>
    public Color GridBack { get; }

    /// <summary>  
    /// Gets the entry grid line colour.  
    /// </summary>
    public Color GridLine { get; }

    /// <summary>  
    /// Gets the entry grid stripe colour.  
    /// </summary>
    public Color GridStripe { get; }

    /// <summary>  
    /// Gets the text colour for the index fields.  
    /// </summary>
    public Color TextIndex { get; }

    /// <summary>  
    /// Gets the text colour for mutable fields.  
    /// </summary>
    public Color TextMutable { get; }

    /// <summary>  
    /// Gets the text colour for immutable fields.  
    /// </summary>
    public Color TextImmutable { get; }

    /// <summary>  
    /// Gets the text colour for block titles.  
    /// </summary>
    public Color TextBlock { get; }

    /// <summary>  
    /// Gets the interior colour of hover highlighted fields.  
    /// </summary>
    public Color HoverFill { get; }

    /// <summary>  
    /// Gets the edge colour of hover highlighted fields.  
    /// </summary>
    public Color HoverEdge { get; }

    /// <summary>
    /// Gets the interior colour of boxes for selected entries.
    /// </summary>
    public Color SelectionFill { get; }

    /// <summary>
    /// Gets the edge colour of boxes for selected entries.
    /// </summary>
    public Color SelectionEdge { get; }
  }
}
