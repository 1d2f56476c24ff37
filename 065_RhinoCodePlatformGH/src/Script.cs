using System;
using System.Collections.Generic;
using System.Linq;
// ReSharper disable MissingXmlDoc
// ReSharper disable UnusedMember.Global

using Rhino.Runtime.Code.Languages;

using Code = Rhino.Runtime.Code.Code;
using ICode = Rhino.Runtime.Code.ICode;
using Param = Rhino.Runtime.Code.Param;
using RhinoCode = Rhino.Runtime.Code.RhinoCode;
using Storage = Rhino.Runtime.Code.Storage;
using IWriter = Rhino.Runtime.Code.Serialization.IWriter;
using IReader = Rhino.Runtime.Code.Serialization.IReader;
using SourceCode = Rhino.Runtime.Code.Execution.SourceCode;
using RunContext = Rhino.Runtime.Code.Execution.RunContext;
using Diagnosis = Rhino.Runtime.Code.Diagnostics.Diagnosis;

namespace RhinoCodePlatform.GH;

/// <inheritdoc cref="IScript"/>
public abstract class Script : SourceCode, IScript, IScriptType
{
  /// <summary>
  /// Set by CreateCode and by the Script(Code) constructor, and cleared only by Dispose; once set,
  /// TryCacheCode returns it without rebuilding.
  /// </summary>
  protected Code? m_cachedCode;
  /// <summary>
  /// Owned by this script: SetInstanceCache disposes the previous cache before it replaces it.
  /// </summary>
  protected ScriptInstanceCache? m_cachedInst;

  /// <summary>
  /// Gets if this script has a cached code that can be reused.
  /// </summary>
  public bool HasCode => m_cachedCode is not null;

  /// <summary>
  /// Gets if there was any build error previously.
  /// </summary>
  public bool HasBuildError { get; private set; }

  /// <summary>
  /// Gets the code as is known to the script.
  /// </summary>
  public Code? GetCode() { return m_cachedCode; }

  /// <summary>
  /// Gets the build code if already available.
  /// </summary>
  public bool TryGetCode(out Code? code)
  {
    code = null;
    if (m_cachedCode is { } c)
    {
      code = c;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Gets the instance if already available.
  /// </summary>
  public bool TryGetInstance(out object? instance)
  {
    instance = null;
    if (m_cachedInst?.CachedObject is not { } i) return false;
    instance = i;
    return true;
  }

  /// <inheritdoc cref="ICode.CreateCode"/>
  public override Code CreateCode()
  {
    // The cached code is replaced on every call, so an earlier code object is no longer returned
    // by GetCode.
    m_cachedCode = base.CreateCode();
    return m_cachedCode;
  }

  /// <inheritdoc cref="SourceCode.CreateCode(Uri)"/>
  public virtual Code CreateCode(Uri ownerUri)
  {
    m_cachedCode = base.CreateCode();
    // Code that already has its own storage keeps its title and storage; only storage-less code
    // gets this script's title and a ScriptStorage that points back at this script.
    if (m_cachedCode.HasStorage) return m_cachedCode;

    m_cachedCode.Title = Title;
    // Set before Load so that the script's title is kept over any title coming from the storage.
    m_cachedCode.StorageTitlePrevails = false;
    m_cachedCode.Load(new ScriptStorage(ownerUri, this));

    return m_cachedCode;
  }

  /// <summary>
  /// Cache respective code corresponding to this script and give information if this process succeeds.
  /// </summary>
  public bool TryCacheCode(Uri ownerUri, out Code? code, out Diagnosis? diagnosis)
  {
    code = null;
    diagnosis = null;

    // An existing cached code is returned as is, even when the script text or language changed
    // after it was cached.
    if (HasCode)
    {
      code = m_cachedCode;
      return true;
    }

    // An unresolved language cannot produce code, so this fails with a diagnosis rather than
    // throwing.
    if (LanguageSpec == LanguageSpec.Any)
    {
      diagnosis = new Diagnosis(
        new Rhino.Runtime.Code.Diagnostics.Diagnostic(
          Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Error,
          "Can not determine input code language"));
      return false;
    }

    // A language that does not resolve at all is let through here, and any failure then comes from
    // CreateCode inside the try block below.
    if (RhinoCode.Languages.TryResolveLanguage(LanguageSpec, out var language) &&
        !language!.Status.IsReady)
    {
      diagnosis = new Diagnosis(
        new Rhino.Runtime.Code.Diagnostics.Diagnostic(
          Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Error,
          $"Language {language.Id} is not yet ready or failed initialization"));
      return false;
    }

    try
    {
      code = CreateCode(ownerUri);
      m_cachedCode = code;
      return true;
    }
    catch (Exception ex)
    {
      // Exceptions from code creation become an error diagnosis, so callers only need to check the
      // return value.
      diagnosis = new Diagnosis(
        new Rhino.Runtime.Code.Diagnostics.Diagnostic(
          Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity.Error,
          ex.Message));
    }

    return false;
  }

  /// <inheritdoc cref="SourceCode.LanguageSpec"/>
  public new LanguageSpec LanguageSpec
  {
    get => base.LanguageSpec;
    set => base.LanguageSpec = value;
  }

  /// <inheritdoc cref="SourceCode.Title"/>
  public new string Title
  {
    get => base.Title;
    // Null is turned into the default title, so Title never returns null through this property.
    set => base.Title = value ?? Code.DefaultTitle;
  }

  /// <inheritdoc cref="SourceCode.Text"/>
  public new string Text
  {
    get => base.Text;
    set => base.Text = value ?? string.Empty;
  }

  /// <inheritdoc cref="Code.Inputs"/>
  public new IEnumerable<ScriptParam> Inputs
  {
    // Cast throws if the base holds parameters that are not ScriptParam; the setters below only
    // store ScriptParam arrays.
    get => base.Inputs.Cast<ScriptParam>();
    protected set => SetInputsArray(value.ToArray());
  }

  /// <inheritdoc cref="Code.Outputs"/>
  public new IEnumerable<ScriptParam> Outputs
  {
    get => base.Outputs.Cast<ScriptParam>();
    protected set => SetOutputsArray(value.ToArray());
  }

  /// <summary>
  /// Creates a storage for the location of this script.
  /// </summary>
  public Storage.IStorage CreateStorage()
  {
    return Storage.StorageExtensions.GetStorage(Uri);
  }

  /// <summary>
  /// Gets or sets the libraries of this script.
  /// </summary>
  public ICollection<ILanguageLibrary> Libraries { get; set; } = new HashSet<ILanguageLibrary>();

  /// <summary>
  /// Gets or sets the compile references of this script.
  /// </summary>
  public ICollection<Rhino.Runtime.Code.Execution.CompileReference> References { get; set; } =
    new HashSet<Rhino.Runtime.Code.Execution.CompileReference>();

  /// <summary>
  /// Gets or sets the library build path.
  /// </summary>
  public string LibraryBuildPath { get; set; } = string.Empty;

  /// <summary>
  /// Initializes a new instance of the <see cref="Script"/> class.
  /// </summary>
  public Script()
  {
    SetDefaults();
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="Script"/> class for the given language.
  /// </summary>
  public Script(LanguageIdentity langId)
    : this()
  {
    // Prefers the language's own resolved spec for this script and falls back to the bare identity
    // when the language is not found or reports no spec.
    if (RhinoCode.Languages.OfIdentity(langId) is { } language &&
        language.TryQuerySpecs(this, out var langSpec))
      LanguageSpec = langSpec;
    else
      LanguageSpec = langId;
  }

  /// <inheritdoc cref="Script()"/>
  /// <param name="text">Script text.</param>
  public Script(string text)
    : base(text)
  {
    SetDefaults();
    this.SetLanguageSpec();
  }

  /// <inheritdoc />
  public Script(Uri uri)
    : base(uri)
  {
    SetDefaults();
    Uri = uri;
    this.SetLanguageSpec();
  }

  /// <inheritdoc />
  public Script(Storage.IStorage storage)
    : base(storage)
  {
    SetDefaults();
    Uri = storage.Uri;
    this.SetLanguageSpec();
  }

  /// <inheritdoc />
  public Script(ICode code)
    : base(code)
  {
    // SetDefaults is not called on this path, so Id and Title stay as the base copied them from
    // the code.
    LanguageSpec = code.LanguageSpec;
    // OfType silently drops any parameters that are not ScriptParam.
    SetInputsArray(code.Inputs.OfType<ScriptParam>().ToArray());
    SetOutputsArray(code.Outputs.OfType<ScriptParam>().ToArray());
  }

  public Script(Script script) : base((ICode)script)
  {
    SetDefaults();

    Uri = script.Uri;
    // An unresolved spec on the source is inferred again for this copy rather than copied as Any.
    if (script.LanguageSpec != LanguageSpec.Any)
    {
      LanguageSpec = script.LanguageSpec;
    }
    else
    {
      this.SetLanguageSpec();
    }

    SetInputsArray(script.Inputs.ToArray());
    SetOutputsArray(script.Outputs.ToArray());
  }

  /// <inheritdoc />
  public Script(Code code)
    : this((ICode)code)
  {
    // The given code becomes the cached code right away, so HasCode is true without any build.
    m_cachedCode = code;
  }

  /// <inheritdoc cref="IScript.ExpireCache"/>
  public virtual void ExpireCache()
  {
    if (TryGetCode(out var code))
    {
      code!.ExpireCache();
    }
  }

  /// <inheritdoc cref="IScript.TryBuild"/>
  public virtual bool TryBuild(RunContext context, out Diagnosis diagnosis)
  {
    diagnosis = Diagnosis.Empty;
    // Without cached code this returns false and leaves the diagnosis empty; no code is created
    // here.
    return TryGetCode(out var code) && TryBuild(code!, context, out diagnosis);
  }

  /// <summary>
  /// Set the script instance cache.
  /// </summary>
  protected void SetInstanceCache(ScriptInstanceCache cache)
  {
    m_cachedInst?.Dispose();
    m_cachedInst = cache;
  }

  /// <summary>
  /// Sets the script in/out parameters.
  /// </summary>
  /// <param name="inputs">Input array</param>
  protected void SetInputsArray(ScriptParam[] inputs) { base.Inputs = inputs; }

  /// <summary>
  /// Sets the script in/out parameters.
  /// </summary>
  /// <param name="outputs">Output array</param>
  protected void SetOutputsArray(ScriptParam[] outputs) { base.Outputs = outputs; }

  /// <summary>
  /// Attempt to build a code to the script.
  /// </summary>
  /// <remarks>
  /// This method should aim to take best effort in running the code,
  /// any issue that may arise should be written to the context.
  /// The code writer can be set to use normal or error colors.
  /// </remarks>
  /// <remarks>
  /// When building, the build context determine the directory that
  /// the code is compiled into -- and this location should persist
  /// between builds. A code should determine whether a reference to
  /// cached library should be used instead of building when available.
  /// </remarks>
  /// <param name="code">Code to build.</param>
  /// <param name="context">Context with build information.</param>
  /// <param name="diagnosis">Resulting diagnostic or empty.</param>
  /// <returns>
  /// True if the code was built successfully or it is already built.
  /// </returns>
  protected bool TryBuild(Code code, RunContext context, out Diagnosis diagnosis)
  {
    // The error flag is updated on every attempt, so one later successful build clears it.
    HasBuildError = !code.TryBuild(context, out diagnosis);
    return !HasBuildError;
  }

  /// <summary>
  /// Sets any properties that could have values assigned from defaults.
  /// </summary>
  protected void SetDefaults()
  {
    if (Id == Guid.Empty)
    {
      Id = Guid.NewGuid();
    }

    if (string.IsNullOrEmpty(Title))
    {
      Title = Code.DefaultTitle;
    }
  }

  /// <inheritdoc cref="IScript.Dispose" />
  public void Dispose()
  {
    // The code cache is expired before the reference is dropped; the instance cache is not
    // disposed here.
    if (TryGetCode(out var code))
    {
      code!.ExpireCache();
      m_cachedCode = null;
    }

    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <inheritdoc cref="IScript.Dispose" />
  protected virtual void Dispose(bool disposing)
  {
  }

  public override void Read(IReader reader)
  {
    base.Read(reader);

    // The id is read after base.Read so that it overrides whatever the base reader set.
    this.ReadId(reader, "id");

    ReadInputs(reader, "inputs");
    ReadOutputs(reader, "outputs");
  }

  public override void Write(IWriter writer)
  {
    base.Write(writer);

    this.WriteId(writer, "id");

    WriteInputs(writer, "inputs");
    WriteOutputs(writer, "outputs");
  }

  protected override void ReadInputs(IReader reader, string name)
  {
    // Inputs are replaced only when the array is present; a missing key keeps the current inputs.
    if (reader.TryReadArray<ScriptParam>(name, out var inputs))
    {
      SetInputsArray(inputs);
    }
  }

  protected override void ReadOutputs(IReader reader, string name)
  {
    if (reader.TryReadArray<ScriptParam>(name, out var outputs))
    {
      SetOutputsArray(outputs);
    }
  }

  protected override void WriteInputs(IWriter writer, string name)
  {
    // Hidden inputs are left out of the output, but the array is still written when every input is
    // hidden.
    if (Inputs.Any())
    {
      writer.WriteArray(name,
        Inputs.OfType<ScriptParam>().Where(sp => !sp.IsHidden));
    }
  }

  protected override void WriteOutputs(IWriter writer, string name)
  {
    // Nothing is written when there are no outputs, which the read path treats as keeping the
    // current outputs.
    if (Outputs.Any())
    {
      writer.WriteArray(name, Outputs);
    }
  }
}
