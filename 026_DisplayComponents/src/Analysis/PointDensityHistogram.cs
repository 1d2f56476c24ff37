/*
 * Bins a twig of points into a grid of cells over a rectangle and turns the per-cell counts into a
 * coloured 3D bar mesh. Process maps each point into cell space, counts hits per cell, passes each
 * count through an optional height function and gradient, and hands both grids to BarChart2D,
 * whose mesh is then scaled and placed back onto the rectangle. When Ny is missing, ResolveCells
 * picks both counts from Nx and the rectangle's proportions. HistogramStyle, stored in
 * CustomValues and set from the Styling panel toggles, chooses which ToMesh flags are used, and a
 * missing gradient forces the flat profile.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino.Geometry;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-55e8-47a0-9972-e5ac3dcd4fc2")]
  [Author("ObleDor")]
  public sealed class PointDensityHistogram : Component
  {
    #region Constructors
    public PointDensityHistogram() : base(new Nomen(
      "Density Bar Graph",
      "Create a 3D bar graph in the viewport, representing the density of points underneath each bar.",
      "Display", "Analysis", 3, Rank.Normal))
    {
    }

    public PointDensityHistogram(IReader reader) : base(reader)
    {
    }
    #endregion Constructors

    protected override void AddInputs(InputAdder inputs)
    {
      // Default sample of 200 points in the first quadrant of a radius-10 disc. The fixed seed
      // makes the cloud identical every time, and cubing a unit random value keeps that term
      // mostly small, so most radii land close to 10 and the points crowd toward the outer arc.
      Point3d[] cloud = new Point3d[200];
      Random rand = new Random(1);
      for (int i = 0; i < cloud.Length; i++)
      {
        double angle = rand.NextDouble(0, 0.5 * Math.PI);
        double radius = 10.0 - 10.0 * Math.Pow(rand.NextDouble(), 3);
        cloud[i] = new Point3d(radius * Math.Cos(angle), radius * Math.Sin(angle), 0.0);
      }
      inputs.AddPoint("Points", "Pt", "Points to sample.", Access.Twig).Set(cloud);
      // The default 10x10 boundary on world XY covers the whole quarter disc of the default cloud.
      inputs.AddRectangle("Graph Boundary", "Bn", "Outer boundary of the entire bar graph.").Set(new Rectangle3d(Plane.WorldXY, 10, 10));
      inputs.AddInteger("X Count", "Nx",
        "Number of bars along the graph x-axis, or the approximate total number of bars if Ny is not set.",
        new UiInteger(200, 1, 100));
      // When Ny is left missing, Process derives both counts from Nx through ResolveCells.
      inputs.AddInteger("Y Count", "Ny",
        "Optional number of bars along the graph y-axis. If omitted, the Nx value controls the total number of bars.",
        new UiInteger(50, 1, 100), Access.Item, Requirement.MayBeMissing);
      inputs.AddGradient("Gradient", "Gr",
        "Optional gradient which maps bar valence to bar colour.", Access.Item, Requirement.MayBeMissing);
      inputs.AddFunction("Height Function", "Fh",
        "Optional function which bar valence to bar height.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh representing the 3D bar graph.");
    }

    #region Styling
    /// <summary>
    /// Zero means the stored style has not been read yet; the getter replaces it on first access.
    /// </summary>
    private int _style = 0;
    public int HistogramStyle
    {
      get
      {
        if (_style == 0)
        {
          // Reads the persisted value with 4 (Shaded) as the default. Results are clipped to 1..5,
          // but the panel only offers 2, 3 and 4, so a stored 1 or 5 leaves every toggle
          // unchecked.
          _style = this.CustomValues.Get("HistogramStyle", 4);
        }
        return _style.Clip(1, 5);
      }
      set
      {
        // Clipping before storing keeps the persisted value in the same 1..5 range the getter
        // returns.
        _style = value.Clip(1, 5);
        this.CustomValues.Set("HistogramStyle", _style);
      }
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      AppendStyleToInputPanel(panel);
    }

    private void AppendStyleToInputPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Styling"))
      {
        Bar bar = panel.AddBar(false);
        bar.ElementHeight = 28;

        IIcon iconFlat = AbstractIcon.FromResource("HistogramFlat", typeof(PointDensityHistogram));
        IIcon iconDiffuse = AbstractIcon.FromResource("HistogramDiffuse", typeof(PointDensityHistogram));
        IIcon iconShaded = AbstractIcon.FromResource("HistogramShaded", typeof(PointDensityHistogram));

        Nomen nameFlat = new Nomen("Flat", "All bar sides have the same colour.", "Styling", "Styling", 0, Rank.Normal);
        Nomen nameDiffuse = new Nomen("Diffuse", "Bar sides are lighter or darker depending on their orientation.", "Styling", "Styling", 0, Rank.Normal);
        Nomen nameShaded = new Nomen("Shaded", "Bar sides are shaded based on their occlusion and exposure.", "Styling", "Styling", 0, Rank.Normal);

        // Each toggle starts checked when the current style equals its value. On activation it
        // records an undo action on HistogramStyle with an ExpireSolution effect, sets the new
        // value, then asks the document for a delayed re-solve; with no document only the value
        // changes.
        bar.AddRadioToggle(iconFlat, nameFlat, this.HistogramStyle == 2, (state) =>
        {
          if (state)
          {
            this.AddUndoRecord(new VerbNoun("Style", "Flat"), new PropertyAction(this,
              nameof(this.HistogramStyle), Effects.ExpireSolution));
            this.HistogramStyle = 2;
            this.Document?.Solution.DelayedExpire(this);
          }
        });
        bar.AddRadioToggle(iconDiffuse, nameDiffuse, this.HistogramStyle == 3, (state) =>
        {
          if (state)
          {
            this.AddUndoRecord(new VerbNoun("Style", "Diffuse"), new PropertyAction(this,
              nameof(this.HistogramStyle), Effects.ExpireSolution));
            this.HistogramStyle = 3;
            this.Document?.Solution.DelayedExpire(this);
          }
        });
        bar.AddRadioToggle(iconShaded, nameShaded, this.HistogramStyle == 4, (state) =>
        {
          if (state)
          {
            this.AddUndoRecord(new VerbNoun("Style", "Shaded"), new PropertyAction(this,
              nameof(this.HistogramStyle), Effects.ExpireSolution));
            this.HistogramStyle = 4;
            this.Document?.Solution.DelayedExpire(this);
          }
        });
      }

      panel.MoveCategoryBelow("Styling", "State");
    }
    #endregion Styling


    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Point3d> points);
      access.GetItem(1, out Rectangle3d boundary);
      access.GetItem(2, out int nx);
      bool ySet = access.GetItem(3, out int ny);
      access.GetItem(4, out Gradient gradient);
      access.GetItem(5, out Function yHeight);
      // Without a height function, bar heights equal the raw point counts.
      if (yHeight is null) yHeight = new IdentityFunction();

      // MakeIncreasing orders the corners so width and height are not negative before the
      // degeneracy test.
      boundary.MakeIncreasing();
      if (Math.Min(boundary.Width, boundary.Height) < 1e-12)
      {
        access.AddError("Invalid Boundary", "The boundary must have significantly non-zero dimensions.");
        return;
      }

      int xCells = nx;
      int yCells = ny;
      // An explicit Ny means Nx and Ny are used as given; otherwise ResolveCells picks a grid
      // whose total is near Nx.
      if (!ySet)
      {
        (xCells, yCells) = ResolveCells(boundary, nx);
      }
      access.RectifyPositive(ref xCells, "X count");
      access.RectifyPositive(ref yCells, "Y count");

      int profile = this.HistogramStyle;
      // A missing gradient drops to profile 1 whatever style is chosen, and profile 1 leaves
      // colours null, so the gradient is never used further down.
      if (gradient is null) profile = 1;

      double[,] barHeights = new double[xCells, yCells];
      Color[,] colours = null;
      if (profile > 1) colours = new Color[xCells, yCells];

      boundary.MakeIncreasing();
      // Putting the plane origin on corner 0 makes that corner the origin of cell (0,0) after the
      // transform.
      boundary.RecenterPlane(boundary.Corner(0));
      Transform xform = Transform.PlaneToPlane(boundary.Plane, Plane.WorldXY);
      // Maps boundary space to cell space where every cell is 1x1: a 10-wide boundary with 20 x
      // cells scales by 2, so a point at x=3.7 lands at 7.4 and floors to column 7.
      Transform scale = Transform.Scale(Plane.WorldXY, xCells / boundary.X.Length, yCells / boundary.Y.Length, 1.0) * xform;

      int vMin = int.MaxValue;
      int vMax = 0;
      // Counts are kept as doubles in barHeights during this pass. vMin and vMax only change when
      // a point hits a cell, so vMin becomes 1 after the first hit and vMax ends as the fullest
      // cell's count.
      foreach (Point3d pt in points.NonNullItems)
      {
        access.Solution.Token.ThrowIfCancellationRequested();
        Point3d v = pt;
        v.Transform(scale);
        int indexX = (int)Math.Floor(v.X);
        int indexY = (int)Math.Floor(v.Y);
        // Points outside the rectangle, including those exactly on its far x or y edge where the
        // index equals the count, are not counted.
        if (indexX < 0 || indexX >= xCells || indexY < 0 || indexY >= yCells) continue;
        int value = (int)barHeights[indexX, indexY] + 1;
        barHeights[indexX, indexY] = value;
        vMin = Math.Min(vMin, value);
        vMax = Math.Max(vMax, value);
      }
      // Remapping stretches the gradient over the observed count range, so colours run from the
      // lowest to the highest count.
      if (gradient is not null) gradient = gradient.RemapAutomatic(vMin, vMax);

      for (int i = 0; i < xCells; i++)
      {
        access.Solution.Token.ThrowIfCancellationRequested();
        for (int j = 0; j < yCells; j++)
        {
          double x = barHeights[i, j];
          // Height comes from the function but colour from the raw count x, so reshaping heights
          // does not shift colours.
          double height = yHeight.Y(x);
          if (double.IsNaN(height) || double.IsInfinity(height))
          {
            barHeights[i, j] = double.NaN;
            if (colours is not null) colours[i, j] = Colors.Transparent;
            continue;
          }
          barHeights[i, j] = height;
          if (colours is not null) colours[i, j] = gradient.ColourAt(x);
        }
      }

      BarChart2D dotted = new BarChart2D(barHeights, colours);
      Mesh mesh;
      // Profiles 1 and 2 and any other value build without polish or shade; 3 (Diffuse) adds
      // polish and 4 (Shaded) adds both.
      switch (profile)
      {
        case 1:
        case 2:
          mesh = dotted.ToMesh(polish: false, shade: false, access.Solution.Token);
          break;
        case 3:
          mesh = dotted.ToMesh(polish: true, shade: false, access.Solution.Token);
          break;
        case 4:
          mesh = dotted.ToMesh(polish: true, shade: true, access.Solution.Token);
          break;
        default:
          mesh = dotted.ToMesh(polish: false, shade: false, access.Solution.Token);
          break;
      }
      // Reverses the earlier mapping: cell units scale back to boundary lengths, then world XY
      // moves onto the boundary plane whose origin is corner 0.
      Transform barScale = Transform.Scale(Plane.WorldXY, boundary.X.Length / xCells, boundary.Y.Length / yCells, 1.0);
      Transform barPlane = Transform.PlaneToPlane(Plane.WorldXY, boundary.Plane);
      mesh.Transform(barPlane * barScale);
      access.SetItem(0, mesh);
    }

    /// <summary>
    /// Greedy search for an x-by-y grid near targetCount with roughly square cells. It starts from
    /// one cell per unit length, adds or removes a row or column along the longer cell side, and
    /// stops on an exact match or when a step would not move closer to the target. Example: a 10x10
    /// boundary with target 50 starts at 10x10=100 and shrinks one axis at a time until reaching
    /// 10x5=50.
    /// </summary>
    private static (int, int) ResolveCells(Rectangle3d boundary, int targetCount)
    {
      // Any target of one or less, including zero or negative Nx, gives a single cell.
      if (targetCount <= 1) return (1, 1);

      double width = boundary.X.Length;
      double height = boundary.Y.Length;
      // Starting guess is about one cell per unit of length, so a 4x2 boundary starts at 4x2=8.
      int xCells = (int)Math.Ceiling(width);
      int yCells = (int)Math.Ceiling(height);

      while (true)
      {
        int newXCells = xCells;
        int newYCells = yCells;

        // Cell sizes come from the current counts; the new pair holds what this step proposes.
        double newBarWidth = width / xCells;
        double newBarHeight = height / yCells;

        int newTotalCount = newXCells * newYCells;
        int newDeviation = Math.Abs(targetCount - newTotalCount);
        if (newTotalCount == targetCount) return (newXCells, newYCells);
        if (newTotalCount < targetCount)
        {
          // Under target, the axis with the longer cell side is split further, and on a tie y
          // grows. Tracing a 4x2 boundary with target 20: 4x3=12, 5x3=15, 6x3=18, then the tie
          // proposes 6x4=24, whose deviation 4 is not below 2, so 6x3 is returned.
          if (newBarWidth > newBarHeight) newXCells++;
          else newYCells++;
        }
        else
        {
          // Over target, the axis with the narrower cells loses a row or column, which widens its
          // cells toward square.
          if (xCells == 1) newYCells--; // Don't allow any x cells to be zero.
          else if (yCells == 1) newXCells--; // Likewise for y cells.
          else if (newBarWidth < newBarHeight) newXCells--;
          else newYCells--;
        }

        int blissDeviation = Math.Abs(newXCells * newYCells - targetCount);
        // Stop when the step does not reduce the deviation.
        if (blissDeviation >= newDeviation) return (xCells, yCells);

        xCells = newXCells;
        yCells = newYCells;
      }
    }
  }
}
