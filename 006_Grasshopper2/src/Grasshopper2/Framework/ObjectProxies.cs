/*
 * Keeps a process-wide registry of object proxies keyed by IO id, plus a map of Grasshopper 1
 * migrators and a map of pin type ids, all held in concurrent dictionaries. RegisterObject,
 * RegisterProxy and RegisterMigrator fill these maps, and RemoveUninstalledObjects prunes proxies
 * whose plugin is no longer loaded. Lookups, search and the Chapter/Section browsing tree read
 * snapshots of the proxy map and skip proxies from fleeting plugins through IsBrowsable. It also
 * maps type constraints to standard parameter ids and merges several parameters into one
 * overlapping parameter that combines their names, info and flags.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Coordinates;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Random;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.TabbedPanel;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Grasshopper2.Framework
{
    public static class ObjectProxies
    {
        /// <summary>
        /// Proxy registry keyed by IO id. Enumerating Values on a ConcurrentDictionary yields a
        /// snapshot, so readers can iterate while registration runs elsewhere.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, ObjectProxy> _proxies
          = new ConcurrentDictionary<Guid, ObjectProxy>();

        /// <summary>
        /// Migrators keyed by their Grasshopper1Id. The first registration for an id wins and later
        /// ones are rejected with a warning.
        /// </summary>
        internal static readonly ConcurrentDictionary<Guid, object> _migrators
          = new ConcurrentDictionary<Guid, object>();

        /// <summary>
        /// Maps the IO id of each registered pin object to its PinTypeId. An entry is written only
        /// after its proxy has been added successfully.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, Guid> _pins
          = new ConcurrentDictionary<Guid, Guid>();

        /// <summary>
        /// Gets the number of loaded object proxies.
        /// </summary>
        public static int Count => _proxies.Count;

        /// <summary>
        /// Determine if a GUID is a known object.
        /// </summary>
        public static bool IsKnownId(Guid id) => _proxies.ContainsKey(id);

        /// <summary>
        /// Find a proxy object by identifier.
        /// </summary>
        public static ObjectProxy? FindById(Guid id)
        {
            // Unknown ids, including Guid.Empty unless something registered under it, give null.
            if (_proxies.TryGetValue(id, out ObjectProxy proxy))
                return proxy;

            return null;
        }

        /// <summary>
        /// Find a proxy object by type.
        /// </summary>
        public static ObjectProxy? FindByType(Type type)
        {
            // Linear scan with exact type equality, so a subclass of a registered type does not
            // match. If several proxies share a type, whichever one enumeration yields first is
            // returned.
            foreach (var proxy in _proxies.Values)
            {
                if (proxy.Type == type)
                    return proxy;
            }

            return null;
        }

        /// <summary>
        /// Tries to emit an object proxy and cast it to <typeparamref name="T"/>.
        /// </summary>
        public static T? TryEmit<T>(Guid ioid) where T : IDocumentObject
        {
            var proxy = FindById(ioid);
            // Checks assignability against the proxy's type before calling Emit, so no instance is
            // created for a proxy of the wrong kind.
            if (proxy is not null && typeof(T).IsAssignableFrom(proxy.Type))
            {
                var emitted = proxy.Emit();
                // The emitted instance is checked again; if it is not a T, default (null) is
                // returned instead.
                if (emitted is T casted)
                    return casted;
            }

            return default;
        }

        /// <summary>
        /// Gets a standard parameter identifier for a particular type constraint.
        /// </summary>
        public static Guid StandardParameterIoId(Type? constraint)
        {
            // Matching uses exact type equality, so derived types do not match their base. A
            // NurbsCurve constraint skips the Curve line and falls through to GenericParameter,
            // and a null constraint matches nothing and also falls through.
            if (constraint == typeof(Fraction)) return IO.GetIoId(typeof(NumericParameter));
            if (constraint == typeof(Curve)) return IO.GetIoId(typeof(CurveParameter));
            if (constraint == typeof(Surface)) return IO.GetIoId(typeof(SurfaceParameter));

            if (constraint == typeof(object)) return IO.GetIoId(typeof(GenericParameter));
            if (constraint == typeof(bool)) return IO.GetIoId(typeof(BooleanParameter));
            if (constraint == typeof(int)) return IO.GetIoId(typeof(IntegerParameter));
            if (constraint == typeof(double)) return IO.GetIoId(typeof(NumberParameter));
            if (constraint == typeof(System.Numerics.Complex)) return IO.GetIoId(typeof(ComplexParameter));
            if (constraint == typeof(Angle)) return IO.GetIoId(typeof(AngleParameter));
            if (constraint == typeof(Function)) return IO.GetIoId(typeof(FunctionParameter));
            if (constraint == typeof(Interval)) return IO.GetIoId(typeof(IntervalParameter));
            if (constraint == typeof(DiscreteDistribution)) return IO.GetIoId(typeof(DiscreteDistributionParameter));
            if (constraint == typeof(ContinuousDistribution)) return IO.GetIoId(typeof(ContinuousDistributionParameter));
            if (constraint == typeof(RandomEngine)) return IO.GetIoId(typeof(RandomParameter));
            if (constraint == typeof(DateTime)) return IO.GetIoId(typeof(DateTimeParameter));
            if (constraint == typeof(TimeSpan)) return IO.GetIoId(typeof(TimeSpanParameter));
            if (constraint == typeof(string)) return IO.GetIoId(typeof(TextParameter));
            if (constraint == typeof(Guid)) return IO.GetIoId(typeof(GuidParameter));
            if (constraint == typeof(Language)) return IO.GetIoId(typeof(LanguageParameter));
            if (constraint == typeof(Colour)) return IO.GetIoId(typeof(ColourParameter));
            if (constraint == typeof(Gradient)) return IO.GetIoId(typeof(GradientParameter));
            if (constraint == typeof(MetaData)) return IO.GetIoId(typeof(MetaDataParameter));
            if (constraint == typeof(MetaName)) return IO.GetIoId(typeof(MetaNameParameter));
            if (constraint == typeof(Path)) return IO.GetIoId(typeof(PathParameter));
            if (constraint == typeof(Site)) return IO.GetIoId(typeof(SiteParameter));
            if (constraint == typeof(NTuple)) return IO.GetIoId(typeof(TupleParameter));

            if (constraint == typeof(Point2d)) return IO.GetIoId(typeof(Point2Parameter));
            if (constraint == typeof(Point3d)) return IO.GetIoId(typeof(Point3Parameter));
            if (constraint == typeof(NPoint)) return IO.GetIoId(typeof(PointNParameter));
            if (constraint == typeof(Vector3d)) return IO.GetIoId(typeof(VectorParameter));
            if (constraint == typeof(Plane)) return IO.GetIoId(typeof(PlaneParameter));
            if (constraint == typeof(Field)) return IO.GetIoId(typeof(FieldParameter));
            if (constraint == typeof(Field)) return IO.GetIoId(typeof(FieldParameter));
            if (constraint == typeof(Transform)) return IO.GetIoId(typeof(TransformParameter));
            if (constraint == typeof(Deform)) return IO.GetIoId(typeof(DeformParameter));

            if (constraint == typeof(Line)) return IO.GetIoId(typeof(LineParameter));
            if (constraint == typeof(Polyline)) return IO.GetIoId(typeof(PolylineParameter));
            if (constraint == typeof(Rectangle3d)) return IO.GetIoId(typeof(RectangleParameter));
            if (constraint == typeof(Triangle)) return IO.GetIoId(typeof(TriangleParameter));
            if (constraint == typeof(Circle)) return IO.GetIoId(typeof(CircleParameter));
            if (constraint == typeof(Arc)) return IO.GetIoId(typeof(ArcParameter));
            if (constraint == typeof(CurveLocus)) return IO.GetIoId(typeof(CurveLocusParameter));
            if (constraint == typeof(Region)) return IO.GetIoId(typeof(RegionParameter));

            if (constraint == typeof(Box)) return IO.GetIoId(typeof(BoxParameter));
            if (constraint == typeof(Sphere)) return IO.GetIoId(typeof(SphereParameter));
            if (constraint == typeof(Tube)) return IO.GetIoId(typeof(TubeParameter));
            if (constraint == typeof(SurfaceLocus)) return IO.GetIoId(typeof(SurfaceLocusParameter));

            if (constraint == typeof(Mesh)) return IO.GetIoId(typeof(MeshParameter));
            if (constraint == typeof(TextDot)) return IO.GetIoId(typeof(TextDotParameter));
            if (constraint == typeof(MeshFace)) return IO.GetIoId(typeof(MeshFacetParameter));

            if (constraint == typeof(Graph)) return IO.GetIoId(typeof(GraphParameter));

            // Fallback.
            return IO.GetIoId(typeof(GenericParameter));
        }

        /// <summary>
        /// Gets a standard parameter identifier for a collection of parameters.
        /// </summary>
        public static Guid StandardParameterIoId(IEnumerable<IParameter> parameters)
        {
            // Each parameter's type is assigned straight to a TypeOverlap through its conversion
            // from Type, and later types are folded in with Include.
            TypeOverlap? typeOverlap = null;

            foreach (var p in parameters)
            {
                if (p is null) continue;

                Type? parameterType;
                // These three parameter kinds are mapped to fixed types rather than their
                // constraint, so that StandardParameterIoId(Type) maps them back to the same kind.
                // For example, two NumericParameters give Fraction and therefore the
                // NumericParameter id.
                if (p is NumericParameter)
                    parameterType = typeof(Fraction);
                else if (p is CurveParameter)
                    parameterType = typeof(Curve);
                else if (p is SurfaceParameter)
                    parameterType = typeof(Surface);
                else
                    parameterType = p.GetTypeConstraint();

                if (typeOverlap is null)
                    typeOverlap = parameterType;
                else
                    typeOverlap.Include(parameterType);
            }

            // An empty sequence, or one with only null entries, gives the GenericParameter id.
            if (typeOverlap is null)
                return StandardParameterIoId(typeof(object));

            // A common type with no entry in the table above resolves to GenericParameter.
            var commonType = typeOverlap.CommonType;
            return StandardParameterIoId(commonType);
        }

        /// <summary>
        /// Create an appropriate <see cref="IParameter"/> that can be used in place of a collection of <paramref name="parameters"/>.
        /// </summary>
        public static IParameter CreateOverlappingParameter(IEnumerable<IParameter> parameters)
        {
            // Accumulators for the merged parameter. Each one stays null until the first non-null
            // parameter seeds it.
            string? name = null;
            string? info = null;
            string? fallback = null;
            bool acceptMeshes = false;
            NumericFilter exoticFilter = NumericFilter.None;
            TypeOverlap? typeOverlap = null;

            foreach (var p in parameters)
            {
                if (p is null) continue;

                Type? parameterType;
                if (p is CurveParameter)
                {
                    parameterType = typeof(Curve);
                }
                else if (p is SurfaceParameter surfaceParameter)
                {
                    parameterType = typeof(Surface);
                    // The flag is OR-ed, so the merged parameter accepts meshes if any surface
                    // parameter among the inputs did.
                    acceptMeshes |= surfaceParameter.AcceptMeshes;
                }
                else if (p is NumericParameter numParameter)
                {
                    parameterType = typeof(Fraction);
                    // Exotic filters are combined bitwise, so every filter flag set on any numeric
                    // input carries over.
                    exoticFilter |= numParameter.ExoticFilter;
                }
                else
                {
                    parameterType = p.GetTypeConstraint();
                }

                if (typeOverlap is null)
                    typeOverlap = parameterType;
                else
                    typeOverlap.Include(parameterType);

                // Names are joined with commas and case-insensitive duplicates are dropped. For
                // example, "Curve", "curve", "Plane" gives "Curve,Plane".
                if (name is null)
                    name = p.Nomen.Name;
                else
                    name = AppendPartial(name, p.Nomen.Name, ',');

                if (info is null)
                {
                    info = p.Nomen.Info;
                }
                else
                {
                    // The first letter of each later info text is lowered so it reads on after the
                    // "Also, " prefix inserted below. "Curves to join." then "Curves to trim."
                    // becomes "Curves to join." + newline + "Also, curves to trim.".
                    string separated = p.Nomen.Info;
                    if (!string.IsNullOrEmpty(separated))
                        separated = char.ToLowerInvariant(separated[0]) + separated.Substring(1);
                    info = AppendPartial(info, separated, '⁂'); // This is a magic character,
                    // it is replaced with a line break once all parameters have been processed.
                    // This allows line breaks to be post-fixed, as they come out nicely this way,
                    // rather than with a blank line separating the two parameters.
                }

                // The fallback name combines each parameter's UserName the same way the names are
                // combined.
                if (fallback is null)
                    fallback = p.UserName;
                else
                    fallback = AppendPartial(fallback, p.UserName, ',');
            }

            IParameter overlapping;
            // No non-null parameters at all: a generic parameter with fixed names is used, and
            // anything accumulated is discarded.
            if (typeOverlap is null)
            {
                overlapping = new GenericParameter();
                fallback = "Vl";
                name = "Value";
                info = "Values.";
            }
            else
            {
                // TryEmit gives null when the standard id has no registered proxy or emits the
                // wrong kind; a GenericParameter is used then.
                overlapping = TryEmit<IParameter>(StandardParameterIoId(typeOverlap.CommonType))
                           ?? new GenericParameter();
            }

            // Every separator placed by AppendPartial between info texts becomes a line break plus
            // "Also, ".
            info = info!.Replace("⁂", Environment.NewLine + "Also, ");

            overlapping.ModifyNameAndInfo(name, info);
            overlapping.FallbackName = fallback;
            // Mesh and filter flags are applied only when the emitted parameter is of that kind.
            // If the common type ended up elsewhere, the gathered flags are dropped.
            if (overlapping is SurfaceParameter srf)
                srf.AcceptMeshes = acceptMeshes;
            else if (overlapping is NumericParameter num)
                num.ExoticFilter = exoticFilter;

            return overlapping;
        }

        /// <summary>
        /// Append <paramref name="fragment"/> to <paramref name="text"/>, unless it's already
        /// present in <paramref name="text"/>.
        /// </summary>
        private static string AppendPartial(string text, string fragment, char separator)
        {
            // Empty or null fragments leave the text unchanged, and an empty text is replaced by
            // the fragment without any separator.
            if (string.IsNullOrEmpty(fragment))
                return text;

            if (string.IsNullOrEmpty(text))
                return fragment;

            bool include = true;

            // Only whole separated pieces count as present, compared case-insensitively. With text
            // "Curves", the fragment "Curve" is still appended, giving "Curves,Curve".
            foreach (var part in text.Split(separator))
            {
                if (string.Equals(part, fragment, StringComparison.InvariantCultureIgnoreCase))
                {
                    include = false;
                    break;
                }
            }

            if (include)
                text = text + separator + fragment;

            return text;
        }

        /// <summary>
        /// Describe an object proxy using a turn of phrase.
        /// </summary>
        /// <param name="id">The proxy identifier.</param>
        /// <param name="name">Description of the name.</param>
        /// <param name="type">Description of the type.</param>
        /// <param name="fallback">
        /// If no valid proxy could be found, this fallback text will be returned.
        /// </param>
        public static string? Describe(Guid id, NameDescription name, TypeDescription type, string? fallback = null)
        {
            // An unknown id returns the caller's fallback, which may be null.
            var proxy = FindById(id);
            if (proxy is null)
                return fallback;

            var phrase = new System.Text.StringBuilder();

            // Name values not listed here write nothing. The type part that follows then starts
            // without a leading space.
            switch (name)
            {
                case NameDescription.NormalLowerCase:
                    phrase.Append(proxy.Nomen.Name.ToLowerInvariant());
                    break;
                case NameDescription.NormalWordCase:
                    phrase.Append(Prose.ToWordCase(proxy.Nomen.Name));
                    break;
                case NameDescription.QuotedLowerCase:
                    phrase.Append("'" + proxy.Nomen.Name.ToLowerInvariant() + "'");
                    break;
                case NameDescription.QuotedWordCase:
                    phrase.Append("'" + Prose.ToWordCase(proxy.Nomen.Name) + "'");
                    break;
            }

            // A space is added only if a name was written. Type values not listed add nothing, so
            // the result can be an empty string. A component named "Curve Length" with
            // QuotedLowerCase and NormalLowerCase gives "'curve length' component".
            switch (type)
            {
                case TypeDescription.NormalLowerCase:
                    if (phrase.Length > 0) phrase.Append(" ");
                    phrase.Append(DescribeType(proxy.Type).ToLowerInvariant());

                    break;
                case TypeDescription.NormalUpperCase:
                    if (phrase.Length > 0) phrase.Append(" ");
                    phrase.Append(Prose.ToWordCase(DescribeType(proxy.Type)));

                    break;
            }

            return phrase.ToString();
        }

        private static string DescribeType(Type type)
        {
            // The namespace test comes first, so types under Parameters.Special are called
            // "object" even if they implement IParameter. The null-forgiving operator assumes
            // every registered type has a namespace.
            if (type.Namespace!.Contains("Parameters.Special")) return "object";
            if (typeof(IParameter).IsAssignableFrom(type)) return "parameter";
            if (typeof(Component).IsAssignableFrom(type)) return "component";
            return "object";
        }

        /// <summary>
        /// Enumerates all known object proxies.
        /// To obtain an instance of an object, call <see cref="ObjectProxy.Emit"/>.
        /// </summary>
        public static IEnumerable<ObjectProxy> Proxies
        {
            get
            {
                // Snapshot of all proxies. When no fleeting plugins exist, the array is returned
                // as is with no filtering pass.
                var all = _proxies.Values.ToArray();
                if (!FleetingPlugins.Any) return all;

                var filtered = new List<ObjectProxy>(all.Length);

                foreach (var proxy in all)
                {
                    if (IsBrowsable(proxy))
                        filtered.Add(proxy);
                }

                return filtered;
            }
        }

        internal static bool IsBrowsable(ObjectProxy? proxy)
        {
            if (proxy is null)
                return false;
            // Proxies from fleeting plugins are hidden from browsing; proxy.Plugin is dereferenced
            // and must not be null.
            return !FleetingPlugins.IsFleeting(proxy.Plugin.Id);
        }

        /// <summary>
        /// Also enumerates all known pins.
        /// </summary>
        public static IEnumerable<(Guid ioId, Guid pinId)> Pins
        {
            get
            {
                // Keys and values are read as two separate snapshots, so a concurrent add between
                // them can make the lengths differ. The read is retried once; if the lengths still
                // differ, nothing is yielded.
                var ios = _pins.Keys.ToArray();
                var pins = _pins.Values.ToArray();

                if (ios.Length != pins.Length)
                {
                    // Concurrent stuff may get poked in here.
                    ios = _pins.Keys.ToArray();
                    pins = _pins.Values.ToArray();
                }

                if (ios.Length != pins.Length)
                    yield break;

                // Pairs are formed by index, which relies on both snapshots reflecting the same
                // dictionary state. As an iterator, this runs only when the caller enumerates, not
                // when the property is read.
                for (int i = 0; i < ios.Length; i++)
                {
                    yield return (ios[i], pins[i]);
                }
            }
        }

        /// <summary>
        /// Gets the default grouping and ordering rules for components in the canvas.
        /// </summary>
        public static Rules DefaultRules
        {
            get
            {
                // The resource is located, read and parsed again on every get. Parse diagnostics
                // are discarded, and the null-forgiving operators assume the resource exists.
                var path = Folders.TryFindResourceUri(null, "DefaultComponentLayout.txt")!;
                var str = Folders.GetResourceAsString(null, path);
                return Rules.FromString(str!, out _);
            }
        }

        /// <summary>
        /// Adds a new object instance to the proxy list. To access the object proxy, use <see cref="FindById"/>.
        /// </summary>
        /// <param name="objectType">The type to register. Must have a liminal constructor.</param>
        /// <param name="plugin">The plugin that is registering this object.</param>
        public static bool RegisterObject(Type objectType, Plugin plugin)
        {
            bool debug = false;

            Guid ioId = default;
            try
            {
                // A false result from TryGetIoId ends registration quietly. A conflicting id
                // throws below but is caught and logged, so the caller gets false instead of an
                // exception.
                if (!IO.TryGetIoId(objectType, out ioId)) // Will throw exception.
                    return false;

                if (_proxies.ContainsKey(ioId)) // This should not crash LoadingContext.
                    throw new Exception($"Object '{objectType.Name}' cannot be loaded since it has a conflicting id: {ioId}");

                // The stopwatch covers only the constructor call. A construction slower than 20 ms
                // is logged at Timer level.
                var sw = new Stopwatch();
                sw.Start();

                // Components are built with the optimised-constructor flag on unless they carry
                // DoNotOptimiseConstructor. The finally block resets it to false on every exit
                // path, including early returns and exceptions, so constructions outside
                // registration get full initialisation.
                if (typeof(Component).IsAssignableFrom(objectType))
                {
                    if (DoNotOptimiseConstructorAttribute.IsAttached(objectType))
                        Component._optimiseConstuctor.Value = false;
                    else
                        Component._optimiseConstuctor.Value = true;
                }

                // Requires a parameterless constructor. Exceptions thrown inside the constructor
                // arrive wrapped in a TargetInvocationException, which is why the catch block
                // unwraps InnerException.
                var instance = Activator.CreateInstance(objectType);

                var ts = sw.Elapsed;
                if (ts.TotalMilliseconds > 20.0)
                    Logger.Add(Level.Timer,
                    $"Initial construction of '{objectType}' took {ts.TotalMilliseconds:0} milliseconds.");

                // An instance that is not an IDocumentObject is discarded and registration returns
                // false.
                if (instance is IDocumentObject obj)
                {
                    var oneWord = new ObjectProxy(obj, plugin);
                    // TryAdd can still fail if another thread added the same id after the
                    // ContainsKey check; the result is then false without an exception.
                    if (_proxies.TryAdd(ioId, oneWord))
                    {
                        if (instance is IPin pinInstance)
                            _pins[ioId] = pinInstance.PinTypeId;

                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Add(ex, nameof(RegisterObject) + "()");

                // The inner exception, when present, is the one thrown by the object's own
                // constructor.
                var exception = ex.InnerException ?? ex;

                if (debug)
                {
                    RhinoApp.WriteLine("------------------------------------------------------------------------------------------------------");
                    RhinoApp.WriteLine($"The component of type '{objectType.Name}' from assembly '{plugin.Assembly.GetName().Name}' threw an exception during loading.");
                    RhinoApp.WriteLine($"Exception type: {exception.GetType().Name}");
                    RhinoApp.WriteLine($"Exception info: {exception.Message}");
                    RhinoApp.WriteLine("It is possible that this is caused by the component not correctly handling optimised initialisation,");
                    RhinoApp.WriteLine("which is used only during plugin loading, and which omits the input and output parameters in order");
                    RhinoApp.WriteLine("to speed up the loading process.");
                    RhinoApp.WriteLine("If this is the case, you can amend your constructor code to take into account the fact that the 'Parameters'");
                    RhinoApp.WriteLine("field will be null sometimes, or you can attach the 'DoNotOptimiseConstructor' attribute to your component,");
                    RhinoApp.WriteLine("which will prevent optimised loading.");
                    RhinoApp.WriteLine("");
                }

                return false;
            }
            finally
            {
                Component._optimiseConstuctor.Value = false;
            }
        }

        /// <summary>
        /// Registers a new migrator.
        /// </summary>
        public static bool RegisterMigrator(object? migrator)
        {
            // Null, non-IMigrateBase objects and duplicate ids all give false rather than
            // throwing.
            if (migrator is null) return false;

            try
            {
                if (migrator is not IMigrateBase migratorBase)
                    return false;

                var gh1Id = migratorBase.Grasshopper1Id;

                // The first migrator for a Grasshopper 1 id stays registered. The lookup below
                // only names it for the warning, with generic text if it disappeared in between.
                if (!_migrators.TryAdd(gh1Id, migrator))
                {
                    string existing;
                    if (_migrators.TryGetValue(gh1Id, out var alreadyRegistered))
                        existing = alreadyRegistered.GetType().FullName!;
                    else
                        existing = "another migrator";

                    Logger.Add(Level.Warning,
                    $"Migrator {migrator.GetType().FullName} for Grasshopper 1 id '{gh1Id}' was ignored, as {existing} is registered for it already.");
                    return false;
                }

                return true;
            }
            catch
            {
                // Any exception, for example one thrown by the Grasshopper1Id getter, is swallowed
                // and reported as false.
                return false;
            }
        }

        /// <summary>
        /// Registers a new migrator type.
        /// </summary>
        public static bool RegisterMigrator(Type migratorType)
        {
            // Both checks run before construction, so types lacking an accessible empty
            // constructor or not implementing IMigrateBase are never instantiated.
            if (!migratorType.HasEmptyAccessibleConstructor())
                return false;
            if (!typeof(IMigrateBase).IsAssignableFrom(migratorType))
                return false;

            try
            {
                var migrator = Activator.CreateInstance(migratorType);
                return RegisterMigrator(migrator);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Registers a prebuilt proxy under its own Id, unlike RegisterObject, which derives the
        /// key from the type's IO id. Proxies that are null, have no plugin or have an empty id are
        /// rejected.
        /// </summary>
        public static bool RegisterProxy(ObjectProxy? objectProxy)
        {
            if (objectProxy is null) return false;
            if (objectProxy.Plugin is null) return false;
            if (objectProxy.Id == Guid.Empty) return false;

            if (_proxies.TryAdd(objectProxy.Id, objectProxy))
            {
                // A pin instance is emitted only to read its PinTypeId, and only for proxies whose
                // type implements IPin.
                if (typeof(IPin).IsAssignableFrom(objectProxy.Type))
                {
                    if (objectProxy.Emit() is IPin pinInstance)
                        _pins[objectProxy.Id] = pinInstance.PinTypeId;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes proxies whose plugin id is not in PluginServer's loaded plugins and returns how
        /// many were removed. The two sets cache each plugin's verdict, so the loaded list is
        /// scanned at most once per distinct plugin. For example, three proxies of an unloaded
        /// plugin cause one scan and a result of 3.
        /// </summary>
        internal static int RemoveUninstalledObjects()
        {
            var isKnownPlugin = new HashSet<Guid>();
            var isUnknownPlugin = new HashSet<Guid>();
            int count = 0;

            // Iterating an array snapshot lets entries be removed from the dictionary during the
            // loop.
            foreach (var kvp in _proxies.ToArray())
            {
                Guid pluginId = kvp.Value.Plugin.Id;
                if (isKnownPlugin.Contains(pluginId))
                    continue;

                if (isUnknownPlugin.Contains(pluginId))
                {
                    if (_proxies.TryRemove(kvp.Key, out _))
                        count++;
                    continue;
                }

                bool known = false;
                foreach (var plugin in PluginServer.State.LoadedPlugins)
                {
                    if (plugin.Id == pluginId)
                    {
                        known = true;
                        isKnownPlugin.Add(pluginId);
                        break;
                    }
                }

                if (!known)
                {
                    isUnknownPlugin.Add(pluginId);
                    if (_proxies.TryRemove(kvp.Key, out _))
                        count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Substring pairs: a proxy whose lowercase name contains the first word is also scored
        /// with the second word substituted, so a query for the second word can still find it.
        /// </summary>
        private static readonly (string gh1, string gh2)[] _Gh1ToGh2Dictionary = new[] {
            ("interval", "domain"),
            ("dissect", "deconstruct")
        };

        /// <summary>
        /// Sanitises a search query and isolates it into fragments.
        /// </summary>
        public static string[] SanitiseSearchQuery(string query, out bool includeHidden, out bool includeObsolete)
        {
            includeHidden = false;
            includeObsolete = false;

            // Blank or whitespace-only input gives no fragments, with both flags false.
            if (string.IsNullOrWhiteSpace(query))
                return Array.Empty<string>();

            // Trimming first lets a prefix after leading spaces still be recognised. A '#' prefix
            // turns on hidden results, '!' turns on hidden and obsolete results, and the prefix
            // character is removed before splitting.
            query = query.Trim();

            char firstLetter = query[0];

            if (firstLetter == '#')
            {
                includeHidden = true;
                query = query.Substring(1);
            }
            else if (firstLetter == '!')
            {
                includeHidden = true;
                includeObsolete = true;
                query = query.Substring(1);
            }

            // Runs of whitespace give no empty fragments. "!  curve length" gives ["curve",
            // "length"] with both flags set, and "#" alone gives an empty array.
            return query.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Searches through loaded object proxies and registers as many results as possible to <paramref name="results"/>.
        /// </summary>
        public static void Search(string[] queryFragments, bool includeHidden, bool includeObsolete, Maths.MaximumSearchMultiple<object> results)
        {
            foreach (var op in _proxies.Values)
            {
                // Obsolete and hidden-rank proxies are skipped unless requested. Fleeting-plugin
                // proxies are skipped too unless includeHidden is set, so the '#' prefix also
                // reveals them.
                if (op.Obsolete && !includeObsolete)
                    continue;

                if (op.Nomen.Rank == Rank.Hidden && !includeHidden) continue;
                if (!includeHidden && !IsBrowsable(op)) continue;

                var valence = op.SearchableNomen.Valence(queryFragments);

                var lowerName = op.SearchableNomen.Name.ToLowerInvariant();

                // For each matching pair, an alternate lowercase Nomen with the substitution in
                // both name and info is scored, and the higher valence is kept. A query "domain"
                // can then match a name containing "interval".
                foreach (var (gh1, gh2) in _Gh1ToGh2Dictionary)
                {
                    if (lowerName.Contains(gh1))
                    {
                        var lowerInfo = op.SearchableNomen.Info.ToLowerInvariant();
                        var alt = new Nomen(
                          lowerName.Replace(gh1, gh2), lowerInfo.Replace(gh1, gh2),
                          op.Nomen.Chapter, op.Nomen.Section, op.Nomen.Slot, op.Nomen.Rank, null);

                        var alt_vl = alt.Valence(queryFragments);
                        if (alt_vl.Valence > valence.Valence)
                            valence = alt_vl;
                    }
                }

                // Every proxy that passed the filters is offered to results with its best score;
                // results decides which ones it keeps.
                results.Consider(valence.Valence, op);
            }
        }

        /// <summary>
        /// Enumerates all chapters that have one or more proxies.
        /// </summary>
        public static IEnumerable<Chapter> Chapters
        {
            get
            {
                // The set keeps each chapter title of browsable proxies once. The titles are
                // sorted with the default string comparer, and fresh Chapter objects are yielded
                // on each enumeration.
                var chapters = new HashSet<string>();

                foreach (var proxy in _proxies.Values)
                {
                    if (!IsBrowsable(proxy)) continue;
                    chapters.Add(proxy.Nomen.Chapter);
                }

                var sorted = chapters.ToArray();
                Array.Sort(sorted);
                foreach (var chapter in sorted)
                    yield return new Chapter(chapter);
            }
        }

        /// <summary>
        /// An ObjectProxies chapter.
        /// </summary>
        public class Chapter
        {
            internal Chapter(string title)
            {
                ChapterTitle = title;
            }

            /// <summary>
            /// Chapter title.
            /// </summary>
            public string ChapterTitle { get; }

            /// <summary>
            /// Enumerates all sections that have one or more proxies.
            /// </summary>
            public IEnumerable<Section> Sections
            {
                get
                {
                    // The set tracks sections already seen while the list keeps them for sorting.
                    // Chapter titles are matched with ordinal comparison.
                    var chapters = new HashSet<string>();
                    var secArray = new List<string>();

                    foreach (var proxy in _proxies.Values)
                    {
                        if (!IsBrowsable(proxy)) continue;
                        if (string.Equals(ChapterTitle, proxy.Nomen.Chapter, StringComparison.Ordinal))
                        {
                            if (chapters.Add(proxy.Nomen.Section))
                                secArray.Add(proxy.Nomen.Section);
                        }
                    }

                    secArray.Sort();
                    foreach (var section in secArray)
                        yield return new Section(ChapterTitle, section);
                }
            }
        }

        /// <summary>
        /// An ObjectProxies section.
        /// </summary>
        public class Section
        {
            internal Section(string chapter, string section)
            {
                ChapterTitle = chapter;
                SectionName = section;
            }

            /// <summary>
            /// The chapter to which this section belongs.
            /// </summary>
            public string ChapterTitle { get; }

            /// <summary>
            /// The name of the section.
            /// </summary>
            public string SectionName { get; }

            /// <summary>
            /// Enumerates the proxies that belong to this section and chapter.
            /// </summary>
            public IEnumerable<ObjectProxy> Proxies
            {
                get
                {
                    // Parallel lists of proxies and their SortKeys. Array.Sort(keys, items) then
                    // orders the proxies by key, and proxies with equal keys may come out in any
                    // order, since that sort is not stable.
                    var objShort = new List<ObjectProxy>();
                    var secShort = new List<string>();
                    foreach (var proxy in _proxies.Values)
                    {
                        if (!IsBrowsable(proxy)) continue;
                        if (String.Equals(ChapterTitle, proxy.Nomen.Chapter, StringComparison.Ordinal) &&
                            String.Equals(SectionName, proxy.Nomen.Section, StringComparison.Ordinal))
                        {
                            objShort.Add(proxy);
                            secShort.Add(proxy.Nomen.SortKey);
                        }
                    }
                    var objArr = objShort.ToArray();
                    var secArr = secShort.ToArray();
                    Array.Sort(secArr, objArr);
                    foreach (var proxy in objArr)
                        yield return proxy;
                }
            }
        }
    }
}
