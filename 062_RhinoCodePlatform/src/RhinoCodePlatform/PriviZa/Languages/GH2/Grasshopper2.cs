using System;
using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using GrasshopperIO;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Languages.GH2.Converters;

namespace RhinoCodePlatform.PriviZa.Languages.GH2
{
    /// <summary>
    /// Registers Grasshopper 2 archives as a script language whose code objects never compile or
    /// run anything; the class mainly serves as the lookup point for parameter value converters.
    /// </summary>
    public sealed class Grasshopper2 : Language<Grasshopper2Code>
    {
        /// <summary>
        /// Gets the <see cref="Grasshopper2"/> type converter for the specified ID.
        /// </summary>
        /// <param name="guid">The ID of the converter to look for.</param>
        public static IParamValueConverter GetConverter(Guid guid)
        {
            // first iterate GH2 types
            foreach (var converter in GetConverters())
                if (converter.Id.Id == guid)
                    return converter;

            // try our special converters
            if (TryGetSpecialConverter(guid, out var c))
                return c;

            // then attempt RC's
            if (RhinoCode.ParamConverters.TryGetConverter(guid, out var cc) && IsGH2Converter(cc))
                return cc;

            // return pear for unknown
            return PearConverter;
        }
        
        public static IParamValueConverter GetConfiguredPythonConverter()
        {
            // An empty hint in the script configuration means no default was chosen, so Python
            // falls back to the dynamic converter instead of the pear fallback that GetConverter
            // returns for unknown IDs.
            return Guid.Empty == ScriptConfigs.Current.DefaultPythonHint
                ? PythonDynamicConverter
                : GetConverter(ScriptConfigs.Current.DefaultPythonHint);
        }

        /// <summary>
        /// Returns the first converter in language order whose target type matches, so earlier
        /// entries win when two converters share a type. Python float also matches requests for
        /// float, since it replaces the double converter for Python.
        /// </summary>
        public static bool TryGetConverter(LanguageSpec langSpec, Type type, out IParamValueConverter converter)
        {
            converter = null;
            // Pear comes first in this sequence, so a request for its target type always resolves
            // to it before any typed converter.
            foreach (var conv in GetConverters(langSpec))
                if (conv.TargetType.Type == type || conv is PythonFloatConverter && type == typeof(float))
                {
                    converter = conv;
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Each check overwrites the result, so if two special converters ever shared an ID the
        /// later one in this list would be returned.
        /// </summary>
        public static bool TryGetSpecialConverter(Guid id, out IParamValueConverter converter)
        {
            converter = null;

            if (PearConverter.Id.Id == id)
                converter = PearConverter;
		
            if (CastConverter.Id.Id == id)
                converter = CastConverter;
            
            if (AnyStringConverter.Id.Id == id)
                converter = AnyStringConverter;
            
            if (AnyDoubleConverter.Id.Id == id)
                converter = AnyDoubleConverter;

            if (PythonDynamicConverter.Id.Id == id)
                converter = PythonDynamicConverter;
            
            if (PythonStringConverter.Id.Id == id)
                converter = PythonStringConverter;
            
            if (PythonFloatConverter.Id.Id == id)
                converter = PythonFloatConverter;
            
            return converter != null;
        }

        /// <summary>
        /// Only converters whose taxon family is "gh2" are accepted from the shared registry;
        /// others belong to different hosts and are ignored.
        /// </summary>
        private static bool IsGH2Converter(IParamValueConverter converter)
        {
            return converter.Id.Taxon.Family == "gh2";
        }
        
        /// <summary>
        /// Gets all global GH2 converters.
        /// </summary>
        /// <returns>Global GH2 converters.</returns>
        public static IEnumerable<IParamValueConverter> GetConverters()
        {
            // These IDs are persisted with script components to find their converters again, so
            // changing one breaks lookup of existing inputs, which then fall back to pear.
            yield return new BooleanConverter("System", Guid.Parse("84c89c5c-e63d-4019-89d0-6422d3852ae7"));
            yield return new IntConverter("System", Guid.Parse("5da5b599-5d98-461c-b1e8-5e99740b47ac"));
            yield return StringConverter;
            yield return DoubleConverter;
            yield return new TypeConverter<System.Numerics.Complex>("System", Guid.Parse("d91307e2-83c4-43a5-9fa5-184cb8372875"));
            yield return new TypeConverter<Guid>("System", Guid.Parse("234433b1-edbd-4a66-96cc-1a8f8003fb10"));
            yield return new TypeConverter<DateTime>("System", Guid.Parse("d44aa4ac-34fd-4818-987d-ad4b71e48343"));
            yield return new TypeConverter<System.Drawing.Color>("System", Guid.Parse("f8194b5f-193c-479b-ac1c-fbea07089929"));
            yield return FilePathConverter;
            yield return new TypeConverter<Rhino.Geometry.Point3d>("Rhino.A", Guid.Parse("4d6fd549-db29-4432-9abf-51e6638449a0"));
            yield return new TypeConverter<Rhino.Geometry.Vector3d>("Rhino.A", Guid.Parse("a3eacd3b-2ba8-426d-b2f5-b75541fe5216"));
            yield return new TypeConverter<Rhino.Geometry.Plane>("Rhino.A", Guid.Parse("bcb1b91c-4531-439e-bada-32e940f94ad7"));
            yield return new TypeConverter<Rhino.Geometry.Interval>("Rhino.A", Guid.Parse("1d99fe78-dae2-409f-a9bd-80aed89fadb2"));
            yield return new TypeConverter<Rhino.Geometry.Box>("Rhino.A", Guid.Parse("7e6a6a2f-d0dc-4177-bb05-767d11947cd8"));
            yield return new TypeConverter<Rhino.Geometry.Transform>("Rhino.A", Guid.Parse("5474dbe6-f5e9-445a-b0b4-dc81018742fc"));
            yield return new QuaternionConverter("Rhino.A", Guid.Parse("13c81105-a985-4f9a-bb4e-ca7bf0a5f579"));
            yield return new TypeConverter<Rhino.Geometry.Line>("Rhino.B", Guid.Parse("8bae5236-c7f7-48c1-bd35-f8ebedf5c214"));
            yield return new TypeConverter<Rhino.Geometry.Circle>("Rhino.B", Guid.Parse("1a5c9e30-4b72-4f68-9d13-8e27a0c6f4b1"));
            yield return new TypeConverter<Rhino.Geometry.Arc>("Rhino.B", Guid.Parse("244aac52-e947-47a7-97f5-ef86ac714486"));
            yield return new TypeConverter<Rhino.Geometry.Polyline>("Rhino.B", Guid.Parse("cf16ef04-ddc9-45f7-9566-b738ac3d5665"));
            yield return new TypeConverter<Rhino.Geometry.Rectangle3d>("Rhino.B", Guid.Parse("20bd69c2-7e2a-4ec2-b7d9-c46707846ae4"));
            yield return new TypeConverter<Rhino.Geometry.GeometryBase>("Rhino.C", Guid.Parse("700540f5-aefb-41e1-be28-dc07ba9ee4a2"));
            yield return new TypeConverter<Rhino.Geometry.Curve>("Rhino.C", Guid.Parse("38993b9f-4881-4e43-8894-a9bda0fae458"));
            yield return new TypeConverter<Rhino.Geometry.Mesh>("Rhino.C", Guid.Parse("903a67b8-99aa-49e6-a9cc-f6a3ab0c2ecf"));
            yield return new TypeConverter<Rhino.Geometry.Surface>("Rhino.C", Guid.Parse("248e869d-49b1-465d-a8db-afb5cee45f08"));
            yield return new TypeConverter<Rhino.Geometry.Extrusion>("Rhino.C", Guid.Parse("6c89085f-a47f-4c53-b350-0f8d4d5dbe2b"));
            yield return new TypeConverter<Rhino.Geometry.SubD>("Rhino.C", Guid.Parse("21594519-6044-463b-ac53-70a8a9ff620e"));
            yield return new TypeConverter<Rhino.Geometry.Brep>("Rhino.C", Guid.Parse("faf48e9c-4c0e-43e0-a47a-21f8ad4a61a9"));
            yield return new TypeConverter<Rhino.Geometry.PointCloud>("Rhino.C", Guid.Parse("e2da875c-8e8f-49e0-bfa3-76c68b3d8393"));
            yield return new TypeConverter<Rhino.Geometry.Hatch>("Rhino.C", Guid.Parse("3713a683-794d-4c0b-b99d-da38958d3fc4"));
            yield return new TypeConverter<Rhino.Geometry.TextDot>("Rhino.C", Guid.Parse("81114b86-7fd3-48d2-b5cd-6c3cbe229dde"));
            yield return new TypeConverter<Rhino.Geometry.TextEntity>("Rhino.C", Guid.Parse("81ccf00d-46c3-498d-862a-c6a77521d4d7"));
            yield return new TypeConverter<Rhino.Geometry.Leader>("Rhino.C", Guid.Parse("c70010c9-f308-4a8b-84ea-24892f73aa24"));
			
            // attempt to add commonly known converters
            foreach (var conv in RhinoCode.ParamConverters.WherePasses(IsGH2Converter))
                yield return conv;
        }

        
        /// <summary>
        /// Gets all GH2 converters with support for the given language.
        /// </summary>
        /// <param name="langSpec">The language to get the converters for.</param>
        public static IEnumerable<IParamValueConverter> GetConverters(LanguageSpec langSpec)
        {
            // Pear is yielded before the null check, so even a null language spec gets the
            // pass-through converter.
            yield return PearConverter;
            
            if (langSpec is null) yield break;
            // Python gets its own dynamic, string and float converters; Any-language specs get the
            // untyped string and double variants instead of the strict ones.
            bool isPython = LanguageSpec.Python.Matches(langSpec);

            if (isPython)
                yield return PythonDynamicConverter;
            
            // Global converters are re-enumerated per call, so new instances are created each time
            // for the inline entries above; compare converters by Id rather than by reference.
            foreach (var conv in GetConverters())
                if (LanguageSpec.Any == langSpec) // special cases for untyped, but any languages
                    if (conv is StringConverter)
                        yield return AnyStringConverter;
                    else if (conv is DoubleConverter)
                        yield return AnyDoubleConverter;
                    else
                        yield return conv;
                else if (isPython)
                    if (conv is StringConverter)
                        yield return PythonStringConverter;
                    else if (conv is DoubleConverter)
                        yield return PythonFloatConverter;
                    else
                        yield return conv;
                else // rest of the converters
                    yield return conv;
        }
        
        /// <summary>
        /// Resolves the document's file to an absolute URI. Documents without a saved path, or
        /// whose path cannot be normalized, yield false and a null URI.
        /// </summary>
        public static bool TryGetDocumentUri(Document document, out Uri storageUri)
        {
            storageUri = null;
            if (document?.File?.HasPath is true)
            {
                try
                {
                    // GetFullPath throws for malformed, overlong or unsupported paths; those cases
                    // are caught below and treated as no location.
                    var uri = System.IO.Path.GetFullPath(document.File.Path).ToUri(null);
                    if (uri != null)
                    {
                        storageUri = uri;
                        return true;
                    }
                }
                catch (ArgumentException){}
                catch (System.IO.PathTooLongException){}
                catch (NotSupportedException){}
            }

            return false;
        }
        /// <summary>
        /// The assemblies defining IParameter and IWriter are referenced so scripts can compile
        /// against Grasshopper 2 parameters and the IO writer types.
        /// </summary>
        public static IEnumerable<CompileReference> GetGrasshopperReferences()
        {
            yield return CompileReference.FromAssembly(typeof(IParameter));
            yield return CompileReference.FromAssembly(typeof(IWriter));
        }

        public override Grasshopper2Code CreateCode()
        {
            return new Grasshopper2Code(this);
        }

        /// <summary>
        /// Archives cannot act as libraries, so both library factories reject every call.
        /// </summary>
        public override LanguageStoredLibrary CreateLibrary(Uri uri)
        {
            throw new NotSupportedException();
        }

        public override LanguageSourceLibrary CreateLibrary(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The ID and version here feed the specifier below, which matches any 2.x version of this
        /// ID.
        /// </summary>
        public override LanguageIdentity Id { get; } = new LanguageIdentity("Grasshopper", "teltera.gh2.grasshopper", new Version(2, 0));

        public override LanguageCapabilities Capabilities { get; } = LanguageCapabilities.Execution.WithEditor(EditorKind.Custom);

        /// <summary>
        /// Files with the ghz extension are routed to this language.
        /// </summary>
        public override IEnumerable<ILanguageSpecifier> Specifiers { get; } = new ILanguageSpecifier[]
        {
            new StorageExtensionLanguageSpecifier("Grasshopper 2 Archive (*.ghz)", "ghz", new LanguageSpec("*.gh2.grasshopper", "2.*"))
        };
        
        /// <summary>
        /// The special generic converter to pass through any values to load type converters.
        /// </summary>
        public static IParamValueConverter PearConverter { get; } = new PearConverter();
        
        /// <summary>
        /// Attempts to cast objects using the <see cref="Converters"/> if source type is not a match.
        /// </summary>
        public static IParamValueConverter CastConverter { get; } = new CastConverter();
        
        /// <summary>
        /// Always returns a string representation of the object, even if there is no convertor available.
        /// </summary>
        public static IParamValueConverter AnyStringConverter { get; } = new AnyStringConverter("System", Guid.Parse("2d4f8b17-6c93-4a05-8e71-b3c05a9f4d28"));
        
        /// <summary>
        /// Converter for numeric inputs of untyped languages.
        /// </summary>
        public static IParamValueConverter AnyDoubleConverter { get; } = new AnyDoubleConverter("System", Guid.Parse("f0a3c62e-95b8-41d7-a4e6-7c218de3b95f"));
        
        /// <summary>
        /// Converts all double-like values to either <see cref="double"/> or nothing.
        /// </summary>
        public static IParamValueConverter DoubleConverter { get; } = new DoubleConverter("System", Guid.Parse("9c1e5f4b-3a86-4d27-8e05-2f7b41c9d6e3"));
        
        /// <summary>
        /// Converts all string-like values to <see cref="string"/> or nothing.
        ///  <see cref="AnyStringConverter"/> for converting anything to string.
        /// </summary>
        public static IParamValueConverter StringConverter { get; } = new StringConverter("System", Guid.Parse("10271694-bbb4-46b9-a144-07c2b8073107"));
        
        /// <summary>
        /// Returns the input value as a file path or nothing if invalid.
        /// File paths - that are URIs - are passed as <see cref="Uri"/> to the source script.
        /// These point to local and URL files.
        /// <para>
        /// Use <see cref="Uri.IsFile"/> to determine if the returned value points to a (local) file.
        /// Use <see cref="Uri.AbsoluteUri"/> property to get a string of the path.
        /// Use <see cref="Uri.LocalPath"/> property to get the absolute path of local file.</para>
        /// </summary>
        public static IParamValueConverter FilePathConverter { get; } = new FilePathConverter("System", Guid.Parse("3f70b8c2-6d19-4e83-a25f-9c04ed1b7a56"));

        /// <summary>
        /// The default converter for Python. Performs automatic conversions based on known-types.
        /// </summary>
        public static IParamValueConverter PythonDynamicConverter { get; } = new PythonDynamicConverter("Python", Guid.Parse("fc07fe44-500c-4825-8e9f-0a867679e935"));
        
        /// <summary>
        /// Parses any input value to strings for Python inputs.
        /// </summary>
        public static IParamValueConverter PythonStringConverter { get; } = new PythonStringConverter("Python", Guid.Parse("47b9e105-8f3c-4a6d-b2e8-503f1c7ad964"));

        /// <summary>
        /// Parses any input value to floats for Python inputs.
        /// </summary>
        public static IParamValueConverter PythonFloatConverter { get; } = new PythonFloatConverter("Python", Guid.Parse("8e6d024a-1fb7-4c58-93a0-6d84f5e2c713"));
    }

    /// <summary>
    /// The runtime container type of GH2 compiled versions.
    /// </summary>
    public sealed class Grasshopper2Code : Code
    {
        /// <summary>
        /// Only ExpireCache resets this, and nothing here assigns it, so IsCached reports false
        /// unless the base class or another member sets it.
        /// </summary>
        private Document _cache;

        /// <inheritdoc />
        public Grasshopper2Code(ILanguage lang) : base(lang)
        {
        }

        /// <summary>
        /// Streams, compile and execute are no-ops; running such code completes at once with no
        /// output.
        /// </summary>
        protected override void BeginStreams(RunContext context)
        {
        }

        protected override void EndStreams(RunContext context)
        {
        }
        
        public override bool IsCached()
        {
            return _cache != null;
        }

        public override bool IsCached(BuildContext context)
        {
            return IsCached();
        }

        public override void ExpireCache()
        {
            _cache = null;
        }

        /// <summary>
        /// Tracing is unsupported, so attaching a tracer to this code throws.
        /// </summary>
        protected override void BeginTrace(IExecTracer tracer)
        {
            throw new NotSupportedException();
        }

        protected override void EndTrace()
        {
            throw new NotSupportedException();
        }

        protected override void Compile(BuildContext context)
        {
        }

        protected override System.Threading.Tasks.Task ExecuteAsync(RunContext context)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override void Execute(RunContext context)
        {
        }
    }
}
