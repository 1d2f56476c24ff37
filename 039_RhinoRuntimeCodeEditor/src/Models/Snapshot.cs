/*
 * Captures a code as a serializable record and later rebuilds a Code from it. The constructor
 * copies identity, language, title, inputs, outputs, the storage and stage locations and the
 * breakpoints, and it stages the code as a side effect. Read and Write move the same fields
 * through the serializer. CreateCode tries storage, then the stage, then the saved text. When the
 * snapshot is newer than the loaded source, its saved text is written over the loaded content.
 */
namespace Rhino.Runtime.Code.Editor.Models;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

public class Snapshot : Template
{
  /// <summary>
  /// Holds the read-only flag of the captured text; CreateCode reapplies it to whichever code it
  /// builds.
  /// </summary>
  protected bool m_readOnly;

  public bool HasStagePath => StagePath is not null;

  public Uri? StagePath { get; protected set; }

  public Guid GroupId { get; protected set; } = Guid.Empty;

  /// <summary>
  /// Defaults to creation time in UTC. CreateCode compares it with the timestamp returned by the
  /// storage or stage load to decide whether the saved text wins.
  /// </summary>
  public DateTime TimeStamp { get; protected set; } = DateTime.UtcNow;

  public DebugBreakpoint[] Breakpoints { get; protected set; } = Array.Empty<DebugBreakpoint>();

  [DataConstructor]
  protected Snapshot()
    : base()
  {
  }

  public Snapshot(Code code, Guid groupId)
  {
    // storable is a constant true, so whenever a stage uri is present the code is staged and
    // counted as input.
    const bool storable = true;

    var hasInput = false;

    // Text is captured only when a backing copy is up to date or there is no backing copy at all.
    // For example, a stale storage file with no up-to-date stage leaves Text unassigned here.
    var mostRecent = false;

    GroupId = groupId;

    Id = code.Id;

    LanguageSpec = (LanguageSpec)code.Language.Id;

    Title = code.Title;

    if (code.Storage?.Uri is Uri uri)
    {
      Uri = uri;
      
      hasInput |= true;

      mostRecent |= code.StoredStatus == StorageStatus.UpToDate;
    }

    if (code.StageStorage?.Uri is Uri stageUri)
    {
      if (storable)
      {
        code.Stage();
        StagePath = stageUri;
      }

      hasInput |= storable;

      mostRecent |= code.StoredStageStatus == StageStatus.UpToDate;
    }

    if (mostRecent || !hasInput)
    {
      Text = (string)code.Text;
    }

    Inputs = code.Inputs.ToList();

    Outputs = code.Outputs.ToList();

    if (code.HasDebugControls)
    {
      // Code-reference breakpoints are kept with an empty uri. Read rebinds them to Uri or
      // StagePath on load.
      Breakpoints = code.DebugControls.Breakpoints.WhereBreaks(code)
        .Select(b => 
          b is CodeReferenceBreakpoint cr
          ? cr.With(StorageExtensions.EmptyUri)
          : b)
        .ToArray();
    }

    m_readOnly = code.Text.IsReadOnly;
  }

  public override Code CreateCode()
  {
    var language = this.GetLanguage();

    if (TryCreateCodeFromStorage(language, out var code, out var timestamp))
    {
      // The saved text replaces the loaded content only when it is present and newer than the
      // storage's timestamp.
      if (HasText() && TimeStamp > timestamp)
      {
        code.Text.Set(Text);
      }

      code.SetTitle(this);

      code.Text.IsReadOnly = m_readOnly;

      return code;
    }

    if (TryCreateCodeFromStage(language, out code, out timestamp))
    {
      // The same rule applies to a stage: the saved text wins only when it is present and newer
      // than the stage's last write.
      if (HasText() && TimeStamp > timestamp)
      {
        code.Text.Set(Text);
      }

      code.SetTitle(this);

      code.Text.IsReadOnly = m_readOnly;

      return code;
    }

    // If we don't have a valid code uri reference we'll create from the text if it is available...

    if (TryCreateCodeFromText(language, out code))
    {
      code.SetTitle(this);

      code.Text.IsReadOnly = m_readOnly;

      return code;
    }

    throw new CodeException("Failed to create code from snapshot");
  }
  
  protected bool TryCreateCodeFromStage(ILanguage language, out Code? code, out DateTime timestamp)
  {
    code = default;

    timestamp = default;

    // Any exception while opening the stage or creating the code is logged and returned as false,
    // so CreateCode falls through to the text path.
    if (StagePath is not null)
    {
      try
      {
        var stage = new StageStorage(StagePath);

        code = language.CreateCode(Id, stage);

        timestamp = stage.GetLastWrite();

        return true;
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error reading snapshot stage @ {StagePath} | {x}");
      }
    }

    return false;
  }

  public override void Read(IReader reader)
  {
    if (reader.TryReadGuid("groupId", out var groupId))
    {
      GroupId = groupId;
    }

    ReadId(reader, "id");

    ReadLanguageSpec(reader, "language");

    ReadTitle(reader, "title");

    ReadText(reader, "text");

    ReadUri(reader, "uri");

    if (reader.TryReadUri("stagePath", out var stagePath))
    {
      StagePath = stagePath;
    }

    if (reader.TryReadBoolean("readOnly", out var isReadOnly))
    {
      m_readOnly = isReadOnly;
    }

    if (reader.TryReadDateTime("timestamp", out var updated))
    {
      TimeStamp = updated;
    }

    if (reader.TryRead<DebugBreakpointSet>("breakpoints", out var breakpoints))
    {
      // The storage uri takes priority over the stage path. With neither, code-reference
      // breakpoints become null, and OfType drops them.
      var uri = Uri ?? StagePath;

      var hasUri = uri is not null;

      Breakpoints = breakpoints!
        .Select(b =>
          b is CodeReferenceBreakpoint cr
          ? hasUri
            ? cr.With(uri!)
            : null
          : b)
        .OfType<DebugBreakpoint>()
        .ToArray();
    }
  }

  public override void Write(IWriter writer)
  {
    // The optional fields (group id, stage path, breakpoints and read-only) are written only when
    // set, which matches the TryRead guards in Read. The timestamp is always written.
    if (GroupId != Guid.Empty)
    {
      writer.WriteGuid("groupId", GroupId);
    }

    WriteId(writer, "id");

    WriteLanguageSpec(writer, "language");

    WriteTitle(writer, "title");

    WriteText(writer, "text");

    WriteUri(writer, "uri");

    if (StagePath != null)
    {
      writer.WriteUri("stagePath", StagePath);
    }

    if (Breakpoints.Any())
    {
      writer.Write("breakpoints", new DebugBreakpointSet(Breakpoints));
    }

    if (m_readOnly)
    {
      writer.WriteBoolean("readOnly", m_readOnly);
    }

    writer.WriteDateTime("timestamp", TimeStamp);
  }
}
