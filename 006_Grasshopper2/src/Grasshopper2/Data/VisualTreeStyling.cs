/*
 * Holds the mutable colours, sizes and switches that VisualTreeNode reads while drawing, plus two
 * path sets. Branches selects the paths drawn at BranchWidth, and a non-empty Labels set limits
 * which paths get labels. The constructor turns every drawing switch on and sets a gray palette;
 * BranchWidth, LayerWidth and RootName keep their defaults of 0, 0 and null.
 */
using System.Collections.Generic;
using Grasshopper2.Display;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Eto.Drawing;

namespace Grasshopper2.Data
{
  public sealed class VisualTreeStyling
  {
    public VisualTreeStyling()
    {
      Branches = new HashSet<Path>();
      Labels = new HashSet<Path>();

      ImpliedDashes = Dashes.Medium;
      Background = Colors.Transparent;
      LayerColour = OpenColor.Gray9.WithA(0.1f);
      BranchColour = OpenColor.Gray9.WithA(0.4f);
      LabelColour = OpenColor.Gray9;
      TextColour = OpenColor.Gray1;
      TwigWidth = 4.0f;
      TextSize = 12.0f;
      DrawFruits = true;
      DrawLabels = true;
      DrawLayers = true;
    }

    public bool DrawLabels { get; set; }
    public bool DrawFruits { get; set; }
    public bool DrawLayers { get; set; }
    public Color LayerColour { get; set; }
    public Color BranchColour { get; set; }
    public Color TextColour { get; set; }
    public Color LabelColour { get; set; }
    public Color Background { get; set; }
    public Dashes ImpliedDashes { get; set; }

    public float TwigWidth { get; set; }
    public float BranchWidth { get; set; }
    /// <summary>
    /// Paths in Branches use BranchWidth; all others use TwigWidth.
    /// </summary>
    public float PathWidth(Path path) => Branches.Contains(path) ? BranchWidth : TwigWidth;

    public string RootName { get; set; }
    public float LayerWidth { get; set; }
    public float TextSize { get; set; }

    public HashSet<Path> Branches { get; }
    public HashSet<Path> Labels { get; }
  }
}
