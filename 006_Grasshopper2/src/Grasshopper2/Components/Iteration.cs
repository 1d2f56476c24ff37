#pragma warning disable IDE0049 // Name can be simplified
#pragma warning disable SA1009 // Closing parenthesis should be spaced correctly
#pragma warning disable SA1310 // Field name should not contain an underscore
#pragma warning disable SA1311 // Static readonly fields should begin with upper-case letter

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

using UnitSystem = Grasshopper2.Parameters.Standard.UnitSystem;

namespace Grasshopper2.Components
{
  //This is the data access backend of a single component solution iteration.
  //It handles iteration, error messages, and data coverage.
  internal sealed class Iteration : IDataAccess
  {
    private readonly SharedData _shared;
    private readonly Data.Coverage[] _coverageIn;
    private readonly Data.Coverage[] _coverageOut;
    private readonly Data.Coverage[] _coveragePins;

    /// <summary>
    /// A value slightly larger than zero, but much larger than infinitesimal.
    /// </summary>
    private const double SignificantlyPositive = 1E-6;

    /// <summary>
    /// Creates one iteration of a Solution.
    /// </summary>
    internal Iteration(SharedData sharedData,
                       int index,
                       Data.Coverage[] coverageIn,
                       Data.Coverage[] coveragePins,
                       Data.Coverage[] coverageOut)
    {
      this.Progress = 0;

      this.Index = index;
      _shared = sharedData;
      // The coverage arrays are duplicated so this iteration keeps its own indices even if the
      // caller reuses or mutates the arrays it passed in.
      _coverageIn = coverageIn.Duplicate();
      _coverageOut = coverageOut.Duplicate();
      _coveragePins = coveragePins.Duplicate();
    }

    #region IDataAccess interface
    // Ambient context
    public Doc.Solution Solution => _shared.Solution;
    public Doc.CallStack Callstack => _shared.CallStack;
    public Doc.FleetingCustomData CustomData => _shared.CustomData;

    // Iteration
    public int CountIn => _coverageIn.Length;
    public int CountOut => _coverageOut.Length;
    public Parameters.Access AccessIn(int index) => _shared.In[index].Access;
    public Parameters.Access AccessOut(int index) => _shared.Out[index].Access;
    public string NameIn(int index) => _shared.Component.Parameters.Input(index).DisplayName;
    public string NameOut(int index) => _shared.Component.Parameters.Output(index).DisplayName;

    /// <summary>
    /// The index of the current iteration.
    /// No guarantees are made as to the order in which iterations take place.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// The total number of iterations.
    /// </summary>
    public int Iterations => _shared.Iterations;

    /// <summary>
    /// Provides data coverage of a solution iteration for an input.
    /// </summary>
    /// <param name="index">Index of input to inspect.</param>
    /// <returns>Data coverage.</returns>
    public Data.Coverage CoverageIn(int index) => _coverageIn[index];

    /// <summary>
    /// Provides data coverage of a solution iteration for a pin.
    /// </summary>
    /// <param name="index">Index of pin to inspect.</param>
    /// <returns>Data coverage.</returns>
    public Data.Coverage CoveragePin(int index) => _coveragePins[index];

    /// <summary>
    /// Provides data coverage of a solution iteration for an output.
    /// </summary>
    /// <param name="index">Index of output to inspect.</param>
    /// <returns>Data coverage.</returns>
    public Data.Coverage CoverageOut(int index) => _coverageOut[index];

    /// <summary>
    /// Inspects whether all required inputs are present and valid for solving.
    /// If this method returns false, it is likely that no solutions will take place at all.
    /// </summary>
    public bool HasAllRequiredInputs
    {
      get
      {
        // Tree-access inputs and inputs that may be missing are skipped; every other input must
        // have at least one path, a twig index within range and, for item access, an item index
        // within that twig.
        for (int i = 0; i < _shared.In.Length; i++)
        {
          var access = _shared.In[i].Access;
          if (access == Access.Tree) continue;

          var requirement = _shared.In[i].Requirement;
          if (requirement == Requirement.MayBeMissing) continue;

          var tree = _shared.In[i].Tree;
          var coverage = _coverageIn[i];

          // An empty tree fails the check before the twig index is used, so Twigs is never indexed
          // on a tree without paths.
          if (tree.PathCount == 0) return false;
          if (coverage.TwigIndex >= tree.PathCount) return false;

          if (access == Access.Item)
          {
            // Only item access is checked down to the leaf; twig-access inputs pass as long as
            // their twig exists, even when it holds no leaves.
            if (coverage.ItemIndex >= tree.Twigs[coverage.TwigIndex].LeafCount)
              return false;
            if (requirement == Requirement.MustExist &&
                tree.NullAt(coverage.TwigIndex, coverage.ItemIndex))
              return false;
          }
        }

        // All required inputs are in order.
        return true;
      }
    }

    /// <summary>
    /// Returns true if an input parameter has been set by new data.
    /// </summary>
    /// <param name="index">Input index.</param>
    /// <returns></returns>
    public bool HasInputChanged(int index)
    {
      var parameters = _shared.Component.Parameters;
      if (index < 0 || index >= parameters.InputCount) throw new IndexOutOfRangeException();

      var param = parameters.Input(index);
      var oldData = _shared.Component.State.Data.Tree(param.InstanceId);
      var newData = _shared.In[index].Tree;

      // This is a reference comparison between the tree stored in the component state and the tree
      // handed to this solution, not a comparison of contents.
      return oldData != newData;
    }
    #endregion

    #region input methods
    // Single values
    public bool GetItem<T>(int index, out T value)
    {
      // Only the upper bound is checked here; a negative index reaches the shared arrays and fails
      // there instead.
      if (index >= CountIn) throw new IndexOutOfRangeException();
      return GetItemInternalT(index, out value);
    }

    /// <summary>
    /// Retrieve a value that is not directly supported by C#, along with
    /// its assistant.
    /// Note that beware of null values, which will not be idenifiable even
    /// if Access.MustNotBeNull or Access.MustNotBeEmpty are specified for
    /// this input.
    /// </summary>
    public bool GetItemWithTypeAssistant(int index, out object value, out ITypeAssistant assistant)
    {
      if (GetItemInternal(index, out value))
      {
        assistant = TypeAssistantServer.FindByValue(value);
        // A present value with no registered assistant throws rather than returning false, so a
        // false return always means no value, never an unknown type.
        if (assistant == null) throw UnknownDataType(value.GetType());

        return true;
      }

      assistant = null;
      return false;
    }

    /// <summary>
    /// Retrieve a value that may be any object.
    /// Note that beware of null values, which will not be idenifiable even
    /// if Access.MustNotBeNull or Access.MustNotBeEmpty are specified for
    /// this input.
    /// </summary>
    public bool GetItemWithCurveAssistant(int index, out object value, out ICurveAssistant assistant)
    {
      if (GetItemInternal(index, out value))
      {
        assistant = TypeAssistantServer.FindCurveAssistantByType(value.GetType());
        if (assistant == null) throw UnknownCurveType(value.GetType());

        return true;
      }

      assistant = null;
      return false;
    }

    /// <summary>
    /// Retrieve a value that may be any object.
    /// Note that beware of null values, which will not be idenifiable even
    /// if Access.MustNotBeNull or Access.MustNotBeEmpty are specified for
    /// this input.
    /// </summary>
    public bool GetItemWithSurfaceAssistant(int index, out object value, out ISurfaceAssistant assistant)
    {
      if (GetItemInternal(index, out value))
      {
        assistant = TypeAssistantServer.FindSurfaceAssistantByType(value.GetType());
        if (assistant == null) throw UnknownSurfaceType(value.GetType());

        return true;
      }

      assistant = null;
      return false;
    }

    /// <summary>
    /// Retrieve a curve in its native format, along with its assistant.
    /// Note that beware of null values, which will not be idenifiable even
    /// if Access.MustNotBeNull or Access.MustNotBeEmpty are specified for
    /// this input.
    /// </summary>
    public bool GetCurve(int index, out ICurve curve)
    {
      // Get any curve object with its assistant, if available
      GetItemWithCurveAssistant(index, out var value, out var assistant);

      // If either part is missing, we need to bail
      if (value == null || assistant == null)
      {
        curve = null;
        return false;
      }

      // We got both a curve object and its explicit assistant, so
      // build a combined curve wrapper around the two. This implicit kind
      // of curve will not implement specific methods, but methods via the
      // assistant
      curve = new ICurveImplementation(value, assistant);

      return true;
    }
    #endregion

    #region pins
    /// <summary>
    /// Outputs a value typed parameter value from the pin that has the given id.
    /// Useful for things such as tolerances and workspaces.
    /// </summary>
    public bool GetItem<T>(Guid pinId, out T value)
    {
      value = default;

      // Pins are matched by id, so the pin order in the shared data does not matter; the first pin
      // with a matching id wins.
      for (int i = 0; i < _shared.Pins.Length; i++)
      {
        if (_shared.Pins[i].PinId == pinId)
        {
          var tree = _shared.Pins[i].Tree;
          if (tree.PathCount == 0) return false;

          var coverage = _coveragePins[i];
          // The twig index from coverage is not range-checked against PathCount here; only the
          // empty-tree case is guarded.
          var twig = tree.Twigs[coverage.TwigIndex];
          if (twig.LeafCount == 0) return false;
          if (twig.NullAt(coverage.ItemIndex)) return false;

          var item = twig.ItemAt(coverage.ItemIndex);
          if (item is T t)
          {
            value = t;
            return true;
          }

          // A mismatched type still gets one chance: an int read for an enum type is mapped to a
          // defined member, with a warning if it had to be moved.
          if (TryConvertToEnum(name: "Pin", item, out value)) return true;
          else return false;
        }
      }

      return false;
    }
    #endregion

    #region individual item
    private bool GetItemInternal(int index, out object value)
    {
      // Item-level reads are only valid on item-access inputs; other access kinds throw instead of
      // returning false.
      if (AccessIn(index) != Access.Item) throw new AccessException(nameof(GetItem), AccessIn(index), Access.Item);

      var tree = _shared.In[index].Tree;
      // Each early return below leaves value null and returns false, so callers can treat missing
      // path, empty twig and null item the same way.
      if (tree.PathCount == 0)
      {
        value = null;
        return false;
      }

      var coverage = _coverageIn[index];
      var twig = tree.Twigs[coverage.TwigIndex];
      if (twig.LeafCount == 0)
      {
        value = null;
        return false;
      }
      if (twig.NullAt(coverage.ItemIndex))
      {
        value = null;
        return false;
      }

      value = twig.ItemAt(coverage.ItemIndex);
      // Even a non-null slot can hold a null object; returning value != null keeps "true" meaning
      // a usable object.
      return value != null;
    }

    //Adds a check if someone is trying to convert to an enum type.
    //Will return the closest existing enum integer based on a distance function.
    //Will be triggered if the input type is int, and target type is an enum.
    private bool GetItemInternalT<T>(int index, out T value)
    {
      //Get the item value.
      if (GetItemInternal(index, out var obj)
          && obj is T t)
      {
        value = t;
        return true;
      }

      // The display name is only used in the warning text when an out-of-range integer is moved to
      // the closest enum member.
      var name = _shared.Component.Parameters.Input(index).DisplayName;
      return TryConvertToEnum(name, obj, out value);
    }

    private bool TryConvertToEnum<T>(string name, object obj, out T value)
    {
      // Only a boxed int is converted; other numeric types, strings or already-typed values fall
      // through to default and false.
      if (obj is int integer)
      {
        var type = typeof(T);
        if (type.IsEnum)
        {
          if (Enum.IsDefined(type, integer))
          {
            // The unboxing cast works because an enum with an int underlying type can be unboxed
            // from a boxed int.
            value = (T)obj;
            return true;
          }
          else
          {
            var displayName = type.GetCustomAttribute<UiNameAttribute>()?.Name ?? type.Name;
            // An undefined integer is replaced, with a warning, by the member whose value is
            // nearest to it, so this still returns true.
            var preset = GetClosestEnumValue<T>(integer);
            var presetName = type.GetField(preset.ToString()).GetCustomAttribute<UiNameAttribute>()?.Name ?? preset.ToString();
            AddWarning("Invalid Preset",
                       $"The '{displayName.ToWordCase()}' presets do not include {integer}. " +
                       $"The {name} input will revert to '{presetName.ToWordCase()}' instead.");
            value = preset;
            return true;
          }
        }
      }

      value = default;
      return false;
    }

    private static T GetClosestEnumValue<T>(int integer)
    {
      // Cast<int>() assumes the enum's underlying type is int; OrderBy is stable, so on a tie the
      // member that GetValues lists first wins. Example: members 0, 2, 4 and input 3 give
      // distances 3, 1, 1, so 2 is chosen.
      var distances = Enum
                      .GetValues(typeof(T))
                      .Cast<int>()
                      .OrderBy(v => Math.Abs(v - integer));
      var closest = distances.First();
      return (T)Enum.ToObject(typeof(T), closest);
    }
    #endregion

    #region document naming methods
    /// <summary>
    /// Attempts to fetch tolerance value from the document, using a preset value
    /// if no value could be fetched.
    /// It also clips any tolerance value larger than 1e6 or smaller than 1e-12.
    /// </summary>
    /// <param name="absoluteTolerance">Tentative absolute tolerance.</param>
    public bool GetTolerance(out double absoluteTolerance)
    {
      // Without an active Rhino document the fallback absolute tolerance is 0.0001.
      static double ToleranceFromRhino() => RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.0001;

      bool found = true;
      // The return value only says whether the pin supplied a value; a negative pin value is
      // replaced by the Rhino tolerance but still counts as found.
      if (!GetItem(AbsoluteTolerancePin.Id, out absoluteTolerance))
      {
        absoluteTolerance = ToleranceFromRhino();
        found = false;
      }
      else if (absoluteTolerance < 0.0)
        absoluteTolerance = ToleranceFromRhino();

      // Whatever the source, the result is clipped to [1e-12, 1e6], so callers can divide by it
      // and never get zero or a negative value.
      absoluteTolerance = (absoluteTolerance).Clip(1e-12, 1e6);
      return found;
    }

    /// <summary>
    /// Attempts to fetch tolerance value from the document, using a preset value
    /// if no value could be fetched.
    /// It also clips any tolerance value larger than 1e6 or smaller than 1e-12.
    /// </summary>
    /// <param name="absoluteTolerance">Tentative absolute tolerance.</param>
    /// <param name="relativeTolerance">Tentative relative tolerance.</param>
    public bool GetTolerance(out double absoluteTolerance,
                             out double relativeTolerance)
    {
      // Without an active Rhino document the fallback relative tolerance is 0.001.
      static double ToleranceFromRhino() => RhinoDoc.ActiveDoc?.ModelRelativeTolerance ?? 0.001;

      // If the absolute tolerance came from the fallback, this returns false, but both
      // tolerances are still set to usable values.
      relativeTolerance = double.NaN;
      bool found = GetTolerance(out absoluteTolerance);
      if (!GetItem(RelativeTolerancePin.Id, out relativeTolerance))
      {
        relativeTolerance = ToleranceFromRhino();
        found = false;
      }
      else if (relativeTolerance < 0.0)
        relativeTolerance = ToleranceFromRhino();

      relativeTolerance = (relativeTolerance).Clip(1e-12, 1e6);
      return found;
    }

    /// <summary>
    /// Attempts to fetch tolerance value from the document, using the Rhino
    /// value if no value could be fetched.
    /// It also clips any tolerance value larger than 180° or smaller than 0°.
    /// </summary>
    /// <param name="angularTolerance">Tentative angular tolerance.</param>
    public bool GetTolerance(out Angle angularTolerance)
    {
      // Without an active Rhino document the fallback angular tolerance is 0.1 degrees.
      static Angle ToleranceFromRhino()
          => RhinoDoc.ActiveDoc is RhinoDoc doc
             ? Angle.FromDegrees(doc.ModelAngleToleranceDegrees)
             : Angle.FromDegrees(0.1);

      bool found = true;
      if (!GetItem(AngularTolerancePin.Id, out angularTolerance))
      {
        angularTolerance = ToleranceFromRhino();
        found = false;
      }
      else if (angularTolerance.Degrees < 0)
        angularTolerance = ToleranceFromRhino();

      // The angle is clipped to [0°, 180°], so zero stays allowed here, unlike the lower bound on
      // the distance tolerances.
      angularTolerance = Angle.FromDegrees(angularTolerance.Degrees.Clip(0.0, 180.0));
      return found;
    }

    /// <summary>
    /// Attempts to fetch a unit system from the document, defaulting to the
    /// current Rhino setting if no system could be found.
    /// </summary>
    /// <param name="unitSystem">Tentative unit system.</param>
    public bool GetUnitSystem(out UnitSystem unitSystem)
    {
      if (!GetItem(UnitSystemPin.Id, out unitSystem))
      {
        // When the pin has no value, the unit system is built from the active Rhino document; this
        // still returns false.
        unitSystem = new UnitSystem(RhinoDoc.ActiveDoc);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Attempts to fetch a unit system from the document, returning a scaling
    /// factor between the document's unit system and the unit system of the
    /// current Rhino document. This scaling factor is used to translate bare
    /// numbers under the presumption that the document's unit system is in
    /// effect.
    /// </summary>
    public bool GetUnitScaling(out double unitSystemScaling)
    {
      //Assume no scaling by default.
      unitSystemScaling = 1.0;

      //Fetch the current unit system from the document.
      if (GetItem(UnitSystemPin.Id, out UnitSystem altSystem))
      {
        //We make the presumption that our GH canvas unit system is identical to the RH doc one.
        var stdSystem = new UnitSystem(RhinoDoc.ActiveDoc);

        //Determine the scaling factor.
        unitSystemScaling = UnitSystem.ResolveScalingFactor(altSystem, stdSystem);
      }

      // True means no scaling is needed, either because no pin was found or because both systems
      // match exactly; any other factor returns false.
      return unitSystemScaling.Equals(1.0);
    }

    /// <summary>
    /// Attempts to fetch a unit system from the document, returning a scaling
    /// factor between a given unit system and the unit system in effect
    /// for the document. This scaling factor is used to translate bare
    /// numbers under the presumption that the actual unit system is in
    /// effect.
    /// </summary>
    public bool GetUnitScaling(Rhino.UnitSystem baseSystem,
                               out double scaleBaseToRhino)
    {
      var stdSystem = new UnitSystem(RhinoDoc.ActiveDoc);
      // The factor first runs from baseSystem to Rhino and then, when a unit pin is present, is
      // multiplied by the Rhino-to-pin factor, which yields base-to-pin in total.
      scaleBaseToRhino = UnitSystem.ResolveScalingFactor((UnitSystem)baseSystem, stdSystem);

      //Fetch the current unit system from the document.
      if (GetItem(UnitSystemPin.Id, out UnitSystem altSystem))
      {
        var scaleStdToAlt = UnitSystem.ResolveScalingFactor(stdSystem, altSystem);
        scaleBaseToRhino *= scaleStdToAlt;
      }

      // As with the overload above, true means the factor is exactly 1.0, so bare numbers can be
      // used unchanged.
      return scaleBaseToRhino.Equals(1.0);
    }

    /// <summary>
    /// Attempts to fetch a linguistic culture with abbreviation from the document,
    /// defaulting to invariant if no culture could be found.
    /// </summary>
    /// <param name="language">Obtained parameters.</param>
    public bool GetLanguage(out Language language)
    {
      if (!GetItem(LinguisticCulturePin.Id, out language))
      {
        // Invariant is the fallback culture; the false return lets callers tell it apart from a
        // language that was actually set.
        language = Language.Invariant;
        return false;
      }

      return true;
    }
    #endregion

    #region inputs from other inputs
    /// <summary>
    /// Outputs a transformation.
    /// </summary>
    public bool GetTransform(int index, out Transform transform)
    {
      if (!GetItem(index, out transform))
        return false;

      // The value read from the input is passed through ToTransform() before it is returned.
      transform = transform.ToTransform();
      return true;
    }

    /// <summary>Outputs a transformation and ensures it is a quaternion.</summary>
    public bool GetQuaternion(int index, out Quaternion quaternion)
    {
      if (!GetItem(index, out Transform transformation))
      {
        quaternion = default;
        return false;
      }

      // Any transform that is not a pure quaternion is reported as an error on the component, and
      // false is returned with a default quaternion.
      if (transformation.IsQuaternion())
      {
        quaternion = transformation.ToQuaternion();
        return true;
      }

      //Warn user we have a dodgy transformation.
      AddError("Incompatible Transformation",
               $"The '{NameIn(index)}' input contains a transformation other than a quaternion.");

      quaternion = default;
      return false;
    }
    #endregion

    #region single value counterparts
    /// <summary>
    /// Only nulls may be read with an item access.
    /// </summary>
    public bool GetNull(int index)
    {
      if (AccessIn(index) != Access.Item) throw new AccessException(nameof(GetNull), AccessIn(index), Access.Item);

      var tree = _shared.In[index].Tree;
      var coverage = _coverageIn[index];

      // Unlike GetItemInternal, there is no empty-tree guard here, so this relies on the coverage
      // pointing at an existing twig.
      var twig = tree.Twigs[coverage.TwigIndex];
      return twig.NullAt(coverage.ItemIndex);
    }

    /// <summary>
    /// Retrieves the metadata of an item.
    /// </summary>
    public MetaData GetMeta(int index)
    {
      if (AccessIn(index) != Access.Item) throw new AccessException(nameof(GetMeta), AccessIn(index), Access.Item);

      var tree = _shared.In[index].Tree;
      var coverage = _coverageIn[index];

      var twig = tree.Twigs[coverage.TwigIndex];
      return twig.MetaAt(coverage.ItemIndex);
    }
    #endregion

    #region twig generics
    /// <summary>
    /// Returns the item array of the data under this input, in raw .NET types.
    /// </summary>
    public bool GetItemArray<T>(int index, out T[] items)
    {
      if (AccessIn(index) != Access.Twig) throw new AccessException(nameof(GetItemArray), AccessIn(index), Access.Twig);

      var twig = _shared.In[index].Tree.Twigs[_coverageIn[index].TwigIndex];

      if (twig is Twig<T> typedTwig)
      {
        // ToArrayMethod.Always is passed so the items are always copied into an array.
        items = typedTwig.ToItemArray(ToArrayMethod.Always);
        return true;
      }

      // Conversion honours the solution's cancellation token; elsewhere, GetTwig and GetTree
      // convert with CancellationToken.None.
      var converted = twig.TryConvert<T>(_shared.Solution.Token);

      if (converted is null)
      {
        // Too bad, no cigar.
        var desired = typeof(T).Format(Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
        // A twig that cannot be converted throws instead of returning false, so false never
        // signals a type mismatch here.
        throw new Exception($"The component was expecting a collection of {desired}, which is not what was available.");
      }

      items = converted.ToItemArray(ToArrayMethod.Always);
      return true;
    }
    #endregion

    #region twig interface
    /// <summary>
    /// Gets an array of nulls from the twig.
    /// </summary>
    public bool GetNullArray(int index, out bool[] nulls)
    {
      // The exception names GetItemArray rather than this method.
      if (AccessIn(index) != Access.Twig) throw new AccessException(nameof(GetItemArray), AccessIn(index), Access.Twig);

      var twig = _shared.In[index].Tree.Twigs[_coverageIn[index].TwigIndex];
      nulls = twig.ToNullArray(ToArrayMethod.Always);
      return true;
    }

    /// <summary>
    /// Gets an array of the metadata from the twig.
    /// </summary>
    public bool GetMetaArray(int index, out MetaData[] metas)
    {
      // The exception names GetItemArray rather than this method.
      if (AccessIn(index) != Access.Twig) throw new AccessException(nameof(GetItemArray), AccessIn(index), Access.Twig);

      var twig = _shared.In[index].Tree.Twigs[_coverageIn[index].TwigIndex];
      metas = twig.ToMetaArray(ToArrayMethod.Always);
      return true;
    }
    #endregion

    #region twig, tree and pear generics
    /// <summary>
    /// Retrieves the generically typed pear to this input.
    /// </summary>
    public bool GetPear<T>(int index, out Pear<T> pear)
    {
      // Get pear
      if (!GetIPear(index, out var obj))
      {
        pear = null;
        return false;
      }

      // Just in case the cast fails
      if (obj is Pear<T> typedPear) { pear = typedPear; return true; }
      // A null result from GetIPear has already returned false above, so this check only matters
      // as a defensive fallback.
      if (obj is null) { pear = null; return false; }

      switch (obj.Item)
      {
        // No conversion whatsoever if types are exact
        case T t: pear = Pear<T>.Create(t, obj.Meta); return true;

        default:
          // Attempt conversion
          if (ConversionServer.ConvertPear(obj, out pear)) return true;

          // We've failed to convert the raw data of a pear into the desired format.
          var given = obj.Type.Format(Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
          var desired = typeof(T).Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.Indefinite, Prose.GrammarCasing.Lower);
          throw new Exception($"The input contains {given}, but the component was expecting {desired}.");
      }
    }

    /// <summary>
    /// Retrieves the generically typed twig to this input.
    /// It is an error to fetch a twig for an input that is not set to AccessTwig.
    /// </summary>
    public bool GetTwig<T>(int index, out Twig<T> twig)
    {
      //Get twig info
      if (!GetITwig(index, out var iTwig))
      {
        twig = null;
        return false;
      }

      //Try type-specialized twigs first
      twig = iTwig as Twig<T>;
      // A twig that already has the right type is returned as is; otherwise a converted twig is
      // produced on demand.
      if (twig != null) return true;

      //Try converting data to the generic format on demand.
      twig = iTwig.TryConvert<T>(CancellationToken.None);
      if (twig != null) return true;

      //We've failed to convert the raw data of a twig into the desired format.
      var expectedType = typeof(T).Format(Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
      throw new Exception($"The component was expecting a collection of {expectedType}, which is not what was available.");
    }

    /// <summary>
    /// Retrieves the generically typed tree to this input.
    /// It is an error to fetch a tree for an input that is not set to AccessTree.
    /// </summary>
    public bool GetTree<T>(int index, out Tree<T> tree)
    {
      //Assert that the correct query is used.
      if (AccessIn(index) != Access.Tree) throw new AccessException(nameof(GetTree), AccessIn(index), Access.Tree);

      //Get tree info
      if (!GetITree(index, out var iTree))
      {
        tree = null;
        return false;
      }

      //Try type-specialized trees first
      tree = iTree as Tree<T>;
      if (tree != null) return true;

      //Try converting data to the generic format on demand.
      tree = iTree.TryConvert<T>(CancellationToken.None);
      if (tree != null) return true;

      //We've failed to convert the raw data of a tree into the desired format.
      var expectedType = typeof(T).Format(Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
      throw new Exception($"The component was expecting a tree of {expectedType}, which is not what was available.");
    }
    #endregion

    #region pear, twig and tree interface
    /// <summary>
    /// Retrieves the interfaced pear to this input.
    /// </summary>
    public bool GetIPear(int index, out IPear pear)
    {
      if (AccessIn(index) != Access.Item) throw new AccessException(nameof(GetItem), AccessIn(index), Access.Item);

      var tree = _shared.In[index].Tree;
      if (tree.PathCount == 0)
      {
        pear = null;
        return false;
      }

      // GetCoverage returns whatever sits at this iteration's coverage, which may be null, a pear
      // or some other object.
      var obj = tree.GetCoverage(_coverageIn[index]);

      // Return if cast succeeds...
      if (obj is IPear p) { pear = p; return true; }
      if (obj is null) { pear = null; return false; }

      // Too bad, no cigar.
      var format = obj.GetType().Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.Indefinite, Prose.GrammarCasing.Lower);
      // Any non-pear object at the coverage means the data does not match item access, and this
      // throws instead of returning false.
      throw new Exception($"The component was expecting individual values, but the input contains {format}.");
    }

    /// <summary>
    /// Retrieves the interfaced pear to this input, allowing for the pear type to be
    /// unknown (for, say, the usage of in-project types).
    /// </summary>
    public bool GetIPearWithTypeAssistant(int index, out IPear pear, out ITypeAssistant assistant)
    {
      assistant = null;
      if (GetIPear(index, out pear))
      {
        assistant = TypeAssistantServer.FindByType(pear.Type);
        if (assistant == null) throw UnknownDataType(pear.Type);
      }

      // True requires both a pear and a registered assistant; a pear of unknown type throws before
      // reaching this line.
      return assistant != null;
    }

    /// <summary>
    /// Retrieves the interfaced pear to this input, allowing for the pear type to be
    /// unknown (for, say, the usage of in-project types). The curve assistant will
    /// be null if the input object cannot be provided with a curve interface.
    /// </summary>
    public bool GetIPearWithCurveAssistant(int index, out IPear pear, out ICurveAssistant assistant)
    {
      assistant = null;
      if (GetIPear(index, out pear))
      {
        assistant = TypeAssistantServer.FindCurveAssistantByType(pear.Type);
        if (assistant == null) throw UnknownCurveType(pear.Type);
      }

      return assistant != null;
    }

    /// <summary>
    /// Retrieves the interfaced pear to this input, allowing for the pear type to be
    /// unknown (for, say, the usage of in-project types). The surface assistant will
    /// be null if the input object cannot be provided with a surface interface.
    /// </summary>
    public bool GetIPearWithSurfaceAssistant(int index, out IPear pear, out ISurfaceAssistant assistant)
    {
      assistant = null;
      if (GetIPear(index, out pear))
      {
        assistant = TypeAssistantServer.FindSurfaceAssistantByType(pear.Type);
        if (assistant == null) throw UnknownSurfaceType(pear.Type);
      }

      return assistant != null;
    }

    /// <summary>
    /// Retrieves the interfaced twig to this input.
    /// It is an error to fetch a twig for an input that is not set to AccessTwig.
    /// </summary>
    public bool GetITwig(int index, out ITwig twig)
    {
      //Assert that the correct query is used.
      if (AccessIn(index) != Access.Twig) throw new AccessException(nameof(GetTwig), AccessIn(index), Access.Twig);

      var tree = _shared.In[index].Tree;
      var pathIndex = _coverageIn[index].TwigIndex;

      //Just in case twigs are missing.
      if (pathIndex >= tree.PathCount)
      {
        twig = null;
        return false;
      }

      twig = tree.Twigs[pathIndex];
      return true;
    }

    /// <summary>
    /// Retrieves the interfaced tree to this input.
    /// It is an error to fetch a tree for an input that is not set to AccessTree.
    /// </summary>
    public bool GetITree(int index, out ITree tree)
    {
      if (AccessIn(index) != Access.Tree) throw new AccessException(nameof(GetTree), AccessIn(index), Access.Tree);

      tree = _shared.In[index].Tree;
      // This only returns false when the shared tree reference is null; an empty tree still counts
      // as success.
      return tree != null;
    }
    #endregion

    #region pear, twig generics
    /// <summary>
    /// Outputs the pear array of this input.
    /// It is valid to output pear arrays from both Item and Twig inputs.
    /// Item inputs return single-element arrays, or empty arrays if
    /// the input tree is empty.
    /// </summary>
    public bool GetIPears(int index, out IPear[] pears)
    {
      // This always returns true; a missing item or empty twig is reported as an empty array
      // instead.
      if (AccessIn(index) == Access.Item)
      {
        if (GetIPear(index, out var pear))
          pears = new[] { pear };
        else
          pears = [];
      }

      else if (AccessIn(index) == Access.Twig)
      {
        if (GetITwig(index, out var twig) && twig != null && twig.LeafCount > 0)
          pears = twig.ToPearArray(ToArrayMethod.Always);
        else
          pears = [];
      }

      else throw new AccessException(nameof(GetIPears), Access.Tree, Access.Twig);

      return true;
    }

    /// <summary>
    /// Outputs the generically typed pear array of this input.
    /// It is valid to output pear arrays from both Item and Twig inputs.
    /// Item inputs return single-element arrays, or empty arrays if
    /// the input tree is empty.
    /// </summary>
    public bool GetPears<T>(int index, out Pear<T>[] pears)
    {
      if (AccessIn(index) == Access.Item)
      {
        // A conversion failure inside GetPear throws instead of producing an empty array.
        if (GetPear(index, out Pear<T> pear))
          pears = new[] { pear };
        else
          pears = [];
      }

      else if (AccessIn(index) == Access.Twig)
      {
        if (GetTwig(index, out Twig<T> twig) && twig != null && twig.LeafCount > 0)
          pears = twig.ToPearArray(ToArrayMethod.Always);
        else
          pears = [];
      }

      else throw new AccessException(nameof(GetPears), Access.Tree, Access.Twig);

      return true;
    }
    #endregion

    #region multi item methods
    /// <summary>
    /// Retrieves a list of all pears under all input twigs and their respective parameter
    /// index. Only non-null values are returned.
    /// </summary>
    public void GetIPears(out IPear[] pears, out int[] indexMap)
    {
      // Every input is read, so all inputs must use item access or GetIPear will throw.
      GetIPears(out pears, out indexMap, 0.ArrayTo(CountIn));
    }

    /// <summary>
    /// Retrieves a list of all pears from a selection of inputs and their respective
    /// parameter index. Only non-null values are returned.
    /// </summary>
    public void GetIPears(out IPear[] pears, out int[] indexMap, params int[] inputs)
    {
      //Allocate maximum required memory
      pears = new IPear[inputs.Length];
      // The arrays are first sized for the worst case, one pear per requested input, and then
      // trimmed to the m pears actually found.
      indexMap = new int[inputs.Length];

      //Assign pears to return list
      var m = 0;
      foreach (var i in inputs)
      {
        // The return value is ignored; an empty tree or null slot leaves pear null and that input
        // is skipped.
        GetIPear(i, out var pear);
        if (pear != null)
        {
          pears[m] = pear;
          indexMap[m] = i;
          ++m;
        }
      }

      //Remove extraneous allocation
      Array.Resize(ref pears, m);
      Array.Resize(ref indexMap, m);
    }
    #endregion
    #region planes and points
    /// <summary>
    /// Outputs all 3D points, as well as twins projected to a plane. If no valid
    /// plane input is present, an appropriate best-guess plane is constructed and
    /// output.
    /// </summary>
    public bool GetPointsInPlane(int planeParameter,
                                 int pointParameter,
                                 out Plane plane,
                                 out Point3d[] points3,
                                 out Point2d[] points2)
    {
      points3 = null;
      points2 = null;

      // The plane is optional: if it cannot be read, a plane is guessed from the points.
      bool validPlane = GetItem(planeParameter, out plane);

      if (!GetTwig(pointParameter, out Twig<Point3d> pointTwig))
        return false;

      // Null points are dropped first, so points2 lines up index by index with points3, not with
      // the raw twig.
      points3 = pointTwig.NonNullItems.ToArray();
      if (!validPlane)
        plane = BestGuessPlane(points3);

      //We can always construct point 2s.
      var locPlane = plane;
      // Each 2D point holds the plane-space parameters of its 3D point's projection onto the
      // plane.
      points2 = points3.Convert(p3 => { locPlane.ClosestParameter(p3, out var x, out var y); return new Point2d(x, y); });

      return true;
    }

    /// <summary>
    /// Returns a best-guess plane based on local tolerance for a set of points,
    /// or a world-xy plane if such a guess cannot be made.
    /// </summary>
    private static Plane BestGuessPlane(Point3d[] points)
    {
      //No points? Return an unset plane.
      if (points.Length == 0)
        return Plane.Unset;

      //Compute bounding box of set.
      var bounds = new BoundingBox(points);

      //If bounding box is valid, build our results from it.
      if (bounds.IsValid)
      {
        //Check for axis-alignment, and return basic orthogonal systems if
        //that is the case.
        if (bounds.Diagonal.Z.Equals(0))
          return new Plane(bounds.Center, Vector3d.XAxis, Vector3d.YAxis);
        if (bounds.Diagonal.X.Equals(0))
          return new Plane(bounds.Center, Vector3d.YAxis, Vector3d.ZAxis);
        if (bounds.Diagonal.Y.Equals(0))
          return new Plane(bounds.Center, Vector3d.ZAxis, Vector3d.XAxis);
      }

      //If we can fit a plane to the data, do so and return.
      if (Plane.FitPlaneToPoints(points, out var fit) != PlaneFitResult.Failure)
      {
        // The fitted plane's origin is moved to the projection of the bounding-box centre, so the
        // origin sits in the middle of the data.
        fit.Origin = fit.ClosestPoint(bounds.Center);
        return fit;
      }

      //If the points were invalid, remove any invalid points and try again.
      var cleanSet = points.RemoveAll(p => !p.IsValid);
      if (cleanSet.Length != points.Length)
        return BestGuessPlane(cleanSet);

      //Last resort, if everything above just failed.
      return new Plane(bounds.Center, Vector3d.XAxis, Vector3d.YAxis);
    }
    #endregion

    #region index handling
    /// <summary>
    /// Returns an index that is guaranteed to be in the range [0..n] by
    /// processing raw indices from an input.
    /// Including the range's delimiters.
    /// The method returns false if the index is invalid.
    /// </summary>
    /// <param name="indexParameter">Index of IntegerParameter to read value from.</param>
    /// <param name="limit">Total length of indexable set.</param>
    /// <param name="index">Output index.</param>
    public bool GetIndex(int indexParameter, int limit, out int index)
    {
      // The raw index is read first; false means no index value was available.
      if (!GetItem(indexParameter, out index))
        return false;

      //Can't select from an empty set.
      if (limit == 0)
        return false;

      //Index is valid
      if (index >= 0 && index < limit)
        return true;

      // GetIndexing throws unless the input is an integer parameter in index mode, so out-of-range
      // indices are only legal on such inputs.
      var indexing = GetIndexing(indexParameter);

      index = indexing.Map(index, limit);
      return true;
    }

    /// <summary>
    /// Returns a list of indices that are guaranteed to be in the range [0..n] by
    /// processing raw indices from an input.
    /// Including the range's delimiters.
    /// The method returns false if the indices are invalid.
    /// </summary>
    /// <param name="indexParameter">Index of IntegerParameter to read values from.</param>
    /// <param name="limit">Total length of indexable set.</param>
    /// <param name="indices">Output indices.</param>
    public bool GetIndices(int indexParameter, int limit, out Twig<int> indices)
    {
      if (!GetTwig(indexParameter, out indices))
        return false;

      //Can't select from an empty set.
      if (limit == 0)
        return false;

      var indexing = GetIndexing(indexParameter);
      // Every index is remapped, including those already in range, so the indexing mode must leave
      // in-range values unchanged.
      indices = indices.Apply(i => indexing.Map(i, limit), null, CancellationToken.None);
      return true;
    }

    /// <summary>
    /// Returns the modifier setting for the input at the given index.
    /// The input must be an integer parameter set to index mode.
    /// </summary>
    public IndexModifier GetIndexing(int index)
    {
      // Only integer parameters flagged as indices carry an indexing mode; any other input throws
      // InvalidOperationException.
      if (_shared.Component.Parameters.Input(index) is IntegerParameter integer && integer.IsIndex)
        return integer.Indexing;

      throw new InvalidOperationException("The GetIndexing() method may only be called on integer parameters with IsIndex=true.");
    }
    #endregion

    #region public item getters and setters
    /// <summary>
    /// Return the single item of a tree, with an error if there is not exactly one item.
    /// </summary>
    public bool GetSingularTreeValue<T>(int parameter, string name, out T value)
    {
      value = default;

      if (!GetTree(parameter, out Tree<T> tree))
        return false;

      // ItemCount is checked, so the single item found is non-null, which is why
      // NonNullItems.First() below cannot be empty.
      if (tree.ItemCount == 0)
      {
        AddError("Missing Value", $"The '{_shared.Component.Parameters.Input(parameter).DisplayName}' input must contain exactly one {name} value.");
        return false;
      }

      if (tree.ItemCount > 1)
      {
        AddError("Too Many Values", $"The '{_shared.Component.Parameters.Input(parameter).DisplayName}' input must contain exactly one {name} value.");
        return false;
      }

      value = tree.NonNullItems.First();
      return true;
    }

    #endregion

    #region setting outputs
    /// <summary>
    /// Merges all metadata of the inputs that are mixed into this output
    /// and returns the result of this merge as one MetaData instance.
    /// If all individual inputs did not contain meta data, then this method
    /// will return null.
    /// This method does not check for empty meta data being present in
    /// the inputs or provided as an argument, and as such will likely return
    /// non-null arguments even when there is no meta data available.
    /// </summary>
    /// <param name="output">Index of output to fetch.</param>
    /// <returns>Merged metadata.</returns>
    private MetaData GetMixedMetaData(int output)
    {
      // Mixing maps an output to the inputs whose metadata flows into it; with no map or an empty
      // list, no metadata is merged.
      var mix = _shared.Mixing?[output];
      if (mix.IsNullOrEmpty()) return null;

      MetaData meta = null;
      foreach (var input in mix)
      {
        if (_shared.In[input].TreeHasMeta)
        {
          var twigs = _shared.In[input].Tree;
          var cover = _coverageIn[input];
          var metum = (MetaData)null;

          // Item access takes the metadata of the covered leaf, twig access the common metadata of
          // the covered twig, and tree access the common metadata of the whole tree.
          switch (_shared.In[input].Access)
          {
            case Access.Item: metum = twigs.Twigs[cover.TwigIndex].MetaAt(cover.ItemIndex); break;
            case Access.Twig: metum = twigs.Twigs[cover.TwigIndex].CommonMetaData; break;
            case Access.Tree: metum = twigs.CommonMetaData; break;
          }

          if (meta == null) meta = metum;
          else if (metum != null)
            meta = MetaData.Merge(MergeBehaviour.Keep, meta, metum);
        }
      }

      return meta;
    }

    public void SetItem(int index, object value)
    {
      // A pear is split into its item and metadata so its own metadata is merged instead of the
      // pear being stored as a plain value.
      if (value is IPear pear)
        SetPear(index, pear);
      else
        SetItem(index, value, meta: null);
    }

    public void SetItem(int index, object value, MetaData meta)
    {
      if (AccessOut(index) != Access.Item) throw new AccessException(nameof(SetItem), AccessOut(index), Access.Item);

      var stencil = _shared.Out[index].Stencil;
      var coverage = CoverageOut(index);
      // A null value writes nothing, so that output slot keeps whatever the stencil already holds.
      if (value != null)
      {
        // The caller's metadata is listed first, so under Keep it takes precedence over metadata
        // mixed in from the inputs.
        meta = MetaData.Merge(MergeBehaviour.Keep,
          meta,
          GetMixedMetaData(index));
        if (meta.IsNullOrEmpty()) stencil.SetItem(coverage.TwigIndex, coverage.ItemIndex, value);
        else stencil.SetItem(coverage.TwigIndex, coverage.ItemIndex, value, meta);
      }
    }

    public void SetPear(int index, IPear pear)
    {
      if (AccessOut(index) != Access.Item) throw new AccessException(nameof(SetPear), AccessOut(index), Access.Item);

      // A null pear writes nothing.
      if (pear != null) SetItem(index, pear?.Item, pear?.Meta);
    }

    public void SetTwig<T>(int index,
                           T[] values,
                           MetaData[] metas = null,
                           bool[] nulls = null)
    {
      SetTwig(index, Garden.TwigFromList(values, metas, nulls));
    }

    public void SetTwig(int index, ITwig twig)
    {
      if (AccessOut(index) != Access.Twig) throw new AccessException(nameof(SetTwig), AccessOut(index), Access.Twig);

      var meta = GetMixedMetaData(index);
      if (!meta.IsNullOrEmpty())
        twig = twig.MergeMetaData(meta, MergeBehaviour.Keep);

      var coverage = CoverageOut(index);
      // A non-negative stencil index takes precedence; otherwise the twig index from coverage is
      // used.
      var twigIndex = coverage.StencilIndex;
      if (twigIndex < 0) twigIndex = coverage.TwigIndex;
      _shared.Out[index].Stencil.SetTwig(twigIndex, twig);
    }

    public void SetTree(int index, ITree tree)
    {
      if (AccessOut(index) != Access.Tree) throw new AccessException(nameof(SetTree), AccessOut(index), Access.Tree);

      var meta = GetMixedMetaData(index);

      if (!meta.IsNullOrEmpty())
      {
        // Each twig is rebuilt with merged metadata, under Keep, and the tree is rebuilt on the
        // original paths, so twig order and paths are kept.
        var twigs = new ITwig[tree.PathCount];
        for (var i = 0; i < tree.PathCount; i++)
        {
          twigs[i] = tree.Twigs[i].MergeMetaData(meta, MergeBehaviour.Keep);
        }
        tree = Garden.ITreeFromITwigs(tree.Paths, twigs);
      }

      var streamIndex = CoverageOut(index).StencilIndex;
      _shared.Out[index].Stencil.SetTree(streamIndex, tree);
    }
    #endregion

    #region logging and reporting
    public void AddRemark(string text, string details)
    {
      AddRemark(text, details, Array.Empty<MessageAction>());
    }

    public void AddRemark(string text, string details, params MessageAction[] actions)
    {
      _shared.AddMessage(Message.Remark(text, details, actions));
    }

    public void AddRemark(string text, string details, params MessageDelegate[] actions)
    {
      // An explicit null array passed as params is treated as no actions instead of failing in
      // Convert.
      if (actions is null)
      {
        AddRemark(text, details, Array.Empty<MessageAction>());
        return;
      }
      AddRemark(text, details, actions.Convert(d => new MessageAction(d)));
    }

    public void AddWarning(string text, string details)
    {
      AddWarning(text, details, Array.Empty<MessageAction>());
    }

    public void AddWarning(string text, string details, params MessageAction[] actions)
    {
      _shared.AddMessage(Message.Warning(text, details, actions));
    }

    public void AddWarning(string text, string details, params MessageDelegate[] actions)
    {
      // An explicit null array passed as params is treated as no actions instead of failing in
      // Convert.
      if (actions is null)
      {
        AddWarning(text, details, Array.Empty<MessageAction>());
        return;
      }
      AddWarning(text, details, actions.Convert(d => new MessageAction(d)));
    }

    public void AddError(string text, string details)
    {
      AddError(text, details, Array.Empty<MessageAction>());
    }

    public void AddError(string text, string details, params MessageAction[] actions)
    {
      _shared.AddMessage(Message.Error(text, details, actions));
    }

    public void AddError(string text, string details, params MessageDelegate[] actions)
    {
      // An explicit null array passed as params is treated as no actions instead of failing in
      // Convert.
      if (actions is null)
      {
        AddError(text, details, Array.Empty<MessageAction>());
        return;
      }
      AddError(text, details, actions.Convert(d => new MessageAction(d)));
    }

    /// <summary>
    /// Adds a message.
    /// If the message is null, no action is taken.
    /// </summary>
    public void AddMessage(Message message)
    {
      if (message != null)
        _shared.AddMessage(message);
    }
    #endregion
    #region progress
    /// <summary>
    /// Progress of this solving iteration, as a percentage.
    /// 0% marking zero progress, 50% marking 50% completed,
    /// and 100% marking complete progress.
    /// </summary>
    public int Progress { get; private set; }

    void IDataAccess.SetProgress(int percentage)
    {
      // Clip progress to [current..100].
      int progress = percentage.Clip(Progress, 100);

      // Difference between previous progress and new progress.
      int delta = progress - Progress;

      // Assign new progress
      Progress = progress;

      // Add progress to shared data progress info.
      _shared.AddProgress(delta);
    }

    internal void CompleteProgress()
    {
      ((IDataAccess)this).SetProgress(100);
    }
    #endregion
    #region formatting
    private static string Format(double number)
          => NumberFormat.Intent.Format(number);

    private static string Format(ValueTuple<double, double> interval)
    {
      string x = Format(interval.Item1);
      string y = Format(interval.Item2);

      // The type's extreme values are shown as open ends, e.g. (0 to …). Infinity is checked
      // afterwards and overrides, giving "-∞" and "+∞".
      if (interval.Item1 == double.MinValue) x = "…";
      if (interval.Item2 == double.MaxValue) y = "…";

      if (double.IsNegativeInfinity(interval.Item1)) x = "-∞";
      if (double.IsPositiveInfinity(interval.Item2)) y = "+∞";

      return $"({x} to {y})";
    }

    private static string Format(ValueTuple<int, int> interval)
    {
      string x = interval.Item1.ToString();
      string y = interval.Item2.ToString();

      if (interval.Item1 == int.MinValue) x = "…";
      // For ints, MinValue and MaxValue stand for an unbounded side, e.g. (1 to …).
      if (interval.Item2 == int.MaxValue) y = "…";

      return $"({x} to {y})";
    }

    private static string Format(Type type, bool upper = true)
    {
      if (upper)
        return type.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower).ToWordCase();
      else
        return type.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower).ToLowerInvariant();
    }
    #endregion

    #region verification
    public void Verify<T>(T value, Func<T, bool> check, string text, string details = null)
    {
      if (check(value)) return;
      // Verify throws, so execution stops, while Rectify below only warns and repairs the value so
      // the solution can continue.
      throw new VerificationException(text, details);
    }

    public void Rectify<T>(ref T value, Func<T, bool> check, Func<T, T> repair, string text, string details = null)
    {
      if (!check(value))
      {
        AddWarning(text, details);
        // The warning is added before the repair runs, so the message is recorded even if repair
        // throws.
        value = repair(value);
      }
    }

    public void VerifyAssistant(object value, out ITypeAssistant assistant)
    {
      // A null value has no runtime type to look up, so this throws its own message instead of a
      // NullReferenceException.
      if (value == null) throw MissingAssistant("Type", "type");

      assistant = TypeAssistantServer.FindByType(value.GetType());
      if (assistant == null) throw UnknownDataType(value.GetType());
    }

    public void VerifyCurveAssistant(object value, out ICurveAssistant assistant)
    {
      if (value == null) throw MissingAssistant("Curve", "curve");

      assistant = TypeAssistantServer.FindCurveAssistantByType(value.GetType());
      if (assistant == null) throw UnknownCurveType(value.GetType());
    }

    public void VerifySurfaceAssistant(object value, out ISurfaceAssistant assistant)
    {
      if (value == null) throw MissingAssistant("Surface", "surface");

      assistant = TypeAssistantServer.FindSurfaceAssistantByType(value.GetType());
      if (assistant == null) throw UnknownSurfaceType(value.GetType());
    }

    private static VerificationException MissingAssistant(string kindUpper, string kindLower)
      => new VerificationException($"Missing {kindUpper} Assistant",
                                    $"A null value has no type, so it has no " +
                                    $"{kindLower} assistant. This is a bug in the component.");

    private static VerificationException UnknownDataType(Type type)
      => new VerificationException("Unknown Data Type",
                                    $"The '{Format(type)}' type is not " +
                                    $"registered with Grasshopper. The plugin that defines " +
                                    $"it may not be loaded.");

    private static VerificationException UnknownCurveType(Type type)
      => new VerificationException("Unknown Curve Type",
                                    $"The '{Format(type)}' type is not " +
                                    $"registered as a kind of curve. The plugin that defines " +
                                    $"it may not be loaded.");

    private static VerificationException UnknownSurfaceType(Type type)
      => new VerificationException("Unknown Surface Type",
                                    $"The '{Format(type)}' type is not " +
                                    $"registered as a kind of surface. The plugin that defines " +
                                    $"it may not be loaded.");

    public IPear TryTransform(IPear pear, Transform transformation)
    {
      // Each failure below adds an error and returns the original pear unchanged, so callers
      // always get a usable pear back.
      if (pear == null) return pear;

      var taMan = TypeAssistantServer.FindByType(pear.Type);

      if (taMan == null) { AddError("Unknown Data Type", $"Data of type '{pear.Type.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' is unknown and cannot be modified."); return pear; }
      if (!taMan.ZupportsTransform) { AddError("Untransformable Data", $"Data of type '{pear.Type.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' cannot be transformed."); return pear; }

      transformation = transformation.ToTransform();
      var xItem = taMan.Transform(pear.Item, transformation);

      if (xItem == null) { AddError("Untransformable Data", $"Data of type '{pear.Type.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' could not be transformed."); return pear; }

      var xMeta = pear?.Meta;
      // Metadata is transformed with the same transform as the item, so data tied to geometry
      // inside it follows the geometry.
      xMeta = xMeta?.Transform(transformation);

      return Garden.IPear(xItem, xMeta);
    }

    public IPear TryTransform(IPear pear, Deform deformation)
    {
      // Ignore Nulls
      if (pear == null) return pear;

      // We can transform a pear either through its native assistant.
      // Or through a morphing container.

      // Try to figure out what the outputs might be.
      object xItem;

      // Tolerance for morphing.
      GetTolerance(out double absoluteTolerance);

      // Check morphing container.
      if (pear.Item is Deform superDeformation)
      {
        // An item that is already a deformation is chained with the new one instead of being
        // applied, so deformations pile up lazily.
        xItem = new CombinedDeform(superDeformation, deformation);
      }

      // Check native assistant
      else
      {
        var taMan = TypeAssistantServer.FindByType(pear.Type);

        if (taMan == null) { AddError("Unknown Data Type", $"Data of type '{pear.Type.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' is unknown and cannot be modified."); return pear; }
        if (!taMan.ZupportsDeform) { AddError("Undeformable Data", $"Data of type '{pear.Type.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' cannot be deformed."); return pear; }

        xItem = taMan.Deform(pear.Item, deformation.ToMorph(absoluteTolerance));
        if (xItem == null) { AddError("Undeformable Data", $"Data of type '{pear.Type.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' could not be deformed."); return pear; }
      }

      // Meta can be deformed in the exact same way as values.
      var xMeta = pear?.Meta;
      // For a chained deformation the item is not morphed, but its metadata still is.
      xMeta = xMeta?.Transform(deformation.ToMorph(absoluteTolerance));

      return Garden.IPear(xItem, xMeta);
    }
    #endregion

    #region verification/warning of limits and domains
    public void VerifyDomain(double t, ValueTuple<double, double> interval, string name)
    {
      // NaN fails every comparison, so it would pass both bound checks below and must be rejected
      // first.
      if (double.IsNaN(t))
        throw new VerificationException($"Invalid {name.ToWordCase()}", $"{name.ToWordCase()} must be a valid number in the {Format(interval)} interval.");

      if (t < interval.Item1)
        throw new VerificationException($"{name.ToWordCase()} Too Small", $"{name.ToWordCase()} must be in the {Format(interval)} interval.");
      else if (t > interval.Item2)
        throw new VerificationException($"{name.ToWordCase()} Too Large", $"{name.ToWordCase()} must be in the {Format(interval)} interval.");
    }

    public void VerifyDomain(int t, ValueTuple<int, int> interval, string name)
    {
      if (t < interval.Item1)
        throw new VerificationException($"{name.ToWordCase()} Too Small", $"{name.ToWordCase()} must be in the {Format(interval)} interval.");
      else if (t > interval.Item2)
        throw new VerificationException($"{name.ToWordCase()} Too Large", $"{name.ToWordCase()} must be in the {Format(interval)} interval.");
    }

    public void VerifyUnitVector(ref Vector3d value, string name)
    {
      //Unitize vector (Tries to normalize to length 1.0)
      if (value.Unitize())
        return;

      //Throw if reason is known
      if (double.IsNaN(value.X) || double.IsNaN(value.Y) || double.IsNaN(value.Z))
        throw new VerificationException($"Invalid {name.ToWordCase()}", $"The {name} vector has invalid components and cannot be normalised.");
      else if (value.Length < 1e-128)
        throw new VerificationException($"Zero Length {name.ToWordCase()}", $"The {name} vector has zero length and cannot be normalised.");

      //Generic Case
      throw new VerificationException("Normalisation Failed", $"The {name} vector could not be normalised.");
    }

    public void VerifyNonEqual(double a, double b, string nameA, string nameB)
    {
      // The default δ is 1e-16, so only values that are almost identical are rejected.
      VerifyNonEqual(a, b, 0.000_000_000_000_000_1, nameA, nameB);
    }

    public void VerifyNonEqual(double a, double b, double δ, string nameA, string nameB)
    {
      //Compute difference
      double value = Math.Abs(b - a);

      //Check difference
      if (value < δ)
      {
        //Difference is insufficient, report that values are the (roughly) same.
        throw new VerificationException("Values Too Similar", $"{nameA.ToWordCase()} and {nameB} must differ by more than {Format(δ)}.");
      }
    }

    public void VerifyNonEqual(int a, int b, string nameA, string nameB)
    {
      if (a == b)
      {
        throw new VerificationException("Equal Values", $"{nameA.ToWordCase()} and {nameB} must be different.");
      }
    }

    public void VerifyNonCoincident(Point2d a, Point2d b, string nameA, string nameB)
    {
      // The default tolerance of 1e-32 rejects only points that are practically identical.
      VerifyNonCoincident(a, b, 1e-32, nameA, nameB);
    }

    public void VerifyNonCoincident(Point2d a, Point2d b, double tolerance, string nameA, string nameB)
    {
      VerifyNonCoincident(a.To3d(), b.To3d(), tolerance, nameA, nameB);
    }

    public void VerifyNonCoincident(Point3d a, Point3d b, string nameA, string nameB)
    {
      VerifyNonCoincident(a, b, 1e-32, nameA, nameB);
    }

    public void VerifyNonCoincident(Point3d a, Point3d b, double tolerance, string nameA, string nameB)
    {
      // EpsilonEquals compares each coordinate separately, so points count as coincident only when
      // every axis differs by no more than the tolerance.
      if (a.EpsilonEquals(b, tolerance))
        throw new VerificationException("Coincident Points", $"{nameA.ToWordCase()} and {nameB} must be more than {Format(tolerance)} apart along at least one axis.");
    }

    public void VerifyNonColinear(Point3d a, Point3d b, Point3d c, string nameA, string nameB, string nameC)
    {
      VerifyNonColinear(a, b, c, 1e-32, nameA, nameB, nameC);
    }


    public void VerifyNonColinear(Point3d a, Point3d b, Point3d c, double tolerance, string nameA, string nameB, string nameC)
    {
      // Coincidence is checked first so the lines built below are never degenerate.
      VerifyNonCoincident(a, b, tolerance, nameA, nameB);
      VerifyNonCoincident(a, c, tolerance, nameA, nameC);
      VerifyNonCoincident(b, c, tolerance, nameB, nameC);

      //Measure the distance of each point to the line through the other two.
      var b2c = new Line(b, c).DistanceTo(a, false);
      var a2c = new Line(a, c).DistanceTo(b, false);
      var a2b = new Line(a, b).DistanceTo(c, false);
      // The points are rejected only if every point is within tolerance of the line through the
      // other two.
      if (b2c <= tolerance && a2c <= tolerance && a2b <= tolerance)
        throw new VerificationException("Collinear Points", $"{nameA.ToWordCase()}, {nameB} and {nameC} may not lie on a single line (tolerance {Format(tolerance)}).");
    }

    public void VerifyNonZeroVector(Vector3d vector, string name)
    {
      if (vector.IsZero)
        throw new VerificationException($"Zero Length {name.ToWordCase()}", $"At least one component of the {name} vector must be non-zero.");
    }

    public void VerifyNonParallel(Vector3d a, Vector3d b, double tolerance, string nameA, string nameB)
    {
      // IsParallelTo returns 1 or -1 for parallel or antiparallel vectors, so both directions are
      // rejected; the tolerance is read as radians here.
      if (a.IsParallelTo(b, tolerance) != 0)
      {
        var angle = Angle.FromRadians(tolerance);
        throw new VerificationException("Parallel Vectors", $"The angle between {nameA} and {nameB} must exceed {Format(angle.Degrees)}°, in either direction.");
      }
    }

    public void VerifyTwigLeafCount(ITwig twig, int minimum, int maximum, string name, string details = null)
      => VerifyCount(twig.LeafCount, minimum, maximum, name, details);

    public void VerifyTwigItemCount(ITwig twig, int minimum, int maximum, string name, string details = null)
      => VerifyCount(twig.ItemCount, minimum, maximum, name, details);

    private void VerifyCount(int count, int minimum, int maximum, string name, string details = null)
    {
      //Miniumum bound
      if (count < minimum)
      {
        var cause = "Too Few Values";
        if (details is null)
        {
          // Passing details overrides the generated message; the generated text uses singular
          // wording only for a bound of one.
          if (minimum == 1)
            details = $"The {name} input requires at least one value.";
          else
            details = $"The {name} input requires at least {minimum.ToEnglishNumeral(" ")} values.";
        }

        throw new VerificationException(cause, details);
      }

      //Maximum bound
      if (count > maximum)
      {
        var cause = "Too Many Values";
        if (details is null)
        {
          if (maximum == 1)
            details = $"The {name} input allows for at most one value.";
          else
            details = $"The {name} input allows for at most {maximum.ToEnglishNumeral(" ")} values.";
        }

        throw new VerificationException(cause, details);
      }
    }

    public void VerifyEqualTwigLeafCount(ITwig a,
                                         ITwig b,
                                         string nameA,
                                         string nameB)
    {
      VerifyEqualCount(a.LeafCount, b.LeafCount, nameA, nameB);
    }

    public void VerifyEqualTwigItemCount(ITwig a,
                                         ITwig b,
                                         string nameA,
                                         string nameB)
    {
      VerifyEqualCount(a.ItemCount, b.ItemCount, nameA, nameB);
    }

    private void VerifyEqualCount(int aCount,
                                  int bCount,
                                  string nameA,
                                  string nameB)
    {
      if (aCount == bCount) return;

      var cause = $"Count Mismatch";
      var details = $"The {nameA} and {nameB} inputs must contain the same number of values.";
      throw new VerificationException(cause, details);
    }

    public void VerifyNonEmpty(string text, string name)
    {
      if (string.IsNullOrEmpty(text))
        throw new VerificationException($"Empty {name.ToWordCase()}", $"{name.ToWordCase()} must contain at least one character.");
    }

    public void VerifyNonEmpty(Array array, string name)
    {
      if (array is null || array.Length == 0)
        throw new VerificationException($"Empty {name.ToWordCase()}", $"{name.ToWordCase()} must contain at least one value.");
    }

    public void RectifyPositive(ref int t, string name)
    {
      if (t <= 0)
      {
        t = 1;
        AddWarning($"{name.ToWordCase()} Not Positive", $"{name.ToWordCase()} must be larger than zero; one is used instead.");
      }
    }

    public void RectifyPositive(ref double t, string name)
    {
      // The default lower limit for doubles is SignificantlyPositive (1e-6), so zero and tiny
      // positives are raised to it.
      RectifyPositive(ref t, SignificantlyPositive, name);
    }

    public void RectifyPositive(ref double t, double limit, string name)
    {
      // NaN is replaced on its own, because it would pass the t < limit check unnoticed.
      if (double.IsNaN(t))
      {
        t = limit;
        AddWarning($"Invalid {name.ToWordCase()}", $"{name.ToWordCase()} is not a valid number; {Format(limit)} is used instead.");
        return;
      }

      if (t < limit)
      {
        t = limit;
        AddWarning($"{name.ToWordCase()} Too Small", $"{name.ToWordCase()} must be at least {Format(limit)}; {Format(limit)} is used instead.");
      }
    }

    public void RectifyNonNegative(ref int t, string name)
    {
      if (t < 0)
      {
        t = 0;
        AddWarning($"Negative {name.ToWordCase()}", $"{name.ToWordCase()} may not be negative; zero is used instead.");
      }
    }

    public void RectifyNonNegative(ref double t, string name)
    {
      // NaN would pass the t < 0 check unnoticed, so it is mapped to zero here.
      if (double.IsNaN(t))
      {
        t = 0;
        AddWarning($"Invalid {name.ToWordCase()}", $"{name.ToWordCase()} is not a valid number; zero is used instead.");
        return;
      }

      if (t < 0)
      {
        t = 0;
        AddWarning($"Negative {name.ToWordCase()}", $"{name.ToWordCase()} may not be negative; zero is used instead.");
      }
    }

    public void RectifyDomain(ref int t, ValueTuple<int, int> interval, string name)
    {
      if (t < interval.Item1)
      {
        // The bound is cast to double only to reuse the numeric formatter for the message.
        AddWarning($"{name.ToWordCase()} Too Small", $"{name.ToWordCase()} must be in the {Format(interval)} interval; {Format((double)interval.Item1)} is used instead.");
        t = interval.Item1;
        return;
      }

      if (t > interval.Item2)
      {
        AddWarning($"{name.ToWordCase()} Too Large", $"{name.ToWordCase()} must be in the {Format(interval)} interval; {Format((double)interval.Item2)} is used instead.");
        t = interval.Item2;
        return;
      }
    }

    public void RectifyDomain(ref double t, ValueTuple<double, double> interval, string name)
    {
      // NaN is set to the lower bound, because it would pass both range checks unnoticed.
      if (double.IsNaN(t))
      {
        t = interval.Item1;
        AddWarning($"Invalid {name.ToWordCase()}", $"{name.ToWordCase()} is not a valid number; {Format(interval.Item1)} is used instead.");
        return;
      }

      if (t < interval.Item1)
      {
        AddWarning($"{name.ToWordCase()} Too Small", $"{name.ToWordCase()} must be in the {Format(interval)} interval; {Format(interval.Item1)} is used instead.");
        t = interval.Item1;
        return;
      }

      if (t > interval.Item2)
      {
        AddWarning($"{name.ToWordCase()} Too Large", $"{name.ToWordCase()} must be in the {Format(interval)} interval; {Format(interval.Item2)} is used instead.");
        t = interval.Item2;
        return;
      }
    }

    public void RectifyLessThan(ref int a, int b, string nameA, string nameB)
    {
      if (a >= b)
      {
        AddWarning($"{nameA.ToWordCase()} Too Large", $"{nameA.ToWordCase()} must be less than {nameB}; {nameB} minus one is used instead.");
        // For int.MinValue as b, b - 1 wraps around in unchecked code.
        a = b - 1;
      }
    }

    public void RectifyLessThan(ref double a, double b, string nameA, string nameB)
    {
      if (a >= b)
      {
        AddWarning($"{nameA.ToWordCase()} Too Large", $"{nameA.ToWordCase()} must be less than {nameB}; the value just below {nameB} is used instead.");
        // Prev gives the next smaller representable double, so a ends just below b, keeping a < b
        // with the smallest possible change.
        a = FloatingPointExtensionMethods.Prev(b);
      }
    }

    public void RectifyLessThanOrEqualTo(ref int a, int b, string nameA, string nameB)
    {
      if (a > b)
      {
        AddWarning($"{nameA.ToWordCase()} Too Large", $"{nameA.ToWordCase()} may not exceed {nameB}; {nameB} is used instead.");

        a = b;
      }
    }

    public void RectifyLessThanOrEqualTo(ref double a, double b, string nameA, string nameB)
    {
      if (a > b)
      {
        AddWarning($"{nameA.ToWordCase()} Too Large", $"{nameA.ToWordCase()} may not exceed {nameB}; {nameB} is used instead.");

        a = b;
      }
    }

    public void RectifyEnum<T>(ref int value, T fallback, string name,
                                 string kind) where T : Enum
    {
      if (!Enum.IsDefined(typeof(T), value))
      {
        var displayName = typeof(T).GetField(fallback.ToString())?
                                    .GetCustomAttribute<UiNameAttribute>()?
                                    .Name
                    ?? fallback.ToString();

        AddWarning(
            "Unknown " + name.ToWordCase(),
            $"{value} is not a known {kind}; '{displayName.ToWordCase()}' is used instead.");

        // The double cast through object unboxes the enum as int, so T must have an int underlying
        // type.
        value = (int)(object)fallback;
      }
    }
    #endregion
  }
}
