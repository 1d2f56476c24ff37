using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Types.Functions;
using Grasshopper.UI;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Slider;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.UI.Graphing
{
  /// <summary>
  /// Represents a UI counterpart for a <see cref="Grasshopper.Types.Functions.Function"/>.
  /// </summary>
  public abstract class FunctionUi : IStorable
  {
    /// <summary>
    /// The inner colour.
    /// </summary>
    protected Color _inner;

    /// <summary>
    /// The outer colour.
    /// </summary>
    protected Color _outer;

    /// <summary>
    /// Set once the first scalar draw has bundled every slider with the first one, so later draws
    /// skip that step.
    /// </summary>
    private bool _normalised;
    private string _cachedDescription;
    /// <summary>
    /// The function and frame description that produced the cached sampler; a change to either
    /// forces a new sampler.
    /// </summary>
    private Function _cachedFunction;
    private FunctionSampler _cachedSampler;
    /// <summary>
    /// Cancels background refinement of the sampler that is about to be replaced, so an outdated
    /// sampler stops invalidating the context.
    /// </summary>
    private CancellationTokenSource _cachedSource;
    
    #region Function

    /// <summary>
    /// Gets the backing <see cref="Function"/> for this UI control.
    /// </summary>
    public abstract Function Function { get; }

    #endregion

    #region Vectors

    /// <summary>
    /// Checks whether it is possible to insert a new vector near a provided location.
    /// </summary>
    /// <param name="location">The proposed vector location.</param>
    /// <param name="actualLocation">Outputs a validated vector location.</param>
    /// <returns>True if insertion is possible, false otherwise.</returns>
    public abstract bool CanInsertVector(Point2d location, out Point2d actualLocation);

    /// <summary>
    /// Tries to insert a new vector near the provided location.
    /// </summary>
    /// <param name="location">The proposed vector location.</param>
    /// <returns>True if insertion is possible, false otherwise.</returns>
    public abstract bool TryInsertVector(Point2d location);

    /// <summary>
    /// Checks whether it is possible to remove a vector.
    /// </summary>
    /// <param name="vector">The vector argument.</param>
    /// <returns>True if removal is possible, false otherwise.</returns>
    protected abstract bool CanRemoveVector(VectorArgument vector);

    /// <summary>
    /// Tries to remove some vectors.
    /// </summary>
    /// <param name="vectors">The vector arguments to remove.</param>
    /// <returns>True if removal is possible, false otherwise.</returns>
    public abstract bool TryRemoveVectors(VectorArgument[] vectors);

    #endregion

    #region Base Implementations

    /// <summary>
    /// Initialises a new base instance of the <see cref="FunctionUi"/> class.
    /// </summary>
    /// <param name="original">The original function.</param>
    /// <param name="icon">The preferred icon.</param>
    protected FunctionUi(Function original, IIcon icon)
    {

      // Any added, removed or changed argument raises FunctionChanged, which typed subclasses use
      // to drop their cached function.
      Arguments = new FunctionArguments();
      Arguments.ArgumentsAdded += (sender, e) => OnFunctionChanged();
      Arguments.ArgumentsRemoved += (sender, e) => OnFunctionChanged();
      Arguments.ArgumentsChanged += (sender, e) => OnFunctionChanged();

      // Init parts
      Id = Guid.NewGuid();
      Icon = icon;
      GripsOn = false;
      Selected = false;
      Rank = Rank.Normal;
      Colour = Colors.Black;
      Nomen = original.Nomen;
      UserName = original.Nomen.Name;

      // Both colours start out finished at their target, so the first draw shows no fade; the
      // outer glow starts fully transparent.
      DrawInnerColour = Animators
        .Finished(Colour, Duration.Fast, Motion.Linear);
      DrawOuterColour = Animators
        .Finished(Colour.WithA(0f), Duration.Fast, Motion.Linear);
    }

    /// <summary>
    /// Initialises a new base instance of the <see cref="FunctionUi"/> class.
    /// </summary>
    /// <param name="reader">The reader to deserialise this function from.</param>
    protected FunctionUi(IReader reader)
    {
      // Read parts
      Id = reader.Guid128("Id");
      Nomen = reader.Storable<Nomen>("Nomen");
      UserName = reader.String("UserName");
      Rank = (Rank)reader.Integer32("Rank");
      Colour = reader.EtoColor("Colour");
      DrawInnerColour = Animators
        .Finished(Colour, Duration.Fast, Motion.Linear);
      DrawOuterColour = Animators
        .Finished(Colour.WithA(0f), Duration.Fast, Motion.Linear);
      // Fields are read by name, so the order here need not match the order in Store.
      Selected = reader.Boolean("Selected");
      Arguments = reader.Storable<FunctionArguments>("Arguments");
      Arguments.ArgumentsAdded += (sender, e) => OnFunctionChanged();
      Arguments.ArgumentsRemoved += (sender, e) => OnFunctionChanged();
      Arguments.ArgumentsChanged += (sender, e) => OnFunctionChanged();
      GripsOn = reader.Boolean("GripsOn");
      // Icon is written only when it is storable, so it may be absent or not an icon; the as-cast
      // then leaves Icon null.
      Icon = reader.Storable<IStorable>("Icon") as IIcon;
    }

    /// <summary>
    /// Serialises this instance to a stream.
    /// </summary>
    /// <param name="writer">The writer to serialise to.</param>
    public virtual void Store(IWriter writer)
    {
      writer.Guid128("Id", Id);
      writer.Storable("Nomen", Nomen);
      writer.String("UserName", UserName);
      writer.Integer32("Rank", (Int32)Rank);
      writer.EtoColor("Colour", Colour);
      writer.Boolean("GripsOn", GripsOn);
      writer.Boolean("Selected", Selected);
      writer.Storable("Arguments", Arguments);

      // Non-storable icons are skipped and come back null after a round trip.
      if (Icon is IStorable storable)
      {
        writer.Storable("Icon", storable);
      }
    }

    /// <summary>
    /// Gets the unique id of this function.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Gets the preferred icon for this function.
    /// </summary>
    public IIcon Icon { get; }

    /// <summary>
    /// Gets the <see cref="Graphing.Nomen"/> for this UI.
    /// </summary>
    public Nomen Nomen { get; }

    /// <summary>
    /// Gets or sets the colour of this function.
    /// </summary>
    public Color Colour { get; set; }

    /// <summary>
    /// Gets or sets the user name of this function.
    /// </summary>
    public string UserName { get; set; }
    
    /// <summary>
    /// Gets or set whether controls are visible or not.
    /// </summary>
    public bool GripsOn
    {
      // Grip visibility lives on the argument collection, so it persists through Arguments as well
      // as through GripsOn.
      get => Arguments.Visible;
      set => Arguments.Visible = value;
    }

    /// <summary>
    /// Gets or sets whether this function is selected or not.
    /// </summary>
    public bool Selected { get; set; }

    /// <summary>
    /// Gets or sets rank indication.
    /// </summary>
    public Rank Rank { get; set; }

    #endregion

    #region Virtual Implementations

    /// <summary>
    /// Estimates the distance from a point to the closest point
    /// on the graph.
    /// </summary>
    /// <param name="locus">Locus to project.</param>
    /// <param name="radius">Distance to project at.</param>
    /// <returns>
    /// Distance to the graph or <see cref="double.MaxValue"/> if there
    /// was no graph with the specified radius.
    /// </returns>
    public virtual double EstimateDistance(Point2d locus, double radius)
    {
      var projection = EstimateProjection(locus, radius);
      return projection.IsValid ? projection.DistanceTo(locus) : double.MaxValue;
    }

    /// <summary>
    /// Estimates the closest graph point to a locus and within a
    /// specified radius.
    /// </summary>
    /// <param name="locus">Locus to solve.</param>
    /// <param name="radius">Radius of search.</param>
    /// <returns>
    /// Closest point on graph or <see cref="Point2d.Unset"/> if there
    /// was no graph with the specified radius.
    /// </returns>
    public virtual Point2d EstimateProjection(Point2d locus, double radius)
    {
      var mop = new Point3d(locus.X, locus.Y, 0);
      var result = Point2d.Unset;
      double minimalDistance = double.MaxValue;
      // Thirty-two evenly spaced x values across the search window; for locus.X = 10 and radius 2
      // they run from 8 to 12.
      double[] searchPoints = (locus.X - radius).ArrayTo(locus.X + radius, 32);

      // Variant that works for functions that have a continuous Y(x).
      if (AssumeContinuous)
      {
        var line = Line.Unset;
        for (int i = 1; i < searchPoints.Length; i++)
        {
          // Line.Unset leaves Z unset, so both ends are zeroed before every use to keep the 3D
          // closest-point test valid.
          line.ToZ = 0;
          line.FromZ = 0;

          double x = searchPoints[i];
          double y = Function.Y(x);
          // A NaN sample breaks the polyline, so the next sample cannot join across the gap.
          if (double.IsNaN(y))
          {
            line = Line.Unset;
            continue;
          }

          line.ToX = x;
          line.ToY = y;
          // After a reset the start point is invalid, and it is rebuilt from the previous search
          // x.
          if (!line.From.IsValid)
          {
            x = searchPoints[i - 1];
            double py = Function.Y(x);
            if (double.IsNaN(py))
            {
              line = Line.Unset;
              continue;
            }

            line.FromX = x;
            line.FromY = py;
          }

          // The closest point is limited to the segment, so the result stays between two samples.
          var guess = line.ClosestPoint(mop, true);
          double distance = guess.DistanceTo(mop);

          // Hits beyond the radius are dropped even when they are the nearest, which leaves the
          // result Unset.
          if (distance < minimalDistance && distance <= radius)
          {
            minimalDistance = distance;
            result = new Point2d(guess.X, guess.Y);
          }

          // The end of this segment becomes the start of the next, so each x is evaluated once
          // while the run is unbroken.
          line.FromX = line.ToX;
          line.FromY = line.ToY;
        }
      }

      // Variant that works for functions that have a discontinuous {x,y}(t).
      else
      {
        // Discontinuous graphs are tested only at the sample points, with no interpolation between
        // them.
        foreach (var x in searchPoints)
        {
          var y = Function.Y(x);
          if (double.IsNaN(y))
            continue;

          var guess = new Point2d(x, y);
          double distance = guess.DistanceTo(locus);

          if (distance < minimalDistance && distance <= radius)
          {
            minimalDistance = distance;
            result = guess;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Gets whether projection assumes that this function is continuous.
    /// If the function is not continuous, set this property to <see langword="false" />.
    /// </summary>
    protected virtual bool AssumeContinuous => true;

    #endregion

    #region Arguments

    /// <summary>
    /// Gets all arguments used by the function.
    /// </summary>
    public FunctionArguments Arguments { get; }

    /// <summary>
    /// Gets whether or not the number of <see cref="VectorArgument"/> instances
    /// on this graph can vary.
    /// </summary>
    protected virtual bool VariableArguments => false;

    #endregion

    #region Popup menu

    /// <summary>
    /// Populates a contextual menu.
    /// </summary>
    /// <param name="menu">Menu to populate.</param>
    /// <param name="coordinate">The in-world coordinate.</param>
    /// <param name="parameter">The targetted argument.</param>
    public virtual void PopulateMenu(ContextMenu menu, Point2d coordinate,
      Argument parameter)
    {
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the function value has changed.
    /// </summary>
    public event EventHandler FunctionChanged;

    /// <summary>
    /// Raises the <see cref="Grasshopper.UI.Graphing.FunctionUi.FunctionChanged"/> event.
    /// </summary>
    protected void OnFunctionChanged() => FunctionChanged?.Invoke(this, EventArgs.Empty);

    #endregion


    #region Drawing

    private Animated<Color> DrawInnerColour { get; set; }
    private Animated<Color> DrawOuterColour { get; set; }

    /// <summary>
    /// Sets up drawing. This method must be called before calling
    /// <see cref="FunctionUi.DrawHints"/>,
    /// <see cref="FunctionUi.DrawGripFlourishes"/>,
    /// <see cref="FunctionUi.DrawGripShapes"/>,
    /// <see cref="FunctionUi.DrawScalarShapes"/>
    /// or <see cref="FunctionUi.DrawGraph"/>.
    /// </summary>
    /// <param name="graphics">The graphics module to use.</param>
    /// <param name="animate">True to animate colour transition, false otherwise.</param>
    public virtual void SetupDrawing(FunctionGraphics graphics, bool animate = true)
    {
      // Adding a target starts a fade from the current colour; selection fades the gold outer glow
      // in or out.
      DrawInnerColour += Colour;
      if (Selected) DrawOuterColour += Colors.Gold;
      else DrawOuterColour += Colors.Gold.WithA(0f);

      // Without animation the target colour is used at once, which suits exports or static
      // snapshots.
      if (animate)
      {
        _inner = graphics.Context.Animate(DrawInnerColour);
        _outer = graphics.Context.Animate(DrawOuterColour);
      }
      else
      {
        _inner = DrawInnerColour.Value1;
        _outer = DrawOuterColour.Value1;
      }
    }

    /// <summary>
    /// Draws hints.
    /// </summary>
    /// <param name="graphics">The graphics module to use.</param>
    public virtual void DrawHints(FunctionGraphics graphics)
    {
      var function = Function;
      if (function is null) return;

      var asymptotes = function.Asymptotes();
      if (!asymptotes.IsNullOrEmpty())
      {
        foreach (var line in asymptotes)
        {
          graphics.DrawAsymptote(Colour, line);
        }
      }

      var poles = function.Poles(graphics.Frame.X.Min, graphics.Frame.X.Max);
      if (!poles.IsNullOrEmpty())
      {
        foreach (var pole in poles)
        {
          graphics.DrawAsymptote(Colour, pole.Location);
        }
      }
    }

    /// <summary>
    /// Draws grip flourishes.
    /// </summary>
    /// <param name="graphics">The graphics module to use.</param>
    public virtual void DrawGripFlourishes(FunctionGraphics graphics)
    {
      foreach (var vector in Arguments.AllVectors)
      {
        graphics.DrawFlourish(vector, Arguments, _inner);
      }
    }

    /// <summary>
    /// Draws grip shapes.
    /// </summary>
    /// <param name="graphics">The graphics module to use.</param>
    public virtual void DrawGripShapes(FunctionGraphics graphics)
    {
      foreach (var vector in Arguments.AllVectors)
      {
        graphics.DrawGrip(vector, Arguments, _inner);
      }
    }

    /// <summary>
    /// Draws scalar shapes.
    /// </summary>
    /// <param name="graphics">The graphics module to use.</param>
    public virtual void DrawScalarShapes(FunctionGraphics graphics)
    {
      if (!_normalised)
      {
        NormaliseLayouts();
      }
      
      graphics.DrawScalars(Arguments, _inner);
    }

    /// <summary>
    /// Draws the function graph.
    /// </summary>
    /// <param name="graphics">The graphics module to use.</param>
    public virtual void DrawGraph(FunctionGraphics graphics)
    {
      int thickness = graphics.Thickness;
      // An unknown rank draws nothing. Obscure graphs are one unit thinner and dashed, and
      // important ones one unit thicker.
      switch (Rank)
      {
        case Rank.Obscure:
          thickness -= 1;
          break;
        case Rank.Normal:
          break;
        case Rank.Important:
          thickness += 1;
          break;
        default:
          return;
      }

      using (var inner = new Pen(_inner, thickness))
      using (var outer = new Pen(_outer, thickness + 4))
      {
        inner.LineJoin = PenLineJoin.Round;
        outer.LineJoin = PenLineJoin.Round;
        if (Rank == Rank.Obscure)
        {
          inner.SetDash(2, 2);
        }

        foreach (var graph in GraphSegments(graphics))
        {
          // Nearly transparent pens are skipped, which saves drawing the glow for unselected
          // graphs.
          if (_outer.A > 0.01f)
          {
            graphics.DrawGraph(graph, outer);
          }

          if (_inner.A > 0.01f)
          {
            graphics.DrawGraph(graph, inner);
          }
        }
      }
    }

    private void NormaliseLayouts()
    {
      // Set before the early return, so a function with no scalars does not try again on every
      // draw.
      _normalised = true;
      var first = FirstSlider();
      if (first is null)
        return;

      // All scalar sliders, the first one included, are tied into the first slider's bundle.
      first.Bundle.DisassociateAll();
      foreach (var scalar in Arguments.AllScalars)
      {
        first.Bundle.Associate(scalar.Layout.Slider);
      }
    }

    private Slider.Slider FirstSlider()
    {
      foreach (var scalar in Arguments.AllScalars)
      {
        return scalar.Layout.Slider;
      }

      return null;
    }

    /// <summary>
    /// Gets all graph segments from subclasses.
    /// </summary>
    /// <param name="graphics"></param>
    protected virtual IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
    {
      double min = graphics.Frame.X.Min;
      double max = graphics.Frame.X.Max;
      double minY = graphics.Frame.Y.Min;
      double maxY = graphics.Frame.Y.Max;
      var frame = graphics.Frame;
      // The frame bounds are folded into one string key, so a pan, zoom or resize invalidates the
      // cached sampler.
      var description = $"{min}|{max}|{minY}|{maxY}|{frame}";
      if (!string.Equals(description, _cachedDescription))
      {
        _cachedSampler = null;
      }

      var function = Function;
      if (function != _cachedFunction)
      {
        _cachedSampler = null;
      }

      var sampler = _cachedSampler;
      if (sampler is null)
      {
        var source = _cachedSource;
        if (source is not null)
        {
          source.Cancel();
          _cachedSource.Dispose();
          _cachedSource = null;
        }

        // The sampler's resolution is the frame width in pixels; a frame 400 wide gives 400 as the
        // width argument.
        sampler = new FunctionSampler(min, max, minY, maxY, (int)frame.Boundary.Width, function);

        var stopwatch = new Stopwatch();
        stopwatch.Start();
        // Refinement runs on the UI thread for up to about 5 ms; after that the remaining levels
        // move to a background task and the coarser samples are drawn for now.
        while (sampler.Level != 1)
        {
          sampler.ComputeNextSampling();
          if (stopwatch.ElapsedMilliseconds > 5)
          {
            source = new CancellationTokenSource();
            Task.Run(() =>
            {
              // Each finer level invalidates the context, so a redraw picks up the improved
              // samples from the same cached sampler.
              IncreaseSamplerAccuracy(sampler, graphics.Context, source.Token);
            });

            _cachedSource = source;
            break;
          }
        }

        _cachedSampler = sampler;
        _cachedFunction = function;
        _cachedDescription = description;
      }

      // Called while background refinement may still be running, so the segments reflect whatever
      // level has been reached.
      return sampler.GraphSegments();
    }

    private  static void IncreaseSamplerAccuracy(FunctionSampler sampler, Context context, CancellationToken token)
    {
      while (sampler.Level > 1)
      {
        if (token.IsCancellationRequested)
          return;

        sampler.ComputeNextSampling();
        context.Invalidate();
      }
    }
    #endregion
  }
}
