/*
 * Defines a canvas annotation object that holds one shape and one drawing style and takes no part
 * in the solution. The Shape and Style setters ignore null, recompute ShapeBounds and raise
 * ShapeChanged or StyleChanged, which the default-input section of the panel listens to. Each
 * input panel control adds an undo record before it replaces Style or Shape, and then calls
 * OnLayoutChanged. The default shape type and style live in a settings file named after the class;
 * they are read whenever a new object, the preview or the default icons need them, and the promote
 * buttons write them. Store and the reader constructor round-trip the shape and style under the
 * keys "Shape" and "Style".
 */
using System;
using System.Linq;
using Rhino.UI;
using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Canvas.Shapes;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI.Toolbar;
using Extensions = Grasshopper2.Extensions;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.SpecialObjects
{
  [IoId("00000000-4034-4701-8e2b-6c9c2bf32e0b")]
  [Author("SamK")]
  public sealed class ScratchObject : DocumentObject
  {
    /// <summary>
    /// Reads the stored shape code, or 0 when none has been saved. Codes 1, 3, 4 and 5 pick line,
    /// circle, arc and rectangle in CreateDefaultShape and HandleIsDefaultIcons; 0, 2 and any other
    /// value fall to the Bezier default. The default-shape button writes 2 for a Bezier.
    /// </summary>
    internal static int DefaultShapeCode()
    {
      return SettingsFile.InDefaultFolder(nameof(ScratchObject)).Get("DefaultShape", 0);
    }

    /// <summary>
    /// Only the shape type comes from settings; the geometry is fixed in a 0–100 box, e.g. code 5
    /// yields the rectangle from (0,0) to (100,100).
    /// </summary>
    internal static IShape CreateDefaultShape()
    {
      switch (DefaultShapeCode())
      {
        case 1: return new LineShape(new LineF(0, 0, 100, 100));
        case 3: return new CircleShape(new PointF(50, 50), new PointF(100, 50));
        case 4: return new ArcShape(new PointF(0, 50), new PointF(50, 0), new PointF(50, 100));
        case 5: return new RectangleShape(new PointF(0, 0), new PointF(100, 100));
        default: return new BezierShape(new BezierF(0, 0, 50, 0, 50, 100, 100, 100));
      }
    }
    /// <summary>
    /// Reads every style key from the same settings file, falling back to blue, stroke 6, doubled,
    /// arrow at the end and arrow factor 1 when a key is absent. Stroke and factor pass through
    /// Clip with bounds 1–100 and 0–10 before reaching the Style.
    /// </summary>
    internal static Style CreateDefaultStyle()
    {
      var settings = SettingsFile.InDefaultFolder(nameof(ScratchObject));
      var colour = settings.Get("Colour", (int)OpenColor.Family.Blue);
      var stroke = settings.Get("Stroke", 6.0f);
      var doubled = settings.Get("Double", true);
      var arrow = settings.Get("ArrowHead", (int)ArrowStyle.End);
      var factor = settings.Get("ArrowFactor", 1.0f);

      return new Style
      (
        (OpenColor.Family)colour,
        doubled,
        stroke.Clip(1, 100),
        (ArrowStyle)arrow,
        factor.Clip(0, 10)
      );
    }
    /// <summary>
    /// A null argument leaves its setting as stored; only non-null values are written, and the file
    /// is saved once after all of them. The promote buttons call this with one value set and the
    /// rest passed as default, which is null for these nullable parameters.
    /// </summary>
    public static void SetDefaultStyle(OpenColor.Family? colour,
      float? stroke, bool? doubling, ArrowStyle? arrowHeads, float? arrowFactor)
    {
      var settings = SettingsFile.InDefaultFolder(nameof(ScratchObject));

      if (colour is OpenColor.Family c) settings.Set("Colour", (int)c);
      if (stroke is float s) settings.Set("Stroke", s);
      if (doubling is bool d) settings.Set("Double", d);
      if (arrowHeads is ArrowStyle f) settings.Set("ArrowHead", (int)f);
      if (arrowFactor is float g) settings.Set("ArrowFactor", g);

      settings.TrySaveSettingsToFile();
    }

    /// <summary>
    /// New objects take their shape type and style from the saved defaults.
    /// </summary>
    public ScratchObject()
    : this(CreateDefaultShape(), CreateDefaultStyle())
    { }
    /// <summary>
    /// A null shape or style falls back to the saved defaults, so _shape and _style are set before
    /// ShapeBounds is computed from them.
    /// </summary>
    public ScratchObject(IShape shape, Style style)
    : base(new Nomen("Scratch", "A shape for adding annotations on the canvas. Double click to toggle the control points.", "Params", "Util", 3, Rank.Obscure))
    {
      _shape = shape ?? CreateDefaultShape();
      _style = style ?? CreateDefaultStyle();
      UpdateShapeBounds();
    }
    /// <summary>
    /// Reads back the "Shape" and "Style" entries that Store writes, then derives ShapeBounds,
    /// which is not stored.
    /// </summary>
    public ScratchObject(IReader reader)
    : base(reader)
    {
      _shape = reader.Storable<IShape>("Shape");
      _style = reader.Storable<Style>("Style");
      UpdateShapeBounds();
    }
    /// <summary>
    /// These keys must match the ones read by the reader constructor; ShapeBounds is left out
    /// because loading recomputes it.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("Shape", Shape);
      writer.Storable("Style", Style);
    }

    /// <summary>
    /// Canvas display and interaction are delegated to ScratchAttributes, which is given this
    /// object.
    /// </summary>
    protected override IAttributes CreateAttributes()
      => new ScratchAttributes(this);

    /// <summary>
    /// Raised by the Shape and Style setters and by the promote buttons in AppendDefaultInput,
    /// which subscribes to both so that it can refresh the default icons.
    /// </summary>
    internal event EventHandler? ShapeChanged;
    internal event EventHandler? StyleChanged;
    /// <summary>
    /// A null value keeps the current shape, but the bounds are still recomputed and ShapeChanged
    /// still fires.
    /// </summary>
    public IShape Shape
    {
      get { return _shape; }
      set
      {
        _shape = value ?? _shape;
        UpdateShapeBounds();
        ShapeChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    /// <summary>
    /// A style change also recomputes ShapeBounds, because Bounds takes the style as well as the
    /// shape.
    /// </summary>
    public Style Style
    {
      get { return _style; }
      set
      {
        _style = value ?? _style;
        UpdateShapeBounds();
        StyleChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    /// <summary>
    /// Always the result of _shape.Bounds(_style) for the current pair; UpdateShapeBounds is the
    /// only place that assigns it.
    /// </summary>
    public RectangleF ShapeBounds { get; private set; }
    private void UpdateShapeBounds()
    { ShapeBounds = _shape.Bounds(_style); }
    private IShape _shape;
    private Style _style;

    // Compute stuff.
    public override void Expire() { }
    /// <summary>
    /// The object produces no solution data: Compute returns an empty result for the solution's id,
    /// Expire does nothing, and State reports Irrelevant.
    /// </summary>
    public override SolutionData Compute(Solution solution, CallStack stack)
      => SolutionData.Empty(solution.Id);
    public override ObjectSolutionState State => ObjectSolutionState.Irrelevant;
    /// <summary>
    /// Connectivity is built from InstanceId alone, with no inputs or outputs added here.
    /// </summary>
    public override IObjectConnectivity Connectivity
      => new ObjectConnectivity(InstanceId);

    // UI.
    public override void AppendToInputPanel(InputPanel panel)
    {
      // Sections are appended in this order; the colour and stroke inputs both use the "Stroke"
      // category name, and the two arrow inputs both use "Arrow".
      AppendStateInput(panel, true, false);
      AppendColourInput(panel);
      AppendStrokeInput(panel);
      AppendArrowStyleInput(panel);
      AppendArrowSizeInput(panel);
      AppendShapeInput(panel);
      AppendDefaultInput(panel);
    }
    private void AppendColourInput(InputPanel panel)
    {
      using (panel.BeginCategory("Stroke"))
      {
        var nomen = new Nomen("{family} Stroke", "Draw the curve in the standard '{family}' colour.", "Display", "Override");
        var bar = panel.AddBar();
        bar.AddColours
        (
          nomen,
          new[]
          {
			OpenColor.Family.Flat,
			OpenColor.Family.Orange, OpenColor.Family.Red, OpenColor.Family.Pink,
			OpenColor.Family.Violet, OpenColor.Family.Indigo, OpenColor.Family.Blue, OpenColor.Family.Cyan,
			OpenColor.Family.Teal, OpenColor.Family.Lime
          },
          Style.Colour,
          (OpenColor.Family family) =>
          {
            // A colour pick is a single discrete change, so the undo record uses autoExtend false.
            // It is added while Style still holds the old colour, before the new style is
            // assigned.
            AddStyleUndoRecord(false);
            Style = Style.WithColour(family);
            OnLayoutChanged();
          }
        );
        bar.ElementHeight = 20;
        // i starts at -1 and grows only for RadioToggle elements, so the first toggle gets
        // Keys.D0, the next D1 and so on, and any other element in the bar is skipped.
        int i = -1;
        foreach (var element in bar.Elements)
        {
          if (element is RadioToggle r)
          {
            i++;
            r.KeyCode =  new BarShortcut(Keys.D0 + i, element.Nomen.Info);
            element.SetSizeLimits(10, 1000);
          }
        }
      }
    }
    private void AppendStrokeInput(InputPanel panel)
    {
      using (panel.BeginCategory("Stroke"))
      {
        // The slider starts at the current stroke value.
        var slider = new UI.Slider.Slider(new UiNumber(0, (decimal)Style.Stroke, 1, 20)) { GripColour = OpenColor.Blue5, GripDisplay = UI.Slider.GripShape.Bar};
        slider.SliderValueChanged += (_, e) =>
        {
          // The stroke is the average of the slider values. A change of less than 0.1 from the
          // current stroke is ignored, so moving from 6.0 to 6.05 adds no undo record and leaves
          // Style unchanged.
          float stroke = (float)e.Slider.Values.Average;
          if (Math.Abs(Style.Stroke - stroke) < 0.1) return;

          // autoExtend is true here and in the arrow size slider, the two continuous inputs; the
          // toggle and colour handlers pass false.
          AddStyleUndoRecord(true);
          Style = Style.WithEdgeStroke(stroke);
          OnLayoutChanged();
        };
        var sliderControl = new UI.Slider.SliderControl(slider);
        panel.Add(sliderControl);
      }
    }
    private void AppendArrowStyleInput(InputPanel panel)
    {
      using (panel.BeginCategory("Arrow"))
      {
        // Three toggles share one bar: outline doubling first, then, after a spacer, the start and
        // end arrowheads.
        var double0 = AbstractIcon.FromName("DoubledStroke");
        var nomen0 = new Nomen("Outlined", "Draw the curve with a separate interior and an outline.");
        var check0 = new RadioToggle(double0, nomen0, Style.Double, (state) =>
        {
          AddStyleUndoRecord(false);
          Style = Style.WithDoubling(state);
          OnLayoutChanged();
        });

        var start0 = AbstractIcon.FromName("ArrowAtStart");
        var end0 = AbstractIcon.FromName("ArrowAtEnd");
        var nomen1 = new Nomen("Arrow Start", "Add an arrowhead at the start of the curve.");
        var nomen2 = new Nomen("Arrow End", "Add an arrowhead at the end of the curve.");
        // Start and End are separate ArrowStyle flags. Each toggle adds or removes only its own
        // flag from the current value, so switching Start on while End is set keeps both.
        var check1 = new RadioToggle(start0, nomen1, Style.ArrowHead.HasFlag(ArrowStyle.Start), (state) =>
        {
          AddStyleUndoRecord(false);
          ArrowStyle flags = Style.ArrowHead;
          if (state) flags = flags.With(ArrowStyle.Start);
          else flags = flags.Without(ArrowStyle.Start);
          Style = Style.WithArrowHead(flags);
          OnLayoutChanged();
        });
        var check2 = new RadioToggle(end0, nomen2, Style.ArrowHead.HasFlag(ArrowStyle.End), (state) =>
        {
          AddStyleUndoRecord(false);
          ArrowStyle flags = Style.ArrowHead;
          if (state) flags = flags.With(ArrowStyle.End);
          else flags = flags.Without(ArrowStyle.End);
          Style = Style.WithArrowHead(flags);
          OnLayoutChanged();
        });

        check0.OnColour = OpenColor.Blue3;
        check1.OnColour = OpenColor.Teal3;
        check2.OnColour = OpenColor.Cyan3;
        panel.AddBar(default, check0, Spacer.Default(), check1, check2);
      }
    }
    private void AppendArrowSizeInput(InputPanel panel)
    {
      using (panel.BeginCategory("Arrow"))
      {
        var slider = new UI.Slider.Slider(new UiNumber(1, (decimal)Style.ArrowFactor, 0, 10)) { GripColour = OpenColor.Lime5, GripDisplay = UI.Slider.GripShape.Bar};
        slider.SliderValueChanged += (_, e) =>
        {
          // Same pattern as the stroke slider but for ArrowFactor, with a finer 0.01 threshold, so
          // a move from 1.000 to 1.005 is ignored.
          float factor = (float)e.Slider.Values.Average;
          if (Math.Abs(Style.ArrowFactor - factor) < 0.01) return;

          AddStyleUndoRecord(true);
          Style = Style.WithArrowSize(factor);
          OnLayoutChanged();
        };
        var sliderControl = new UI.Slider.SliderControl(slider);
        panel.Add(sliderControl);
      }
    }
    private void AppendShapeInput(InputPanel panel)
    {
      using (panel.BeginCategory("Shape"))
      {
        var line = AbstractIcon.FromName("ShapeLine");
        var bezier = AbstractIcon.FromName("ShapeBezier");
        var circleA = AbstractIcon.FromName("ShapeCircle2");
        var circleB = AbstractIcon.FromName("ShapeCircle3");
        var rectangle = AbstractIcon.FromName("ShapeRectangle");
        var nomen1 = new Nomen("Line", "A straight line segment controlled via end-points.", "Shape", "Shape");
        var nomen2 = new Nomen("Bezier Spline", "A single, degree=3 bezier spline, controlled via end-points and tangents.", "Shape", "Shape");
        var nomen3 = new Nomen("Circle 2", "A circle controlled via centre and radius points.", "Shape", "Shape");
        var nomen4 = new Nomen("Circle 3", "A circle controlled via three edge-points.", "Shape", "Shape");
        var nomen5 = new Nomen("Rectangle", "A rectangle controlled via corner-points.", "Shape", "Shape");

        // Each shape toggle acts only when it is switched on while the shape is of another type.
        // It then records an undo step, converts the current geometry into the new type and
        // updates the layout. A shape whose type matches no case keeps its geometry, but the undo
        // step is still recorded.
        var check1 = new RadioToggle(line, nomen1, Shape is LineShape, (state) =>
        {
          if (state && Shape is not LineShape)
          {
            AddShapeUndoRecord(false);

            // Create a line from the line or bezier's start and end points
            switch (Shape)
            {
              // A Bezier keeps its end points P0 and P3; a circle uses its points at 180 and 0; an
              // arc uses its Flat segment; a rectangle uses its A and B points.
              case BezierShape b: Shape = new LineShape(new LineF(b.Bezier.P0, b.Bezier.P3)); break;
              case CircleShape c: Shape = new LineShape(new LineF(c.Circle.PointAt(180), c.Circle.PointAt(0))); break;
              case ArcShape c: Shape = new LineShape(c.Flat); break;
              case RectangleShape r: Shape = new LineShape(new LineF(r.A, r.B)); break;
            }

            OnLayoutChanged();
          }
        });
        var check2 = new RadioToggle(bezier, nomen2, Shape is BezierShape, (state) =>
        {
          if (state && Shape is not BezierShape)
          {
            AddShapeUndoRecord(false);

            // Create a bezier from the line or bezier's start and end points
            switch (Shape)
            {
              // The inner control points sit at 0.333 and 0.666 along the line, so (0,0)-(100,100)
              // gives about (33.3,33.3) and (66.6,66.6), and the curve still draws straight.
              case LineShape l: Shape = new BezierShape(new BezierF(l.Line.Start, l.Line.PointAt(0.333f), l.Line.PointAt(0.666f), l.Line.End)); break;
              // The circle's points at 180, 120, 60 and 0 supply the start, the two controls and
              // the end.
              case CircleShape c: Shape = new BezierShape(new BezierF(c.Circle.PointAt(180), c.Circle.PointAt(120), c.Circle.PointAt(60), c.Circle.PointAt(0))); break;
              case ArcShape c:
              {
                var ps = c.Flat.Start;
                var pe = c.Flat.End;
                // Default positions are at 1/3rd lengths on either end of the line.
                var d1 = ps.MoveTo(pe, 0.333f);
                var d2 = ps.MoveTo(pe, 0.666f);

                // Unless there is an actual tangent.
                if (!c.Arc.IsUnset)
                {
                  // For a defined arc, each handle lies one radius along the arc's direction at
                  // its end: forward from the start, and backward from the end at Start + Sweep.
                  d1 = ps + c.Arc.Radius * c.Arc.DirectionAt(c.Arc.Start);
                  d2 = pe - c.Arc.Radius * c.Arc.DirectionAt(c.Arc.Start + c.Arc.Sweep);
                }

                Shape = new BezierShape(new BezierF(ps, d1, d2, pe));
                break;
              }
              // The corners run bottom-left, top-left, top-right, bottom-right, so the curve is
              // controlled by three sides of the rectangle.
              case RectangleShape r: Shape = new BezierShape(new BezierF(r.Rectangle.BottomLeft, r.Rectangle.TopLeft, r.Rectangle.TopRight, r.Rectangle.BottomRight)); break;
            }
            OnLayoutChanged();
          }
        });
        var check3 = new RadioToggle(circleA, nomen3, Shape is CircleShape, (state) =>
        {
          if (state && Shape is not CircleShape)
          {
            AddShapeUndoRecord(false);

            // Create a circle from this origin point and the end-points.
            switch (Shape)
            {
              // Each source gives a centre and a point on the circle: line midpoint and end,
              // Bezier point at 0.5 and P3, arc centre and start point, rectangle centre and
              // top-right corner. A line from (0,0) to (100,100) gives centre (50,50) through
              // (100,100).
              case LineShape l: Shape = new CircleShape(l.Line.PointAt(0.5f), l.Line.End); break;
              case BezierShape b: Shape = new CircleShape(b.Bezier.PointAt(0.5f), b.Bezier.P3); break;
              case ArcShape c: Shape = new CircleShape(c.Arc.Centre, c.Arc.PointAt(c.Arc.Start)); break;
              case RectangleShape r: Shape = new CircleShape(r.Rectangle.Center, r.Rectangle.TopRight); break;
            }

            OnLayoutChanged();
          }
        });
        var check4 = new RadioToggle(circleB, nomen4, Shape is ArcShape, (state) =>
        {
          if (state && Shape is not ArcShape)
          {
            AddShapeUndoRecord(false);

            // Create an arc from the Circle's default points.
            // Out of convenience, we'll start with a CircleF inside the switch.
            CircleF circle = new();
            switch (Shape)
            {
              // A line gives its midpoint as centre and half its length as radius, so
              // (0,0)-(100,100) gives radius about 70.7 and the circle passes through both ends.
              // The Bezier and rectangle cases use the distance from centre to end point or corner
              // in the same way.
              case LineShape l: circle = new CircleF(l.Line.PointAt(0.5f), l.Line.Length / 2); break;
              case BezierShape b: circle = new CircleF(b.Bezier.PointAt(0.5f), b.Bezier.PointAt(0.5f).Distance(b.Bezier.P3)); break;
              case CircleShape c: circle = c.Circle; break;
              case RectangleShape r: circle = new CircleF(r.Rectangle.Center, r.Rectangle.Center.Distance(r.Rectangle.TopRight)); break;
            }
            // The arc is defined by the three circle points at 0, 90 and 180.
            Shape = new ArcShape(circle.PointAt(0), circle.PointAt(90), circle.PointAt(180));
            OnLayoutChanged();
          }
        });
        var check5 = new RadioToggle(rectangle, nomen5, Shape is RectangleShape, (state) =>
        {
          if (state && Shape is not RectangleShape)
          {
            AddShapeUndoRecord(false);

            // Create a rectangle that encompasses the bounds of this shape.
            // Space is provided for proper round joint stroke weights.
            RectangleF bounds = Shape.Bounds(Style.WithEdgeStroke(0).WithArrowHead(ArrowStyle.None));
            // The bottom-left and top-right corners of those bounds become the rectangle's two
            // control points.
            Shape = new RectangleShape(bounds.BottomLeft, bounds.TopRight);
            OnLayoutChanged();
          }
        });

        check1.OnColour = OpenColor.Orange4;
        check2.OnColour = OpenColor.Yellow5;
        check3.OnColour = OpenColor.Lime4;
        check4.OnColour = OpenColor.Green4;
        check5.OnColour = OpenColor.Teal4;

        panel.AddBar(default, check1, check2, check3, check4, check5);
      }
    }
    private void AppendDefaultInput(InputPanel panel)
    {
      // o is passed as the sender when the promote buttons raise events.
      var o = this;
      // A 200 by 120 preview, repainted through Invalidate whenever a default is promoted.
      var defaultPreview = new Drawable() { Width = 200, Height = 120, ToolTip = "This reflects the current default of new scratch objects." };

      using (panel.BeginCategory("Defaults"))
      {
        // Preview of the current default scratch object.
        defaultPreview.Paint += DefaultPreview_Paint;
        panel.Add(defaultPreview);

        // Buttons for features.
        var iconColour = new DefaultIcon();
        var iconStroke = new DefaultIcon();
        var stateColour = new Nomen("Colour", "Promote the colour of this object to be the default.");
        var stateStroke = new Nomen("Stroke", "Promote the stroke width of this object to be the default.");
        // Each promote button writes one setting through SetDefaultStyle, raises an event so
        // HandleIsDefaultIcons rechecks the icons, and repaints the preview. The object's own
        // Style does not change.
        var button0a = new PushButton(iconColour, stateColour, new System.Action(() =>
        {
          SetDefaultStyle(Style.Colour, default, default, default, default);
          StyleChanged?.Invoke(o, EventArgs.Empty);
          defaultPreview.Invalidate();
        }));
        var button0b = new PushButton(iconStroke, stateStroke, new System.Action(() =>
        {
          SetDefaultStyle(default, Style.Stroke, default, default, default);
          StyleChanged?.Invoke(o, EventArgs.Empty);
          defaultPreview.Invalidate();
        }));

        var iconDouble = new DefaultIcon();
        var iconShape = new DefaultIcon();
        var stateDouble = new Nomen("Double", "Promote the stroke doubling of this object to be the default.");
        var stateShape = new Nomen("Shape", "Use this shape type when creating new objects.");
        var button1a = new PushButton(iconDouble, stateDouble, new System.Action(() =>
        {
          SetDefaultStyle(default, default, Style.Double, default, default);
          StyleChanged?.Invoke(o, EventArgs.Empty);
          defaultPreview.Invalidate();
        }));
        // The codes match DefaultShapeCode: 1 line, 2 Bezier, 3 circle, 4 arc, 5 rectangle. A
        // shape type not listed saves 0, which reads back as Bezier. The settings are written here
        // directly because SetDefaultStyle has no shape parameter.
        var button1b = new PushButton(iconShape, stateShape, new System.Action(() =>
        {
          Rhino.RhinoApp.WriteLine("Default Shape.");
          int code = 0;
          if (Shape is LineShape) code = 1;
          else if (Shape is BezierShape) code = 2;
          else if (Shape is CircleShape) code = 3;
          else if (Shape is ArcShape) code = 4;
          else if (Shape is RectangleShape) code = 5;

          var settings = SettingsFile.InDefaultFolder(nameof(ScratchObject));
          settings.Set("DefaultShape", code);
          settings.TrySaveSettingsToFile();
          defaultPreview.Invalidate();
          ShapeChanged?.Invoke(o, EventArgs.Empty);
        }));

        var iconArrow = new DefaultIcon();
        var iconFactor = new DefaultIcon();
        var stateArrow = new Nomen("Arrow", "Promote the arrow head state of this object to be the default.");
        var stateFactor = new Nomen("Size", "Promote the arrow head size of this object to be the default.");
        var button2a = new PushButton(iconArrow, stateArrow, new System.Action(() =>
        {
          SetDefaultStyle(default, default, default, Style.ArrowHead, default);
          defaultPreview.Invalidate();
          ShapeChanged?.Invoke(o, EventArgs.Empty);
        }));
        var button2b = new PushButton(iconFactor, stateFactor, new System.Action(() =>
        {
          SetDefaultStyle(default, default, default, default, Style.ArrowFactor);
          StyleChanged?.Invoke(o, EventArgs.Empty);
          defaultPreview.Invalidate();
        }));
        button0a.Style = IconTextStyle.Both;
        button0b.Style = IconTextStyle.Both;
        button1a.Style = IconTextStyle.Both;
        button1b.Style = IconTextStyle.Both;
        button2a.Style = IconTextStyle.Both;
        button2b.Style = IconTextStyle.Both;

        var bar0 = panel.AddBar(default, button0a, button0b);
        var bar1 = panel.AddBar(default, button1a, button1b);
        var bar2 = panel.AddBar(default, button2a, button2b);

        // Handle changes to the current default.
        StyleChanged += (_1, _2) => HandleIsDefaultIcons();
        ShapeChanged += (_1, _2) => HandleIsDefaultIcons();
        HandleIsDefaultIcons();

        // Compares each style field with a freshly read default style, so the result reflects the
        // settings file at call time. Float fields are compared exactly against defaults that have
        // passed through Clip. The shape icon uses the same code mapping as CreateDefaultShape,
        // with 0, 2 and unknown codes meaning Bezier.
        void HandleIsDefaultIcons()
        {
          var style = Style;
          var defaultStyle = CreateDefaultStyle();
          iconColour.IsDefault = style.Colour == defaultStyle.Colour;
          iconStroke.IsDefault = style.Stroke == defaultStyle.Stroke;
          iconDouble.IsDefault = style.Double == defaultStyle.Double;
          iconArrow.IsDefault = style.ArrowHead == defaultStyle.ArrowHead;
          iconFactor.IsDefault = style.ArrowFactor == defaultStyle.ArrowFactor;
          switch (DefaultShapeCode())
          {
            case 1: iconShape.IsDefault = Shape is LineShape; break;
            case 3: iconShape.IsDefault = Shape is CircleShape; break;
            case 4: iconShape.IsDefault = Shape is ArcShape; break;
            case 5: iconShape.IsDefault = Shape is RectangleShape; break;
            default: iconShape.IsDefault = Shape is BezierShape; break;
          };
          // The bars are invalidated so their icons are redrawn with the new IsDefault values.
          bar0.Invalidate();
          bar1.Invalidate();
          bar2.Invalidate();
        }

      }

      // Draws the default shape type, using fixed preview geometry and the default style, on a
      // gridded rounded panel.
      void DefaultPreview_Paint(object? s, PaintEventArgs a)
      {
        // The frame starts at the origin and fills the client area; AdjustSides then applies -2
        // and -1 to its last two sides.
        var frame = new Rectangle(Point.Empty, defaultPreview.ClientSize);
        frame = frame.AdjustSides(0, 0, -2, -1);
        // Only the default's type is used here; its geometry is replaced by points placed through
        // P.
        IShape shape = CreateDefaultShape();
        switch (shape)
        {
          case LineShape: shape = new LineShape(new LineF(P(20, 20), P(80, 80))); break;
          case BezierShape: shape = new BezierShape(new BezierF(P(20, 20), P(60, 20), P(40, 80), P(80, 80))); break;
          case CircleShape: shape = new CircleShape(P(50, 50), P(50, 20)); break;
          case ArcShape: shape = new ArcShape(P(20, 20), P(50, 70), P(80, 80)); break;
          case RectangleShape: shape = new RectangleShape(P(20, 20), P(80, 80)); break;
        }
        // P maps values from 0 to 100 to fractions of the frame, e.g. P(50,50) calls
        // frame.PointAt(0.5, 0.5).
        PointF P(int x, int y) => frame.PointAt(0.01f * x, 0.01f * y);

        using (var path = frame.ToRoundedRectangle(BarStyle.Default.Radius))
        {
          // Background.
          var neutralColour = OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.05f);
          var outlineColour = SystemColors.ControlText.MoveTo(neutralColour, 0.30f);
          // The background, grid, shadow and caption are clipped to the rounded path. The clip is
          // reset before the shape is drawn, so the shape is not cut by the path.
          a.Graphics.FillPath(neutralColour, path);
          a.Graphics.SetClip(path);

          using (var p = new Pen(outlineColour.WithA(0.03f), 1))
          {
            // Grid lines run every 16 pixels, starting at 16; a frame 198 wide gets twelve
            // vertical lines, at 16 through 192.
            for (int x = 16; x < frame.Width; x += 16)
              a.Graphics.DrawLine(p, x, frame.Top, x, frame.Bottom);
            for (int y = 16; y < frame.Height; y += 16)
              a.Graphics.DrawLine(p, frame.Left, y, frame.Right, y);
          }
          a.Graphics.DrawInsideShadow(frame, Extensions.ShadowEdge.Interior, Extensions.ShadowSize.Narrow);
          a.Graphics.DrawAnchoredText(StandardFonts.Sans(FontSize.Normal), outlineColour.WithA(0.50f), "Default Preview", Extensions.TextAnchor.UpperMiddle, frame.MiddleTop.Move(0, 2));
          a.Graphics.ResetClip();

          // Render shape into a remote bitmap so we can get a drop shadow effect but not bleed
          // to other controls (this is expensive, but only needs to be done on each style
          // changed). Set the style to be a flat colour outline with slightly smaller stroke.
          var defaultShape = CreateDefaultStyle();
          // The shadow pass uses the default style with the stroke reduced by 0.5, a flat colour
          // and no doubling.
          var shapeStyle = defaultShape.WithEdgeStroke(defaultShape.Stroke - 0.5f).WithColour(OpenColor.Family.Flat).WithDoubling(false);

          // Render bitmap.
          var w = defaultPreview.Width; var h = defaultPreview.Height;
          // The shape is drawn in white into an off-screen bitmap the size of the preview. The
          // drop shadow is applied to its pixels, the bitmap is drawn at the origin, and the real
          // shape is then painted over it.
          using (var bitmap = new Bitmap(w, h, PixelFormat.Format32bppRgba))
          {
            using (var graphics = new Graphics(bitmap))
              shape.DrawShape(graphics, Colors.White, shapeStyle);
            using (var data = bitmap.Lock()) data.DropShadow(BitmapExtensionMethods.ShadowStyle.Medium,0.35f, 0.95f, false);
            a.Graphics.DrawImage(bitmap, 0, 0, defaultPreview.Width, defaultPreview.Height);
          }

          // Draw shape.
          shape.DrawShape(a.Graphics, neutralColour, defaultShape);

          // Outline.
          a.Graphics.DrawPath(outlineColour, path);
        }
      }
    }

    /// <summary>
    /// Adds an undo action for the Shape property, with layout invalidation as its effect; nothing
    /// is recorded when Document is null. Callers add it before they assign Shape.
    /// </summary>
    internal void AddShapeUndoRecord(bool autoExtend)
    {
      var action = new PropertyAction(this, nameof(Shape), Effects.InvalidateLayout, autoExtend);
      Document?.Undo.Do(new VerbNoun("Change", "Shape"), action);
    }
    /// <summary>
    /// Same as AddShapeUndoRecord but for Style; autoExtend is true only when called from the two
    /// sliders.
    /// </summary>
    internal void AddStyleUndoRecord(bool autoExtend)
    {
      var action = new PropertyAction(this, nameof(Style), Effects.InvalidateLayout, autoExtend);
      Document?.Undo.Do(new VerbNoun("Change", "Style"), action);
    }
    /// <summary>
    /// Icon on the promote buttons: a filled disc when the value differs from the default, and a
    /// thin ring when IsDefault is set.
    /// </summary>
    private sealed class DefaultIcon : AbstractIcon
    {
      public DefaultIcon() : base(IconType.Code)
      {}

      public bool IsDefault { get; set; } = false;
      protected override void DrawInternal(IconContext context)
      {
        var inner = context.Frame.ToInnerSquare();
        var neutral = context.Background.Contrast(0.8f);

        if (IsDefault)
        {
          neutral = neutral.WithA(0.3f);
          // A disc of radius inner.Width/2 - 4 is filled, then background at radius minus 6 leaves
          // a 2-unit ring; a 24-wide square gives radii 8 and 6.
          context.Context.Graphics.FillCircle(neutral, new CircleF(inner.Center, inner.Width / 2 - 4));
          context.Context.Graphics.FillCircle(context.Background, new CircleF(inner.Center, inner.Width / 2 - 6));
        }
        else
        {
          context.Context.Graphics.FillCircle(neutral, new CircleF(inner.Center, inner.Width / 2 - 4));
        }
      }
    }
  }
}
