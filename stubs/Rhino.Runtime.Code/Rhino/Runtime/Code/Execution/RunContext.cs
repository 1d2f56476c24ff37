// Stand-in for the host scripting core (Rhino.Runtime.Code): the settings of a run, with the values of its inputs and outputs and its streams.

namespace Rhino.Runtime.Code.Execution;

public class RunContext : BuildContext
{
  public RunContext() : this(false, false) { }

  public RunContext(bool saveDocument, bool createDebugLog)
  {
    SaveDocument = saveDocument;
    CreateDebugLog = createDebugLog;
  }

  public Guid Id { get; } = Guid.NewGuid();
  public bool SaveDocument { get; }
  public bool CreateDebugLog { get; }

  public RunParams Inputs { get; } = new RunParams();
  public RunParams Outputs { get; } = new RunParams();

  public Stream OutputStream { get; set; }
  public Stream ErrorStream { get; set; }
  public bool HasOutputStream => OutputStream is not null;
  public bool HasErrorStream => ErrorStream is not null;
  public bool ExclusiveStreams { get; set; }
  public ResetStreamPolicy ResetStreamsPolicy { get; set; }
  public bool RecordDocumentUndo { get; set; }
  public bool AutoApplyParams { get; set; } = true;

  /// <summary>Writes to the output stream; false without one.</summary>
  public bool TryWrite(string text)
  {
    if (!HasOutputStream) return false;
    var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
    OutputStream.Write(bytes, 0, bytes.Length);
    OutputStream.Flush();
    return true;
  }

  /// <summary>What a script writes with Console.Write and WriteLine: to the output stream, else to the console.</summary>
  public void Write(object value)
  {
    if (!TryWrite(value?.ToString()))
      Console.Write(value);
  }

  public void WriteLine() => Write(Environment.NewLine);
  public void WriteLine(object value) => Write(value + Environment.NewLine);
}
