/*
 * Lays out one scalar argument as a slider row hanging from a top-centre pivot, and builds the
 * capsule and balloon shapes drawn around scalar controls. Arrange stores the pivot and width and
 * pushes the derived bounds to the slider, so it must run before the bounds mean anything.
 * Referenced scalars use a shorter row. Measure picks one shared capsule width for a whole
 * argument set from its text.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Linq;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// Layout for a single paramater which contains scalars.
  /// </summary>
  internal sealed class ScalarLayout
  {
    #region Constants

    internal const int Spacing = 5;
    internal const int Padding = 10;
    internal const int SliderWidth = 180;

    internal const int TotalHeight = 20;
    /// <summary>
    /// Evaluates to 200.
    /// </summary>
    internal const int TotalWidth = TotalHeight * 10;

    internal const int ReferentHeight = 16;
    internal const int TextPadding = 6;
    internal const int TextGap = 4;
    internal const int MinimumWidth = 60;
    internal const int LinkRadius = 4;
    internal const int LinkCoreRadius = 3;
    internal const int CapsuleThickness = 2;
    #endregion

    #region Fields

    /// <summary>Top center of the layout bounds.</summary>
    private Point _pivot;
    /// <summary>
    /// Until Arrange runs, the width is TotalWidth and the pivot is the default origin.
    /// </summary>
    private int _width = TotalWidth;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs a new scalar layout.
    /// </summary>
    public ScalarLayout(ScalarArgument scalar)
    {
      Scalar = scalar ?? throw new ArgumentNullException(nameof(scalar));

      Slider = new Grasshopper2.UI.Slider.Slider(scalar.Number);
      Slider.Format = scalar.Nomen.Name + ": {0}";
    }
    #endregion

    #region Properties
    public ScalarArgument Scalar { get; }

    public Grasshopper2.UI.Slider.Slider Slider { get; }

    public Point Pivot => _pivot;
    public int Width => _width;

    public void Arrange(Point pivot, int width)
    {
      _pivot = pivot;
      _width = width;

      Slider.Bounds = SliderBounds;
    }
    /// <summary>
    /// Referenced rows are 16 high, all others 20.
    /// </summary>
    public int Height => Scalar.IsReferenced ? ReferentHeight : TotalHeight;

    public Rectangle Bounds
    {
      get
      {
        // Example: pivot (100, 40) and width 200 give a rectangle from x 0 to 200 starting at y
        // 40, with height 20 for an unreferenced scalar.
        return new Rectangle
        (
          _pivot.X - _width / 2,
          _pivot.Y,
          _width,
          Height
        );
      }
    }

    public Rectangle SliderBounds => Bounds.AdjustSides(-Padding, 0);

    /// <summary>
    /// A Padding-sized square centred on the midpoint of the right edge.
    /// </summary>
    public Rectangle LinkBounds => Rectangle.FromCenter(Bounds.MiddleRight, new Size(Padding, Padding));
    #endregion

    public static string ReferentPrefix(ScalarArgument scalar)
    {
      return scalar.Nomen.Name + ":";
    }

    public static CapsuleMetrics Measure(FunctionArguments args, Font font)
    {
      // Referenced scalars contribute the widest prefix and referent name. A single unreferenced
      // scalar makes the result fall back to TotalWidth, still reporting the measured prefix
      // column.
      bool hasUnreferenced = false;
      float prefixMax = 0;
      float nameMax = 0;
      foreach (ScalarArgument scalar in args.AllScalars)
      {
        if (scalar.IsReferenced)
        {
          prefixMax = Math.Max(prefixMax, font.MeasureString(ReferentPrefix(scalar)).Width);
          nameMax = Math.Max(nameMax, font.MeasureString(scalar.ReferentName).Width);
        }
        else
        {
          hasUnreferenced = true;
        }
      }

      if (hasUnreferenced)
        return new CapsuleMetrics(TotalWidth, prefixMax);

      // Example: prefix 30.2 and name 40 give ceil(74.2) = 75, plus 12 padding and 20 = 107;
      // anything under 60 is raised to MinimumWidth.
      int naturalWidth = (int) Math.Ceiling(prefixMax + TextGap + nameMax) + 2 * TextPadding + TotalHeight;
      return new CapsuleMetrics(Math.Max(MinimumWidth, naturalWidth), prefixMax);
    }

    internal readonly struct CapsuleMetrics
    {
      public CapsuleMetrics(int width, float prefixColumn)
      {
        Width = width;
        PrefixColumn = prefixColumn;
      }

      public int Width { get; }
      public float PrefixColumn { get; }
    }

    public static SlabF Balloon(Rectangle bounds)
    {
      return new SlabF(bounds, CapsuleThickness, (CornerRadii) 3f);
    }

    public static SlabF Content(Rectangle bounds)
    {
      bounds = bounds.AdjustSides(-Padding, 0);

      return new SlabF(bounds, CapsuleThickness, (CornerRadii) 0f);
    }

    public static PointF[] BalloonTip(SlabF balloon)
    {
      Point pivot = balloon.Bounds.MiddleTop.ToPoint();
      // Triangle centred on the top edge: its base points sit 6 to either side and one unit below,
      // and its apex sits 5 above.
      return
      [
        pivot.Move(-6, 1),
        pivot.Move(0, -5),
        pivot.Move(6, 1),
      ];
    }

    public static GraphicsPath BalloonOutline(SlabF balloon)
    {
      RectangleF bounds = balloon.Bounds;
      var path = new GraphicsPath();
      PointF top = bounds.MiddleTop;
      // The outline starts with the tip lines at the top centre, then arcs through the upper
      // right, lower right, lower left and upper left corners before closing back to the tip.
      path.AddLines(
      [
        top.Move(-5f, 0f),
        top.Move(0f, -5f),
        top.Move(5f, 0f),
      ]);
      path.AddArcUpperRight(bounds, balloon.Corners.UpperRight, true);
      path.AddArcLowerRight(bounds, balloon.Corners.LowerRight, true);
      path.AddArcLowerLeft(bounds, balloon.Corners.LowerLeft, true);
      path.AddArcUpperLeft(bounds, balloon.Corners.UpperLeft, true);
      path.CloseFigure();
      return path;
    }
  }
}
