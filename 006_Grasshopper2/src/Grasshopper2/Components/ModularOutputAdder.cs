/*
 * Wraps an OutputAdder so that each output parameter added through it is also tagged with
 * modularity values in its CustomValues store. Each public add method first lets RegularAdder
 * create or register the parameter, then hands it to AssignModularity. AssignModularity marks the
 * parameter optional and records a colour, a category and a hidden-by-default flag when they are
 * supplied. Methods come in pairs: the plain form never writes the hidden flag and the Hidden form
 * sets it. Count and the indexer read straight through to RegularAdder, so parameters added to it
 * directly also appear here without ever passing through AssignModularity.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Rhino.Geometry;

namespace Grasshopper2.Components
{
  /// <summary>
  /// A modular wrapper around a standard output list.
  /// Each parameter added also has modularity associated with it.
  /// </summary>
  public sealed class ModularOutputAdder
  {
    /// <summary>
    /// Rejects a null adder up front, so every later member can call RegularAdder without a null
    /// check. The wrapper keeps this same instance rather than building a parameter list of its
    /// own.
    /// </summary>
    public ModularOutputAdder(OutputAdder adder)
    {
      RegularAdder = adder ?? throw new ArgumentNullException(nameof(adder));
    }

    /// <summary>
    /// The wrapped adder that holds the parameter list. Each add method here registers through it
    /// before tagging. Callers can also use it directly to add outputs that this class never tags.
    /// </summary>
    public OutputAdder RegularAdder { get; }

    /// <summary>
    /// Reads straight through to RegularAdder, so index order is the order in which parameters
    /// reached the wrapped adder, including ones added to it directly. Out-of-range indices are
    /// handled however RegularAdder handles them.
    /// </summary>
    public IParameter this[int index] => RegularAdder[index];

    /// <summary>
    /// Also forwarded, so the count covers every parameter in RegularAdder, not only those added
    /// through this wrapper.
    /// </summary>
    public int Count => RegularAdder.Count;

    /// <summary>
    /// Writes the modularity keys into a parameter's CustomValues after it has been registered.
    /// __optional is set to true on every call. The other three keys are written only when they
    /// carry information: a colour with alpha above zero, a category that is not null, empty or
    /// whitespace, and a hide flag that is true. Passing false for hideByDefault leaves any
    /// existing __hideByDefault value untouched rather than writing false. The parameter must not
    /// be null, since CustomValues is read without a check.
    /// </summary>
    void
    AssignModularity(IParameter parameter, bool hideByDefault, string category, Color colour)
    {
      parameter.CustomValues.Set("__optional", true);
      // Eto colours hold alpha as a float, so only fully transparent colours are skipped. For
      // example, default(Color) has A = 0 and stores nothing, while a colour with A = 0.5f is
      // stored whole, alpha included.
      if (colour.A > 0f)
      {
        parameter.CustomValues.Set("__colour", colour);
      }

      // Example: category "Geometry" is stored, while null, "" or "   " all leave __category unset
      // instead of storing a blank name.
      if (!string.IsNullOrWhiteSpace(category))
      {
        parameter.CustomValues.Set("__category", category);
      }

      // Only the Hidden add methods pass true here. The plain ones pass false, so they never
      // create this key.
      if (hideByDefault)
      {
        parameter.CustomValues.Set("__hideByDefault", true);
      }
    }

    #region add parameters

    /// <summary>
    /// Registers a parameter that is already built, then tags it without the hidden flag.
    /// Registration comes first, so if RegularAdder.Add throws, the parameter receives no
    /// modularity keys at all.
    /// </summary>
    public void Add(IParameter parameter, string category, Color colour)
    {
      RegularAdder.Add(parameter);
      AssignModularity(parameter, false, category, colour);
    }

    /// <summary>
    /// Same as Add but marks the parameter hidden by default. Nothing is returned because the
    /// caller already holds the reference it passed in.
    /// </summary>
    public void AddHidden(IParameter parameter, string category, Color colour)
    {
      RegularAdder.Add(parameter);
      AssignModularity(parameter, true, category, colour);
    }

    /// <summary>
    /// Every typed add method follows one pattern. RegularAdder builds the parameter from name,
    /// code, info and access, then the result is tagged and returned so the caller holds the typed
    /// instance. Access defaults to Access.Item when omitted.
    /// </summary>
    public GenericParameter AddGeneric(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddGeneric(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden twin of AddGeneric: the construction is identical, with true passed as hideByDefault
    /// so that __hideByDefault is stored.
    /// </summary>
    public GenericParameter AddHiddenGeneric(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddGeneric(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Returns the BooleanParameter created by RegularAdder.AddBoolean, already counted in Count
    /// and tagged __optional before the caller sees it.
    /// </summary>
    public BooleanParameter AddBoolean(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddBoolean(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Same construction as AddBoolean. The extra __hideByDefault key is the only difference in
    /// what gets stored.
    /// </summary>
    public BooleanParameter AddHiddenBoolean(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddBoolean(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Example: AddInteger("Count", "N", "Number of items", "Stats", default(Color)) stores
    /// __optional and __category = "Stats" but no __colour, because the default colour has zero
    /// alpha.
    /// </summary>
    public IntegerParameter AddInteger(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddInteger(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden integer output. Passing a null category still stores __optional and __hideByDefault,
    /// so a hidden output need not belong to any category.
    /// </summary>
    public IntegerParameter AddHiddenInteger(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddInteger(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// The name, code and info strings go to RegularAdder.AddNumber unchanged; this wrapper does
    /// not check them.
    /// </summary>
    public NumberParameter AddNumber(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddNumber(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden number output, built by the same RegularAdder.AddNumber call as AddNumber and then
    /// given the hidden flag.
    /// </summary>
    public NumberParameter AddHiddenNumber(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddNumber(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// A non-default Access value passes through to RegularAdder.AddComplex untouched. Only
    /// category and colour are interpreted here.
    /// </summary>
    public ComplexParameter AddComplex(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddComplex(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden complex output. The category and colour rules are the same as for the visible form.
    /// </summary>
    public ComplexParameter AddHiddenComplex(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddComplex(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Tagging is applied to the instance that RegularAdder.AddAngle returned, and that same
    /// instance is handed back to the caller.
    /// </summary>
    public AngleParameter AddAngle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddAngle(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden angle output. With a colour of A = 1 and category "Geometry", all four keys end up in
    /// CustomValues.
    /// </summary>
    public AngleParameter AddHiddenAngle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddAngle(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Separate from AddNumber and AddInteger: each calls its own RegularAdder method and returns
    /// its own parameter type, which here is NumericParameter.
    /// </summary>
    public NumericParameter AddNumeric(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddNumeric(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden numeric output. Apart from the flag it is identical to AddNumeric.
    /// </summary>
    public NumericParameter AddHiddenNumeric(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddNumeric(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// The colour argument is stored as the __colour key and is independent of the values this
    /// ColourParameter will carry.
    /// </summary>
    public ColourParameter AddColour(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddColour(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden colour output. A transparent colour argument leaves __colour unset here too.
    /// </summary>
    public ColourParameter AddHiddenColour(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddColour(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Returns the GradientParameter from RegularAdder.AddGradient, tagged __optional and with the
    /// hidden flag left unset.
    /// </summary>
    public GradientParameter AddGradient(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddGradient(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden gradient output, with the same tagging order: registration first, then the keys.
    /// </summary>
    public GradientParameter AddHiddenGradient(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddGradient(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// The naming differs from the return types: AddPoint returns a Point3Parameter, AddUvPoint a
    /// Point2Parameter and AddNPoint a PointNParameter, each from the RegularAdder method of the
    /// same name.
    /// </summary>
    public Point3Parameter AddPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddPoint(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public Point3Parameter AddHiddenPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddPoint(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Delegates to RegularAdder.AddUvPoint and tags the Point2Parameter it returns.
    /// </summary>
    public Point2Parameter AddUvPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddUvPoint(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public Point2Parameter AddHiddenUvPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddUvPoint(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Delegates to RegularAdder.AddNPoint and tags the PointNParameter it returns.
    /// </summary>
    public PointNParameter AddNPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddNPoint(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public PointNParameter AddHiddenNPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddNPoint(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Vector output. A whitespace-only category such as " " is treated exactly like no category.
    /// </summary>
    public VectorParameter AddVector(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddVector(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public VectorParameter AddHiddenVector(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddVector(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Plane output built by RegularAdder.AddPlane. The access argument defaults to Access.Item.
    /// </summary>
    public PlaneParameter AddPlane(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddPlane(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public PlaneParameter AddHiddenPlane(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddPlane(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// The method is named AddDot but returns a TextDotParameter, created by RegularAdder.AddDot.
    /// </summary>
    public TextDotParameter AddDot(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddDot(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public TextDotParameter AddHiddenDot(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddDot(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Line output. Tagging happens after registration, so Count already includes this parameter
    /// when the keys are written.
    /// </summary>
    public LineParameter AddLine(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddLine(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public LineParameter AddHiddenLine(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddLine(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Polyline output. The keys are written with Set, so an existing value under the same key is
    /// replaced by this call's value.
    /// </summary>
    public PolylineParameter AddPolyline(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddPolyline(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public PolylineParameter AddHiddenPolyline(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddPolyline(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Triangle output, following the same create, tag and return sequence as the other typed
    /// adders.
    /// </summary>
    public TriangleParameter AddTriangle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTriangle(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public TriangleParameter AddHiddenTriangle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTriangle(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Rectangle output. Passing a colour with A = 0.01f still counts as visible alpha, so __colour
    /// is stored.
    /// </summary>
    public RectangleParameter AddRectangle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddRectangle(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public RectangleParameter AddHiddenRectangle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddRectangle(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Circle output built by RegularAdder.AddCircle. No argument is validated here beyond the
    /// category and alpha checks.
    /// </summary>
    public CircleParameter AddCircle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddCircle(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public CircleParameter AddHiddenCircle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddCircle(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Arc output. The hidden flag is never written by this plain form.
    /// </summary>
    public ArcParameter AddArc(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddArc(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public ArcParameter AddHiddenArc(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddArc(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Curve output. It is distinct from AddCurveLocus, which calls a different RegularAdder method
    /// and returns a CurveLocusParameter.
    /// </summary>
    public CurveParameter AddCurve(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddCurve(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public CurveParameter AddHiddenCurve(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddCurve(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Returns the CurveLocusParameter from RegularAdder.AddCurveLocus, tagged the same way as the
    /// other typed adders.
    /// </summary>
    public CurveLocusParameter AddCurveLocus(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddCurveLocus(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public CurveLocusParameter AddHiddenCurveLocus(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddCurveLocus(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Returns the SurfaceLocusParameter from RegularAdder.AddSurfaceLocus, tagged without the
    /// hidden flag.
    /// </summary>
    public SurfaceLocusParameter AddSurfaceLocus(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddSurfaceLocus(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public SurfaceLocusParameter AddHiddenSurfaceLocus(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddSurfaceLocus(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Region output built by RegularAdder.AddRegion. The category string is stored as given, with
    /// no trimming.
    /// </summary>
    public RegionParameter AddRegion(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddRegion(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public RegionParameter AddHiddenRegion(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddRegion(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Transform output. Its hidden twin below differs only in the flag.
    /// </summary>
    public TransformParameter AddTransform(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTransform(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public TransformParameter AddHiddenTransform(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTransform(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Deform output built by RegularAdder.AddDeform, then tagged.
    /// </summary>
    public DeformParameter AddDeform(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddDeform(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public DeformParameter AddHiddenDeform(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddDeform(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Box output. When RegularAdder.AddBox throws, nothing is tagged and nothing is returned.
    /// </summary>
    public BoxParameter AddBox(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddBox(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public BoxParameter AddHiddenBox(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddBox(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Sphere output built and tagged through the shared sequence.
    /// </summary>
    public SphereParameter AddSphere(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddSphere(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public SphereParameter AddHiddenSphere(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddSphere(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Tube output built and tagged through the shared sequence.
    /// </summary>
    public TubeParameter AddTube(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTube(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public TubeParameter AddHiddenTube(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTube(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Mesh output. It is distinct from AddMeshFacet, which returns a MeshFacetParameter from its
    /// own RegularAdder method.
    /// </summary>
    public MeshParameter AddMesh(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddMesh(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public MeshParameter AddHiddenMesh(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddMesh(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Returns the MeshFacetParameter from RegularAdder.AddMeshFacet.
    /// </summary>
    public MeshFacetParameter AddMeshFacet(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddMeshFacet(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public MeshFacetParameter AddHiddenMeshFacet(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddMeshFacet(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Graph output built by RegularAdder.AddGraph, then tagged __optional.
    /// </summary>
    public GraphParameter AddGraph(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddGraph(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public GraphParameter AddHiddenGraph(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddGraph(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Surface output. It is separate from AddSurfaceLocus and returns a SurfaceParameter.
    /// </summary>
    public SurfaceParameter AddSurface(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddSurface(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public SurfaceParameter AddHiddenSurface(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddSurface(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// DateTime output. The colour and category describe the modular entry, not the date values
    /// themselves.
    /// </summary>
    public DateTimeParameter AddDateTime(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddDateTime(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public DateTimeParameter AddHiddenDateTime(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddDateTime(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// TimeSpan output built by RegularAdder.AddTimeSpan.
    /// </summary>
    public TimeSpanParameter AddTimeSpan(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTimeSpan(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public TimeSpanParameter AddHiddenTimeSpan(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTimeSpan(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Interval output built by RegularAdder.AddInterval.
    /// </summary>
    public IntervalParameter AddInterval(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddInterval(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public IntervalParameter AddHiddenInterval(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddInterval(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Text output. An empty info string is passed to RegularAdder unchanged, while an empty
    /// category is dropped.
    /// </summary>
    public TextParameter AddText(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddText(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public TextParameter AddHiddenText(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddText(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Guid output built by RegularAdder.AddGuid.
    /// </summary>
    public GuidParameter AddGuid(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddGuid(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public GuidParameter AddHiddenGuid(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddGuid(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Site output built by RegularAdder.AddSite.
    /// </summary>
    public SiteParameter AddSite(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddSite(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public SiteParameter AddHiddenSite(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddSite(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Path output built by RegularAdder.AddPath.
    /// </summary>
    public PathParameter AddPath(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddPath(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public PathParameter AddHiddenPath(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddPath(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// The method is named MetaKey here but delegates to RegularAdder.AddMetaName and returns a
    /// MetaNameParameter. Callers of this wrapper must use the MetaKey names for both forms.
    /// </summary>
    public MetaNameParameter AddMetaKey(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddMetaName(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// Hidden form of AddMetaKey. It also delegates to RegularAdder.AddMetaName.
    /// </summary>
    public MetaNameParameter AddHiddenMetaKey(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddMetaName(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Metadata output built by RegularAdder.AddMetaData.
    /// </summary>
    public MetaDataParameter AddMetaData(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddMetaData(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public MetaDataParameter AddHiddenMetaData(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddMetaData(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Tuple output built by RegularAdder.AddTuple.
    /// </summary>
    public TupleParameter AddTuple(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTuple(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public TupleParameter AddHiddenTuple(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddTuple(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Function output built by RegularAdder.AddFunction.
    /// </summary>
    public FunctionParameter AddFunction(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddFunction(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public FunctionParameter AddHiddenFunction(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddFunction(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// Field output built by RegularAdder.AddField.
    /// </summary>
    public FieldParameter AddField(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddField(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    public FieldParameter AddHiddenField(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddField(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    /// <summary>
    /// View output built by RegularAdder.AddView, the last visible typed adder.
    /// </summary>
    public ViewParameter AddView(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddView(name, code, info, access);
      AssignModularity(param, false, category, colour);
      return param;
    }

    /// <summary>
    /// The last hidden variant. Like every other one, it differs from its plain twin only in
    /// passing true for hideByDefault.
    /// </summary>
    public ViewParameter AddHiddenView(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      var param = RegularAdder.AddView(name, code, info, access);
      AssignModularity(param, true, category, colour);
      return param;
    }

    #endregion // add parameters
  }
}
