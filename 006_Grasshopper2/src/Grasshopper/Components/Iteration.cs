using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Linguistic;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Shapes;
using Grasshopper.UI;
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnitSystem = Grasshopper.Parameters.Standard.UnitSystem;

namespace Grasshopper.Components
{
    /// <summary>
    /// Iteration wraps up all internal data required to do a single component iteration.
    /// </summary>
    class Iteration : IDataAccess
    {
        /// <summary>
        /// Each iteration keeps its own copies of the input and output coverage arrays, so
        /// advancing them never changes the arrays passed in by the caller.
        /// </summary>
        readonly SharedData _shared;
        readonly Coverage[] _coverageIn;
        readonly Coverage[] _coverageOut;

        private const double SignificantlyPositive = 1e-6;

        /// <summary>
        /// Index identifies this iteration within the solution. Progress starts at zero and can
        /// only grow, through SetProgress.
        /// </summary>
        public Iteration(SharedData sharedData, int index, Coverage[] coverageIn, Coverage[] coverageOut)
        {
            Progress = 0;
            Index = index;

            _shared = sharedData;
            _coverageIn = coverageIn.Duplicate();
            _coverageOut = coverageOut.Duplicate();

            // CountIn counts only the inputs with an empty pin id. Pinned inputs, such as
            // tolerance or unit system, are left out, so the index-based GetItem cannot reach
            // them.
            CountIn = 0;
            for (int i = 0; i < sharedData.In.Length; i++)
                if (sharedData.In[i].PinId == Guid.Empty)
                    CountIn++;
        }

        public Solution Solution => _shared.Solution;
        public CallStack Callstack => _shared.CallStack;
        public FleetingCustomData CustomData => _shared.CustomData;

        public int CountIn { get; }
        public int CountOut => _coverageOut.Length;

        public Access AccessIn(int index) => _shared.In[index].Access;
        public Access AccessOut(int index) => _shared.Out[index].Access;
        public string NameIn(int index) => _shared.Component.Parameters.Input(index).DisplayName;
        public string NameOut(int index) => _shared.Component.Parameters.Output(index).DisplayName;

        public int Index { get; }
        public Coverage CoverageIn(int index) => _coverageIn[index];
        public Coverage CoverageOut(int index) => _coverageOut[index];

        /// <summary>
        /// Tree-access inputs and inputs marked MayBeMissing are never checked here. Twig inputs
        /// only need enough branches. Item inputs also need enough leaves, and when Required, a
        /// non-null value at the current coverage.
        /// </summary>
        public bool HasAllRequiredInputs
        {
            get
            {
                for (int i = 0; i < _shared.In.Length; i++)
                {
                    var access = _shared.In[i].Access;
                    if (access == Access.Tree)
                        continue;

                    var requirement = _shared.In[i].Requirement;
                    if (requirement == Requirement.MayBeMissing)
                        continue;

                    var tree = _shared.In[i].Tree;
                    var coverage = _coverageIn[i];

                    if (tree.PathCount == 0)
                        return false; // No branches in the entire tree.
                    if (coverage.TwigIndex >= tree.PathCount)
                        return false; // Not enough branches in the entire tree.

                    if (access == Access.Item)
                    {
                        if (coverage.ItemIndex >= tree.Twigs[coverage.TwigIndex].LeafCount)
                            return false; // Not enough items in current branch.

                        if (requirement == Requirement.Required && tree.NullAt(coverage.TwigIndex, coverage.ItemIndex))
                            return false; // Value is null, and that's not allowed.
                    }
                }

                return true;
            }
        }

        #region get

        /// <summary>
        /// For the specified input parameter, extract a strongly typed data item.
        /// For this method to succeed, the input parameter must be absent or have a
        /// data access mode of <i>Item</i>.
        /// </summary>
        /// <typeparam name="T">Type of strongly typed data.</typeparam>
        /// <param name="index">The index of the input parameter to extract data from.</param>
        /// <param name="value">The resulting value.</param>
        /// <returns>True if data was successfully extracted. False if the parameter was wired to, but doesn't contain any data.</returns>
        public bool GetItem<T>(int index, out T value)
        {
            // Indices at or beyond CountIn refer to pinned inputs. Those must be read by pin id
            // through the Guid overload.
            if (index >= CountIn)
                throw new IndexOutOfRangeException();

            return GetItemInternalT(index, out value);
        }

        /// <summary>
        /// For the specified input parameter, extract the type assistant for the item stored in that parameter.
        /// For this method to succeed, the input parameter must be absent or have a
        /// data access mode of <i>Item</i>.
        /// </summary>
        /// <param name="index">The index of the input parameter to extract data from.</param>
        /// <param name="value">The resulting value.</param>
        /// <param name="assistant">The resulting type assistant.</param>
        /// <returns>True if data was successfully extracted. False if the parameter was wired to, but doesn't contain any data.</returns>
        public bool GetItemTA(int index, out object value, out ITypeAssistant assistant)
        {
            if (!GetItemInternal(index, out value))
            {
                assistant = null;
                return false;
            }

            assistant = TypeAssistantServer.FindByValue(value);
            return assistant != null;
        }

        /// <summary>
        /// For the specified input parameter, extract a curve type assistant using the item stored in that parameter.
        /// For this method to succeed, the input parameter must be absent or have a
        /// data access mode of <i>Item</i>.
        /// </summary>
        /// <param name="index">The index of the input parameter to extract data from.</param>
        /// <param name="value">The resulting value.</param>
        /// <param name="assistant">The resulting type assistant.</param>
        /// <returns>True if data was successfully extracted. False if the parameter was wired to, but doesn't contain any data.</returns>
        public bool GetItemCA(int index, out object value, out ICurveAssistant assistant)
        {
            if (!GetItemInternal(index, out value))
            {
                assistant = null;
                return false;
            }

            assistant = TypeAssistantServer.FindCurveAssistant(value);
            return assistant != null;
        }

        /// <summary>
        /// For the specified input parameter, extract a surface type assistant using the item stored in that parameter.
        /// For this method to succeed, the input parameter must be absent or have a
        /// data access mode of <i>Item</i>.
        /// </summary>
        /// <param name="index">The index of the input parameter to extract data from.</param>
        /// <param name="value">The resulting value.</param>
        /// <param name="assistant">The resulting type assistant.</param>
        /// <returns>True if data was successfully extracted. False if the parameter was wired to, but doesn't contain any data.</returns>
        public bool GetItemSA(int index, out object value, out ISurfaceAssistant assistant)
        {
            if (!GetItemInternal(index, out value))
            {
                assistant = null;
                return false;
            }

            assistant = TypeAssistantServer.FindSurfaceAssistant(value);
            return assistant != null;
        }

        /// <summary>
        /// For the specified input parameter, extract a strongly typed data item.
        /// For this method to succeed, the input parameter must be absent or have a
        /// data access mode of <i>Item</i>.
        /// </summary>
        /// <typeparam name="T">Type of strongly typed data.</typeparam>
        /// <param name="pinId">The pin id of the input parameter to extract data from.</param>
        /// <param name="value">The resulting value.</param>
        /// <returns>True if data was successfully extracted. False if the parameter was wired to, but doesn't contain any data.</returns>
        public bool GetItem<T>(Guid pinId, out T value)
        {
            // The search runs from the last input down, so if two inputs share a pin id, the later
            // one wins. An unknown pin id gives false and the default value, with no exception.
            for (int i = _shared.In.Length - 1; i >= 0; i--)
                if (_shared.In[i].PinId == pinId)
                    return GetItemInternalT(i, out value);

            value = default;
            return false;
        }

        /// <summary>
        /// This throws on any access mode other than Item. Every other failure, whether an empty
        /// tree, an empty twig or a null slot, returns false with a null value.
        /// </summary>
        private bool GetItemInternal(int index, out object value)
        {
            if (AccessIn(index) != Access.Item)
                throw new AccessException(nameof(GetItem), AccessIn(index), Access.Item);

            var tree = _shared.In[index].Tree;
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
            else if (twig.NullAt(coverage.ItemIndex))
            {
                value = null;
                return false;
            }
            else
                value = twig.ItemAt(coverage.ItemIndex);

            return value != null;
        }

        /// <summary>
        /// An exact type match is tried first. Only an int sent to an enum type gets further
        /// treatment; any other mismatch returns false even when a value was present.
        /// </summary>
        private bool GetItemInternalT<T>(int index, out T value)
        {
            // First test (and exit early) for a 1-to-1 match. This is the happy path.
            if (GetItemInternal(index, out var rawValue) && rawValue is T tv)
            {
                value = tv;
                return true;
            }

            // If the value is an integer and the requested type is an enum, convert to the closest matching type.
            if (rawValue is int integer && typeof(T) is var enumType && enumType.IsEnum)
            {
                if (Enum.IsDefined(enumType, integer))
                {
                    value = (T) rawValue;
                    return true;
                }

                var parameterName = _shared.Component.Parameters.Input(index).DisplayName;
                var presetName = enumType.GetCustomAttribute<UiNameAttribute>()?.Name ?? enumType.Name;
                var closestValue = GetClosestEnumValue<T>(integer);
                var closestMemberInfo = enumType.GetField(closestValue.ToString());
                var closestName = closestMemberInfo?.GetCustomAttribute<UiNameAttribute>()?.Name ?? closestValue.ToString();

                AddWarning("Invalid Preset.", $"The '{presetName.ToWordCase()}' presets do not include {integer}. The {parameterName} input will revert to '{closestName.ToWordCase()}' instead.");
                value = closestValue;
                return true;
            }

            // When all fails, your last resort is the Null.
            value = default;
            return false;
        }

        /// <summary>
        /// This assumes the enum's underlying type is int. The Cast&lt;int&gt; fails for enums
        /// backed by any other integral type.
        /// </summary>
        private static T GetClosestEnumValue<T>(int integer)
        {
            var closest = Enum.GetValues(typeof(T)).Cast<int>().OrderBy(v => Math.Abs(v - integer)).First();
            return (T) Enum.ToObject(typeof(T), closest);
        }

        /// <summary>
        /// Get an absolute tolerance from the absolute tolerance input. The value is bounded
        /// to a sensible range. If the input is empty or negative, Rhino's default tolerance
        /// will be returned.
        /// </summary>
        /// <param name="absoluteTolerance">Absolute tolerance to be used in Standard's units.</param>
        /// <returns>True if give absolute tolerance was fine (not overridden).</returns>
        public bool GetTolerance(out double absoluteTolerance)
        {
            double ToleranceFromRhino()
            {
                var doc = RhinoDoc.ActiveDoc;
                if (doc is null)
                    return 1e-4; // 1 decimillimetre
                else
                    return doc.ModelAbsoluteTolerance;
            }

            var returnValue = true;
            if (!GetItem(AbsoluteTolerancePin.Id, out double tolerance))
            {
                tolerance = ToleranceFromRhino();
                returnValue = false;
            }
            else if (tolerance < 0)
                tolerance = ToleranceFromRhino();

            absoluteTolerance = tolerance.Clip(1e-12, 1e6);
            return returnValue;
        }

        /// <summary>
        /// Get an angular tolerance from the angular tolerance input. The value is bounded
        /// to the [0, 180] degree range. If the input is empty or negative, Rhino's default
        /// angle tolerance will be returned.
        /// </summary>
        /// <param name="angularTolerance">Angular tolerance, in degrees.</param>
        /// <returns>True if give angular tolerance was fine (not overridden).</returns>
        public bool GetTolerance(out Angle angularTolerance)
        {
            Angle ToleranceFromRhino()
            {
                var doc = RhinoDoc.ActiveDoc;
                return doc is null ? Angle.FromDegrees(0.1) : Angle.FromDegrees(doc.ModelAngleToleranceDegrees);
            }

            var returnValue = true;
            if (!GetItem(AngularTolerancePin.Id, out Angle angle))
            {
                angle = ToleranceFromRhino();
                returnValue = false;
            }
            else if (angle.Degrees < 0)
                angle = ToleranceFromRhino();

            angularTolerance = Angle.FromDegrees(angle.Degrees.Clip(0, 180));
            return returnValue;
        }

        /// <summary>
        /// Get a unit system from the unit system input. If the input is empty,
        /// this method will return the Rhino unit system.
        /// </summary>
        /// <param name="unitSystem">Unit system to be used in computed outputs.</param>
        /// <returns>True if a unit system parameter was available, False otherwise.</returns>
        public bool GetUnitSystem(out UnitSystem unitSystem)
        {
            // When the input is missing, the unit system is built from the active Rhino document,
            // which may be null when no document is open.
            if (!GetItem(UnitSystemPin.Id, out unitSystem!))
            {
                unitSystem = new UnitSystem(RhinoDoc.ActiveDoc);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The scaling factor stays 1 unless a unit system input is present, and it is then
        /// resolved against the document's units. The return value only reports whether the factor
        /// is exactly 1, not whether an input was found.
        /// </summary>
        public bool GetUnitScaling(out double unitSystemScaling)
        {
            unitSystemScaling = 1.0;
            if (GetItem(UnitSystemPin.Id, out UnitSystem unitSystem))
            {
                var docUnitSystem = new UnitSystem(RhinoDoc.ActiveDoc);
                unitSystemScaling = UnitSystem.ResolveScalingFactor(unitSystem, docUnitSystem);
            }

            return unitSystemScaling.Equals(1.0);
        }

        /// <summary>
        /// The result chains two factors, baseSystem to document and then input to baseSystem. With
        /// no unit system input, only the first factor is applied.
        /// </summary>
        public bool GetUnitScaling(Rhino.UnitSystem baseSystem, out double unitSystemScaling)
        {
            var docUnitSystem = new UnitSystem(RhinoDoc.ActiveDoc);
            unitSystemScaling = UnitSystem.ResolveScalingFactor((UnitSystem) baseSystem, docUnitSystem);

            if (GetItem(UnitSystemPin.Id, out UnitSystem unitSystem))
            {
                var unitSystemScaling2 = UnitSystem.ResolveScalingFactor(unitSystem, (UnitSystem) baseSystem);
                unitSystemScaling *= unitSystemScaling2;
            }

            return unitSystemScaling.Equals(1.0);
        }

        /// <summary>
        /// Get a language from the language input. If the input is empty,
        /// this method will return the invariant culture.
        /// </summary>
        /// <param name="language">Language to be used in computed outputs.</param>
        /// <returns>True if a language parameter was available, False otherwise.</returns>
        public bool GetLanguage(out Language language)
        {
            if (!GetItem(LinguisticCulturePin.Id, out language))
            {
                language = Language.Invariant;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get a transformation from parameter <paramref name="index"/>. Transformation will be normalised beforehand.
        /// </summary>
        /// <param name="index">Index of parameter to retrieve transformation from.</param>
        /// <param name="transform">Normalised transformation.</param>
        /// <returns>False if no transformation is available, true otherwise.</returns>
        public bool GetTransform(int index, out Transform transform)
        {
            // An incoming transform is always passed through ToTransform, as the summary
            // describes, before it is returned.
            if (!GetItem(index, out transform))
                return false;

            transform = transform.ToTransform();
            return true;
        }

        /// <summary>
        /// Get a quaterion from parameter <paramref name="index"/>. Transformation will be converted to a quaternion in the process.
        /// If the transformation cannot be converted into a quaternion a <see cref="Message"/> is issued.
        /// </summary>
        /// <param name="index">Index of parameter to retrieve transformation from.</param>
        /// <param name="quaternion">Transformed quaternion.</param>
        /// <returns>False if no transformation is available.</returns>
        public bool GetQuaternion(int index, out Quaternion quaternion)
        {
            if (!GetItem(index, out Transform transform))
            {
                quaternion = default;
                return false; // Not available and not mandatory.
            }

            // Only transforms that pass IsQuaternion convert. Any other transform raises an error
            // on the component and returns false.
            if (transform.IsQuaternion())
            {
                quaternion = transform.ToQuaternion();
                return true;
            }

            AddError("Incompatible transformation.", $"The '{NameIn(index)}' input contains a transformation of a type other than quaternion.");
            quaternion = default;
            return false;
        }

        /// <summary>
        /// Unlike GetItemInternal, this does no bounds check on the tree, so the current coverage
        /// must point at an existing branch.
        /// </summary>
        public bool GetNull(int index)
        {
            if (AccessIn(index) != Access.Item)
                throw new AccessException(nameof(GetNull), AccessIn(index), Access.Item);

            var twig = _shared.In[index].Tree.Twigs[_coverageIn[index].TwigIndex];
            return twig.NullAt(_coverageIn[index].ItemIndex);
        }

        public MetaData GetMeta(int index)
        {
            if (AccessIn(index) != Access.Item)
                throw new AccessException(nameof(GetMeta), AccessIn(index), Access.Item);

            var twig = _shared.In[index].Tree.Twigs[_coverageIn[index].TwigIndex];
            return twig.MetaAt(_coverageIn[index].ItemIndex);
        }

        /// <summary>
        /// The typed twig is used directly when it already matches. Otherwise conversion is tried
        /// under the solution's token, and an exception is thrown if conversion fails; this never
        /// returns false.
        /// </summary>
        public bool GetItemArray<T>(int index, out T[] items)
        {
            if (AccessIn(index) != Access.Twig)
                throw new AccessException(nameof(GetItemArray), AccessIn(index), Access.Twig);

            var __twig = _shared.In[index].Tree.Twigs[_coverageIn[index].TwigIndex];
            if (__twig is Twig<T> __tTwig)
            {
                items = __tTwig.ToItemArray(ToArrayMethod.Always);
                return true;
            }

            var tTwig = __twig.TryConvert<T>(_shared.Solution.Token);
            if (tTwig is null)
            {
                var typeName = Types.Naming.Format(typeof(T), Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
                throw new Exception($"The component was expecting a collection of {typeName}, which is not what was available.");
            }

            items = tTwig.ToItemArray(ToArrayMethod.Always);
            return true;
        }

        public bool GetNullArray(int index, out bool[] nulls)
        {
            // The exception reports GetItemArray as the caller name rather than this method.
            if (AccessIn(index) != Access.Twig)
                throw new AccessException(nameof(GetItemArray), AccessIn(index), Access.Twig);

            var mTwig = _shared.In[index].Tree.Twigs[_coverageIn[index].TwigIndex];
            nulls = mTwig.ToNullArray(ToArrayMethod.Always);

            return true;
        }

        public bool GetMetaArray(int index, out MetaData[] metas)
        {
            if (AccessIn(index) != Access.Twig)
                throw new AccessException(nameof(GetItemArray), AccessIn(index), Access.Twig);

            var mTwig = _shared.In[index].Tree.Twigs[_coverageIn[index].TwigIndex];
            metas = mTwig.ToMetaArray(ToArrayMethod.Always);

            return true;
        }

        /// <summary>
        /// The checks must stay in this order. A null pear comes first, then an exact
        /// Pear&lt;T&gt;, then an empty pear, which counts as success with Null, then a direct
        /// cast, and conversion only last. A failed conversion throws instead of returning false.
        /// </summary>
        public bool GetPear<T>(int index, out Pear<T> pear)
        {
            if (!GetIPear(index, out IPear pp))
            {
                pear = Pear<T>.Null;
                return false;
            }

            if (pp is null)
            {
                pear = Pear<T>.Null;
                return false;
            }

            if (pp is Pear<T> pT)
            {
                pear = pT;
                return true;
            }

            // Empty pear at this point means that none-Pear<T> is empty and has been converted to Null.
            if (pp.IsEmpty)
            {
                pear = Pear<T>.Null;
                return true;
            }

            // `item` cannot be null here, we solved that using meta before, giving us a real item, real type.
            var item = pp.Item;
            if (item is T tItem)
            {
                // No conversion necessary, just copy.
                pear = new Pear<T>(tItem, pp.Meta);
                return true;
            }

            // We know Type and Item are BOTH NOT NULL, so the closeCover is a TYPE.
            // No successful cast, now we check if conversion is possible. Order DOES matter, so be careful if you're copying this code.
            if (ConversionServer.Convert<T>(pp.Item, out var cValue, out string _) != Merit.Zilch)
            {
                pear = new Pear<T>(cValue!, pp.Meta);
                return true;
            }

            var currentType = Types.Naming.Format(pp.Type, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
            var expectedType = Types.Naming.Format(typeof(T), Prose.GrammarNumber.Singular, Prose.GrammarArticle.Indefinite, Prose.GrammarCasing.Lower);
            throw new Exception($"The input contains {currentType}, but the component was expecting {expectedType}.");
        }

        public bool GetTwig<T>(int index, out Twig<T> twig)
        {
            if (!GetITwig(index, out ITwig tw))
            {
                twig = null;
                return false;
            }

            // Extract directly if we already have the correct type.
            if (tw is Twig<T> twT)
            {
                twig = twT;
                return true;
            }

            // All other options are futile; convert twig (and exit).
            twig = tw.TryConvert<T>(CancellationToken.None);
            if (twig != null)
                return true;

            var typeName = Types.Naming.Format(typeof(T), Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
            throw new Exception($"The component was expecting a collection of {typeName}, which is not what was available.");
        }

        public bool GetTree<T>(int index, out Tree<T> tree)
        {
            if (AccessIn(index) != Access.Tree)
                throw new AccessException(nameof(GetTree), AccessIn(index), Access.Tree);

            if (!GetITree(index, out var __tree))
            {
                tree = null;
                return false;
            }

            // Extract directly if we already have the correct type.
            if (__tree is Tree<T> tTree)
            {
                tree = tTree;
                return true;
            }

            // All other options are futile; convert tree (and exit).
            tree = __tree.TryConvert<T>(CancellationToken.None);
            if (tree != null)
                return true;

            var typeName = Types.Naming.Format(typeof(T), Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
            throw new Exception($"The component was expecting a tree of {typeName}, which is not what was available.");
        }

        public bool GetIPear(int index, out IPear pear)
        {
            if (AccessIn(index) != Access.Item)
                throw new AccessException(nameof(GetItem), AccessIn(index), Access.Item);

            var tree = _shared.In[index].Tree;
            if (tree.PathCount == 0)
            {
                pear = null;
                return false;
            }

            // GetCoverage returning null is a missing item. A non-pear result means the data is
            // not item-shaped and throws.
            var raw = tree.GetCoverage(_coverageIn[index]);
            if (raw is null)
            {
                pear = null;
                return false;
            }

            if (raw is IPear p)
            {
                pear = p;
                return true;
            }

            var actualType = Types.Naming.Format(raw.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.Indefinite, Prose.GrammarCasing.Lower);
            throw new Exception($"The component was expecting individual values, but the input contains {actualType}.");
        }

        public bool GetITwig(int index, out ITwig twig)
        {
            var access = AccessIn(index);
            if (access != Access.Twig)
                throw new AccessException(nameof(GetTwig), AccessIn(index), Access.Twig);

            var input = _shared.In[index];
            var coverage = _coverageIn[index].TwigIndex;
            // A coverage branch index beyond the tree returns false instead of throwing.
            if (coverage >= input.Tree.PathCount)
            {
                twig = null;
                return false;
            }

            twig = input.Tree.Twigs[coverage];
            return true;
        }

        public bool GetITree(int index, out ITree tree)
        {
            if (AccessIn(index) != Access.Tree)
                throw new AccessException(nameof(GetTree), AccessIn(index), Access.Tree);

            tree = _shared.In[index].Tree;
            return tree != null;
        }

        public bool GetIPears(int index, out IPear[] pears)
        {
            // Both GetIPears and GetPears always return true. An absent item or an empty twig
            // yields an empty array rather than false.
            if (AccessIn(index) == Access.Item)
                pears = GetIPear(index, out var pp) ? new IPear[] { pp } : new IPear[0];
            else if (AccessIn(index) == Access.Twig)
                pears = GetITwig(index, out var twig) && twig != null && twig.LeafCount > 0
                    ? twig.ToPearArray(ToArrayMethod.Always)
                    : new IPear[0];
            else
                throw new AccessException(nameof(GetIPears), Access.Tree, Access.Twig);

            return true;
        }

        public bool GetPears<T>(int index, out Pear<T>[] pears)
        {
            if (AccessIn(index) == Access.Item)
                pears = GetPear<T>(index, out var pp) ? new Pear<T>[] { pp } : new Pear<T>[0];
            else if (AccessIn(index) == Access.Twig)
                pears = GetTwig<T>(index, out var twig) && twig != null && twig.LeafCount > 0
                    ? twig.ToPearArray(ToArrayMethod.Always)
                    : new Pear<T>[0];
            else
                throw new AccessException(nameof(GetPears), Access.Tree, Access.Twig);

            return true;
        }

        /// <summary>
        /// The overload without input indices covers only the unpinned inputs, 0 to CountIn - 1.
        /// </summary>
        public void GetIPears(out IPear[] pears, out int[] indexMap)
        {
            GetIPears(out pears, out indexMap, 0.ArrayTo(CountIn));
        }

        /// <summary>
        /// Inputs with no pear are skipped. The arrays are then trimmed to k, and indexMap[k]
        /// records which input each pear came from. For example, inputs {0, 1, 2} with input 1
        /// empty give pears of length 2 and indexMap {0, 2}. Every listed input must have Item
        /// access, or GetIPear throws.
        /// </summary>
        public void GetIPears(out IPear[] pears, out int[] indexMap, params int[] inputs)
        {
            pears = new IPear[inputs.Length];
            indexMap = new int[inputs.Length];

            // We didn't use LINQ on purpose; this is performance critical code.
            var k = 0;
            foreach (var i in inputs)
            {
                GetIPear(i, out var pear);
                if (pear is null)
                    continue;

                pears[k] = pear;
                indexMap[k] = i;

                k++;
            }

            Array.Resize(ref pears, k);
            Array.Resize(ref indexMap, k);
        }

        /// <summary>
        /// Get points and plane from the specified parameter indices. If the plane is missing
        /// a best guess will be asserted in the returned <paramref name="plane"/> variable.
        /// </summary>
        /// <param name="planeParameter">Index of the plane parameter.</param>
        /// <param name="pointParameter">Index of the point parameter.</param>
        /// <param name="plane">Calculated conversion plane.</param>
        /// <param name="points3">Projected points.</param>
        /// <param name="points2">Projected 3D points in the plane's 2D subspace.</param>
        /// <returns>True if points could be retrieved, false otherwise.</returns>
        public bool GetPointsInPlane(int planeParameter, int pointParameter, out Plane plane, out Point3d[] points3, out Point2d[] points2)
        {
            points3 = null;
            points2 = null;

            var hasPlane = GetItem(planeParameter, out plane);

            // Null points are dropped before the plane is guessed and before projection. Without a
            // plane input, the plane is derived from the remaining points.
            if (!GetTwig(pointParameter, out Twig<Point3d> points))
                return false;
            else
                points3 = points.NonNullItems.ToArray();

            if (!hasPlane)
                plane = BestGuessPlane(points3);

            var pXYZ = plane;
            // The 2D values are plane parameters (u, v), not world coordinates. With no points,
            // plane is Unset and points2 is empty.
            points2 = points3.Convert(p3 =>
            {
                pXYZ.ClosestParameter(p3, out var u, out var v);
                return new Point2d(u, v);
            });

            return true;
        }

        /// <summary>
        /// A box that is flat along an axis gets an axis-aligned plane through its centre.
        /// Otherwise a least-squares fit is used, moved so that its origin lies closest to the box
        /// centre.
        /// </summary>
        private static Plane BestGuessPlane(Point3d[] points)
        {
            if (points.Length == 0)
                return Plane.Unset;

            var bbox = new BoundingBox(points);
            if (bbox.IsValid)
            {
                if (bbox.Diagonal.Z.Equals(0))
                    return new Plane(bbox.Center, Vector3d.XAxis, Vector3d.YAxis);
                if (bbox.Diagonal.X.Equals(0))
                    return new Plane(bbox.Center, Vector3d.YAxis, Vector3d.ZAxis);
                if (bbox.Diagonal.Y.Equals(0))
                    return new Plane(bbox.Center, Vector3d.ZAxis, Vector3d.XAxis);
            }

            if (Plane.FitPlaneToPoints(points, out var fit) is PlaneFitResult.Success or PlaneFitResult.Inaccurate)
            {
                fit.Origin = fit.ClosestPoint(bbox.Center);
                return fit;
            }

            // When fitting fails, invalid points are removed and the guess is retried. The
            // recursion ends because the retry is only made when the set shrank; otherwise the XY
            // plane at the box centre is returned.
            var validPoints = points.RemoveAll(p => !p.IsValid);
            if (validPoints.Length != points.Length)
                return BestGuessPlane(validPoints);

            return new Plane(bbox.Center, Vector3d.XAxis, Vector3d.YAxis);
        }

        /// <summary>
        /// Values in range [0, limit) pass unchanged. Others are mapped through the parameter's
        /// IndexModifier. A limit of zero returns false, because no valid index exists.
        /// </summary>
        public bool GetIndex(int indexParameter, int limit, out int index)
        {
            if (!GetItem(indexParameter, out index))
                return false;
            if (limit == 0)
                return false;
            if (index >= 0 && index < limit)
                return true;

            var indexing = GetIndexing(indexParameter);
            index = indexing.Map(index, limit);
            return true;
        }

        public bool GetIndices(int indexParameter, int limit, out Twig<int> indices)
        {
            if (!GetTwig(indexParameter, out indices))
                return false;
            if (limit == 0)
                return false;

            // Every index goes through the modifier, including those already in range.
            var indexing = GetIndexing(indexParameter);
            indices = indices.Apply(i => indexing.Map(i, limit));
            return true;
        }

        public IndexModifier GetIndexing(int index)
        {
            // This is only valid on integer inputs flagged IsIndex; any other input throws.
            if (_shared.Component.Parameters.Input(index) is IntegerParameter integerParamter && integerParamter.IsIndex)
                return integerParamter.Indexing;
            else
                throw new InvalidOperationException($"The {nameof(GetIndexing)}() method may only be called on integer parameters with IsIndex=true.");
        }

        /// <summary>
        /// The count uses ItemCount while the value is taken from NonNullItems, so a tree must hold
        /// exactly one item for the value to be accepted.
        /// </summary>
        public bool GetSingularTreeValue<T>(int parameter, string name, out T value)
        {
            value = default;
            if (!GetTree(parameter, out Tree<T> values))
                return false;

            if (values.ItemCount == 0)
            {
                AddError($"The '{_shared.Component.Parameters.Input(parameter).DisplayName}' input contains no data.", $"Exactly one {name} value must be provided.");
                return false;
            }

            if (values.ItemCount > 1)
            {
                AddError($"The '{_shared.Component.Parameters.Input(parameter).DisplayName}' input contains more than one value.", $"Only a single {name} value may be provided.");
                return false;
            }

            value = values.NonNullItems.First();
            return true;
        }

        #endregion

        #region set

        /// <summary>
        /// Mixing lists, for each output, the inputs whose metadata flows into it. Inputs whose
        /// tree has no metadata are skipped. Merging uses Keep, so earlier inputs are merged first
        /// and stay first in the result.
        /// </summary>
        MetaData GetMixedMetaData(int output)
        {
            var indices = _shared.Mixing?[output];
            if (indices.IsNullOrEmpty())
                return null;

            MetaData merged = null;
            foreach (var index in indices)
            {
                if (_shared.In[index].TreeHasMeta)
                {
                    var tree = _shared.In[index].Tree;
                    var coverage = _coverageIn[index];

                    MetaData mm = null;
                    switch (_shared.In[index].Access)
                    {
                        case Access.Item:
                            mm = tree.Twigs[coverage.TwigIndex].MetaAt(coverage.ItemIndex);
                            break;
                        case Access.Twig:
                            mm = tree.Twigs[coverage.TwigIndex].CommonMetaData;
                            break;
                        case Access.Tree:
                            mm = tree.CommonMetaData;
                            break;
                    }

                    // A null mm never replaces a non-null merged value, but the first input's null
                    // can leave merged null until a later input supplies metadata.
                    if (merged is null)
                        merged = mm;
                    else if (mm != null)
                        merged = MetaData.Merge(MergeBehaviour.Keep, merged, mm);
                }
            }

            return merged;
        }

        /// <summary>
        /// For the specified output param, set a properly typed data item.
        /// For this method to succeed, the output parameter must have a
        /// data access mode of <i>Item</i>.
        /// </summary>
        /// <param name="index">Index of the output parameter.</param>
        /// <param name="value">Any object that can be swimmingly handled by Grasshopper.</param>
        public void SetItem(int index, object value)
        {
            SetItem(index, value, null);
        }

        /// <summary>
        /// For the specified output param, set a properly typed data item.
        /// For this method to succeed, the output parameter must have a
        /// data access mode of <i>Item</i>.
        /// </summary>
        /// <param name="index">Index of the output parameter.</param>
        /// <param name="value">Any object that can be swimmingly handled by Grasshopper.</param>
        /// <param name="meta">Metadata to attach to the item.</param>
        public void SetItem(int index, object value, MetaData meta)
        {
            if (AccessOut(index) != Access.Item)
                throw new AccessException(nameof(SetItem), AccessOut(index), Access.Item);

            var writer = _shared.Out[index].Stencil;
            var coverage = CoverageOut(index);

            // A null value writes nothing, leaving that slot void. Explicit meta is merged with
            // Keep ahead of the mixed metadata.
            if (value != null) // Null ItemAt values are interpreted as void.
            {
                // METAHANDLING: When there's only one value, we should fusion the mixing metadata.
                meta = MetaData.Merge(MergeBehaviour.Keep, meta, GetMixedMetaData(index));
                if (meta.IsNullOrEmpty())
                    writer.SetItem(coverage.TwigIndex, coverage.ItemIndex, value);
                else
                    writer.SetItem(coverage.TwigIndex, coverage.ItemIndex, value, meta);
            }
        }

        public void SetPear(int index, IPear pear)
        {
            if (AccessOut(index) != Access.Item)
                throw new AccessException(nameof(SetPear), AccessOut(index), Access.Item);

            // Null ItemAt values are interpreted as void; BIND_OUT makes sure they're just that, using VOID constant.
            if (!pear.IsEmpty)
                SetItem(index, pear.Item, pear.Meta);
        }

        public void SetTwig<T>(int index, T[] values, MetaData[] metas = null, bool[] nulls = null)
        {
            SetTwig(index, Garden.TwigFromList(values, metas, nulls));
        }

        public void SetTwig(int index, ITwig twig)
        {
            if (AccessOut(index) != Access.Twig)
                throw new AccessException(nameof(SetTwig), AccessOut(index), Access.Twig);

            var mixing = GetMixedMetaData(index);
            if (!mixing.IsNullOrEmpty())
                twig = twig.MergeMetaData(mixing, MergeBehaviour.Keep);

            var coverage = CoverageOut(index);
            // A negative StencilIndex falls back to the twig index of the coverage.
            var branch = coverage.StencilIndex;
            if (branch < 0)
                branch = coverage.TwigIndex;

            _shared.Out[index].Stencil.SetTwig(branch, twig);
        }

        public void SetTree(int index, ITree tree)
        {
            if (AccessOut(index) != Access.Tree)
                throw new AccessException(nameof(SetTree), AccessOut(index), Access.Tree);

            // Mixed metadata is merged into every branch and the tree is rebuilt with the same
            // paths, so the tree passed in is not changed in place.
            var mixing = GetMixedMetaData(index);
            if (!mixing.IsNullOrEmpty())
            {
                var twigs = new ITwig[tree.PathCount];
                for (int t = 0; t < tree.PathCount; t++)
                    twigs[t] = tree.Twigs[t].MergeMetaData(mixing, MergeBehaviour.Keep);

                tree = Garden.ITreeFromITwigs(tree.Paths, twigs);
            }

            var branch = CoverageOut(index).StencilIndex;
            _shared.Out[index].Stencil.SetTree(branch, tree);
        }

        #endregion

        #region messages

        /// <inheritdoc />
        public void AddRemark(string text, string details)
        {
            AddRemark(text, details, new MessageAction[] { });
        }

        /// <inheritdoc />
        public void AddRemark(string text, string details, params MessageAction[] actions)
        {
            _shared.AddMessage(Message.Remark(text, details, actions));
        }

        /// <inheritdoc />
        public void AddRemark(string text, string details, params MessageDelegate[] actions)
        {
            // A null delegate array becomes an empty action list, so the message is still posted.
            if (actions is null)
                AddRemark(text, details, Array.Empty<MessageAction>());
            else
                AddRemark(text, details, actions.Convert(d => new MessageAction(d)));
        }

        /// <inheritdoc />
        public void AddWarning(string text, string details)
        {
            AddWarning(text, details, new MessageAction[] { });
        }

        /// <inheritdoc />
        public void AddWarning(string text, string details, params MessageAction[] actions)
        {
            _shared.AddMessage(Message.Warning(text, details, actions));
        }

        /// <inheritdoc />
        public void AddWarning(string text, string details, params MessageDelegate[] actions)
        {
            if (actions is null)
                AddWarning(text, details, Array.Empty<MessageAction>());
            else
                AddWarning(text, details, actions.Convert(d => new MessageAction(d)));
        }

        /// <inheritdoc />
        public void AddError(string text, string details)
        {
            AddError(text, details, new MessageAction[] { });
        }

        /// <inheritdoc />
        public void AddError(string text, string details, params MessageAction[] actions)
        {
            _shared.AddMessage(Message.Error(text, details, actions));
        }

        /// <inheritdoc />
        public void AddError(string text, string details, params MessageDelegate[] actions)
        {
            if (actions is null)
                AddError(text, details, Array.Empty<MessageAction>());
            else
                AddError(text, details, actions.Convert(d => new MessageAction(d)));
        }

        /// <inheritdoc />
        public void AddMessage(Message message)
        {
            if (message != null)
                _shared.AddMessage(message);
        }

        #endregion

        #region state management

        public int Progress { get; private set; }

        /// <summary>
        /// The value is clipped to [Progress, 100], so progress never goes backwards. For example,
        /// 40 followed by 20 stays at 40.
        /// </summary>
        void IDataAccess.SetProgress(int percentage)
        {
            Progress = percentage.Clip(Progress, 100);
        }

        #endregion

        #region formatting utilities

        static string Format(double number)
        {
            return NumberFormat.Honest.Format(number);
        }

        /// <summary>
        /// Infinities are checked after the MinValue and MaxValue sentinels, so a ±∞ bound is shown
        /// with its symbol and a type-extreme bound as an ellipsis.
        /// </summary>
        static string Format((double Min, double Max) interval)
        {
            var min = Format(interval.Min);
            var max = Format(interval.Max);

            if (interval.Min == double.MinValue)
                min = "…";
            if (interval.Max == double.MaxValue)
                max = "…";
            if (double.IsNegativeInfinity(interval.Min))
                min = "-∞";
            if (double.IsPositiveInfinity(interval.Max))
                max = "+∞";

            return $"[{min}, {max}]";
        }

        static string Format((int Min, int Max) interval)
        {
            var min = interval.Min.ToString();
            var max = interval.Max.ToString();

            if (interval.Min == int.MinValue)
                min = "…";
            if (interval.Max == int.MaxValue)
                max = "…";

            return $"[{min}, {max}]";
        }

        static string Format(Type type, bool upper = true)
        {
            if (upper)
                return Types.Naming.Format(type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower).ToWordCase();

            return Types.Naming.Format(type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower).ToLowerInvariant();
        }

        #endregion

        #region validation methods

        /// <summary>
        /// Verify throws and stops the iteration, whereas Rectify repairs the value and only raises
        /// a warning.
        /// </summary>
        public void Verify<T>(T value, Func<T, bool> check, string text, string details = null)
        {
            if (check(value))
                return;

            throw new VerificationException(text, details);
        }

        public void Rectify<T>(ref T value, Func<T, bool> check, Func<T, T> repair, string text, string details = null)
        {
            if (check(value))
                return;

            AddWarning(text, details);
            value = repair(value);
        }

        /// <summary>
        /// A null value always throws, because FindByType needs a runtime type.
        /// </summary>
        public void VerifyAssistant(object value, out ITypeAssistant assistant)
        {
            if (value is null)
            {
                throw new VerificationException("Missing type assistant for null value.", "Null values do not have a type and therefore cannot be associated with any type assistant. This error is the result of a bug and should have been handled by the developer of the component.");
            }

            var type = value.GetType();
            assistant = TypeAssistantServer.FindByType(type);
            if (assistant is null)
            {
                throw new VerificationException($"Missing type assistant for value of type '{Format(type)}'.", $"The data type '{Format(type)}' has not been registered with Grasshopper and therefore cannot be used in computations. It is possible the type is defined in a plug-in which is currently not loaded.");
            }
        }

        public void VerifyCurveAssistant(object value, out ICurveAssistant assistant)
        {
            if (value is null)
            {
                throw new VerificationException("Missing curve assistant for null value.", "Null values do not have a type and therefore cannot be associated with any curve assistant. This error is the result of a bug and should have been handled by the developer of the component.");
            }

            var type = value.GetType();
            assistant = TypeAssistantServer.FindCurveAssistantByType(type);
            if (assistant is null)
            {
                throw new VerificationException($"Missing curve assistant for value of type '{Format(type)}'.", $"The data type '{Format(type)}' has not been registered with Grasshopper as a kind of curve, and therefore cannot be used in computations. It is possible the type is defined in a plug-in which is currently not loaded.");
            }
        }

        public void VerifySurfaceAssistant(object value, out ISurfaceAssistant assistant)
        {
            if (value is null)
            {
                throw new VerificationException("Missing surface assistant for null value.", "Null values do not have a type and therefore cannot be associated with any surface assistant. This error is the result of a bug and should have been handled by the developer of the component.");
            }

            var type = value.GetType();
            assistant = TypeAssistantServer.FindSurfaceAssistantByType(type);
            if (assistant is null)
            {
                throw new VerificationException($"Missing surface assistant for value of type '{Format(type)}'.", $"The data type '{Format(type)}' has not been registered with Grasshopper as a kind of surface, and therefore cannot be used in computations. It is possible the type is defined in a plug-in which is currently not loaded.");
            }
        }

        /// <summary>
        /// Try to retrieve a typed assistant and if successful, verify that it supports transformations and then attempt to transform the data.
        /// </summary>
        /// <param name="pear">Data pear</param>
        /// <param name="transformation">Transformation to apply</param>
        /// <returns>Transformed pear or original pear if transformation wasn't supported.</returns>
        public IPear TryTransform(IPear pear, Transform transformation)
        {
            // An empty pear is returned untouched, without an error. A failed lookup or transform
            // returns the original pear and adds an error.
            if (pear.IsEmpty)
                return pear;

            var typeAssistant = TypeAssistantServer.FindByType(pear.Type);
            if (typeAssistant is null)
            {
                AddError("Unknown data type.", $"Data of type '{Types.Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' is unknown and cannot be modified.");
                return pear;
            }

            if (!typeAssistant.ZupportsTransform)
            {
                AddError("Untransformable data type.", $"Data of type '{Types.Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' cannot be transformed.");
                return pear;
            }

            // The transform is normalised once and used on both the item and its metadata, so the
            // two stay consistent.
            transformation = transformation.ToTransform();
            var transformedObject = typeAssistant.Transform(pear.Item, transformation);
            if (transformedObject is null)
            {
                AddError("Untransformable data type.", $"Data of type '{Types.Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' could not be transformed.");
                return pear;
            }

            var transformedMeta = pear.Meta?.Transform(transformation);
            return Garden.IPear(transformedObject, transformedMeta);
        }

        /// <summary>
        /// Try to retrieve a typed assistant and if successful, verify that it supports transformations and then attempt to transform the data.
        /// </summary>
        /// <param name="pear">Data pear</param>
        /// <param name="deformation">Transformation to apply</param>
        /// <returns>Transformed pear or original pear if transformation wasn't supported.</returns>
        public IPear TryTransform(IPear pear, Deform deformation)
        {
            if (pear.IsEmpty)
                return pear;

            object transformedObject;
            // A deform applied to a deform value is composed instead of evaluated, and no type
            // assistant is consulted on that path.
            if (pear.Item is Deform src)
                transformedObject = new CombinedDeform(src, deformation);
            else
            {
                var typeAssistant = TypeAssistantServer.FindByType(pear.Type);
                if (typeAssistant is null)
                {
                    AddError("Unknown data type.", $"Data of type '{Types.Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' is unknown and cannot be modified.");
                    return pear;
                }

                if (!typeAssistant.ZupportsDeform)
                {
                    AddError("Undeformable data type.", $"Data of type '{Types.Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' cannot be deformed.");
                    return pear;
                }

                transformedObject = typeAssistant.Deform(pear.Item, deformation.ToMorph());
                if (transformedObject is null)
                {
                    AddError("Undeformable data type.", $"Data of type '{Types.Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' could not be deformed.");
                    return pear;
                }
            }

            var transformedMeta = pear.Meta?.Transform(deformation.ToMorph());
            return Garden.IPear(transformedObject, transformedMeta);
        }

        public void VerifyDomain(double t, (double Min, double Max) interval, string name)
        {
            // NaN fails every comparison, so without this check it would pass both bound tests
            // below.
            if (double.IsNaN(t))
                throw new VerificationException(name.ToWordCase() + " is an invalid number.", $"Invalid numbers are by definition never within a numeric range.");
            if (t < interval.Min)
                throw new VerificationException(name.ToWordCase() + " must be equal to or larger than " + Format(interval.Min) + ".", $"The value of the {name} parameter must be in the {Format(interval)} interval.");
            if (t > interval.Max)
                throw new VerificationException(name.ToWordCase() + " must be equal to or smaller than " + Format(interval.Max) + ".", $"The value of the {name} parameter must be in the {Format(interval)} interval.");
        }

        public void VerifyDomain(int t, (int Min, int Max) interval, string name)
        {
            if (t < interval.Min)
                throw new VerificationException($"{name.ToWordCase()} must be equal to or larger than {interval.Min}.", $"The value of the {name} parameter must be in the {Format(interval)} interval.");
            if (t > interval.Max)
                throw new VerificationException($"{name.ToWordCase()} must be equal to or smaller than {interval.Max}.", $"The value of the {name} parameter must be in the {Format(interval)} interval.");
        }

        /// <summary>
        /// Verify the validity of a normalised unit vector, throw a <see cref="VerificationException"/> if anything is wrong.
        /// </summary>
        /// <param name="value">Candidate value.</param>
        /// <param name="name">Name of the value being tested.</param>
        public void VerifyUnitVector(ref Vector3d value, string name)
        {
            // Unitize changes value in place on success. Failure is then explained as NaN first,
            // then near-zero length, then unknown.
            if (value.Unitize())
                return;

            if (double.IsNaN(value.X) || double.IsNaN(value.Y) || double.IsNaN(value.Z))
            {
                throw new VerificationException($"Invalid vectors cannot be normalised.", $"{name.ToWordCase()} vector contains one or more invalid components and therefore cannot be normalised.");
            }

            if (value.Length < 1e-128)
            {
                throw new VerificationException($"Zero-length vectors cannot be normalised.", $"{name.ToWordCase()} vector has zero length and therefore cannot be normalised.");
            }

            throw new VerificationException($"Vector cannot be normalised.", $"{name.ToWordCase()} vector could not be normalised for unknown reasons.");
        }

        /// <summary>
        /// Generic verification method that is used to check that two values are different within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        public void VerifyNonEqual(double a, double b, string nameA, string nameB)
        {
            VerifyNonEqual(a, b, 1e-16, nameA, nameB);
        }

        /// <summary>
        /// Generic verification method that is used to check that two values are different within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="δ">Maximum absolute tolerance that <paramref name="a"/> and <paramref name="b"/> may be equal at.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        public void VerifyNonEqual(double a, double b, double δ, string nameA, string nameB)
        {
            // A strict comparison is used, so values exactly δ apart pass.
            if (Math.Abs(b - a) < δ)
                throw new VerificationException(nameA.ToWordCase() + " and " + nameB + " may not be equal within tolerance.", $"The absolute difference between {nameA} and {nameB} must exceed {Format(δ)}.");
        }

        /// <summary>
        /// Generic verification method that is used to check that two values are different within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        public void VerifyNonEqual(int a, int b, string nameA, string nameB)
        {
            if (a == b)
                throw new VerificationException(nameA.ToWordCase() + " and " + nameB + " may not be equal.", $"The absolute difference between {nameA} and {nameB} must exceed zero.");
        }

        /// <summary>
        /// Generic verification method that is used to check that two points are not coincident within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        public void VerifyNonCoincident(Point2d a, Point2d b, string nameA, string nameB)
        {
            VerifyNonCoincident(a, b, 1e-32, nameA, nameB);
        }

        /// <summary>
        /// Generic verification method that is used to check that two points are not coincident within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="tolerance">Maximum distance that <paramref name="a"/> and <paramref name="b"/> may be coincident at. Chebyshev distance for <see cref="Point2d"/> and <see cref="Point3d"/> is used.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        public void VerifyNonCoincident(Point2d a, Point2d b, double tolerance, string nameA, string nameB)
        {
            VerifyNonCoincident(a.To3d(), b.To3d(), tolerance, nameA, nameB);
        }

        /// <summary>
        /// Generic verification method that is used to check that two points are not coincident within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        public void VerifyNonCoincident(Point3d a, Point3d b, string nameA, string nameB)
        {
            VerifyNonCoincident(a, b, 1e-32, nameA, nameB);
        }

        /// <summary>
        /// Generic verification method that is used to check that two points are not coincident within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="tolerance">Maximum distance that <paramref name="a"/> and <paramref name="b"/> may be coincident at. Chebyshev distance for <see cref="Point2d"/> and <see cref="Point3d"/> is used.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        public void VerifyNonCoincident(Point3d a, Point3d b, double tolerance, string nameA, string nameB)
        {
            // EpsilonEquals compares each coordinate separately, which makes this a Chebyshev
            // test.
            if (a.EpsilonEquals(b, tolerance))
                throw new VerificationException(nameA.ToWordCase() + " and " + nameB + " may not be coincident.", $"The Chebyshev distance between {nameA} and {nameB.ToWordCase()} must exceed {Format(tolerance)}.");
        }

        /// <summary>
        /// Generic verification method that is used to check that three points are not colinear within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="c">C value.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        /// <param name="nameC">Name of C value.</param>
        public void VerifyNonColinear(Point3d a, Point3d b, Point3d c, string nameA, string nameB, string nameC)
        {
            VerifyNonColinear(a, b, c, 1e-32, nameA, nameB, nameC);
        }

        /// <summary>
        /// Generic verification method that is used to check that three points are not colinear within κ
        /// absolute tolerance. To determine whether a <see cref="VerificationException"/> is thrown
        /// or an exception such as <see cref="ArgumentException"/> is directly thrown is the
        /// component developer's choice.
        /// </summary>
        /// <param name="a">A value.</param>
        /// <param name="b">B value.</param>
        /// <param name="c">C value.</param>
        /// <param name="tolerance">Maximum distance that <paramref name="a"/>, <paramref name="b"/> and <paramref name="c"/> may be colinear at.</param>
        /// <param name="nameA">Name of A value.</param>
        /// <param name="nameB">Name of B value.</param>
        /// <param name="nameC">Name of C value.</param>
        public void VerifyNonColinear(Point3d a, Point3d b, Point3d c, double tolerance, string nameA, string nameB, string nameC)
        {
            // Coincidence is ruled out first, because with two equal points each line-distance
            // check becomes degenerate.
            VerifyNonCoincident(a, b, tolerance, nameA, nameB);
            VerifyNonCoincident(a, c, tolerance, nameA, nameC);
            VerifyNonCoincident(b, c, tolerance, nameB, nameC);

            var dAbc = new Line(b, c).DistanceTo(a, false);
            var dBca = new Line(a, c).DistanceTo(b, false);
            var dCab = new Line(a, b).DistanceTo(c, false);

            // All three distances must be within tolerance to fail. A single large distance is
            // enough to count the points as non-colinear.
            if (dAbc <= tolerance && dBca <= tolerance && dCab <= tolerance)
                throw new VerificationException(nameA.ToWordCase() + ", " + nameB + " and " + nameC + " may not be colinear.", $"The distance between the points {nameA}, {nameB}, and {nameC} and the line segments implied by the other two must exceed {Format(tolerance)}.");
        }

        /// <summary>
        /// Verify that a vector is not zero length and throw a <see cref="VerificationException"/> if it is.
        /// </summary>
        /// <param name="vector">Candidate vector.</param>
        /// <param name="name">Name of the candidate.</param>
        public void VerifyNonZeroVector(Vector3d vector, string name)
        {
            if (vector.IsZero)
                throw new VerificationException("The " + name + " vector may not have zero-length.", $"At least one of the {name} vector components must be non zero.");
        }

        public void VerifyNonParallel(Vector3d a, Vector3d b, double tolerance, string nameA, string nameB)
        {
            // IsParallelTo returns 1 for parallel and -1 for antiparallel vectors, so any non-zero
            // result is rejected. The tolerance is taken in radians.
            var angle = a.IsParallelTo(b, tolerance);
            if (angle != 0)
                throw new VerificationException("The " + nameA + " and " + nameB + " vectors may not be (anti)parallel.", $"The angle between the {nameA} and {nameB} vectors must exceed {Format(Angle.FromRadians(tolerance).Degrees)}°.");
        }

        public void VerifyTwigLeafCount(ITwig twig, int minimum, int maximum, string name, string details = null)
        {
            VerifyCount(twig.LeafCount, minimum, maximum, name, details);
        }

        public void VerifyTwigItemCount(ITwig twig, int minimum, int maximum, string name, string details = null)
        {
            VerifyCount(twig.ItemCount, minimum, maximum, name, details);
        }

        private void VerifyCount(int count, int minimum, int maximum, string name, string details = null)
        {
            if (count < minimum)
            {
                var text = "Too few values in " + name + ".";
                if (details is null)
                {
                    if (minimum == 1)
                        details = $"The {name} input requires at least one value.";
                    else
                        details = $"The {name} input requires at least {minimum.ToEnglishNumeral()} values.";
                }

                throw new VerificationException(text, details);
            }

            if (count > maximum)
            {
                var text = "Too many values in " + name + ".";
                if (details is null)
                {
                    if (maximum == 1)
                        details = $"The {name} input allows for at most one value.";
                    else
                        details = $"The {name} input allows for at most {maximum.ToEnglishNumeral()} values.";
                }

                throw new VerificationException(text, details);
            }
        }

        public void VerifyEqualTwigLeafCount(ITwig a, ITwig b, string nameA, string nameB)
        {
            VerifyEqualCount(a.LeafCount, b.LeafCount, nameA, nameB);
        }

        public void VerifyEqualTwigItemCount(ITwig a, ITwig b, string nameA, string nameB)
        {
            VerifyEqualCount(a.ItemCount, b.ItemCount, nameA, nameB);
        }

        private void VerifyEqualCount(int aCount, int bCount, string nameA, string nameB)
        {
            if (aCount == bCount)
                return;

            var text = $"Value mismatch between the {nameA} and {nameB} inputs.";
            var details = $"There must be a 1:1 bijection between the values in the {nameA} and {nameB} inputs.";

            throw new VerificationException(text, details);
        }

        public void VerifyNonEmpty(string text, string name)
        {
            if (string.IsNullOrEmpty(text))
                throw new VerificationException($"{name.ToWordCase()} may not be empty.", $"{name.ToWordCase()} must contain at least one textual character.");
        }

        public void VerifyNonEmpty(Array array, string name)
        {
            if (array is null || array.Length == 0)
                throw new VerificationException($"{name.ToWordCase()} may not be empty.", $"{name.ToWordCase()} must contain at least one value.");
        }

        public void RectifyPositive(ref int t, string name)
        {
            // Zero and negative values become 1, with a warning.
            if (t > 0)
                return;

            t = 1;
            AddWarning($"The {name} input must be a positive integer.", $"The value of {name} must be strictly larger than zero.");
        }

        /// <summary>
        /// The default lower limit is SignificantlyPositive, 1e-6, so zero or tiny values rise to
        /// 1e-6.
        /// </summary>
        public void RectifyPositive(ref double t, string name)
        {
            RectifyPositive(ref t, SignificantlyPositive, name);
        }

        public void RectifyPositive(ref double t, double limit, string name)
        {
            if (double.IsNaN(t))
            {
                t = limit;
                AddWarning($"The {name} input may not be an invalid number.", $"The value of {name} must be larger than or equal to {Format(limit)}.");
                return;
            }

            if (t < limit)
            {
                t = limit;
                AddWarning($"The {name} input must be a positive number.", $"The value of {name} must be larger than or equal to {Format(limit)}.");
            }
        }

        public void RectifyNonNegative(ref int t, string name)
        {
            if (t >= 0)
                return;

            t = 0;
            AddWarning($"The {name} value is an invalid n.", $"The value of {name} must be equal to or larger than zero.");
        }

        public void RectifyNonNegative(ref double t, string name)
        {
            if (double.IsNaN(t))
            {
                t = 0;
                AddWarning($"The {name} input may not be an invalid number.", $"The value of {name} must be larger than or equal to zero.");
                return;
            }

            if (t < 0)
            {
                t = 0;
                AddWarning($"The {name} input may not be a negative number.", $"The value of {name} must be larger than or equal to zero.");
            }
        }

        public void RectifyDomain(ref int t, (int Min, int Max) interval, string name)
        {
            if (t < interval.Min)
            {
                AddWarning(name.ToWordCase() + " must be equal to or larger than " + Format(interval.Min) + ".", $"The value of the {name} parameter will be limited to the {Format(interval)} interval.");
                t = interval.Min;
            }
            else if (t > interval.Max)
            {
                AddWarning(name.ToWordCase() + " must be equal to or smaller than " + Format(interval.Max) + ".", $"The value of the {name} parameter will be limited to the {Format(interval)} interval.");
                t = interval.Max;
            }
        }

        public void RectifyDomain(ref double t, (double Min, double Max) interval, string name)
        {
            // NaN is set to the interval minimum, while out-of-range values are clamped to the
            // nearer bound.
            if (double.IsNaN(t))
            {
                t = interval.Min;
                AddWarning(name.ToWordCase() + " is an invalid number.", $"Invalid numbers are always converted into the smallest allowed number.");
            }
            else if (t < interval.Min)
            {
                AddWarning(name.ToWordCase() + " must be equal to or larger than " + Format(interval.Min) + ".", $"The value of the {name} parameter will be limited to the {Format(interval)} interval.");
                t = interval.Min;
            }
            else if (t > interval.Max)
            {
                AddWarning(name.ToWordCase() + " must be equal to or smaller than " + Format(interval.Max) + ".", $"The value of the {name} parameter will be limited to the {Format(interval)} interval.");
                t = interval.Max;
            }
        }

        public void RectifyLessThan(ref int a, int b, string nameA, string nameB)
        {
            if (a >= b)
            {
                AddWarning(nameA.ToWordCase() + " must be strictly less than " + nameB + ".", $"The value of the {nameA} parameter will be set to the {nameB} value minus one.");
                // With b equal to int.MinValue, b - 1 wraps around to int.MaxValue.
                a = b - 1;
            }
        }

        public void RectifyLessThan(ref double a, double b, string nameA, string nameB)
        {
            if (a >= b)
            {
                AddWarning(nameA.ToWordCase() + " must be strictly less than " + nameB + ".", $"The value of the {nameA} parameter will be set to the number directly preceding the {nameB} value.");
                // Prev gives the nearest representable double below b, so a becomes strictly less
                // than b with the smallest possible change.
                a = b.Prev();
            }
        }

        public void RectifyLessThanOrEqualTo(ref int a, int b, string nameA, string nameB)
        {
            if (a > b)
            {
                AddWarning(nameA.ToWordCase() + " must be less than or equal to " + nameB + ".", $"The value of the {nameA} parameter will be made equal to the {nameB} value.");
                a = b;
            }
        }

        public void RectifyLessThanOrEqualTo(ref double a, double b, string nameA, string nameB)
        {
            if (a > b)
            {
                AddWarning(nameA.ToWordCase() + " must be less than or equal to " + nameB + ".", $"The value of the {nameA} parameter will be made equal to the {nameB} value.");
                a = b;
            }
        }

#pragma warning disable key1001
        public void RectifyEnum<T>(ref int value, T fallback, string name, string kind) where T : Enum
        {
            if (!Enum.IsDefined(typeof(T), value))
            {
                // This assumes the enum's underlying type is int; the unboxing cast throws for any
                // other underlying type.
                value = (int) (object) fallback;
                AddWarning($"{name.ToWordCase()} is not one of the known types of {kind}.", $"The {name} value will default back to {fallback}.");
            }
        }
#pragma warning restore key1001
#endregion

    }
}
