using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Display;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.Projects.Toolbars;
using RhinoCodePlatform.Projects.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// Rhino specific data and file storage structure
  /// </summary>
  [DataSerializer(typeof(PriviZaCodeConverter))]
  public abstract class PriviZaProjectCode : ProjectCode
  {
    /// <summary>
    /// Change notification broadcast message
    /// </summary>
    public event PriviZaProjectCodeChangedHandler Changed;

    /// <inheritdoc/>
    public override Code CreateCode()
    {
      // Resolution order matters: the language must be found and healthy before any code object is
      // made, so a failure never leaves a half-loaded code behind.
      if (RhinoCode.Languages.TryResolveLanguage(LanguageSpec, out var language))
      {
        if (language.Status.IsErrored)
          throw new LanguageException(Localization.LocalizeString("Language runtime initialization has errors", 11));

        // The created code shares this project item's Id, which ties change notifications and
        // lookups back to this item.
        var code = language.CreateCode(Id);

        // Items with a uri load from storage; items without one start from an empty file state
        // supplied by GetStorageStateFromText.
        if (this.HasUri())
          code.Load(GetStorageFromUri());
        else
          code.Load(GetStorageStateFromText());

        // Turned off so the project title set on the next line is kept instead of a title read
        // from storage.
        code.StorageTitlePrevails = false;
        code.Title = Title;

        return code;
      }

      // Reached only when no registered language matches LanguageSpec; the message formats this
      // item through its ToString.
      throw new LanguageException(string.Format(Localization.LocalizeString("Can not determine code language for {0}", 25), this));
    }

    public bool IsBinarySource { get; protected set; }
    public bool IsContextual { get; protected set; }
    /// <summary>
    /// Both flags are derived from LanguageSpec on every read, so they follow any later change to
    /// the spec.
    /// </summary>
    public bool IsGrasshopper => ScriptSpecs.Grasshopper.Matches(LanguageSpec);
    public bool IsGrasshopper1 => ScriptSpecs.Grasshopper1.Matches(LanguageSpec);

    /// <summary>
    /// Element data serializer (required)
    /// </summary>
    [DataConstructor]
    protected PriviZaProjectCode() { }

    /// <summary>
    /// Initializing factory constructor
    /// </summary>
    /// <param name="uri">Workspace relative uri</param>
    /// <param name="title">User name</param>
    protected PriviZaProjectCode(Uri uri, string title)
      : base(uri, title)
    {
      // Without an explicit spec, a queried spec replaces the current one only when it ranks
      // higher, so a more specific spec is never downgraded.
      InitLanguageSpecAndCode();
    }

    /// <summary>
    /// Initializing factory constructor
    /// </summary>
    /// <param name="uri">Workspace relative uri</param>
    protected PriviZaProjectCode(Uri uri)
      : base(uri)
    {
      InitLanguageSpecAndCode();
    }

    /// <summary>
    /// Initializing factory constructor
    /// </summary>
    /// <param name="spec">Language specification</param>
    /// <param name="uri">Workspace relative uri</param>
    /// <param name="title">User name</param>
    /// <remarks>No interop syntax changes are done</remarks>
    protected PriviZaProjectCode(LanguageSpec spec, Uri uri, string title)
      : base(spec, uri, title)
    {
      // The given spec is kept as is; only execution capability and the binary flag are refreshed.
      InitCode();
    }

    /// <summary>
    /// Initializing factory constructor
    /// </summary>
    /// <param name="spec">Language specification</param>
    /// <param name="uri">Workspace relative uri</param>
    /// <remarks>No interop syntax changes are done</remarks>
    protected PriviZaProjectCode(LanguageSpec spec, Uri uri)
      : base(spec, uri)
    {
      InitCode();
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    protected PriviZaProjectCode(PriviZaProjectCode code)
      : base(code)
    {
      // InitCode may only set IsBinarySource for Grasshopper 1 items with a uri, so the source
      // value is copied afterwards to keep it in every other case.
      InitCode();
      IsBinarySource = code.IsBinarySource;
    }

    /// <summary>
    /// Create new data container
    /// </summary>
    /// <param name="code">Execution source</param>
    protected PriviZaProjectCode(ICode code)
      : base(code)
    {
      InitCode();
    }

    /// <summary>
    /// After pointing at a new uri, the binary flag is recomputed before listeners hear of the
    /// change, so handlers see the updated state.
    /// </summary>
    public override void Relink(Uri uri)
    {
      Uri = uri;
      InitBinarySource();
      OnCodeChanged();
    }

    /// <summary>
    /// Gets a language supported storage interface from text content
    /// </summary>
    protected virtual StorageState GetStorageStateFromText()
    {
      // Default text state is an empty file; derived types override this to provide real content.
      return StorageState.Init(StorageExtensions.EmptyFileUri);
    }

    /// <summary>
    /// Gets a language supported storage interface with state from uri
    /// </summary>
    protected virtual StorageState GetStorageStateFromUri()
    {
      return GetStorageFromUri().Load();
    }

    /// <summary>
    /// Gets a language supported storage interface from uri
    /// </summary>
    protected virtual IStorage GetStorageFromUri()
    {
      return Uri.GetStorage();
    }

    /// <summary>
    /// Alters code argument to be excluded from queries
    /// </summary>
    /// <param name="supported">True to be included in queries.</param>
    protected void SetSupported(bool supported)
    {
      // Hiding remembers the prior exposure once; showing again restores it. Repeated calls with
      // the same value leave the state unchanged. If the item was Hide before the first call,
      // restoring yields the default exposure value.
      if (supported)
      {
        if (Exposure == ProjectCodeExposure.Hide)
        {
          Exposure = m_originalExposure.GetValueOrDefault();
          m_originalExposure = null;
        }
      }
      else if (Exposure != ProjectCodeExposure.Hide)
      {
        m_originalExposure = Exposure;
        Exposure = ProjectCodeExposure.Hide;
      }
    }

    public static LanguageSpec RhinoScriptSpec { get; } = new LanguageSpec("*.*.rhinoscript");
    protected ProjectCodeExposure? m_originalExposure;

    /// <summary>
    /// Spec comparison uses the LanguageSpec ordering operator; an equal or lower queried spec is
    /// ignored.
    /// </summary>
    protected void InitLanguageSpecAndCode()
    {
      if (RhinoCode.Languages.TryQuerySpec(this, out var spec) && spec > LanguageSpec)
        LanguageSpec = spec;

      InitCode();
    }

    protected void InitCode()
    {
      CanExecute = this.IsExecuteCapable();
      InitBinarySource();
    }

    protected void InitBinarySource()
    {
      // Only Grasshopper 1 files on a uri are probed; a null probe result counts as not binary,
      // and other items keep their current flag.
      if (IsGrasshopper1 && this.HasUri())
        IsBinarySource = GH_ArchiveIO.IsBinaryArchive(Uri) ?? false;
    }

    protected void OnCodeChanged()
    {
      Changed?.Invoke(Id);
    }

    /// <inheritdoc/>
    public override void Read(IReader reader)
    {
      // Serialized data may change Uri and LanguageSpec, so the binary flag is derived again after
      // the base read.
      base.Read(reader);
      InitBinarySource();
    }
  }
}
