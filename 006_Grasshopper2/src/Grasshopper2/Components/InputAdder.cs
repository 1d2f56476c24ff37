using System;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Components
{

  /// <summary>
  /// Used in code components to add parameters.
  /// </summary>
  public sealed class InputAdder
  {
    private readonly Component _component;

    /// <summary>
    /// Create a new component input adder to manage the input parameters on the target component.
    /// </summary>
    /// <param name="component">Component to manage.</param>
    public InputAdder(Component component)
    {
      // Every member forwards to this component, so a null component is refused at construction
      // rather than on first use.
      _component = component ?? throw new ArgumentNullException(nameof(component));
    }

    /// <summary>
    /// Gets an input parameter at the specified index.
    /// </summary>
    /// <param name="index">It is an error to pass index outside of valid range.</param>
    public IParameter this[int index] => _component.Parameters.Input(index);

    /// <summary>
    /// Gets the number of input parameters on this component.
    /// </summary>
    public int Count => _component.Parameters.InputCount;

    /// <summary>
    /// Add a new input parameter to this component.
    /// Input parameters may only be added to a component
    /// if there is no current Document context (such as when 
    /// adding while loading a Document).
    /// </summary>
    /// <param name="parameter">Must be non-null.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED </param>
    public void Add(IParameter parameter, Requirement requirement = Requirement.MustExist)
    {
      // A null parameter is rejected before anything is written to it.
      if (parameter == null)
        throw new ArgumentNullException(nameof(parameter));

      // The requirement is written onto the parameter before the document and parent checks. If
      // either check throws, the caller's parameter keeps the new requirement even though it was
      // never added.
      parameter.Requirement = requirement;

      // A parameter can belong to only one owner. Both the document and the parent object must be
      // unset, and the document check runs first, so a parameter that has both reports the
      // document error.
      if (parameter.Document != null)
        throw new ArgumentException("Input parameter may not already be part of a document.");
      else if (parameter.ParentObject != null)
        throw new ArgumentException("Input parameter may not already be part of another object.");

      // Parameters are appended, so the new input's index equals Count before the call.
      _component.Parameters.AddInput(parameter, null!);
    }


    #region standard I/O
    /// <summary>
    /// Adds a new generic parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public GenericParameter AddGeneric(
      string name, string code, string info,
      Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Every typed adder follows the same pattern. It builds the parameter with its name and
      // description, sets the short code as UserName, and then attaches it through Add, which also
      // applies the requirement. Any rule added to Add therefore covers them all.
      var p = new GenericParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new topological connection parameter to this component.
    /// Note, only output parameters can create new branches.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    public ConnectionParameter AddTopological(string name, string code, string info)
    {
      // Topological inputs always use tree access and are always optional. Unlike the other
      // adders, this one offers no access or requirement arguments.
      var p = new ConnectionParameter(new Nomen(name, info), Access.Tree) { UserName = code };
      Add(p, Requirement.MayBeMissing);
      return p;
    }

    /// <summary>
    /// Adds a new tuple parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public TupleParameter AddTuple(
      string name, string code, string info,
      Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Tuple parameters use the same defaults as the rest: item access and a required value.
      var p = new TupleParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new boolean parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public BooleanParameter AddBoolean(
      string name, string code, string info,
      Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new BooleanParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new boolean parameter to this component with the specified presets.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="truePreset">Preset text and info presented to the user for 'True' boolean values.</param>
    /// <param name="falsePreset">Preset text and info presented to the user for 'False' boolean values.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public BooleanParameter AddBoolean(
      string name, string code, string info,
      (string text, string info) truePreset, (string text, string info) falsePreset,
      Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Presets are added after the parameter is attached. The true preset is added before the
      // false one, so it comes first in the preset order.
      var p = new BooleanParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      // Each tuple supplies the text and info for one preset. The preset value is fixed by
      // position: the first tuple is true and the second is false.
      p.Presets.Add(truePreset.text, truePreset.info, true);
      p.Presets.Add(falsePreset.text, falsePreset.info, false);
      return p;
    }

    /// <summary>
    /// Adds a new integer parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public IntegerParameter AddInteger(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // This overload sets no default value. The parameter stays empty until a value arrives or is
      // set by the caller.
      var p = new IntegerParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new integer parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="hint">Temaplate variable hint.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public IntegerParameter AddInteger(string name, string code, string info, UiInteger hint, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // The hint is stored on the parameter even when it is null; only the default value below
      // depends on a non-null hint.
      var p = new IntegerParameter(new Nomen(name, info), access) { UserName = code, Hint = hint };

      if (hint != null)
      {
        // The hint value is clamped to the Int32 range before the cast, so out-of-range values
        // saturate instead of failing or wrapping. For example, 3,000,000,000 becomes
        // 2,147,483,647 and -5,000,000,000 becomes -2,147,483,648. Values already inside the range
        // pass through unchanged.
        var value = hint.Value;
        value = Math.Min(value, Int32.MaxValue);
        value = Math.Max(value, Int32.MinValue);

        // The default is set before Add, so the value is in place by the time the parameter joins
        // the component.
        p.Set((int)value);
      }

      // As in every adder, the returned parameter is the same instance now attached to the
      // component, so later changes to it affect the component's input.
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new integer parameter to this component with specific presets.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="initial">Initial enum value to display.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public IntegerParameter AddEnum<T>(string name, string code, string info, T initial, Access access = Access.Item, Requirement requirement = Requirement.MustExist) where T : Enum
    {
      // This reuses the plain integer overload, so the parameter is attached before its value and
      // presets are set, which is the reverse of the hinted overloads.
      var p = AddInteger(name, code, info, access, requirement);
      // The boxing round trip only succeeds when the enum's underlying type is int. An enum
      // declared over byte, long or another integral type throws InvalidCastException here. By
      // this point the parameter has already been added to the component by AddInteger.
      p.Set((int)(object)initial);
      // Presets are generated from the members of T, so the initial value should be one of them if
      // it is meant to match a preset entry.
      p.Presets.AddEnum<T>();
      return p;
    }

    /// <summary>
    /// Adds a new integer parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public IntegerParameter AddIndex(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // This is an ordinary integer parameter flagged as an index. It has no hint or default
      // value.
      var p = new IntegerParameter(new Nomen(name, info), access) { UserName = code, IsIndex = true };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new path parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public PathParameter AddPath(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Path parameters use the shared pattern with no default value.
      var p = new PathParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new site parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public SiteParameter AddSite(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new SiteParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new complex parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public ComplexParameter AddComplex(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new ComplexParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new number parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public NumberParameter AddNumber(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // This overload has no hint, so no default is set. Use the hinted overload to get a starting
      // value.
      var p = new NumberParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new number parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="hint">Temaplate variable hint.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public NumberParameter AddNumber(string name, string code, string info, UiNumber hint, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // The hint is attached even when null. In that case no default value is set and the
      // parameter starts without one.
      var p = new NumberParameter(new Nomen(name, info), access) { UserName = code, Hint = hint };
      if (hint != null)
      {
        // The hint's current value becomes the parameter's default. This happens before Add,
        // matching the integer overload.
        p.Set((double)hint.Value);
      }
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new angle parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public AngleParameter AddAngle(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new AngleParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new numeric parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public NumericParameter AddNumeric(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new NumericParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new colour parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public ColourParameter AddColour(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new ColourParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new gradient parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public GradientParameter AddGradient(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new GradientParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new date and time parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public DateTimeParameter AddDateTime(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new DateTimeParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new time span parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public TimeSpanParameter AddTimeSpan(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new TimeSpanParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new interval (or 'domain') parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public IntervalParameter AddInterval(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new IntervalParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new geometry (3D point) parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public Point3Parameter AddPoint(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // The point adders differ only in dimension. Point3Parameter is for 3D points,
      // Point2Parameter is for Uv points and PointNParameter is for N-dimensional points.
      var p = new Point3Parameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new Uv (2D point) parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public Point2Parameter AddUvPoint(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new Point2Parameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new generic (ND point) parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public PointNParameter AddNPoint(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new PointNParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new vector (3D vector) parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public VectorParameter AddVector(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new VectorParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new plane (local coordinate frame) parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public PlaneParameter AddPlane(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new PlaneParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new transform parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public TransformParameter AddTransform(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new TransformParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new deform parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public DeformParameter AddDeform(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new DeformParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new view parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public ViewParameter AddView(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new ViewParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new field parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public FieldParameter AddField(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // The unhinted field adder leaves the parameter without a default.
      var p = new FieldParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }


    /// <summary>
    /// Adds a new field parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="hint">Temaplate variable hint.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public FieldParameter AddField(string name, string code, string info, UiNumber hint, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // This mirrors the number overload but takes a UiNumber hint for a field parameter.
      var p = new FieldParameter(new Nomen(name, info), access) { UserName = code, Hint = hint };

      if (hint != null)
      {
        // The numeric hint value is converted to a Field by an explicit cast before it becomes the
        // default. This only happens when a hint is given.
        p.Set((Field)hint.Value);
      }

      // Add runs after the default is set, so any exception from Add leaves a configured but
      // unattached parameter with the caller.
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new function parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public FunctionParameter AddFunction(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Function parameters take no hint or default here. The caller must set one on the returned
      // parameter if it is needed.
      var p = new FunctionParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new line (2-point) parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public LineParameter AddLine(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new LineParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new polyline parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public PolylineParameter AddPolyline(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new PolylineParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new triangle parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public TriangleParameter AddTriangle(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new TriangleParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new rectangle parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public RectangleParameter AddRectangle(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new RectangleParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new circle parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public CircleParameter AddCircle(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new CircleParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new arc parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public ArcParameter AddArc(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new ArcParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new curve parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public CurveParameter AddCurve(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Curve and curve locus are separate parameter types, and so are surface and surface locus.
      // Pick the one the block reads.
      var p = new CurveParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new curve locus parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public CurveLocusParameter AddCurveLocus(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new CurveLocusParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new region parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public RegionParameter AddRegion(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new RegionParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new box parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public BoxParameter AddBox(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new BoxParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new sphere parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public SphereParameter AddSphere(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new SphereParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new tube parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public TubeParameter AddTube(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new TubeParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new surface parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public SurfaceParameter AddSurface(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new SurfaceParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new surface locus parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public SurfaceLocusParameter AddSurfaceLocus(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new SurfaceLocusParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new cage parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public CageParameter AddCage(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new CageParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new mesh parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public MeshParameter AddMesh(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Mesh and mesh facet are distinct parameter types, each added with the shared defaults.
      var p = new MeshParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new mesh facet parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public MeshFacetParameter AddMeshFacet(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new MeshFacetParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new graph parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public GraphParameter AddGraph(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new GraphParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new text parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public TextParameter AddText(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Text parameters take the shared defaults of item access and a required value. Pass
      // MayBeMissing for inputs the block can run without.
      var p = new TextParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new text pattern parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public TextPatternParameter AddTextPattern(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new TextPatternParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }
    /// <summary>
    /// Adds a new language parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    [Obsolete("Not actually obsolete, but consider adding Language Pin support to your component instead.")]
    public LanguageParameter AddLanguage(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // This adder works like the others. The Obsolete attribute only produces a compiler warning
      // at call sites, steering callers toward pin support.
      var p = new LanguageParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }
    /// <summary>
    /// Adds a new MetaName parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public MetaNameParameter AddMetaName(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // MetaName and MetaData each have their own parameter type and follow the shared pattern.
      var p = new MetaNameParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }
    /// <summary>
    /// Adds a new MetaData parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public MetaDataParameter AddMetaData(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      var p = new MetaDataParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }
    /// <summary>
    /// Adds a new random parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public RandomParameter AddRandom(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // This is the general random-engine adder. Unlike the short overload, it sets no default
      // engine, so a required input stays empty until it is fed.
      var p = new RandomParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new random parameter pin to the component.
    /// </summary>
    public RandomParameter AddRandom(string usage = null)
    {
      // When usage is null, empty or only whitespace, the stock description is used. Otherwise the
      // caller's text is used unchanged.
      string inf = null;
      if (string.IsNullOrWhiteSpace(usage))
        inf = "Random engine used for distribution.";
      else
        inf = usage;

      // The name is fixed as "Random" and the code as "Rn", with item access and a required value.
      // Calling AddRandom with no arguments resolves to this overload.
      var rd = AddRandom("Random", "Rn", inf, Access.Item, Requirement.MustExist);

      // Initialise this parameter with a default random engine.
      rd.Set(RandomEngine.Default);

      return rd;
    }

    /// <summary>
    /// Adds a new continuous distribution parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public ContinuousDistributionParameter AddContinuous(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Continuous and discrete distributions have their own parameter types. Choose the one
      // matching the values the block expects.
      var p = new ContinuousDistributionParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }

    /// <summary>
    /// Adds a new discrete distribution parameter to this component.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="code">User name.</param>
    /// <param name="info">Description.</param>
    /// <param name="access">Access mode.</param>
    /// <param name="requirement">Determines whether this parameter is OPTIONAL or REQUIRED.</param>
    public DiscreteDistributionParameter AddDiscrete(string name, string code, string info, Access access = Access.Item, Requirement requirement = Requirement.MustExist)
    {
      // Like the continuous adder, this sets no default value.
      var p = new DiscreteDistributionParameter(new Nomen(name, info), access) { UserName = code };
      Add(p, requirement);
      return p;
    }
    #endregion
  }
}
