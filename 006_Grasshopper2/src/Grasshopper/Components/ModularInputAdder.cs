/*
 * Wraps an InputAdder so that each input it registers is also tagged with modular metadata in the
 * parameter's CustomValues. Every public Add method first hands the parameter, or the arguments to
 * build one, to RegularAdder, then passes the result to AssignModularity. AssignModularity marks
 * the input optional and records any category, colour and default-hidden flag. The methods come in
 * pairs: the plain form passes false for the hidden flag and the Hidden form passes true, with
 * everything else the same. Count and the indexer read straight through to RegularAdder, so the
 * wrapper holds no list of its own and also sees inputs added directly to the inner adder.
 */
using System;
using Eto.Drawing;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Doc;

namespace Grasshopper.Components
{
  /// <summary>
  /// Sealed wrapper whose only state is the InputAdder it was built with. It keeps no parameters or
  /// settings of its own, so two wrappers over the same adder register into the same inner adder.
  /// </summary>
  public sealed class ModularInputAdder
  {
    /// <summary>
    /// Every member forwards to the adder, so the wrapper cannot do anything without one.
    /// </summary>
    public ModularInputAdder(InputAdder adder)
    {
      // A null adder fails here with ArgumentNullException naming adder, instead of failing later
      // on the first Add, Count or indexer call.
      this.RegularAdder = adder ?? throw new System.ArgumentNullException("adder");
    }

    /// <summary>
    /// Get-only and assigned once in the constructor, so the wrapped adder cannot be swapped
    /// afterwards. Callers can still add inputs through it directly, but those inputs get no
    /// modular tags.
    /// </summary>
    public Grasshopper.Components.InputAdder RegularAdder { get; }
    /// <summary>
    /// Reads straight from RegularAdder, so an index refers to the inner adder's ordering, whether
    /// the input came through this wrapper or not. Out-of-range indices are handled by the inner
    /// indexer.
    /// </summary>
    public Grasshopper.Parameters.IParameter this[int index] => this.RegularAdder[index];
    /// <summary>
    /// Reports the inner adder's count, so inputs registered directly on RegularAdder are included
    /// alongside those added here.
    /// </summary>
    public int Count => this.RegularAdder.Count;

    /// <summary>
    /// Writes the modular tags into parameter.CustomValues, and every public Add method calls it
    /// after the inner adder has accepted the parameter. Only __optional is written
    /// unconditionally. The other three keys are written only when their argument carries a value,
    /// so an omitted setting leaves no entry at all rather than an empty one.
    /// </summary>
    private void AssignModularity(Grasshopper.Parameters.IParameter parameter, bool hiddenByDefault, string category, Eto.Drawing.Color colour)
    {
      // Set to true for every parameter that passes through here, whatever the hidden, category or
      // colour arguments are.
      parameter.CustomValues.Set("__optional", true);
      // Alpha acts as the no-colour marker. A colour whose A is 0 is skipped, while any positive
      // alpha, even a faint 0.1, causes the colour to be stored.
      if (colour.A > 0f)
      {
        // Stores the whole Color value, including its alpha, under __colour.
        parameter.CustomValues.Set("__colour", colour);
      }
      // Null, empty and whitespace-only categories such as "  " are all skipped, so no __category
      // entry is written. A category like "Display" is stored exactly as given, without trimming.
      if (!string.IsNullOrWhiteSpace(category))
      {
        parameter.CustomValues.Set("__category", category);
      }
      // Only the true case writes anything. False leaves CustomValues untouched, so it does not
      // remove a __hideByDefault entry the parameter may already carry.
      if (hiddenByDefault)
      {
        parameter.CustomValues.Set("__hideByDefault", true);
      }
    }

    /// <summary>
    /// Registers a parameter the caller has already built and tags it without the hidden flag.
    /// Nothing is returned because the caller already holds the instance.
    /// </summary>
    public void Add(Grasshopper.Parameters.IParameter parameter, string category, Eto.Drawing.Color colour, Grasshopper.Parameters.Requirement? requirement = null)
    {
      // A null requirement means the parameter's own Requirement is passed to the adder, while an
      // explicit value is sent instead. With a null parameter and no requirement, reading
      // parameter.Requirement throws NullReferenceException before anything is registered.
      var req = requirement ?? parameter.Requirement;
      // Registration comes before tagging. If the inner Add throws, AssignModularity is never
      // reached and the parameter gets no modular entries.
      this.RegularAdder.Add(parameter, req);
      // The false passed here is the only difference from AddHidden.
      this.AssignModularity(parameter, false, category, colour);
    }

    /// <summary>
    /// Same as Add, except the parameter is also tagged with __hideByDefault.
    /// </summary>
    public void AddHidden(Grasshopper.Parameters.IParameter parameter, string category, Eto.Drawing.Color colour, Grasshopper.Parameters.Requirement? requirement = null)
    {
      // Requirement is resolved as in Add: an explicit value wins, otherwise the parameter's
      // current Requirement is used.
      var req = requirement ?? parameter.Requirement;
      this.RegularAdder.Add(parameter, req);
      // Passing true writes the __hideByDefault entry on top of the tags that Add would write.
      this.AssignModularity(parameter, true, category, colour);
    }

    /// <summary>
    /// All remaining methods follow this pattern. The inner adder builds and registers the
    /// parameter from name, code and info. The result is then tagged and returned, so the caller
    /// can configure it further. Access defaults to Access.Item and requirement to
    /// Requirement.MustExist.
    /// </summary>
    public GenericParameter AddGeneric(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Unlike in Add, requirement here is not nullable, so there is no fallback to an existing
      // setting. MustExist is passed unless the caller names another value.
      var p = this.RegularAdder.AddGeneric(name, code, info, access, requirement);
      // The tags go on the instance the inner adder returned, which is the one it registered.
      this.AssignModularity(p, false, category, colour);
      // Returned with its concrete GenericParameter type, so callers need no cast to reach
      // type-specific members.
      return p;
    }

    /// <summary>
    /// Hidden twin of AddGeneric: the arguments and defaults are identical, and only the hidden
    /// flag passed to AssignModularity differs.
    /// </summary>
    public GenericParameter AddHiddenGeneric(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddGeneric(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Forwards access and requirement to the inner AddTuple unchanged. Name, code and info are not
    /// checked here, so any validation of them is left to the inner adder.
    /// </summary>
    public TupleParameter AddTuple(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTuple(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden variant of AddTuple. The parameter is created and registered the same way, then also
    /// tagged __hideByDefault.
    /// </summary>
    public TupleParameter AddHiddenTuple(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTuple(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Example: AddBoolean(name, code, info, "Options", a colour with alpha 0) writes __optional
    /// and __category = "Options", but no __colour and no __hideByDefault.
    /// </summary>
    public BooleanParameter AddBoolean(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddBoolean(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// The same call made through AddHiddenBoolean adds __hideByDefault to those two entries.
    /// </summary>
    public BooleanParameter AddHiddenBoolean(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddBoolean(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Access and requirement have compile-time defaults, so AddInteger(name, code, info, category,
    /// colour) yields an Access.Item, Requirement.MustExist input.
    /// </summary>
    public IntegerParameter AddInteger(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddInteger(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden counterpart of AddInteger. Creation, registration and the return value are unchanged,
    /// and only the extra hidden tag differs.
    /// </summary>
    public IntegerParameter AddHiddenInteger(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddInteger(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// The inner AddPath both creates and registers the parameter, so it is already reflected in
    /// Count before the tags are written.
    /// </summary>
    public PathParameter AddPath(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddPath(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// If the inner AddPath throws, no tags are written and nothing is returned, and the exception
    /// reaches the caller unchanged.
    /// </summary>
    public PathParameter AddHiddenPath(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddPath(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Follows the shared pattern: create and register through the inner adder, tag as optional
    /// plus any category and colour, then return the typed result.
    /// </summary>
    public SiteParameter AddSite(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddSite(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddSite, with the same defaults and the same forwarding of access and
    /// requirement.
    /// </summary>
    public SiteParameter AddHiddenSite(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddSite(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Category text is stored as passed, so two inputs tagged "Math" and "math" carry different
    /// __category values.
    /// </summary>
    public ComplexParameter AddComplex(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddComplex(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddComplex. The category comparison note above applies equally here.
    /// </summary>
    public ComplexParameter AddHiddenComplex(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddComplex(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// A whitespace category such as " " is treated as no category. Only __optional is written,
    /// plus __colour if the colour's alpha is positive.
    /// </summary>
    public NumberParameter AddNumber(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddNumber(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddNumber. The result still carries __optional, so hidden inputs are always
    /// marked optional as well.
    /// </summary>
    public NumberParameter AddHiddenNumber(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddNumber(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// The returned AngleParameter is the instance already registered, so changes made to it
    /// afterwards apply to the registered input.
    /// </summary>
    public AngleParameter AddAngle(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddAngle(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddAngle. Requirement defaults to MustExist here too, independent of the
    /// hidden flag.
    /// </summary>
    public AngleParameter AddHiddenAngle(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddAngle(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Same shape as AddNumber, but built by the inner AddNumeric and returned as NumericParameter.
    /// </summary>
    public NumericParameter AddNumeric(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddNumeric(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddNumeric, tagged with __hideByDefault after registration.
    /// </summary>
    public NumericParameter AddHiddenNumeric(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddNumeric(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// The colour argument is the tag colour written to __colour, separate from the data this
    /// parameter carries. It is stored only when its alpha is above 0.
    /// </summary>
    public ColourParameter AddColour(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddColour(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddColour. A zero-alpha tag colour is skipped here as well.
    /// </summary>
    public ColourParameter AddHiddenColour(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddColour(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built and registered by the inner AddGradient, then tagged without the hidden flag.
    /// </summary>
    public GradientParameter AddGradient(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddGradient(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddGradient, with identical arguments and defaults.
    /// </summary>
    public GradientParameter AddHiddenGradient(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddGradient(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Access is forwarded as given, so passing a value other than Access.Item reaches the inner
    /// AddDateTime unchanged.
    /// </summary>
    public DateTimeParameter AddDateTime(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddDateTime(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddDateTime. The access and requirement values are forwarded the same way.
    /// </summary>
    public DateTimeParameter AddHiddenDateTime(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddDateTime(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddTimeSpan. The wrapper adds only the modular tags and the typed return.
    /// </summary>
    public TimeSpanParameter AddTimeSpan(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTimeSpan(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddTimeSpan, so the result also carries __hideByDefault.
    /// </summary>
    public TimeSpanParameter AddHiddenTimeSpan(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTimeSpan(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddInterval and tagged after it has been registered.
    /// </summary>
    public IntervalParameter AddInterval(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddInterval(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddInterval, with the same category and colour rules.
    /// </summary>
    public IntervalParameter AddHiddenInterval(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddInterval(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Returns Point3Parameter, the type the inner AddPoint produces.
    /// </summary>
    public Point3Parameter AddPoint(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddPoint(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddPoint, returning the same Point3Parameter type.
    /// </summary>
    public Point3Parameter AddHiddenPoint(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddPoint(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddUvPoint and returned as Point2Parameter.
    /// </summary>
    public Point2Parameter AddUvPoint(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddUvPoint(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddUvPoint, returning Point2Parameter with the hidden tag.
    /// </summary>
    public Point2Parameter AddHiddenUvPoint(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddUvPoint(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddNPoint and returned as PointNParameter.
    /// </summary>
    public PointNParameter AddNPoint(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddNPoint(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddNPoint, otherwise identical.
    /// </summary>
    public PointNParameter AddHiddenNPoint(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddNPoint(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddVector. Requirement MustExist is the default unless the caller passes
    /// another value.
    /// </summary>
    public VectorParameter AddVector(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddVector(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddVector.
    /// </summary>
    public VectorParameter AddHiddenVector(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddVector(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddPlane, then tagged and returned.
    /// </summary>
    public PlaneParameter AddPlane(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddPlane(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddPlane, adding __hideByDefault to the optional tag.
    /// </summary>
    public PlaneParameter AddHiddenPlane(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddPlane(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddTransform, then tagged and returned.
    /// </summary>
    public TransformParameter AddTransform(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTransform(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddTransform.
    /// </summary>
    public TransformParameter AddHiddenTransform(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTransform(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddDeform, then tagged without the hidden flag.
    /// </summary>
    public DeformParameter AddDeform(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddDeform(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddDeform.
    /// </summary>
    public DeformParameter AddHiddenDeform(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddDeform(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddField. An empty category string leaves no __category entry.
    /// </summary>
    public FieldParameter AddField(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddField(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddField, with the same empty-category handling.
    /// </summary>
    public FieldParameter AddHiddenField(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddField(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddFunction and returned so the caller can adjust it after tagging.
    /// </summary>
    public FunctionParameter AddFunction(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddFunction(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddFunction.
    /// </summary>
    public FunctionParameter AddHiddenFunction(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddFunction(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddLine, then tagged and returned.
    /// </summary>
    public LineParameter AddLine(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddLine(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddLine.
    /// </summary>
    public LineParameter AddHiddenLine(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddLine(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddPolyline, then tagged and returned.
    /// </summary>
    public PolylineParameter AddPolyline(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddPolyline(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddPolyline.
    /// </summary>
    public PolylineParameter AddHiddenPolyline(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddPolyline(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddTriangle, then tagged and returned.
    /// </summary>
    public TriangleParameter AddTriangle(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTriangle(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddTriangle.
    /// </summary>
    public TriangleParameter AddHiddenTriangle(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTriangle(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddRectangle, then tagged and returned.
    /// </summary>
    public RectangleParameter AddRectangle(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddRectangle(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddRectangle.
    /// </summary>
    public RectangleParameter AddHiddenRectangle(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddRectangle(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddCircle, then tagged and returned.
    /// </summary>
    public CircleParameter AddCircle(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddCircle(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddCircle.
    /// </summary>
    public CircleParameter AddHiddenCircle(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddCircle(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddArc, then tagged and returned.
    /// </summary>
    public ArcParameter AddArc(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddArc(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddArc.
    /// </summary>
    public ArcParameter AddHiddenArc(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddArc(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddCurve, then tagged and returned.
    /// </summary>
    public CurveParameter AddCurve(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddCurve(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddCurve.
    /// </summary>
    public CurveParameter AddHiddenCurve(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddCurve(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddCurveLocus and returned as CurveLocusParameter.
    /// </summary>
    public CurveLocusParameter AddCurveLocus(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddCurveLocus(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddCurveLocus.
    /// </summary>
    public CurveLocusParameter AddHiddenCurveLocus(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddCurveLocus(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddRegion, then tagged and returned.
    /// </summary>
    public RegionParameter AddRegion(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddRegion(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddRegion.
    /// </summary>
    public RegionParameter AddHiddenRegion(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddRegion(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddBox, then tagged and returned.
    /// </summary>
    public BoxParameter AddBox(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddBox(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddBox.
    /// </summary>
    public BoxParameter AddHiddenBox(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddBox(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddSphere, then tagged and returned.
    /// </summary>
    public SphereParameter AddSphere(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddSphere(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddSphere.
    /// </summary>
    public SphereParameter AddHiddenSphere(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddSphere(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddTube, then tagged and returned.
    /// </summary>
    public TubeParameter AddTube(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTube(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddTube.
    /// </summary>
    public TubeParameter AddHiddenTube(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddTube(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddSurface, then tagged and returned.
    /// </summary>
    public SurfaceParameter AddSurface(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddSurface(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddSurface.
    /// </summary>
    public SurfaceParameter AddHiddenSurface(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddSurface(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddSurfaceLocus and returned as SurfaceLocusParameter.
    /// </summary>
    public SurfaceLocusParameter AddSurfaceLocus(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddSurfaceLocus(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddSurfaceLocus.
    /// </summary>
    public SurfaceLocusParameter AddHiddenSurfaceLocus(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddSurfaceLocus(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddMesh, then tagged and returned.
    /// </summary>
    public MeshParameter AddMesh(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddMesh(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddMesh.
    /// </summary>
    public MeshParameter AddHiddenMesh(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddMesh(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddMeshFacet and returned as MeshFacetParameter.
    /// </summary>
    public MeshFacetParameter AddMeshFacet(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddMeshFacet(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddMeshFacet.
    /// </summary>
    public MeshFacetParameter AddHiddenMeshFacet(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddMeshFacet(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddGraph, then tagged and returned.
    /// </summary>
    public GraphParameter AddGraph(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddGraph(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddGraph.
    /// </summary>
    public GraphParameter AddHiddenGraph(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddGraph(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddText. The category and colour are tags on the input and are unrelated
    /// to the text data it carries.
    /// </summary>
    public TextParameter AddText(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddText(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddText.
    /// </summary>
    public TextParameter AddHiddenText(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddText(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddMetaKey and returned as MetaNameParameter, the type that call
    /// produces.
    /// </summary>
    public MetaNameParameter AddMetaKey(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddMetaKey(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddMetaKey, also returning MetaNameParameter.
    /// </summary>
    public MetaNameParameter AddHiddenMetaKey(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddMetaKey(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }

    /// <summary>
    /// Built by the inner AddMetaData and returned as MetaDataParameter.
    /// </summary>
    public MetaDataParameter AddMetaData(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddMetaData(name, code, info, access, requirement);
      this.AssignModularity(p, false, category, colour);
      return p;
    }

    /// <summary>
    /// Hidden form of AddMetaData. Like every Hidden method here, it registers first and then
    /// writes __optional, any category and colour, and __hideByDefault.
    /// </summary>
    public MetaDataParameter AddHiddenMetaData(string name, string code, string info, string category, Eto.Drawing.Color colour, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = this.RegularAdder.AddMetaData(name, code, info, access, requirement);
      this.AssignModularity(p, true, category, colour);
      return p;
    }
  }
}
