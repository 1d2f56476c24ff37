using System.Reflection;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Languages.GH1.Converters;
using RhinoCodePlatform.PriviZa.Languages.GH1.Params;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.PriviZa.Languages.GH1;

/// <summary>
/// Custom Language class for Grasshopper 1 scripts.
/// </summary>
public sealed class Grasshopper1 : Language<Grasshopper1Code>
{

 #region POST

  public static IParamValueConverter GooConverter { get; } = new GooConverter();
  public static IParamValueConverter CastConverter { get; } = new CastConverter();
  public static IParamValueConverter AnyStringConverter { get; } = new AnyStringConverter();
  public static IParamValueConverter AnyDoubleConverter { get; } = new AnyDoubleConverter();
  public static IParamValueConverter DoubleConverter { get; } = new DoubleConverter();
  public static IParamValueConverter StringConverter { get; } = new StringConverter();
  public static IParamValueConverter PythonDynamicConverter { get; } = new PythonDynamicConverter();
  public static IParamValueConverter PythonStringConverter { get; } = new PythonStringConverter();
  public static IParamValueConverter PythonFloatConverter { get; } = new PythonFloatConverter();
  public static IEnumerable<IParamValueConverter> GetConverters()
  {
    yield return new BooleanConverter();
    yield return new IntConverter();
    yield return new StringConverter();
    yield return new DoubleConverter();
    yield return new ComplexConverter();
    yield return new DateTimeConverter();
    yield return new ColorConverter();
    yield return new FilePathConverter();

    yield return new Point3dConverter();
    yield return new Point3dListConverter();
    yield return new Vector3dConverter();
    yield return new PlaneConverter();
    yield return new IntervalConverter();
    yield return new UVIntervalConverter();
    yield return new GuidConverter();
    yield return new BoxConverter();
    yield return new TransformConverter();

    yield return new LineConverter();
    yield return new CircleConverter();
    yield return new ArcConverter();

    yield return new CurveConverter();
    yield return new PolylineConverter();
    yield return new Rectangle3dConverter();

    // Meshes
    yield return new MeshConverter();

    // Breps
    yield return new SurfaceConverter();
    yield return new ExtrusionConverter();
    yield return new SubDConverter();
    yield return new BrepConverter();

    // Other Geometry
    yield return new PointCloudConverter();
    yield return new GeometryBaseConverter();
    yield return new HatchConverter();
    yield return new TextDotConverter();
    yield return new TextEntityConverter();
    yield return new LeaderConverter();

    // Also yield registered converters that are explicitly GH1
    foreach (var converter in RhinoCode.ParamConverters.WherePasses(IsGH1Converter))
    {
      yield return converter;
    }
  }

  /// <summary>
  /// GooConverter always comes first, and for a null spec it is the only converter. For Python,
  /// PythonDynamicConverter comes next, ahead of every type-specific converter.
  /// </summary>
  public static IEnumerable<IParamValueConverter> GetConverters(LanguageSpec spec)
  {
    yield return GooConverter;
    if (spec is null)
      yield break;

    var isPython = LanguageSpec.Python.Matches(spec);
    if (isPython)
    {
      yield return PythonDynamicConverter;
    }

    foreach (var converter in GetConverters())
    {
      // The Any spec swaps StringConverter and DoubleConverter for their Any variants and passes
      // the others through unchanged. The Python branch below is never reached for this spec.
      if (LanguageSpec.Any == spec)
      {
        // Replace specific converters with any variants
        if (converter is StringConverter)
        {
          yield return AnyStringConverter;
          continue;
        }

        if (converter is DoubleConverter)
        {
          yield return AnyDoubleConverter;
          continue;
        }

        yield return converter;
        continue;
      }

      // For Python, string and double are replaced by the Python variants, keeping their position
      // in the sequence.
      if (isPython)
      {
        // Use float converter for python float/int 
        if (converter is StringConverter)
        {
          yield return PythonStringConverter;
          continue;
        }

        if (converter is DoubleConverter)
        {
          yield return PythonFloatConverter;
          continue;
        }

        yield return converter;
        continue;
      }

      // Yield all, so anything specified but not available inherits GooConverter
      yield return converter;
    }
  }

  /// <summary>
  /// Lookup order is known converters, then special converters, then registered GH1 converters.
  /// Registered ones are also yielded by GetConverters, so the last lookup only matches a
  /// registered id that is not GH1. An unknown or empty guid falls back to GooConverter, so this
  /// never returns null.
  /// </summary>
  public static IParamValueConverter GetConverter(Guid guid)
  {
    // Check all known converters first
    foreach (var converter in GetConverters())
    {
      if (converter.Id.Id == guid)
        return converter;
    }

    // Check for special converters
    if (TryGetSpecialConverter(guid, out var special))
      return special;

    // Check for GH1 registered converter with guid
    if (RhinoCode.ParamConverters.TryGetConverter(guid, out var registered) && IsGH1Converter(registered))
      return registered;

    // Return GooConverter as next best option
    return GooConverter;
  }

  public static IParamValueConverter GetConfiguredPythonConverter()
  {
    // An empty guid in the settings means no configured hint, and the dynamic converter is used.
    var configurableValue = ScriptConfigs.Current.DefaultPythonHint;
    return configurableValue == Guid.Empty
      ? PythonDynamicConverter
      : GetConverter(configurableValue);
  }

  /// <summary>
  /// Attempts to get and converter declared for a type that also meet the language spec.
  /// </summary>
  public static bool TryGetConverter(LanguageSpec spec, Type type, out IParamValueConverter converter)
  {
    converter = null;
    // The first match in GetConverters(spec) order wins. Because GooConverter is yielded first,
    // its TargetType takes precedence over any later converter that declares the same type.
    foreach (var candidate in GetConverters(spec))
    {
      // PythonFloatConverter also accepts float, so a float type resolves to it for Python even
      // though its TargetType differs.
      if (candidate.TargetType.Type == type || candidate is PythonFloatConverter && type == typeof(float))
      {
        converter = candidate;
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Attempts to get a special converter by spec id (used internally).
  /// </summary>
  public static bool TryGetSpecialConverter(Guid id, out IParamValueConverter converter)
  {
    converter = null;
    // Every check runs without an early exit, so if two special converters shared an id, the later
    // assignment would win.
    if (GooConverter.Id.Id == id) converter = GooConverter;
    if (CastConverter.Id.Id == id) converter = CastConverter;
    if (AnyStringConverter.Id.Id == id) converter = AnyStringConverter;
    if (AnyDoubleConverter.Id.Id == id) converter = AnyDoubleConverter;
    if (PythonDynamicConverter.Id.Id == id) converter = PythonDynamicConverter;
    if (PythonStringConverter.Id.Id == id) converter = PythonStringConverter;
    if (PythonFloatConverter.Id.Id == id) converter = PythonFloatConverter;

    return converter is not null;
  }

  private static bool IsGH1Converter(IParamValueConverter converter) => converter.Id.Taxon.Family == "gh1";

  #endregion

  #region PRE

  /// <summary>
  /// Indicates whether Grasshopper plugins are being loaded (or the component server is not available yet).
  /// </summary>
  public static bool IsLoadingPlugins => !Instances.IsComponentServer || Instances.ComponentServer.IsLoading;

  /// <summary>
  /// Loads a Grasshopper plugin assembly (GHA) dynamically into the Grasshopper ComponentServer.
  /// </summary>
  public static bool TryLoadGHA(Assembly gha, GH_GuidConflictSolution solution)
  {
    try
    {
      LoadGHA(gha, solution);
      return true;
    }
    catch (Exception ex)
    {
      // Any exception, including a missing internal ParseGHA method, is logged and reported as
      // false rather than thrown.
      RhinoCode.Logger.Error($"Failed to load GHA from {gha.Location}: {ex}");
      return false;
    }
  }

  // Calls the internal ComponentServer.ParseGHA(asm...) that accepts the Assembly, and then updates the RibbonUI.
  public static void LoadGHA(Assembly asm, GH_GuidConflictSolution solution)
  {
    // It is internal, so signature could change, but it is unlikely
    var parseGhaMethod = Instances.ComponentServer.GetType().GetMethod(
      "ParseGHA",
      BindingFlags.Instance | BindingFlags.NonPublic,
      null,
      new[]
      {
        typeof(Assembly),
        typeof(string),
        typeof(GH_LoadingMechanism),
        typeof(GH_GuidConflictSolution),
        typeof(bool)
      },
      null);

    // Invoke throws a NullReferenceException if the reflected method is not found. TryLoadGHA
    // catches it.
    var _ = parseGhaMethod.Invoke(Instances.ComponentServer, new object[] { asm, string.Empty, (GH_LoadingMechanism)2, solution, true });

    // The ribbon is refreshed only after parsing, so components from the newly parsed assembly
    // appear in the toolbar.
    GH_ComponentServer.UpdateRibbonUI();
  }

  #endregion

  #region SHARED

  /// <summary>
  /// Translate Hosts/Others RCP DiagnosticSeverity levels to GH_RuntimeMessageLevel (used by remarks and runtime messages).
  /// </summary>
  public static GH_RuntimeMessageLevel GetRuntimeMessageLevel(DiagnosticSeverity severity) =>
    severity switch
    {
      DiagnosticSeverity.Warning => GH_RuntimeMessageLevel.Warning,
      DiagnosticSeverity.Info => GH_RuntimeMessageLevel.Remark,
      _ => GH_RuntimeMessageLevel.Error
    };

  /// <summary>
  /// GH definitions to be compiled along with every script.
  /// </summary>
  public static IEnumerable<CompileReference> GetGrasshopperReferences(TargetFramework _)
  {
    yield return CompileReference.FromAssembly(typeof(IGH_Param));
    yield return CompileReference.FromAssembly(typeof(GH_ISerializable));
  }

  /// <summary>
  /// Extracts a Grasshopper document from an archive state (as a <seealso cref="StorageState"/>.
  /// </summary>
  /// <exception cref="Exception">If the archive data is not a Grasshopper document.</exception>
  public static GH_Document ExtractDocument(StorageState storageState, bool silent = false) =>
    ExtractDocument(GH_ArchiveIO.ReadArchive(storageState), storageState.Uri, silent);

  /// <summary>
  /// Extracts a Grasshopper document from a GH archive.
  /// </summary>
  /// <exception cref="Exception">If the archive data is not a Grasshopper document.</exception>
  public static GH_Document ExtractDocument(GH_Archive archive, Uri storageUri = null, bool silent = false)
  {
    var document = new GH_Document();
    bool? originalDownloadPlugins = null;
    if (silent)
    {
      // Silent mode disables the plugin download prompt for the duration of the extraction. The
      // finally block restores the previous value even if ExtractObject throws.
      originalDownloadPlugins = CentralSettings.TryDownloadMissingPlugins;
      CentralSettings.TryDownloadMissingPlugins = false;
    }

    try
    {
      if (archive.ExtractObject(document, "Definition"))
      {
        // With no storage URI, FilePath becomes an empty string rather than null.
        document.FilePath = storageUri?.ToNormPath() ?? string.Empty;
        return document;
      }
    }
    catch
    {
      // On failure the half-built document is disposed before rethrowing, so callers never receive
      // or leak it.
      document.Dispose();
      throw;
    }
    finally
    {
      if (silent && originalDownloadPlugins.HasValue)
      {
        CentralSettings.TryDownloadMissingPlugins = originalDownloadPlugins.Value;
      }
    }

    // Reached when ExtractObject returns false without throwing. The finally block has already
    // restored the download setting.
    document.Dispose();
    throw new Exception("Unable to extract definition from archive");
  }

  public static bool TryExtractDocument(StorageState storageState, out GH_Document document, bool silent = false)
  {
    document = null;
    try
    {
      // ExtractDocument either returns a document or throws, so any failure, including a null
      // storage state, ends up as false with a null document.
      var otherDoc = ExtractDocument(storageState, silent);
      if (otherDoc is not null)
      {
        document = otherDoc;
        return true;
      }
    }
    catch
    {
      // ignored
    }

    return false;
  }

  public static bool TryExtractDocument(GH_Archive archive, Uri storageUri, out GH_Document document, bool silent = false)
  {
    document = null;
    try
    {
      var otherDoc = ExtractDocument(archive, storageUri, silent);
      if (otherDoc is not null)
      {
        document = otherDoc;
        return true;
      }
    }
    catch
    {
      // ignored
    }

    return false;
  }

  public static bool TryExtractDocument(GH_Archive archive, out GH_Document document, bool silent = false)
  {
    document = null;
    try
    {
      var otherDoc = ExtractDocument(archive, null, silent);
      if (otherDoc is not null)
      {
        document = otherDoc;
        return true;
      }
    }
    catch
    {
      // ignored
    }

    return false;
  }

  public static bool TryGetDocumentUri(GH_Document document, out Uri storageUri)
  {
    storageUri = null;
    // The document's own path is preferred. If it has none, the path of the document that owns it
    // is used, one level up only.
    if (document.FilePath.ToUri() is { } storageUriPath)
    {
      storageUri = storageUriPath;
      return true;
    }

    if (document.Owner?.OwnerDocument() is not { } otherDocument)
      return false;

    if (otherDocument.FilePath.ToUri() is { } otherStorageUriPath)
    {
      storageUri = otherStorageUriPath;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Whether a Grasshopper document has any contextual components, as when these are present it indicates
  /// use of an old comment-only format and means that existing initializer functionality should be used instead.
  /// </summary>
  public static bool HasAnyContextualComponents(GH_Document document) =>
    document.Objects.OfType<IGH_ContextualParameter>().Any();

  /// <summary>
  /// Retrieved the Grasshopper objects/plugins that are missing.
  /// </summary>
  /// <remarks>
  /// Only the id/name is provided (not target version), as a plugin may make target version changes that _should_ work,
  /// e.g. calls removed or signature added from deprecated to obsolete.
  /// </remarks>
  public static IEnumerable<PluginInfo> GetMissingPlugins(GH_Document document)
  {
    // Each plugin is reported once, no matter how many placeholders in the document refer to it.
    var seen = new HashSet<Guid>();
    foreach (var placeholder in document.Objects.OfType<IGH_PlaceholderObject>())
    {
      var info = placeholder.PluginInfo;
      if (!seen.Add(info.Id))
        continue;

      yield return new PluginInfo { Id = info.Id, Name = info.Name, Author = info.Author, Version = info.Version };
    }
  }

  /// <summary>
  /// Retrieve the inputs, parsing the document ordering primarily by Y then by X descending.
  /// </summary>
  public static IEnumerable<GH_ScriptParamCTX> GetInputs(GH_Document document, bool contextParams = true, bool legacyGroupParams = true)
  {
    // Objects are ordered top to bottom by bounds Y, and objects with the same Y are ordered right
    // to left. For example, an object at (10,0) comes before one at (0,0), and both come before
    // one at (5,5).
    foreach (var docObj in document.Objects.OrderBy(d => d.Attributes.Bounds.Y).ThenByDescending(d => d.Attributes.Bounds.X))
    {
      // Contextual output components are skipped here so they are never treated as inputs.
      if (IsContextualOutput(docObj))
        continue;

      // Essentially assumes first param is the intended one
      // NOTE: Supported for legacy (may have other uses), but is not created from new RC versions, use special contextual components instead.
      if (legacyGroupParams && docObj is GH_Group group && (group.NickName ?? string.Empty).Contains("RH_IN"))
      {
        // When legacy grouping is used, a group is handled entirely by this path, and the
        // contextual check below is skipped for it.
        foreach (var groupParam in CreateParamFromGroup(GH_ParameterSide.Input, group))
          yield return groupParam;
        continue;
      }

      // Revised interface, recognized by the new archive io.
      if (contextParams && docObj is IGH_ContextualParameter contextParam &&
        GH_ScriptParamCTX.TryCreate((IGH_Param)contextParam, out var param))
      {
        yield return param;
      }
    }
  }

  /// <summary>
  /// Retrieve the outputs, parsing the document objects in their own order.
  /// </summary>
  public static IEnumerable<GH_ScriptParamCTX> GetOutputs(GH_Document document, bool contextParams = true, bool legacyGroupParams = true)
  {
    // Outputs keep document object order, unlike inputs, which are sorted by position.
    foreach (var docObj in document.Objects)
    {
      // Supported for legacy (may have other uses), but is not created from new RC versions, use special contextual components instead.
      if (legacyGroupParams && docObj is GH_Group group && (group.NickName ?? string.Empty).Contains("RH_OUT"))
      {
        foreach (var groupParam in CreateParamFromGroup(GH_ParameterSide.Output, group))
          yield return groupParam;
        continue;
      }

      // Revised interface, recognized by the new archive io.
      if (contextParams && IsContextualOutput(docObj) &&
        GH_ScriptParamCTX.TryCreate(((GH_Component)docObj).Params.Input[0], out var param))
      {
        yield return param;
      }
    }
  }

  /// <summary>
  /// Retrieve the script archives from Grasshopper C# and VB.NET components.
  /// </summary>
  public static IEnumerable<IScriptArchive> GetScripts(GH_Document document)
  {
    // Revised Grasshopper definitions no longer contain scripts.
    // They are instead represented as context parameters.
    if (HasAnyContextualComponents(document))
      yield break;
    
    // The cast assumes every IScriptObject that has a script is also an IScriptComponent, and it
    // throws otherwise.
    foreach (var scriptObject in document.Objects.OfType<IScriptObject>().Where(so => so.HasScript))
    {
      yield return new Grasshopper1Script((IScriptComponent)scriptObject);
    }
  }

  /// <summary>
  /// Expires all contextual document objects.
  /// </summary>
  public static void ExpireCache(GH_Document document)
  {
    foreach (var contextObj in document.Objects.OfType<IGH_ContextualParameter2>())
    {
      contextObj.ClearContextualData();
    }
  }

  #endregion

  #region LANGUAGE

  public override LanguageIdentity Id { get; }

  public override LanguageCapabilities Capabilities { get; }

  public sealed override IEnumerable<ILanguageSpecifier> Specifiers { get; }

  public Grasshopper1(LanguageIdentity identity)
  {
    Capabilities = GrasshopperLoader.Grasshopper1Capabilities;
    Specifiers = GrasshopperLoader.Grasshopper1Specifiers;
    Id = identity;
  }

  public Grasshopper1Code CreateCode(GH_Archive archive) => new Grasshopper1Code(this, archive);

  public override Grasshopper1Code CreateCode() => new Grasshopper1Code(this);

  #endregion

  #region INTERNALS

  private static bool IsContextualOutput(IGH_DocumentObject docObject) => 
    docObject is not null && GH_ArchiveIO.IsContextOutput(docObject.ComponentGuid);

  /// <summary>
  /// If the first group member is a parameter, only that parameter is used. If it is a component,
  /// its parameters on the requested side are used: the one whose nickname matches the name
  /// override, or all creatable ones if there is no override. Any other member type, or an empty
  /// group, yields nothing.
  /// </summary>
  private static IEnumerable<GH_ScriptParamCTX> CreateParamFromGroup(GH_ParameterSide side, GH_Group group)
  {
    var members = group.Objects();
    if (members.Count <= 0)
      yield break;

    var hasNameOverride = TryGetGroupParameterName(group.NickName, out var nameOverride);

    // First element is the main recognized parameter (for simple group-wrapping of a single parameter)
    var obj = members[0];
    if (obj is IGH_Param asParam && GH_ScriptParamCTX.TryCreate(asParam, out var param, nameOverride))
    {
      yield return param;
      yield break;
    }

    // Otherwise we use the wrapped component's inputs/outputs
    if (obj is not GH_Component comp)
      yield break;

    var parameters = side == GH_ParameterSide.Input
      ? comp.Params.Input
      : comp.Params.Output;

    // Scan for the matching parameter
    foreach (var componentParam in parameters)
    {
      if (hasNameOverride)
      {
        // A name override matches only the first creatable parameter with that exact nickname.
        // Later parameters are not scanned once it is found.
        if (componentParam.NickName != nameOverride)
          continue;

        if (!GH_ScriptParamCTX.TryCreate(componentParam, out param))
          continue;

        yield return param;
        break;
      }

      // Or all the params (or ones that are creatable)
      if (GH_ScriptParamCTX.TryCreate(componentParam, out param))
        yield return param;
    }
  }

  private static bool TryGetGroupParameterName(string nickname, out string name)
  {
    name = null;
    // Only a nickname with exactly one colon gives an override. For example, "RH_IN: radius" gives
    // "radius". No colon, or two or more colons, means no override.
    var split = nickname.Split(':');
    if (split.Length != 2)
      return false;
    
    name = split[1].Trim();
    return true;
  }

  #endregion

  public sealed class PluginInfo
  {
    public Guid Id { get; init; }

    public string Name { get; init; }

    public string Author { get; init; }

    public string Version { get; init; }
  }
}
