using System;

using Eto.Drawing;

using Grasshopper.Doc;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;

namespace Grasshopper.Components
{
  /// <summary>
  /// Enables sub-categories, custom colours and hiding by default for outputs.
  /// </summary>
  public sealed class ModularOutputAdder
  {
    #region constructors
    /// <summary>
    /// This class only tags parameters; the wrapped adder creates and stores them. Parameters added
    /// directly through RegularAdder still show up in the indexer and in Count, but they carry none
    /// of the keys set here.
    /// </summary>
    public ModularOutputAdder(OutputAdder adder)
    {
      // A null adder fails here, at construction, rather than at the first add. The property has
      // no setter, so the wrapped adder cannot be replaced once the instance exists.
      this.RegularAdder = adder ?? throw new ArgumentNullException(nameof(adder));
    }
    #endregion

    #region properties

    /// <summary>
    /// Gets the wrapped output adder object.
    /// </summary>
    public OutputAdder RegularAdder { get; }

    /// <summary>
    /// Gets an output parameter at a specified index.
    /// </summary>
    public IParameter this[int index] => this.RegularAdder[index];

    /// <summary>
    /// Gets the number of output parameters.
    /// </summary>
    public int Count => this.RegularAdder.Count;

    #endregion

    #region methods
    
    /// <summary>
    /// Adds modular attributes to a parameter.
    /// </summary>
    private void AssignModularity(IParameter parameter, bool hideByDefault, string category, Color colour)
    {
      // Every parameter routed through this class is marked optional, whether it starts visible or
      // hidden. Visibility is carried by a separate key further down, so the optional flag and the
      // hide flag are set independently.
      parameter.CustomValues.Set("__optional", true);

      // Eto colour channels are floats from 0 to 1, so any alpha above zero stores the colour,
      // even 0.01. A default Color struct has every channel at zero, so default(Color) or any
      // fully transparent colour writes no colour key at all.
      if (colour.A > 0f)
        parameter.CustomValues.Set("__colour", colour);
      
      // Null, empty and whitespace-only names all count as no category and write nothing. Any
      // other name is stored exactly as given and is not trimmed, so "Mesh" and "Mesh " end up as
      // two distinct values.
      if (!string.IsNullOrWhiteSpace(category))
        parameter.CustomValues.Set("__category", category);

      // Only a true flag is written; false writes nothing, so a missing key stands for visible. No
      // branch here removes a key, so values already on the parameter survive when the matching
      // argument is empty, transparent or false.
      if (hideByDefault)
        parameter.CustomValues.Set("__hideByDefault", true);
    }

    /// <summary>
    /// Add a fully prepared output parameter to the component.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    /// <param name="category">Name of parameter category.</param>
    /// <param name="colour">Colour of parameter category.</param>
    public void Add(IParameter parameter, string category, Color colour)
    {
      // The parameter goes to the wrapped adder first and is tagged second. If the wrapped add
      // throws, no custom values are written to it.
      this.RegularAdder.Add(parameter);
      // Passing false still writes the optional flag; only the hide key is skipped.
      AssignModularity(parameter, false, category, colour);
    }

    /// <summary>
    /// Add a fully prepared output parameter to the component.
    /// </summary>
    /// <param name="parameter">Parameter to add.</param>
    /// <param name="category">Name of parameter category.</param>
    /// <param name="colour">Colour of parameter category.</param>
    public void AddHidden(IParameter parameter, string category, Color colour)
    {
      // Registration with the wrapped adder comes before tagging, in the same order as Add.
      this.RegularAdder.Add(parameter);
      // Passing true adds the hide key on top of the optional flag, so the output starts hidden
      // but keeps its category and colour.
      AssignModularity(parameter, true, category, colour);
    }
    
    /// <summary>
    /// Add a generic/untyped parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public GenericParameter AddGeneric(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Only name, nickname, summary and access reach the wrapped adder. Category and colour exist
      // only as custom values on the parameter.
      GenericParameter parameter = this.RegularAdder.AddGeneric(name, code, info, access);
      // Tagging follows creation, so a parameter whose creation throws never receives any keys.
      this.AssignModularity(parameter, false, category, colour);
      // The tagged instance itself is returned, so the caller can go on configuring it.
      return parameter;
    }

    /// <summary>
    /// Add a generic/untyped parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public GenericParameter AddHiddenGeneric(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Identical to AddGeneric except that the output is flagged to start hidden.
      GenericParameter parameter = this.RegularAdder.AddGeneric(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a boolean parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public BooleanParameter AddBoolean(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Access defaults to Item when the caller leaves it out; pass another Access value to change
      // it.
      BooleanParameter parameter = this.RegularAdder.AddBoolean(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a boolean parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public BooleanParameter AddHiddenBoolean(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // A hidden boolean still gets a category and colour if they are given, so it is already
      // grouped when the user reveals it.
      BooleanParameter parameter = this.RegularAdder.AddBoolean(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an integer parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public IntegerParameter AddInteger(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // An empty category together with a transparent colour leaves only the optional flag on this
      // output.
      IntegerParameter parameter = this.RegularAdder.AddInteger(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an integer parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public IntegerParameter AddHiddenInteger(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The hide flag is the only difference from AddInteger; name, nickname, summary and access
      // are passed through unchanged.
      IntegerParameter parameter = this.RegularAdder.AddInteger(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a number parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public NumberParameter AddNumber(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The colour argument is a group colour written as a custom value. It is independent of
      // whatever the wrapped adder sets on the number parameter.
      NumberParameter parameter = this.RegularAdder.AddNumber(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a number parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public NumberParameter AddHiddenNumber(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant: the optional flag and the hide flag are both written, and the category and
      // colour rules are the same as in AddNumber.
      NumberParameter parameter = this.RegularAdder.AddNumber(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a complex parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public ComplexParameter AddComplex(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Each call stores its own copy of the category name and colour. Nothing here checks that
      // outputs sharing a category also share a colour.
      ComplexParameter parameter = this.RegularAdder.AddComplex(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a complex parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public ComplexParameter AddHiddenComplex(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden outputs are still created and registered immediately; only the hide flag marks them
      // as not shown at first.
      ComplexParameter parameter = this.RegularAdder.AddComplex(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an angle parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public AngleParameter AddAngle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Parameter creation is left entirely to the wrapped adder's AddAngle; this method adds the
      // modular keys afterwards.
      AngleParameter parameter = this.RegularAdder.AddAngle(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an angle parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public AngleParameter AddHiddenAngle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Calling this twice with the same name creates two outputs; no duplicate check is made
      // here.
      AngleParameter parameter = this.RegularAdder.AddAngle(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a numeric parameter, which allows for generating sliders.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public NumericParameter AddNumeric(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The slider-related behaviour comes from the wrapped adder; this wrapper only adds the
      // optional, category, colour and hide keys.
      NumericParameter parameter = this.RegularAdder.AddNumeric(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a numeric parameter, which allows for generating sliders.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public NumericParameter AddHiddenNumeric(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The hidden numeric output keeps every setting the wrapped adder gives it; only custom
      // values are added here.
      NumericParameter parameter = this.RegularAdder.AddNumeric(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a colour parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public ColourParameter AddColour(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The colour argument here is the group colour, not a value of the output, and it is stored
      // only when its alpha is above zero.
      ColourParameter parameter = this.RegularAdder.AddColour(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a colour parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public ColourParameter AddHiddenColour(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The group colour and the colour values the output carries are unrelated; a transparent
      // group colour writes no key.
      ColourParameter parameter = this.RegularAdder.AddColour(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a gradient parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public GradientParameter AddGradient(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // As in every typed method, creation and tagging run back to back, so the output is never
      // left in the list untagged unless tagging itself throws.
      GradientParameter parameter = this.RegularAdder.AddGradient(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a gradient parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public GradientParameter AddHiddenGradient(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // A category made only of spaces is treated the same as none, so this output would be hidden
      // without a group.
      GradientParameter parameter = this.RegularAdder.AddGradient(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a 3-point value parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public Point3Parameter AddPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The returned type comes straight from the wrapped adder's AddPoint; this wrapper does not
      // convert it.
      Point3Parameter parameter = this.RegularAdder.AddPoint(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a 3-point value parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public Point3Parameter AddHiddenPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddPoint; the hide key is the only extra value written.
      Point3Parameter parameter = this.RegularAdder.AddPoint(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a 2-point value parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public Point2Parameter AddUvPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The category is stored per output, so outputs are grouped only when their category strings
      // match character for character.
      Point2Parameter parameter = this.RegularAdder.AddUvPoint(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a 2-point value parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public Point2Parameter AddHiddenUvPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden UV point outputs follow the same null, empty and whitespace rules for the category
      // as visible ones.
      Point2Parameter parameter = this.RegularAdder.AddUvPoint(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an N-point value parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public PointNParameter AddNPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Access is passed through unchanged, so the wrapped adder decides how it is applied.
      PointNParameter parameter = this.RegularAdder.AddNPoint(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an N-point value parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public PointNParameter AddHiddenNPoint(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The hide flag is written as the boolean true, matching the optional flag written for every
      // output.
      PointNParameter parameter = this.RegularAdder.AddNPoint(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a vector parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public VectorParameter AddVector(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Creation first, tagging second: an exception from the wrapped AddVector leaves nothing
      // half-tagged by this class.
      VectorParameter parameter = this.RegularAdder.AddVector(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a vector parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public VectorParameter AddHiddenVector(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // A hidden vector output with a default colour gets no colour key, only the optional and
      // hide flags and any category.
      VectorParameter parameter = this.RegularAdder.AddVector(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a plane parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public PlaneParameter AddPlane(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The name, nickname and summary are forwarded as given; no validation of them happens here.
      PlaneParameter parameter = this.RegularAdder.AddPlane(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a plane parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public PlaneParameter AddHiddenPlane(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddPlane; category and colour are still applied when present.
      PlaneParameter parameter = this.RegularAdder.AddPlane(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a text dot parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TextDotParameter AddDot(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Keys written on this output use the same names as every other output, so any code reading
      // them can treat all kinds alike.
      TextDotParameter parameter = this.RegularAdder.AddDot(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a text dot parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TextDotParameter AddHiddenDot(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The hidden dot output is added to the list right away, like any other output, and is only
      // flagged.
      TextDotParameter parameter = this.RegularAdder.AddDot(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a line parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public LineParameter AddLine(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Category and colour may each be left out independently; an empty category with a visible
      // colour still stores the colour.
      LineParameter parameter = this.RegularAdder.AddLine(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a line parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public LineParameter AddHiddenLine(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddLine; a colour with zero alpha is skipped exactly as in the visible
      // one.
      LineParameter parameter = this.RegularAdder.AddLine(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a polyline parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public PolylineParameter AddPolyline(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The wrapped adder's AddPolyline decides every property of the output; only the custom
      // values below come from this class.
      PolylineParameter parameter = this.RegularAdder.AddPolyline(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a polyline parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public PolylineParameter AddHiddenPolyline(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden polyline outputs keep their group, so revealing one places it with its category.
      PolylineParameter parameter = this.RegularAdder.AddPolyline(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a triangle parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TriangleParameter AddTriangle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The tagged object is the one returned to the caller and the one the wrapped adder created;
      // there is no copy in between.
      TriangleParameter parameter = this.RegularAdder.AddTriangle(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a triangle parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TriangleParameter AddHiddenTriangle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddTriangle; only the hide argument passed on differs.
      TriangleParameter parameter = this.RegularAdder.AddTriangle(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a rectangle parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public RectangleParameter AddRectangle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Default access is Item; the visible and hidden variants share that default.
      RectangleParameter parameter = this.RegularAdder.AddRectangle(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a rectangle parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public RectangleParameter AddHiddenRectangle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Repeated calls add separate hidden outputs; the wrapped adder's list grows by call, not by
      // name.
      RectangleParameter parameter = this.RegularAdder.AddRectangle(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a circle parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public CircleParameter AddCircle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The category text is case sensitive as stored, so "Circle" and "circle" are different
      // groups as far as these keys go.
      CircleParameter parameter = this.RegularAdder.AddCircle(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a circle parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public CircleParameter AddHiddenCircle(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddCircle; the optional flag is written first, the hide flag last.
      CircleParameter parameter = this.RegularAdder.AddCircle(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an arc parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public ArcParameter AddArc(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Keys are set through CustomValues.Set, one call per key, so each key is written on its
      // own.
      ArcParameter parameter = this.RegularAdder.AddArc(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an arc parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public ArcParameter AddHiddenArc(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The hidden arc output is tagged after it has been created, the same sequence as the
      // visible one.
      ArcParameter parameter = this.RegularAdder.AddArc(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a curve parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public CurveParameter AddCurve(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Only the colour alpha decides whether the colour is stored; red, green and blue may all be
      // zero and the colour still counts.
      CurveParameter parameter = this.RegularAdder.AddCurve(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a curve parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public CurveParameter AddHiddenCurve(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddCurve; an opaque black group colour is stored, since its alpha is 1.
      CurveParameter parameter = this.RegularAdder.AddCurve(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a curve locus parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public CurveLocusParameter AddCurveLocus(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Creation is delegated to the wrapped AddCurveLocus with the four forwarded arguments.
      CurveLocusParameter parameter = this.RegularAdder.AddCurveLocus(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a curve locus parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public CurveLocusParameter AddHiddenCurveLocus(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddCurveLocus; access still defaults to Item.
      CurveLocusParameter parameter = this.RegularAdder.AddCurveLocus(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a surface locus parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public SurfaceLocusParameter AddSurfaceLocus(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // A null category is allowed and simply leaves the output without a group.
      SurfaceLocusParameter parameter = this.RegularAdder.AddSurfaceLocus(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a surface locus parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public SurfaceLocusParameter AddHiddenSurfaceLocus(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddSurfaceLocus; the category rules are unchanged.
      SurfaceLocusParameter parameter = this.RegularAdder.AddSurfaceLocus(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a region parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public RegionParameter AddRegion(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The wrapped adder receives no hint that this output is modular; that information exists
      // only in the custom values.
      RegionParameter parameter = this.RegularAdder.AddRegion(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a region parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public RegionParameter AddHiddenRegion(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddRegion; the region output is still registered immediately.
      RegionParameter parameter = this.RegularAdder.AddRegion(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a transform parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TransformParameter AddTransform(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Category and colour are the only extra arguments over the wrapped AddTransform, and both
      // are optional in effect through empty and transparent values.
      TransformParameter parameter = this.RegularAdder.AddTransform(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a transform parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TransformParameter AddHiddenTransform(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddTransform; only the hide flag is added.
      TransformParameter parameter = this.RegularAdder.AddTransform(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a deform parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public DeformParameter AddDeform(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Creation goes through the wrapped AddDeform; this method adds the keys afterwards.
      DeformParameter parameter = this.RegularAdder.AddDeform(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a deform parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public DeformParameter AddHiddenDeform(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddDeform; the same group may hold both visible and hidden outputs.
      DeformParameter parameter = this.RegularAdder.AddDeform(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a box parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public BoxParameter AddBox(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Return value and wrapped result are the same reference, so checking it is the same as
      // checking what was added.
      BoxParameter parameter = this.RegularAdder.AddBox(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a box parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public BoxParameter AddHiddenBox(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddBox; the hide flag is independent of category and colour.
      BoxParameter parameter = this.RegularAdder.AddBox(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a sphere parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public SphereParameter AddSphere(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // As with every kind, a default Color passed here writes no colour key.
      SphereParameter parameter = this.RegularAdder.AddSphere(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a sphere parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public SphereParameter AddHiddenSphere(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddSphere; whitespace in a category is not stripped.
      SphereParameter parameter = this.RegularAdder.AddSphere(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a tube parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TubeParameter AddTube(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The wrapped AddTube builds the output; tagging cannot change its type or access.
      TubeParameter parameter = this.RegularAdder.AddTube(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a tube parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TubeParameter AddHiddenTube(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddTube; optional and hidden flags are both true afterwards.
      TubeParameter parameter = this.RegularAdder.AddTube(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a mesh parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public MeshParameter AddMesh(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The mesh output gets the modular keys only through this wrapper, never from the wrapped
      // adder itself.
      MeshParameter parameter = this.RegularAdder.AddMesh(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a mesh parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public MeshParameter AddHiddenMesh(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddMesh; category and colour are carried over unchanged.
      MeshParameter parameter = this.RegularAdder.AddMesh(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a mesh facet parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public MeshFacetParameter AddMeshFacet(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // An output with access Item is the default here; other access values are forwarded as
      // passed.
      MeshFacetParameter parameter = this.RegularAdder.AddMeshFacet(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a mesh facet parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public MeshFacetParameter AddHiddenMeshFacet(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddMeshFacet; the hide flag is the only difference.
      MeshFacetParameter parameter = this.RegularAdder.AddMeshFacet(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a graph mapper parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public GraphParameter AddGraph(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Creation is left to the wrapped AddGraph; the keys follow in the same order as every other
      // kind.
      GraphParameter parameter = this.RegularAdder.AddGraph(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a graph mapper parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public GraphParameter AddHiddenGraph(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddGraph; an empty category leaves it ungrouped but still hidden.
      GraphParameter parameter = this.RegularAdder.AddGraph(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a surface parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public SurfaceParameter AddSurface(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // A colour with alpha 0.5 counts as visible and is stored, since only zero alpha is skipped.
      SurfaceParameter parameter = this.RegularAdder.AddSurface(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a surface parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public SurfaceParameter AddHiddenSurface(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddSurface; the optional flag is written even though the hide flag is
      // too.
      SurfaceParameter parameter = this.RegularAdder.AddSurface(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    
    /// <summary>
    /// Add a date time parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public DateTimeParameter AddDateTime(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Date time outputs follow the same tagging rules as geometry outputs; nothing here depends
      // on the kind.
      DateTimeParameter parameter = this.RegularAdder.AddDateTime(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a date time parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public DateTimeParameter AddHiddenDateTime(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddDateTime; the hide key is added last.
      DateTimeParameter parameter = this.RegularAdder.AddDateTime(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a time span parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TimeSpanParameter AddTimeSpan(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Creation through the wrapped AddTimeSpan comes first, so a failing creation leaves no keys
      // written.
      TimeSpanParameter parameter = this.RegularAdder.AddTimeSpan(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a time span parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TimeSpanParameter AddHiddenTimeSpan(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddTimeSpan; access defaults to Item.
      TimeSpanParameter parameter = this.RegularAdder.AddTimeSpan(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an interval parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public IntervalParameter AddInterval(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Category and colour are stored per output; two intervals in one category may carry
      // different colours.
      IntervalParameter parameter = this.RegularAdder.AddInterval(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add an interval parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public IntervalParameter AddHiddenInterval(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddInterval; only the hide flag differs from AddInterval.
      IntervalParameter parameter = this.RegularAdder.AddInterval(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a text parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TextParameter AddText(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The text output's own content and the category text are unrelated; the category is just a
      // custom value.
      TextParameter parameter = this.RegularAdder.AddText(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a text parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TextParameter AddHiddenText(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddText; a category of only spaces counts as none.
      TextParameter parameter = this.RegularAdder.AddText(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a guid parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public GuidParameter AddGuid(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The wrapped AddGuid creates the output; this method never touches its name or nickname.
      GuidParameter parameter = this.RegularAdder.AddGuid(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a guid parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public GuidParameter AddHiddenGuid(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddGuid; the same key names are used as for visible outputs.
      GuidParameter parameter = this.RegularAdder.AddGuid(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a site/tile parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public SiteParameter AddSite(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Creation is delegated to the wrapped AddSite with the four forwarded arguments.
      SiteParameter parameter = this.RegularAdder.AddSite(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a site/tile parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public SiteParameter AddHiddenSite(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddSite; a transparent colour is ignored here as well.
      SiteParameter parameter = this.RegularAdder.AddSite(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a path parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public PathParameter AddPath(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The path output is tagged in the same step order as all the others: optional, colour,
      // category, hide.
      PathParameter parameter = this.RegularAdder.AddPath(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a path parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public PathParameter AddHiddenPath(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddPath; the hide flag is written as true.
      PathParameter parameter = this.RegularAdder.AddPath(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a dictionary key parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public MetaNameParameter AddMetaKey(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The dictionary key output uses the wrapped AddMetaKey; the category key here is unrelated
      // to the dictionary keys the output carries.
      MetaNameParameter parameter = this.RegularAdder.AddMetaKey(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a dictionary key parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public MetaNameParameter AddHiddenMetaKey(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddMetaKey; its category and colour are kept.
      MetaNameParameter parameter = this.RegularAdder.AddMetaKey(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a dictionary parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public MetaDataParameter AddMetaData(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Creation through the wrapped AddMetaData comes first, then the modular keys.
      MetaDataParameter parameter = this.RegularAdder.AddMetaData(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a dictionary parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public MetaDataParameter AddHiddenMetaData(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddMetaData; only the hide flag is added.
      MetaDataParameter parameter = this.RegularAdder.AddMetaData(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a tuple parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TupleParameter AddTuple(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The wrapped AddTuple builds the output; category and colour never reach it.
      TupleParameter parameter = this.RegularAdder.AddTuple(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a tuple parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public TupleParameter AddHiddenTuple(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddTuple; access is forwarded unchanged.
      TupleParameter parameter = this.RegularAdder.AddTuple(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a function parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public FunctionParameter AddFunction(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Function outputs get the same keys as value outputs; nothing here depends on what the
      // output carries.
      FunctionParameter parameter = this.RegularAdder.AddFunction(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a function parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public FunctionParameter AddHiddenFunction(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddFunction; the optional flag and hide flag are both set.
      FunctionParameter parameter = this.RegularAdder.AddFunction(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a field parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public FieldParameter AddField(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // The wrapped AddField creates the output, and the tagging afterwards is identical to every
      // other kind.
      FieldParameter parameter = this.RegularAdder.AddField(name, code, info, access);
      this.AssignModularity(parameter, false, category, colour);
      return parameter;
    }

    /// <summary>
    /// Add a field parameter to the component.
    /// </summary>
    /// <param name="name">Name of new parameter.</param>
    /// <param name="code">Nickname of new parameter.</param>
    /// <param name="info">Summary of new parameter.</param>
    /// <param name="access">Access of new parameter.</param>
    public FieldParameter AddHiddenField(string name, string code, string info, string category, Color colour, Access access = Access.Item)
    {
      // Hidden variant of AddField; the hide flag is the only difference.
      FieldParameter parameter = this.RegularAdder.AddField(name, code, info, access);
      this.AssignModularity(parameter, true, category, colour);
      return parameter;
    }

    #endregion

  }
}
