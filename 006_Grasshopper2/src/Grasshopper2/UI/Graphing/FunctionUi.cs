/*
 * Serves as the base for an interactive graph of one function: it holds the editable arguments,
 * the display state (name, tint, rank, selection) and the cached sampling used to draw the curve.
 * Every argument add, remove or change event, and any Rank change into or out of Obscure, is
 * funnelled into FunctionChanged, which subclasses use to drop their cached Function. SetupDrawing
 * resolves the animated inner and outer colours into _inner and _outer, and DrawGraph and the grip
 * and scalar drawing methods read those fields. DrawGraph samples through GraphSegments, which
 * reuses a FunctionSampler while the frame and Function instance are unchanged. Otherwise it
 * refines a new sampler, continuing on a background task once 5 ms have passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GrasshopperIO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using static Grasshopper2.Eto.Drawing.OpenColor;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI.Animation;

namespace Grasshopper2.UI.Graphing;

public abstract class FunctionUi : IStorable
{
    #region Constructors
    protected FunctionUi(Function original, Icon.IIcon icon)
    {
        Arguments = new FunctionArguments();
        // Every kind of argument edit is routed to FunctionChanged, so a subclass's cached
        // function is invalidated whichever edit happened.
        Arguments.ArgumentsAdded   += (sender, e) => OnFunctionChanged();
        Arguments.ArgumentsRemoved += (sender, e) => OnFunctionChanged();
        Arguments.ArgumentsChanged += (sender, e) => OnFunctionChanged();

        Id = Guid.NewGuid();
        Icon = icon;
        GripsOn = false;
        Selected = false;
        Rank = Rank.Normal;
        Tint = OpenColor.Family.Indigo;

        // Nomen is shared with the original function, while UserName starts as its name and can be
        // changed on its own.
        Nomen = original.Nomen;
        UserName = original.Nomen.Name;

        var bgInner = OpenColor.PickShade(Tint, Colors.White);
        // Both colours start already settled. The outer colour is fully transparent gold, so an
        // unselected graph shows no outline.
        DrawInnerColour = Animators.Finished(bgInner, Duration.Fast, Motion.Linear);
        DrawOuterColour = Animators.Finished(Colors.Gold.WithA(0f), Duration.Fast, Motion.Linear);
    }
    protected FunctionUi(IReader reader)
    {
        Id = reader.Guid128("Id");

        Nomen = reader.Storable<Nomen>("Nomen");
        UserName = reader.String("UserName");
        Rank = (Rank)reader.Integer32("Rank");

        // When there is no Tint item, a stored Colour is mapped with MatchFamily, falling back to
        // Flat if that yields the default family. With neither item the tint is Blue, whereas a
        // new instance starts as Indigo.
        if (reader.HasItem("Tint"))
            Tint = (OpenColor.Family)reader.Integer32("Tint");
        else if (reader.HasItem("Colour"))
        {
            var match = OpenColor.MatchFamily(reader.EtoColor("Colour"));
            Tint = match != default(OpenColor.Family) ? match : OpenColor.Family.Flat;
        }
        else
            Tint = OpenColor.Family.Blue;

        var bgInner = OpenColor.PickShade(Tint, Colors.White);
        DrawInnerColour = Animators.Finished(bgInner, Duration.Fast, Motion.Linear);
        DrawOuterColour = Animators.Finished(Colors.Gold.WithA(0f), Duration.Fast, Motion.Linear);

        Selected = reader.Boolean("Selected");
        // Arguments must be assigned before the event hookups and before GripsOn, because the
        // GripsOn setter writes into Arguments.Visible.
        Arguments = reader.Storable<FunctionArguments>("Arguments");

        Arguments.ArgumentsAdded += (sender, e) => OnFunctionChanged();
        Arguments.ArgumentsRemoved += (sender, e) => OnFunctionChanged();
        Arguments.ArgumentsChanged += (sender, e) => OnFunctionChanged();

        GripsOn = reader.Boolean("GripsOn");
        // A stored icon that does not implement Icon.IIcon ends up as null.
        Icon = reader.Storable<IStorable>("Icon") as Icon.IIcon;
    }

    public virtual void Store(IWriter writer)
    {
        writer.Guid128("Id", Id);

        writer.Storable("Nomen", Nomen);
        writer.String("UserName", UserName);
        writer.Integer32("Rank", (int)Rank);

        // Tint is always written, so data saved by this method always takes the first branch of
        // the reading constructor.
        writer.Integer32("Tint", (int)Tint);

        writer.Boolean("GripsOn", GripsOn);
        writer.Boolean("Selected", Selected);
        writer.Storable("Arguments", Arguments);

        // An icon that is not IStorable is not saved.
        if (Icon is IStorable s)
            writer.Storable("Icon", s);
    }
    #endregion

    #region Function
    public abstract Function Function { get; }

    public abstract bool CanInsertVector(Rhino.Geometry.Point2d location, out Rhino.Geometry.Point2d actualLocation);

    public abstract bool TryInsertVector(Rhino.Geometry.Point2d location);

    protected abstract bool CanRemoveVector(VectorArgument vector);

    public abstract bool TryRemoveVectors(VectorArgument[] vectors);
    #endregion

    #region Identity
    public Guid Id { get; }
    #endregion

    #region Displaying
    public Icon.IIcon Icon { get; }

    public Nomen Nomen { get; }

    public OpenColor.Family Tint { get; set; }

    public Color TintFor(Color background)
        => OpenColor.PickShade(Tint, background);

    public string UserName { get; set; }

    /// <summary>
    /// GripsOn has no storage of its own; it mirrors Arguments.Visible, so it is also saved and
    /// loaded through the arguments.
    /// </summary>
    public bool GripsOn
    {
        get => Arguments.Visible;
        set => Arguments.Visible = value;
    }

    public bool Selected { get; set; }


    private Rank _rank;
    public Rank Rank
    {
        get => _rank;
        set
        {
            if (_rank == value)
                return;

            // Only a change into or out of Obscure raises FunctionChanged. Going from Normal to
            // Important just stores the new rank.
            bool oldObscure = _rank == Rank.Obscure;
            bool newObscure = value == Rank.Obscure;
            _rank = value;
            if (oldObscure != newObscure)
                OnFunctionChanged();
        }
    }
    #endregion

    #region Nearest estimation
    /// <summary>
    /// Estimate the distance between graph and the specified location.
    /// </summary>
    /// <param name="locus">The point from which to measure the distance</param>
    /// <param name="radius">A maximum distance, outside of which the result will be double.MaxValue</param>
    /// <returns>The distance to the graph.</returns>
    public virtual double EstimateDistance(Rhino.Geometry.Point2d locus, double radius)
    {
        var projection = EstimateProjection (locus, radius);
        return projection.IsValid
            ? projection.DistanceTo(locus) : double.MaxValue;
    }
    /// <summary>
    /// When true, EstimateProjection joins neighbouring samples with straight segments. When false,
    /// it compares only the sample points themselves.
    /// </summary>
    protected virtual bool AssumeContinuous => true;

    /// <summary>
    /// Estimate the projection onto the graph from the specified location.
    /// </summary>
    /// <param name="locus">The point whosee projection must be found</param>
    /// <param name="radius">A maximum distance, outside of which no projection is found</param>
    /// <returns>Te projection point onto the graph, invalid when no close point is found.</returns>
    public virtual Rhino.Geometry.Point2d EstimateProjection(Rhino.Geometry.Point2d locus, double radius)
    {
        var locus3d = new Rhino.Geometry.Point3d(locus.X, locus.Y, 0);
        var projection = Rhino.Geometry.Point2d.Unset;

        double aproximation = double.MaxValue;

        // ArrayTo builds 32 X values between locus.X − radius and locus.X + radius. For example,
        // locus.X = 0 and radius = 100 gives a window from −100 to 100.
        var count = 32;

        var domain = (locus.X - radius).ArrayTo(locus.X + radius, count);

        if (AssumeContinuous)
        {
            Rhino.Geometry.Line line = Rhino.Geometry.Line.Unset;

            // Starts at index 1 because each step closes a segment ending at domain[i]. A NaN at
            // either end resets the line to Unset, so no segment bridges an undefined point.
            for (int i = 1; i < domain.Length; i++)
            {
                // Line.Unset sets every coordinate, Z included, to the unset value, so Z is zeroed
                // on each pass before the endpoints are filled in.
                line.ToZ = 0;
                line.FromZ = 0;

                double x1 = domain[i];
                double y1 = Function.Y(x1);

                if (double.IsNaN(y1))
                {
                    line = Rhino.Geometry.Line.Unset;
                    continue;
                }

                line.ToX = x1;
                line.ToY = y1;

                // From is invalid only on the first pass or after a reset; in that case the
                // previous sample is evaluated again to start the segment.
                if (!line.From.IsValid)
                {
                    double x0 = domain[i - 1];

                    double y0 = Function.Y(x0);
                    if (double.IsNaN(y0))
                    {
                        line = Rhino.Geometry.Line.Unset;
                        continue;
                    }

                    line.FromX = x0;
                    line.FromY = y0;
                }

                // Passing true limits the closest point to the segment itself rather than its
                // infinite extension.
                Rhino.Geometry.Point3d close = line.ClosestPoint(locus3d, true);
                double distance = close.DistanceTo(locus3d);
                // Only distances within the radius count. If the graph lies farther away than the
                // radius, projection stays Unset and EstimateDistance reports double.MaxValue.
                if (distance < aproximation && distance <= radius)
                {
                    aproximation = distance;
                    projection = new Rhino.Geometry.Point2d(close.X, close.Y);
                }

                // The segment's end becomes the next segment's start, so each X is evaluated once
                // while the run stays defined.
                line.FromX = line.ToX;
                line.FromY = line.ToY;
            }
        }
        else
        {
            // This mode returns the nearest sample point itself, so its accuracy is limited by the
            // spacing of the 32 samples.
            foreach (var item in domain)
            {
                var eval = Function.Y(item);

                if (double.IsNaN(eval))
                    continue;

                var current = new Rhino.Geometry.Point2d(item, eval);

                double distance = current.DistanceTo(locus);

                if (distance < aproximation && distance <= radius)
                {
                    aproximation = distance;
                    projection = current;
                }
            }
        }

        return projection;
    }
    #endregion

    public FunctionArguments Arguments { get; }
    /// <summary>
    /// False by default, so the vector insert and remove overrides in the generic subclass refuse
    /// every edit unless a subclass overrides this.
    /// </summary>
    protected virtual bool VariableArguments => false;

    public virtual void PopulateMenu(ContextMenu menu, Rhino.Geometry.Point2d coordinate, Argument parameter)
    {
    }

    public event EventHandler FunctionChanged;

    public void OnFunctionChanged()
        => FunctionChanged?.Invoke(this, EventArgs.Empty);

    #region Animated colours
    /// <summary>
    /// These hold the animated targets, while _inner and _outer hold the colours resolved by the
    /// last SetupDrawing call and are what every draw method uses.
    /// </summary>
    private Animated<Color> DrawInnerColour { get; set; }
    private Animated<Color> DrawOuterColour { get; set; }
    protected Color _inner, _outer;

    public virtual void SetupDrawing(FunctionGraphics graphics, bool animate = true)
    {
        // The inner colour follows the tint shade for the current background. The outer colour is
        // opaque gold only while the graph is selected.
        DrawInnerColour += TintFor(graphics.Background);

        if (Selected)
            DrawOuterColour += Colors.Gold;
        else
            DrawOuterColour += Colors.Gold.WithA(0f);

        // With animate set, the context resolves the current colour of each animator; otherwise
        // Value1 of each animator is used as it is.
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
    #endregion
    public virtual void DrawHints(FunctionGraphics graphics)
    {
        Function func = Function;
        if (func is null) 
            return;

        var tint = TintFor(graphics.Background);

        // Draw asymptotes on graph
        var asymptotes = func.Asymptotes();
        if (!asymptotes.IsNullOrEmpty())
        {
            foreach (var asymptote in asymptotes)
                graphics.DrawAsymptote(tint, asymptote);
        }

        // Draw discontinuity marks on parameter domain
        var poles = func.Poles(graphics.Frame.X.Min, graphics.Frame.X.Max);
        if (!poles.IsNullOrEmpty())
        {
            foreach (var pole in poles)
                graphics.DrawAsymptote(tint, pole.Location);
        }
    }

    public virtual void DrawGripFlourishes(FunctionGraphics graphics)
    {
        foreach (var vector in Arguments.AllVectors)
            graphics.DrawFlourish(vector, Arguments, _inner);
    }

    public virtual void DrawGripShapes(FunctionGraphics graphics)
    {
        foreach (var vector in Arguments.AllVectors)
            graphics.DrawGrip(vector, Arguments, _inner);
    }

    public virtual void DrawScalarShapes(FunctionGraphics graphics)
    {
        // Bundle grouping runs only on the first scalar draw, because _normalised is only ever set
        // to true.
        if (!_normalised)
            NormaliseLayouts();

        graphics.DrawScalars(Arguments, _inner);
    }
    private bool _normalised;

    #region Drawing Function Graph 
    public void DrawGraph(FunctionGraphics graphics)
    {
        // Obscure draws one unit thinner and Important one unit thicker than the frame thickness;
        // for example, a thickness of 2 gives 1 and 3. Any other rank draws nothing at all.
        int t = graphics.Thickness;
        switch (Rank)
        {
            case UI.Rank.Obscure: t--; break;
            case UI.Rank.Normal: break;
            case UI.Rank.Important: t++; break;
            default: return;
        }

        var currentlyBeingGraphed = new List<Rhino.Geometry.Point2d[]>();

        // Take a sample of the function
        foreach (var segment in GraphSegments(graphics))
            currentlyBeingGraphed.Add(segment);

        // The segments are kept so that LatestGraphSegments exposes what was drawn most recently.
        _latestGraphSegments = currentlyBeingGraphed;

        BeforeDrawGraphSegments(graphics);

        using (var pen = new Pen(_inner, t))
        using (var outline = new Pen(_outer, t + 4))
        {
            pen.LineJoin = outline.LineJoin = PenLineJoin.Round;
            pen.LineCap = outline.LineCap = PenLineCap.Round;

            if (Rank == UI.Rank.Obscure) //Apply dash if function is Obscur ranked
            {
                var dashPattern = graphics.ObscureDashPattern;
                if (!dashPattern.IsNullOrEmpty())
                    pen.SetDash(dashPattern);

                pen.LineCap = PenLineCap.Round;
            }

            foreach (var segment in currentlyBeingGraphed)
            {
                if (_outer.A > 0.01f) //Draw the outline beneath (larger than zero to address open color's A=0 for some colors)
                    graphics.DrawGraph(segment, outline);

                if (_inner.A > 0.01f) //Draw the color line above (larger than zero to address open color's A=0 for some colors)
                    graphics.DrawGraph(segment, pen);
            }
        }

        AfterDrawGraphSegments(graphics);
    }
    protected virtual void BeforeDrawGraphSegments(FunctionGraphics graphics)
    {
    }

    protected virtual void AfterDrawGraphSegments(FunctionGraphics graphics)
    {
    }

    private void NormaliseLayouts()
    {
        _normalised = true;

        // Clears the first slider's bundle and then associates every scalar slider with it, the
        // first one included, so all scalars share one bundle.
        var first = FirstSlider();
        if (first is null)
            return;

        first.Bundle.DisassociateAll();
        foreach (var argument in Arguments.AllScalars)
            first.Bundle.Associate(argument.Layout.Slider);
    }

    private Slider.Slider FirstSlider()
    {
        foreach (var pair in Arguments.AllScalars)
            return pair.Layout.Slider;

        return null;
    }

    protected virtual IEnumerable<Rhino.Geometry.Point2d[]> GraphSegments(FunctionGraphics graphics)
    {
        var func = Function;

        double minX = graphics.Frame.X.Min;
        double maxX = graphics.Frame.X.Max;
        double minY = graphics.Frame.Y.Min;
        double maxY = graphics.Frame.Y.Max;

        var framePosition = graphics.Frame;
        // The descriptor records the frame bounds and the frame's own text form, so any change of
        // visible range or frame makes the cached sampler stale.
        var descriptor = $"{minX}|{maxX}|{minY}|{maxY}|{framePosition}";

        if (!string.Equals(descriptor, _cachedDescription))
            _cachedSampler = null; // Force sampler if formatting has changed.

        if (!ReferenceEquals(func, _cachedFunction))
            _cachedSampler = null; // Force sampler in case the solution changes the intension.

        var sampler = _cachedSampler;

        // Create the initial sampling function
        if (sampler is null)
        {
            // Any background refinement of the old sampler is cancelled and its token source
            // disposed before a new sampler replaces it.
            var token = _cachedSource;
            if (token is not null)
            {
                token.Cancel();
                _cachedSource.Dispose();
                _cachedSource = null;
            }

            // The frame's boundary width, truncated to an int, is passed to the sampler along with
            // the visible bounds.
            sampler = new FunctionSampler(minX, maxX, minY, maxY, (int)framePosition.Boundary.Width, func);
            var sw = new Stopwatch();

            sw.Start();

            // Iterate a number of times if there is enough time.
            while (sampler.Level != 1)
            {
                sampler.ComputeNextSampling();
                if (sw.ElapsedMilliseconds > 5L)
                {
                    token = new CancellationTokenSource();
                    Task.Run(() => IncreaseSamplerAccuracy(sampler, graphics.Context, token.Token));
                    _cachedSource = token;
                    break;
                }
            }

            // The sampler is cached even when only partly refined, because the background task
            // keeps refining this same instance.
            _cachedSampler = sampler;
            _cachedFunction = func;
            _cachedDescription = descriptor;
        }

        return sampler.GraphSegments(); //Retrieve the piecewise segments
    }

    /// <summary>
    /// Empty until DrawGraph has run at least once.
    /// </summary>
    public IEnumerable<Rhino.Geometry.Point2d[]> LatestGraphSegments => _latestGraphSegments ?? Enumerable.Empty<Rhino.Geometry.Point2d[]>();
    private List<Rhino.Geometry.Point2d[]> _latestGraphSegments;
    #endregion

    #region Function Sampler caching cache
    private static void IncreaseSamplerAccuracy(FunctionSampler sampler, Context context, CancellationToken token)
    {
        // Cancellation is checked once per step, so a step already in progress still completes
        // before the task stops.
        while (sampler.Level > 1)
        {
            if (token.IsCancellationRequested) 
                return;

            sampler.ComputeNextSampling();
            context.Invalidate();
        }
    }
    private string _cachedDescription;
    private Function _cachedFunction;
    private FunctionSampler _cachedSampler;
    private CancellationTokenSource _cachedSource;
    #endregion
}
