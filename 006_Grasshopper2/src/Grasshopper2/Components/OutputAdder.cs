using System.Drawing;
using System;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

namespace Grasshopper2.Components
{
  /// <summary>Allows easy adding of standard output parameters.</summary>
  public sealed class OutputAdder
  {
    /// <summary>
    /// The component whose output list every Add call extends; set once in the constructor and
    /// never null.
    /// </summary>
    readonly Component _component;

    /// <summary>Initializes a new instance of the OutputAdder class.</summary>
    /// <param name="component">Target component.</param>
    public OutputAdder(Component component)
    {
      // Failing here means every later call can dereference the component without its own null
      // check.
      _component = component ?? throw new ArgumentNullException(nameof(component));
    }

    /// <summary>Gets an output parameter by index.</summary>
    /// <param name="index">Output index.</param>
    public IParameter this[int index] => _component.Parameters.Output(index);

    /// <summary>Gets the latest output index.</summary>
    public int Count => _component.Parameters.OutputCount;

    /// <summary>Adds an existing parameter to the output parameter list.</summary>
    /// <param name="parameter">Output parameter to add.</param>
    public void Add(IParameter parameter)
    {
      // The checks run before AddOutput, so a rejected parameter leaves the component's output
      // list unchanged.
      if (parameter == null)
        throw new ArgumentNullException(nameof(parameter));
      // A parameter that already lives in a document cannot be reused as an output; build a fresh
      // instance instead.
      if (parameter.Document != null)
        throw new ArgumentException("Output parameter may not already be part of a document.");
      // A parameter owned by another object is refused rather than moved, so one instance never
      // belongs to two components.
      if (parameter.ParentObject != null)
        throw new ArgumentException("Output parameter may not already be part of another object.");
      // Appends at the end, so the new parameter takes index Count - 1; with three outputs present
      // it becomes index 3.
      _component.Parameters.AddOutput(parameter, null);
    }

    /// <summary>Adds an Generic output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public GenericParameter AddGeneric(string name, string code, string info, Access access = Access.Item)
    {
      // The name and info go into the Nomen while code becomes the UserName, so the code is what
      // shows as the short label.
      var p = new GenericParameter(new Nomen(name, info), access) { UserName = code };
      // Passing through Add applies the same document and owner checks as for parameters supplied
      // from outside.
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Boolean output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public BooleanParameter AddBoolean(string name, string code, string info, Access access = Access.Item)
    {
      // Same pattern as AddGeneric: build with the Nomen and access, set the code as UserName,
      // then run it through Add.
      var p = new BooleanParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Integer output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public IntegerParameter AddInteger(string name, string code, string info, Access access = Access.Item)
    {
      // The parameter is returned after it is added, so callers can set presets or other options
      // on the live output.
      var p = new IntegerParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Number output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public NumberParameter AddNumber(string name, string code, string info, Access access = Access.Item)
    {
      // Access defaults to Item; pass another Access value to change how the output is described.
      var p = new NumberParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Complex output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public ComplexParameter AddComplex(string name, string code, string info, Access access = Access.Item)
    {
      // Parameters are added in call order, so the order of these calls decides the output
      // indices.
      var p = new ComplexParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Angle output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public AngleParameter AddAngle(string name, string code, string info, Access access = Access.Item)
    {
      // Every Add helper builds a new instance, so calling it twice with the same name adds two
      // separate outputs.
      var p = new AngleParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Numeric output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public NumericParameter AddNumeric(string name, string code, string info, Access access = Access.Item)
    {
      // The code string is assigned to UserName as it is, with no check for an empty or duplicate
      // value.
      var p = new NumericParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Colour output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public ColourParameter AddColour(string name, string code, string info, Access access = Access.Item)
    {
      // As with the other helpers, the parameter is only returned once Add has accepted it.
      var p = new ColourParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Gradient output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public GradientParameter AddGradient(string name, string code, string info, Access access = Access.Item)
    {
      // Failures in Add surface as exceptions thrown from this helper, and no parameter is
      // returned.
      var p = new GradientParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Integer output parameter with all the values in the specified enum type installed as presets.</summary>
    /// <typeparam name="T">The enum type from which to create integer presets.</typeparam>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public IntegerParameter AddEnum<T>(string name, string code, string info, Access access = Access.Item) where T : Enum
    {
      // Reuses AddInteger, so the parameter is already attached to the component before any
      // presets are added.
      var p = this.AddInteger(name, code, info, access);
      // One preset is added for each value of T; the output itself still carries integers.
      p.Presets.AddEnum<T>();
      return p;
    }

    /// <summary>Adds an Point3 output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public Point3Parameter AddPoint(string name, string code, string info, Access access = Access.Item)
    {
      // Point3Parameter here; AddUvPoint and AddNPoint cover the Point2 and PointN variants.
      var p = new Point3Parameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Point2 output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public Point2Parameter AddUvPoint(string name, string code, string info, Access access = Access.Item)
    {
      // The method name differs from the parameter type name, but it creates a Point2Parameter.
      var p = new Point2Parameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an PointN output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public PointNParameter AddNPoint(string name, string code, string info, Access access = Access.Item)
    {
      // The method name differs from the parameter type name, but it creates a PointNParameter.
      var p = new PointNParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Vector output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public VectorParameter AddVector(string name, string code, string info, Access access = Access.Item)
    {
      var p = new VectorParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Plane output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public PlaneParameter AddPlane(string name, string code, string info, Access access = Access.Item)
    {
      var p = new PlaneParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an TextDot output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public TextDotParameter AddDot(string name, string code, string info, Access access = Access.Item)
    {
      // The method name differs from the parameter type name, but it creates a TextDotParameter.
      var p = new TextDotParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Line output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public LineParameter AddLine(string name, string code, string info, Access access = Access.Item)
    {
      var p = new LineParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Polyline output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public PolylineParameter AddPolyline(string name, string code, string info, Access access = Access.Item)
    {
      var p = new PolylineParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Triangle output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public TriangleParameter AddTriangle(string name, string code, string info, Access access = Access.Item)
    {
      var p = new TriangleParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Rectangle output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public RectangleParameter AddRectangle(string name, string code, string info, Access access = Access.Item)
    {
      var p = new RectangleParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Circle output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public CircleParameter AddCircle(string name, string code, string info, Access access = Access.Item)
    {
      var p = new CircleParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Arc output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public ArcParameter AddArc(string name, string code, string info, Access access = Access.Item)
    {
      var p = new ArcParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Curve output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public CurveParameter AddCurve(string name, string code, string info, Access access = Access.Item)
    {
      var p = new CurveParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an CurveLocus output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public CurveLocusParameter AddCurveLocus(string name, string code, string info, Access access = Access.Item)
    {
      var p = new CurveLocusParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an SurfaceLocus output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public SurfaceLocusParameter AddSurfaceLocus(string name, string code, string info, Access access = Access.Item)
    {
      var p = new SurfaceLocusParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Region output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public RegionParameter AddRegion(string name, string code, string info, Access access = Access.Item)
    {
      var p = new RegionParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Transform output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public TransformParameter AddTransform(string name, string code, string info, Access access = Access.Item)
    {
      var p = new TransformParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Deform output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public DeformParameter AddDeform(string name, string code, string info, Access access = Access.Item)
    {
      var p = new DeformParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an View output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public ViewParameter AddView(string name, string code, string info, Access access = Access.Item)
    {
      var p = new ViewParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Box output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public BoxParameter AddBox(string name, string code, string info, Access access = Access.Item)
    {
      var p = new BoxParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Cage output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public CageParameter AddCage(string name, string code, string info, Access access = Access.Item)
    {
      var p = new CageParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Sphere output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public SphereParameter AddSphere(string name, string code, string info, Access access = Access.Item)
    {
      var p = new SphereParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Tube output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public TubeParameter AddTube(string name, string code, string info, Access access = Access.Item)
    {
      var p = new TubeParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Mesh output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public MeshParameter AddMesh(string name, string code, string info, Access access = Access.Item)
    {
      var p = new MeshParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an MeshFacet output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public MeshFacetParameter AddMeshFacet(string name, string code, string info, Access access = Access.Item)
    {
      var p = new MeshFacetParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Graph output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public GraphParameter AddGraph(string name, string code, string info, Access access = Access.Item)
    {
      var p = new GraphParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Surface output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public SurfaceParameter AddSurface(string name, string code, string info, Access access = Access.Item)
    {
      var p = new SurfaceParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an DateTime output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public DateTimeParameter AddDateTime(string name, string code, string info, Access access = Access.Item)
    {
      var p = new DateTimeParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an TimeSpan output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public TimeSpanParameter AddTimeSpan(string name, string code, string info, Access access = Access.Item)
    {
      var p = new TimeSpanParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Interval output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public IntervalParameter AddInterval(string name, string code, string info, Access access = Access.Item)
    {
      var p = new IntervalParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Text output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public TextParameter AddText(string name, string code, string info, Access access = Access.Item)
    {
      var p = new TextParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Language output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public LanguageParameter AddLanguage(string name, string code, string info, Access access = Access.Item)
    {
      var p = new LanguageParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Guid output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public GuidParameter AddGuid(string name, string code, string info, Access access = Access.Item)
    {
      var p = new GuidParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Site output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public SiteParameter AddSite(string name, string code, string info, Access access = Access.Item)
    {
      var p = new SiteParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Path output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public PathParameter AddPath(string name, string code, string info, Access access = Access.Item)
    {
      var p = new PathParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an MetaName output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public MetaNameParameter AddMetaName(string name, string code, string info, Access access = Access.Item)
    {
      var p = new MetaNameParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an MetaData output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public MetaDataParameter AddMetaData(string name, string code, string info, Access access = Access.Item)
    {
      var p = new MetaDataParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Tuple output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public TupleParameter AddTuple(string name, string code, string info, Access access = Access.Item)
    {
      var p = new TupleParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Function output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public FunctionParameter AddFunction(string name, string code, string info, Access access = Access.Item)
    {
      var p = new FunctionParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Field output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public FieldParameter AddField(string name, string code, string info, Access access = Access.Item)
    {
      var p = new FieldParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Random output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public RandomParameter AddRandom(string name, string code, string info, Access access = Access.Item)
    {
      var p = new RandomParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Continuous output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public ContinuousDistributionParameter AddContinuous(string name, string code, string info, Access access = Access.Item)
    {
      // The method name is shorter than the type: it creates a ContinuousDistributionParameter.
      var p = new ContinuousDistributionParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }

    /// <summary>Adds an Discrete output parameter.</summary>
    /// <param name="name">Name of the parameter item.</param>
    /// <param name="code">Code of the parameter item.</param>
    /// <param name="info">Information of the parameter item.</param>
    /// <param name="access">Optional parameter access.</param>
    public DiscreteDistributionParameter AddDiscrete(string name, string code, string info, Access access = Access.Item)
    {
      // The method name is shorter than the type: it creates a DiscreteDistributionParameter.
      var p = new DiscreteDistributionParameter(new Nomen(name, info), access) { UserName = code };
      this.Add(p);
      return p;
    }
  }
}
