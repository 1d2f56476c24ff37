/*
 * Captures a code's identity, title, language, storage and stage locations, text, inputs, outputs,
 * breakpoints and read-only flag, so it can be serialized and later turned back into a Code.
 * CreateCode rebuilds the code from its stored file first, then from the stage, then from the
 * saved text. It replaces the text when the snapshot is newer than the source it loaded. The
 * overloads then attach debug controls, restoring the recorded breakpoints, and/or a profiler.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Models;

/// <summary>
/// Represents a immutable state of code used by the editor for controlled state updates of 
/// its tabs.
/// </summary>
public class Snapshot : Template
{
  #region Properties

  /// <summary>
  /// Gets the path to the code's unsaved changes.
  /// If <see cref="StagePath"/> is <see langword="null"/>, no stage has ever been created 
  /// for the <see cref="Code"/>.
  /// </summary>
  public Uri? StagePath { get; private set; }

  /// <summary>
  /// Gets a value indicating if a snapshot has any staged changes.
  /// </summary>
  /// <returns>
  /// <see langword="true"/> if <see cref="StagePath"/> is not <see langword="null"/>; 
  /// otherwise, <see langword="false"/>.
  /// </returns>
  public bool HasStagePath => StagePath != null;


  /// <summary>
  /// Set when the instance is created. CreateCode compares it with the loaded source's last write
  /// time to decide whether the snapshot's text should win.
  /// </summary>
  public DateTime TimeStamp { get; set; } = DateTime.UtcNow;


  /// <summary>
  /// Gets a list of breakpoints present during the creation of the snapshot.
  /// </summary>
  public DebugBreakpoint[] Breakpoints { get; private set; } 
    = Array.Empty<DebugBreakpoint>();

  /// <summary>
  /// Taken from the code's text and applied again to the recreated code in CreateCode.
  /// </summary>
  protected bool m_readOnly;

  #endregion

  #region Constructors

  [DataConstructor]
  protected Snapshot() { }

  /// <summary>
  /// Initializes a new instance of the <see cref="Snapshot"/> class from 
  /// an existing code.
  /// </summary>
  /// <param name="code">The code to copy from.</param>
  public Snapshot(Code code)
  {
    var update = true; // update potentially outdated fields

    LanguageSpec = code.Language.Id.LanguageSnaphotSpec;
    Id = code.Id;
    Title = code.Title;

    var hasProperSource = false;
    var derivedText = false;
    var uri = code.Storage?.Uri;
    if (uri is not null)
    {
      Uri = uri;
      hasProperSource |= update;
      derivedText |= code.StoredStatus == StorageStatus.Stored;
    }

    var stageUri = code.StageStorage?.Uri;
    if (stageUri is not null)
    {
      code.Stage();
      StagePath = stageUri;
      hasProperSource |= update;
      derivedText |= code.StoredStageStatus == StageStatus.Unchanged;
    }

    // Text is kept when it matches a saved source, because the file is stored or the stage is
    // unchanged. It is also kept when there is neither a storage nor a stage URI, since the text
    // is then the only way to rebuild the code. A storage URI whose status is not Stored, with no
    // stage, leaves Text uncaptured.
    if (derivedText || !hasProperSource)
      Text = (string)code.Text;

    Inputs = code.Inputs.ToList();
    Outputs = code.Outputs.ToList();

    // Only the breakpoints that WhereBreaks keeps for this code are recorded.
    if (code.HasDebugControls)
      Breakpoints = code.DebugControls.Breakpoints
        .WhereBreaks(code)
        .ToArray();

    m_readOnly = code.Text.IsReadOnly;
  } 

  #endregion

  #region Methods
  public override Code CreateCode()
  {
    var language = GetLanguage();
    // Sources are tried in order: storage, stage, then text. Each failure is logged inside its
    // helper, and only the failure of all three throws. The text route leaves timestamp at its
    // default value.
    if (!TryCreateCodeFromStorage(language, out var code, out var timestamp)
        && !TryCreateCodeFromStage(language, out code, out timestamp)
        && !TryCreateCodeFromText(language, out code))
      throw new CodeException("Failed to create code from snapshot");

    code.SetTitle(this);

    // update text if it is newer
    if (HasText() && TimeStamp > timestamp)
      code.Text.Set(Text);

    code.Text.IsReadOnly = m_readOnly;

    return code;
  }

  public Code CreateCode(IDebugControls controls)
  {
    if (controls is null)
      throw new ArgumentNullException(nameof(controls));

    var code = CreateCode();
    code.DebugControls = controls;
    // Restores the snapshot's breakpoints into the supplied controls after they are attached.
    controls.Breakpoints.Add(Breakpoints);
    return code;
  }

  public Code CreateCode(IProfiler profiler)
  {
    if (profiler is null)
      throw new ArgumentNullException(nameof(profiler));

    var code = CreateCode();
    code.Profiler = profiler;
    return code;
  }

  public Code CreateCode(IDebugControls controls, IProfiler profiler)
  {
    if (controls is null)
      throw new ArgumentNullException(nameof(controls));
    if (profiler is null)
      throw new ArgumentNullException(nameof(profiler));

    var code = CreateCode();
    code.DebugControls = controls;
    controls.Breakpoints.Add(Breakpoints);
    code.Profiler = profiler;
    return code;
  }

  private bool TryCreateCodeFromStorage(
    ILanguage language,
    out Code? code, 
    out DateTime timestamp)
  {
    code = null;
    timestamp = default;

    if (HasUri())
      try
      {
        // Any exception from locating, loading or timestamping the storage is logged and returned
        // as false, so the next source can be tried.
        var storage = Uri.GetStorage();
        code = language.CreateCode(Id, storage);
        timestamp = storage.GetLastWrite();
        return true;
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error reading snapshot storage @ {Uri} | {ex}");
      }

    return false;
  }

  private bool TryCreateCodeFromStage(
    ILanguage language, 
    out Code? code, 
    out DateTime timestamp)
  {
    code = null;
    timestamp = default;

    if (StagePath is not null)
      try
      {
        var storage = new StageStorage(StagePath);
        code = language.CreateCode(Id, storage);
        timestamp = storage.GetLastWrite();
        return true;
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error reading snapshot stage @ {StagePath} | {ex}");
      }
    
    return false;
  }

  private bool TryCreateCodeFromText(
    ILanguage language,
    out Code? code)
  {
    code = null;

    try
    {
      code = language.CreateCode(Id, Text);
      return true;
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error creating snapshot from text | {e}");
    }

    return false;
  }

  #endregion

  #region ISerializable

  public override void Read(IReader reader)
  {
    ReadId(reader, "id");
    ReadLanguageSpec(reader, "language");
    ReadTitle(reader, "title");
    ReadText(reader, "text");
    ReadUri(reader, "uri");

    if (reader.TryReadUri("stagePath", out var value))
      StagePath = value;

    // Absent keys leave the defaults: no stage path, no breakpoints, writable, and the time the
    // instance was created.
    if (reader.TryRead("breakpoints", out DebugBreakpointSet breakpoints))
      Breakpoints = breakpoints.ToArray();

    if (reader.TryReadBoolean("readOnly", out var readOnly))
      m_readOnly = readOnly;

    if (reader.TryReadDateTime("timestamp", out var timestamp))
      TimeStamp = timestamp;
  }

  public override void Write(IWriter writer)
  {
    WriteId(writer, "id");
    WriteLanguageSpec(writer, "language");
    WriteTitle(writer, "title");
    WriteText(writer, "text");
    WriteUri(writer, "uri");

    // Stage path, breakpoints and readOnly are written only when set, which matches the defaults
    // Read falls back to.
    if (StagePath != null)
      writer.WriteUri("stagePath", StagePath);

    if (Breakpoints.Any())
      writer.Write("breakpoints", new DebugBreakpointSet(Breakpoints));

    if (m_readOnly)
      writer.WriteBoolean("readOnly", m_readOnly);

    writer.WriteDateTime("timestamp", TimeStamp);
  }
  #endregion
}
