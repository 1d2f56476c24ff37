/*
 * Wraps an InputAdder so that each input added through it is also tagged, via the parameter's
 * CustomValues, as an optional module that can carry a category, a colour and a hide-by-default
 * flag. Every public add method first has RegularAdder create or register the parameter with the
 * given name, code, info, access and requirement. Only then does it call AssignModularity on the
 * result, so the tags land on a parameter that is already in the adder's list. Methods come in
 * pairs: the plain form leaves the hide flag unset and the Hidden form sets it. The indexer and
 * Count read straight through to RegularAdder, so inputs added to it directly are counted and
 * indexed too, without any of these tags.
 */
using System;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

namespace Grasshopper2.Components;

/// <summary>
/// Holds no state of its own beyond the wrapped adder; all bookkeeping of which inputs exist stays
/// in RegularAdder, and the extra module information lives only in each parameter's CustomValues.
/// </summary>
public sealed class ModularInputAdder
{
  /// <summary>
  /// The wrapper is useless without an adder to delegate to, so a null adder fails at construction
  /// instead of at the first add call.
  /// </summary>
  public ModularInputAdder(InputAdder adder)
  {
    RegularAdder = adder ?? throw new ArgumentNullException(nameof(adder));
  }

  /// <summary>
  /// Exposed so callers can still add inputs that must not be marked optional; anything added here
  /// directly gets no modular tags.
  /// </summary>
  public InputAdder RegularAdder { get; }
  /// <summary>
  /// Indexes the wrapped adder's list, so positions match the order of all additions, whether made
  /// through this wrapper or directly on RegularAdder.
  /// </summary>
  public IParameter this[int index] => RegularAdder[index];
  /// <summary>
  /// Counts every input in RegularAdder, including ones added without tags; it is not a count of
  /// modular inputs only.
  /// </summary>
  public int Count => RegularAdder.Count;

  /// <summary>
  /// Only writes keys and never removes them: a false hiddenByDefault, a transparent colour or a
  /// blank category simply leave any value already stored under that key as it was.
  /// </summary>
  void AssignModularity(IParameter parameter, bool hiddenByDefault, string category, global::Eto.Drawing.Color colour)
  {
    // Set unconditionally, so every parameter passing through any add method of this class is
    // flagged optional regardless of the other arguments.
    parameter.CustomValues.Set("__optional", true);
    // Alpha acts as the "no colour" switch: a default Eto Color has all channels at zero, so
    // passing default(Color) stores nothing, while a colour with A = 0.5 is stored whole,
    // including its alpha.
    if (colour.A > 0f)
      parameter.CustomValues.Set("__colour", colour);
    // A null, empty or whitespace-only category such as "   " is skipped, so only meaningful
    // category names are stored.
    if (!string.IsNullOrWhiteSpace(category))
      parameter.CustomValues.Set("__category", category);

    // Only the true case is written; inputs added through the plain methods have no
    // "__hideByDefault" entry at all rather than an entry set to false.
    if (hiddenByDefault)
      parameter.CustomValues.Set("__hideByDefault", true);
  }

  /// <summary>
  /// Registers a caller-built parameter. When requirement is null the parameter's own current
  /// Requirement is passed back in, so the adder receives an explicit value either way; tagging
  /// happens only after RegularAdder.Add returns, so if it throws, no keys are written.
  /// </summary>
  public void Add(IParameter parameter, string category, global::Eto.Drawing.Color colour, Requirement? requirement = default)
  {
    // Evaluated before the call, so parameter.Requirement is read as it stands at the moment of
    // adding.
    RegularAdder.Add(parameter, requirement ?? parameter.Requirement);
    AssignModularity(parameter, false, category, colour);
  }

  /// <summary>
  /// Same path as Add, with the requirement falling back to the parameter's own, but the parameter
  /// is also flagged to be hidden by default.
  /// </summary>
  public void AddHidden(IParameter parameter, string category, global::Eto.Drawing.Color colour, Requirement? requirement = default)
  {
    RegularAdder.Add(parameter, requirement ?? parameter.Requirement);
    AssignModularity(parameter, true, category, colour);
  }

  /// <summary>
  /// Returns the parameter RegularAdder.AddGeneric creates, so the caller can keep configuring it.
  /// Like the other typed methods it defaults to single-item access and a MustExist requirement
  /// unless told otherwise.
  /// </summary>
  public GenericParameter AddGeneric(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    // Creation is left to RegularAdder so name, code, info, access and requirement are handled
    // exactly as for a regular input; this class only adds the tags afterwards.
    GenericParameter parameter = RegularAdder.AddGeneric(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Counterpart of AddGeneric whose only difference is the true flag passed to AssignModularity,
  /// which adds the hide-by-default key.
  /// </summary>
  public GenericParameter AddHiddenGeneric(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    GenericParameter parameter = RegularAdder.AddGeneric(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a TupleParameter through RegularAdder.AddTuple and tags it as a visible optional
  /// input.
  /// </summary>
  public TupleParameter AddTuple(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TupleParameter parameter = RegularAdder.AddTuple(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Builds the same TupleParameter as AddTuple; the parameter is additionally marked to start
  /// hidden.
  /// </summary>
  public TupleParameter AddHiddenTuple(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TupleParameter parameter = RegularAdder.AddTuple(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a BooleanParameter via RegularAdder.AddBoolean; the category and colour only reach the
  /// parameter if they pass the blank and alpha checks in AssignModularity.
  /// </summary>
  public BooleanParameter AddBoolean(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    BooleanParameter parameter = RegularAdder.AddBoolean(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddBoolean: identical creation, plus the hide-by-default flag.
  /// </summary>
  public BooleanParameter AddHiddenBoolean(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    BooleanParameter parameter = RegularAdder.AddBoolean(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates an IntegerParameter via RegularAdder.AddInteger, then tags it; the returned object is
  /// the same instance the adder now lists.
  /// </summary>
  public IntegerParameter AddInteger(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    IntegerParameter parameter = RegularAdder.AddInteger(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddInteger; the integer parameter is built the same way and only the tagging
  /// differs.
  /// </summary>
  public IntegerParameter AddHiddenInteger(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    IntegerParameter parameter = RegularAdder.AddInteger(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Passes initial through to RegularAdder.AddEnum, which builds an IntegerParameter for enum type
  /// T; the result is tagged as visible. T must be an Enum type, enforced at compile time by the
  /// constraint.
  /// </summary>
  public IntegerParameter AddEnum<T>(string name, string code, string info, string category, global::Eto.Drawing.Color colour, T initial, Access access = Access.Item, Requirement requirement = Requirement.MustExist) where T : Enum
  {
    // Unlike the overload without initial below, this one relies on RegularAdder.AddEnum to set up
    // the enum handling rather than adding presets itself.
    IntegerParameter parameter = RegularAdder.AddEnum(name, code, info, initial, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddEnum&lt;T&gt; with an initial value; creation goes through
  /// RegularAdder.AddEnum in the same way.
  /// </summary>
  public IntegerParameter AddHiddenEnum<T>(string name, string code, string info, string category, global::Eto.Drawing.Color colour, T initial, Access access = Access.Item, Requirement requirement = Requirement.MustExist) where T : Enum
  {
    IntegerParameter parameter = RegularAdder.AddEnum(name, code, info, initial, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// AddHiddenEnum without an initial value: the input offers the members of T and holds no data.
  /// </summary>
  public IntegerParameter AddHiddenEnum<T>(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist) where T : Enum
  {
    // Built as a plain integer input first, since RegularAdder.AddEnum is only called in the
    // overloads that take an initial value.
    IntegerParameter parameter = RegularAdder.AddInteger(name, code, info, access, requirement);
    // The enum members are attached as presets before tagging, so the parameter is fully
    // configured by the time AssignModularity runs and the method returns.
    parameter.Presets.AddEnum<T>();
    // Always hidden; no visible form of this initial-less overload exists, so callers wanting a
    // visible enum input must supply an initial value.
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a PathParameter via RegularAdder.AddPath and tags it as a visible optional input.
  /// </summary>
  public PathParameter AddPath(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    PathParameter parameter = RegularAdder.AddPath(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddPath, differing only in the hide-by-default flag.
  /// </summary>
  public PathParameter AddHiddenPath(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    PathParameter parameter = RegularAdder.AddPath(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a SiteParameter via RegularAdder.AddSite and tags it as a visible optional input.
  /// </summary>
  public SiteParameter AddSite(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    SiteParameter parameter = RegularAdder.AddSite(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddSite, differing only in the hide-by-default flag.
  /// </summary>
  public SiteParameter AddHiddenSite(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    SiteParameter parameter = RegularAdder.AddSite(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a ComplexParameter via RegularAdder.AddComplex and tags it as a visible optional
  /// input.
  /// </summary>
  public ComplexParameter AddComplex(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    ComplexParameter parameter = RegularAdder.AddComplex(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddComplex, differing only in the hide-by-default flag.
  /// </summary>
  public ComplexParameter AddHiddenComplex(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    ComplexParameter parameter = RegularAdder.AddComplex(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a NumberParameter without a UI hint; the overload below forwards a UiNumber hint as
  /// well.
  /// </summary>
  public NumberParameter AddNumber(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    NumberParameter parameter = RegularAdder.AddNumber(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Overload that forwards hint to the matching RegularAdder.AddNumber overload; the tagging step
  /// is the same as for the hint-free form, and the input stays visible.
  /// </summary>
  public NumberParameter AddNumber(string name, string code, string info, string category, global::Eto.Drawing.Color colour, UiNumber hint, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    NumberParameter parameter = RegularAdder.AddNumber(name, code, info, hint, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of the hint-free AddNumber; it calls the same RegularAdder.AddNumber overload
  /// without a hint.
  /// </summary>
  public NumberParameter AddHiddenNumber(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    NumberParameter parameter = RegularAdder.AddNumber(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates an AngleParameter via RegularAdder.AddAngle and tags it as a visible optional input.
  /// </summary>
  public AngleParameter AddAngle(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    AngleParameter parameter = RegularAdder.AddAngle(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddAngle, differing only in the hide-by-default flag.
  /// </summary>
  public AngleParameter AddHiddenAngle(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    AngleParameter parameter = RegularAdder.AddAngle(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a NumericParameter via RegularAdder.AddNumeric; the type is distinct from the
  /// NumberParameter returned by AddNumber.
  /// </summary>
  public NumericParameter AddNumeric(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    NumericParameter parameter = RegularAdder.AddNumeric(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddNumeric, differing only in the hide-by-default flag.
  /// </summary>
  public NumericParameter AddHiddenNumeric(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    NumericParameter parameter = RegularAdder.AddNumeric(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a ColourParameter. The colour argument here sets the tag stored in CustomValues and is
  /// separate from the colour data the input will carry.
  /// </summary>
  public ColourParameter AddColour(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    ColourParameter parameter = RegularAdder.AddColour(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddColour; as there, the colour argument only feeds the "__colour" tag.
  /// </summary>
  public ColourParameter AddHiddenColour(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    ColourParameter parameter = RegularAdder.AddColour(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a GradientParameter via RegularAdder.AddGradient and tags it as a visible optional
  /// input.
  /// </summary>
  public GradientParameter AddGradient(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    GradientParameter parameter = RegularAdder.AddGradient(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddGradient, differing only in the hide-by-default flag.
  /// </summary>
  public GradientParameter AddHiddenGradient(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    GradientParameter parameter = RegularAdder.AddGradient(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a DateTimeParameter via RegularAdder.AddDateTime and tags it as a visible optional
  /// input.
  /// </summary>
  public DateTimeParameter AddDateTime(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    DateTimeParameter parameter = RegularAdder.AddDateTime(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddDateTime, differing only in the hide-by-default flag.
  /// </summary>
  public DateTimeParameter AddHiddenDateTime(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    DateTimeParameter parameter = RegularAdder.AddDateTime(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a TimeSpanParameter via RegularAdder.AddTimeSpan and tags it as a visible optional
  /// input.
  /// </summary>
  public TimeSpanParameter AddTimeSpan(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TimeSpanParameter parameter = RegularAdder.AddTimeSpan(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddTimeSpan, differing only in the hide-by-default flag.
  /// </summary>
  public TimeSpanParameter AddHiddenTimeSpan(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TimeSpanParameter parameter = RegularAdder.AddTimeSpan(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates an IntervalParameter via RegularAdder.AddInterval and tags it as a visible optional
  /// input.
  /// </summary>
  public IntervalParameter AddInterval(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    IntervalParameter parameter = RegularAdder.AddInterval(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddInterval, differing only in the hide-by-default flag.
  /// </summary>
  public IntervalParameter AddHiddenInterval(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    IntervalParameter parameter = RegularAdder.AddInterval(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a TextPatternParameter via RegularAdder.AddTextPattern; it is a different type from
  /// the TextParameter returned by AddText.
  /// </summary>
  public TextPatternParameter AddTextPattern(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TextPatternParameter parameter = RegularAdder.AddTextPattern(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddTextPattern, differing only in the hide-by-default flag.
  /// </summary>
  public TextPatternParameter AddHiddenTextPattern(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TextPatternParameter parameter = RegularAdder.AddTextPattern(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Returns a Point3Parameter from RegularAdder.AddPoint; the plain point methods produce the
  /// three-component type, unlike AddUvPoint and AddNPoint.
  /// </summary>
  public Point3Parameter AddPoint(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    Point3Parameter parameter = RegularAdder.AddPoint(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddPoint, still producing a Point3Parameter.
  /// </summary>
  public Point3Parameter AddHiddenPoint(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    Point3Parameter parameter = RegularAdder.AddPoint(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Returns a Point2Parameter from RegularAdder.AddUvPoint and tags it as visible.
  /// </summary>
  public Point2Parameter AddUvPoint(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    Point2Parameter parameter = RegularAdder.AddUvPoint(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddUvPoint, still producing a Point2Parameter.
  /// </summary>
  public Point2Parameter AddHiddenUvPoint(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    Point2Parameter parameter = RegularAdder.AddUvPoint(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Returns a PointNParameter from RegularAdder.AddNPoint and tags it as visible.
  /// </summary>
  public PointNParameter AddNPoint(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    PointNParameter parameter = RegularAdder.AddNPoint(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddNPoint, still producing a PointNParameter.
  /// </summary>
  public PointNParameter AddHiddenNPoint(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    PointNParameter parameter = RegularAdder.AddNPoint(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a VectorParameter via RegularAdder.AddVector and tags it as a visible optional input.
  /// </summary>
  public VectorParameter AddVector(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    VectorParameter parameter = RegularAdder.AddVector(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddVector, differing only in the hide-by-default flag.
  /// </summary>
  public VectorParameter AddHiddenVector(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    VectorParameter parameter = RegularAdder.AddVector(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a PlaneParameter via RegularAdder.AddPlane and tags it as a visible optional input.
  /// </summary>
  public PlaneParameter AddPlane(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    PlaneParameter parameter = RegularAdder.AddPlane(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddPlane, differing only in the hide-by-default flag.
  /// </summary>
  public PlaneParameter AddHiddenPlane(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    PlaneParameter parameter = RegularAdder.AddPlane(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a TransformParameter via RegularAdder.AddTransform and tags it as a visible optional
  /// input.
  /// </summary>
  public TransformParameter AddTransform(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TransformParameter parameter = RegularAdder.AddTransform(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddTransform, differing only in the hide-by-default flag.
  /// </summary>
  public TransformParameter AddHiddenTransform(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TransformParameter parameter = RegularAdder.AddTransform(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a DeformParameter via RegularAdder.AddDeform and tags it as a visible optional input.
  /// </summary>
  public DeformParameter AddDeform(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    DeformParameter parameter = RegularAdder.AddDeform(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddDeform, differing only in the hide-by-default flag.
  /// </summary>
  public DeformParameter AddHiddenDeform(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    DeformParameter parameter = RegularAdder.AddDeform(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a FieldParameter via RegularAdder.AddField and tags it as a visible optional input.
  /// </summary>
  public FieldParameter AddField(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    FieldParameter parameter = RegularAdder.AddField(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddField, differing only in the hide-by-default flag.
  /// </summary>
  public FieldParameter AddHiddenField(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    FieldParameter parameter = RegularAdder.AddField(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a FunctionParameter via RegularAdder.AddFunction and tags it as a visible optional
  /// input.
  /// </summary>
  public FunctionParameter AddFunction(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    FunctionParameter parameter = RegularAdder.AddFunction(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddFunction, differing only in the hide-by-default flag.
  /// </summary>
  public FunctionParameter AddHiddenFunction(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    FunctionParameter parameter = RegularAdder.AddFunction(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a LineParameter via RegularAdder.AddLine and tags it as a visible optional input.
  /// </summary>
  public LineParameter AddLine(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    LineParameter parameter = RegularAdder.AddLine(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddLine, differing only in the hide-by-default flag.
  /// </summary>
  public LineParameter AddHiddenLine(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    LineParameter parameter = RegularAdder.AddLine(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a PolylineParameter via RegularAdder.AddPolyline and tags it as a visible optional
  /// input.
  /// </summary>
  public PolylineParameter AddPolyline(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    PolylineParameter parameter = RegularAdder.AddPolyline(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddPolyline, differing only in the hide-by-default flag.
  /// </summary>
  public PolylineParameter AddHiddenPolyline(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    PolylineParameter parameter = RegularAdder.AddPolyline(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a TriangleParameter via RegularAdder.AddTriangle and tags it as a visible optional
  /// input.
  /// </summary>
  public TriangleParameter AddTriangle(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TriangleParameter parameter = RegularAdder.AddTriangle(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddTriangle, differing only in the hide-by-default flag.
  /// </summary>
  public TriangleParameter AddHiddenTriangle(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TriangleParameter parameter = RegularAdder.AddTriangle(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a RectangleParameter via RegularAdder.AddRectangle and tags it as a visible optional
  /// input.
  /// </summary>
  public RectangleParameter AddRectangle(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    RectangleParameter parameter = RegularAdder.AddRectangle(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddRectangle, differing only in the hide-by-default flag.
  /// </summary>
  public RectangleParameter AddHiddenRectangle(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    RectangleParameter parameter = RegularAdder.AddRectangle(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a CircleParameter via RegularAdder.AddCircle and tags it as a visible optional input.
  /// </summary>
  public CircleParameter AddCircle(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    CircleParameter parameter = RegularAdder.AddCircle(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddCircle, differing only in the hide-by-default flag.
  /// </summary>
  public CircleParameter AddHiddenCircle(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    CircleParameter parameter = RegularAdder.AddCircle(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates an ArcParameter via RegularAdder.AddArc and tags it as a visible optional input.
  /// </summary>
  public ArcParameter AddArc(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    ArcParameter parameter = RegularAdder.AddArc(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddArc, differing only in the hide-by-default flag.
  /// </summary>
  public ArcParameter AddHiddenArc(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    ArcParameter parameter = RegularAdder.AddArc(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a CurveParameter via RegularAdder.AddCurve and tags it as a visible optional input.
  /// </summary>
  public CurveParameter AddCurve(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    CurveParameter parameter = RegularAdder.AddCurve(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddCurve, differing only in the hide-by-default flag.
  /// </summary>
  public CurveParameter AddHiddenCurve(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    CurveParameter parameter = RegularAdder.AddCurve(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a CurveLocusParameter via RegularAdder.AddCurveLocus, a separate type from the
  /// CurveParameter of AddCurve.
  /// </summary>
  public CurveLocusParameter AddCurveLocus(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    CurveLocusParameter parameter = RegularAdder.AddCurveLocus(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddCurveLocus, differing only in the hide-by-default flag.
  /// </summary>
  public CurveLocusParameter AddHiddenCurveLocus(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    CurveLocusParameter parameter = RegularAdder.AddCurveLocus(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a RegionParameter via RegularAdder.AddRegion and tags it as a visible optional input.
  /// </summary>
  public RegionParameter AddRegion(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    RegionParameter parameter = RegularAdder.AddRegion(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddRegion, differing only in the hide-by-default flag.
  /// </summary>
  public RegionParameter AddHiddenRegion(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    RegionParameter parameter = RegularAdder.AddRegion(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a BoxParameter via RegularAdder.AddBox and tags it as a visible optional input.
  /// </summary>
  public BoxParameter AddBox(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    BoxParameter parameter = RegularAdder.AddBox(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddBox, differing only in the hide-by-default flag.
  /// </summary>
  public BoxParameter AddHiddenBox(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    BoxParameter parameter = RegularAdder.AddBox(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a SphereParameter via RegularAdder.AddSphere and tags it as a visible optional input.
  /// </summary>
  public SphereParameter AddSphere(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    SphereParameter parameter = RegularAdder.AddSphere(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddSphere, differing only in the hide-by-default flag.
  /// </summary>
  public SphereParameter AddHiddenSphere(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    SphereParameter parameter = RegularAdder.AddSphere(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a TubeParameter via RegularAdder.AddTube and tags it as a visible optional input.
  /// </summary>
  public TubeParameter AddTube(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TubeParameter parameter = RegularAdder.AddTube(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddTube, differing only in the hide-by-default flag.
  /// </summary>
  public TubeParameter AddHiddenTube(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TubeParameter parameter = RegularAdder.AddTube(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a SurfaceParameter via RegularAdder.AddSurface and tags it as a visible optional
  /// input.
  /// </summary>
  public SurfaceParameter AddSurface(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    SurfaceParameter parameter = RegularAdder.AddSurface(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddSurface, differing only in the hide-by-default flag.
  /// </summary>
  public SurfaceParameter AddHiddenSurface(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    SurfaceParameter parameter = RegularAdder.AddSurface(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a SurfaceLocusParameter via RegularAdder.AddSurfaceLocus, a separate type from the
  /// SurfaceParameter of AddSurface.
  /// </summary>
  public SurfaceLocusParameter AddSurfaceLocus(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    SurfaceLocusParameter parameter = RegularAdder.AddSurfaceLocus(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddSurfaceLocus, differing only in the hide-by-default flag.
  /// </summary>
  public SurfaceLocusParameter AddHiddenSurfaceLocus(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    SurfaceLocusParameter parameter = RegularAdder.AddSurfaceLocus(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a MeshParameter via RegularAdder.AddMesh and tags it as a visible optional input.
  /// </summary>
  public MeshParameter AddMesh(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    MeshParameter parameter = RegularAdder.AddMesh(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddMesh, differing only in the hide-by-default flag.
  /// </summary>
  public MeshParameter AddHiddenMesh(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    MeshParameter parameter = RegularAdder.AddMesh(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a MeshFacetParameter via RegularAdder.AddMeshFacet, distinct from the whole-mesh type
  /// of AddMesh.
  /// </summary>
  public MeshFacetParameter AddMeshFacet(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    MeshFacetParameter parameter = RegularAdder.AddMeshFacet(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddMeshFacet, differing only in the hide-by-default flag.
  /// </summary>
  public MeshFacetParameter AddHiddenMeshFacet(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    MeshFacetParameter parameter = RegularAdder.AddMeshFacet(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a GraphParameter via RegularAdder.AddGraph and tags it as a visible optional input.
  /// </summary>
  public GraphParameter AddGraph(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    GraphParameter parameter = RegularAdder.AddGraph(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddGraph, differing only in the hide-by-default flag.
  /// </summary>
  public GraphParameter AddHiddenGraph(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    GraphParameter parameter = RegularAdder.AddGraph(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a TextParameter via RegularAdder.AddText and tags it as a visible optional input.
  /// </summary>
  public TextParameter AddText(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TextParameter parameter = RegularAdder.AddText(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddText, differing only in the hide-by-default flag.
  /// </summary>
  public TextParameter AddHiddenText(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    TextParameter parameter = RegularAdder.AddText(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// The method name here differs from the one it delegates to: it calls RegularAdder.AddMetaName
  /// and returns its MetaNameParameter, tagged as visible.
  /// </summary>
  public MetaNameParameter AddMetaKey(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    MetaNameParameter parameter = RegularAdder.AddMetaName(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddMetaKey, likewise delegating to RegularAdder.AddMetaName.
  /// </summary>
  public MetaNameParameter AddHiddenMetaKey(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    MetaNameParameter parameter = RegularAdder.AddMetaName(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }

  /// <summary>
  /// Creates a MetaDataParameter via RegularAdder.AddMetaData and tags it as a visible optional
  /// input.
  /// </summary>
  public MetaDataParameter AddMetaData(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    MetaDataParameter parameter = RegularAdder.AddMetaData(name, code, info, access, requirement);
    AssignModularity(parameter, false, category, colour);
    return parameter;
  }

  /// <summary>
  /// Hidden form of AddMetaData and the last of the pairs; like every Hidden method it adds the
  /// hide-by-default key on top of the tags the visible form writes.
  /// </summary>
  public MetaDataParameter AddHiddenMetaData(string name, string code, string info, string category, global::Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
  {
    MetaDataParameter parameter = RegularAdder.AddMetaData(name, code, info, access, requirement);
    AssignModularity(parameter, true, category, colour);
    return parameter;
  }
}
