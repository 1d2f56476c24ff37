using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.SymbolStore;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.UI;
using System.IO;

// ReSharper disable LocalizableElement

namespace Grasshopper2.Diagnostics;

/// <summary>
/// Provides logging and diagnostics capabilities for Grasshopper. When enabled, log files will be stored locally in
/// the DiagnosticsFolder.
/// </summary>
public static class Logger
{
  static readonly object _lock = new object();
  static Task _task = Task.CompletedTask;

  private static int _count;

  static readonly UTF8Encoding _encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

  static string? _path;
  static FileStream? _stream;

  /// <summary>
  /// Gets or sets whether sensitive machine information is masked in the header of the log.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  // ReSharper disable InconsistentNaming
  public static bool HideSensitiveInformationFromLog = false;

  /// <summary>
  /// Gets and sets the density of the log. You can set this value to
  /// a different density to filter out (for example) messages that have no diagnostic value.
  /// </summary>
  public static Density Density { get; set; }

  static readonly string[] _stackFramePrefixes =
  [
    "at ",
    "GrasshopperPlugin.",
    "Grasshopper2Plugin.",
    "Grasshopper.",
    "Grasshopper2.",
    "GrasshopperIO",
  ];

  /// <summary>
  /// The number of log entries.
  /// </summary>
  public static int Count => _count;

  /// <summary>
  /// Logs current GC state as debug messages.
  /// </summary>
  public static void LogCurrentState()
  {
    var mem = ByteSize.FromBytes(GC.GetTotalMemory(false));
    int parts = GC.MaxGeneration + 1;

    var genCounts = new int[parts];

    for (int i = 0; i < parts; i++) genCounts[i] = GC.CollectionCount(i);

    var upTime = TimeSpan.FromMilliseconds(Environment.TickCount);

    Add(Level.Info, string.Format("System information collected at " + DateTime.Now.ToLongTimeString()));
    Add(Level.Info, string.Format("System age:        {0:dd\\.hh\\:mm\\:ss}", upTime));
    Add(Level.Info, string.Format("Memory estimate:   {0}", mem));
    for (int i = 0; i < genCounts.Length; i++)
      Add(Level.Info, string.Format("GC generation {0}:   {1} collections", i, genCounts[i]));
  }

  /// <summary>
  /// Add a message to the log.
  /// </summary>
  /// <param name="level">The type of log message.</param>
  /// <param name="message">Message that needs to be logged.</param>
  public static void Add(Level level, string message)
  {
    if (level == Level.None || Density == Density.None || string.IsNullOrEmpty(message)) return;
    // Density works as a flag mask, so a level is kept only if its bit is set in the current
    // density.
    if (((int)level & (int)Density) == 0) return; // Message pollution

    var stamp = DateTime.UtcNow;

    lock (_lock)
    {
      // The file is created lazily on the first accepted message, and it is created under the lock
      // so two threads never create two files.
      if (_path is null || _stream is null) EnsureStream();
      // ReSharper disable AccessToModifiedClosure
      _task = _task.ContinueWith(_ => AddLogEntry(level, stamp, message));
      // ReSharper restore AccessToModifiedClosure
    }
  }

  /// <summary>
  /// Clears the current log file.
  /// </summary>
  public static void Clear()
  {
    lock (_lock)
    {
      if (_path is null || _stream is null) return;
      // Wiping goes through the same task chain so it cannot interleave with a pending write.
      _task = _task.ContinueWith(_ => WipeStream());
    }
  }

  static void EnsureStream()
  {
    try { CreateStream(); }
    catch (Exception e)
    {
      Console.WriteLine("Error creating Grasshopper log destination file: ");
      Console.WriteLine("  " + e.Message);
    }
  }

  static void CreateStream()
  {
    var stamp = DateTime.UtcNow;
    // Eight hex characters of a new GUID plus the UTC date, for example "3f2a9c1e-20240105", keep
    // names unique across sessions on one day.
    string name = Guid.NewGuid().ToString("N").Substring(0, 8) + $"-{stamp:yyyyMMdd}";

    _path = Folders.DiagnosticsFolder + name + ".ghlog";
    _stream = System.IO.File.Create(_path);

    var lines = new[]
                {
                  $"Beginning of Grasshopper log on {stamp.ToLongDateString()}",
                  $"Rhino Build Date: {RhinoApp.BuildDate.ToLongDateString()}, {RhinoApp.BuildDate.ToLongTimeString()}",
                  $"Rhino Id:      {RhinoApp.CurrentRhinoId}",
                  $"Rhino Version: {RhinoApp.Version}",
                  $"Rhino License: {RhinoApp.InstallationType}",
                  $"Running on VM: {RhinoApp.RunningOnVMWare()}",
                  "Grasshopper:   2.0 Wip",
                  $"User Name:     {Environment.UserName}",
                  $"Machine Name:  {Environment.MachineName}",
                  $"OS Version:    {Environment.OSVersion}",
                  $"Processors:    {Environment.ProcessorCount}",
                  $"Framework:     {Environment.Version}",
                };

    // Furnish and hide sensitive machine information from log
    if (HideSensitiveInformationFromLog)
      foreach (int i in new[] { 2, 4, 7, 8 })
        lines[i] = MaskEntryValue(lines[i]);

    // Header rows are written directly rather than queued, because this runs inside Add's lock
    // before the task chain holds anything for this file.
    for (int i = 0; i < lines.Length; i++)
      AddLogEntry(Level.Info, stamp, lines[i]);

    // The handlers are attached only once, since the stream is created only while no stream
    // exists.
    AppDomain.CurrentDomain.FirstChanceException += FirstChanceException;
    AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
  }

  /// <summary>
  /// Deletes all grasshopper log files older than 24 hours.
  /// This method is not thread safe.
  /// </summary>
  public static int DeleteOldLogFiles() => DeleteOldLogFiles(TimeSpan.FromHours(24.0));

  /// <summary>
  /// Deletes all grasshopper log files older than the specified age.
  /// This method is not thread safe.
  /// </summary>
  public static int DeleteOldLogFiles(TimeSpan retirementAge)
  {
    if (Settings.SandBox) return 0;

    // Age is judged by last write time, so a log still being appended to is never older than the
    // deadline.
    var deadline = DateTime.UtcNow - retirementAge;
    int count = 0;

    string folder = Folders.DiagnosticsFolder;

    try
    {
      foreach (string file in Directory.EnumerateFiles(folder, "*.ghlog", SearchOption.TopDirectoryOnly))
      {
        try
        {
          if (System.IO.File.GetLastWriteTimeUtc(file) < deadline)
          {
            System.IO.File.Delete(file);
            count++;
          }
        }
        catch { /* We don't care about log files any more*/ }
      }
    }
    catch (Exception e) { Add(e, "Logger.DeleteOldLogFiles()"); }

    return count;
  }

  static string MaskEntryValue(string entry)
  {
    var chars = entry.ToCharArray();
    int i = 0;
    while (i < chars.Length && chars[i] != ':') i++;
    i++;
    while (i < chars.Length && chars[i] == ' ') i++;
    while (i < chars.Length) chars[i++] = '?';
    return new string(chars);
  }

  static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
  {
    if (e.ExceptionObject is not Exception ex) return;

    if (e.IsTerminating)
    {
      Add(ex, "Unhandled exception at terminating AppDomain.");
      return;
    }

    Add(ex, "Unhandled exception at AppDomain.");
  }

  static void FirstChanceException(object? sender, FirstChanceExceptionEventArgs e)
  {
    // Only LoggedException is recorded at first chance; other exceptions are logged only if they
    // reach Add or the unhandled handler.
    if (e.Exception is not LoggedException ex) return;

    try
    {
      if (string.IsNullOrEmpty(ex.Context)) Add(Level.Exception, "Exception without context.");
      else Add(Level.Exception, "Context: " + ex.Context!);
      Add(Level.Exception, $"\"{ex.Message}\"");
      string? stackTrace = ex.StackTrace;
      if (!string.IsNullOrEmpty(stackTrace))
      {
        Add(Level.Exception, "Stack trace:");
        foreach (string? frame in stackTrace!.SplitLines())
        {
          string processedFrame = ProcessStackFrame(frame);
          Add(Level.Exception, processedFrame);
        }
      }
    }
    catch { /* we don't care, this is for diagnostics only */ }
  }

  static string ProcessStackFrame(string frame)
  {
    frame = frame.Trim();
    if (string.IsNullOrEmpty(frame)) return "empty frame...";

    foreach (string? prefix in _stackFramePrefixes)
      if (frame.StartsWith(prefix)) frame = frame.Substring(prefix.Length);
    int posStart = frame.IndexOf(") in ", StringComparison.Ordinal);
    // The file path between ") in " and its last separator is replaced by an arrow, leaving only
    // the file name and line.
    if (posStart > 1)
    {
      // The index is moved past ')' so the closing parenthesis stays in the frame.
      posStart++;
      int posEnd = frame.LastIndexOf('\\');
      if (posEnd < 0) posEnd = frame.LastIndexOf('/');
      if (posEnd >= posStart)
      {
        frame = frame.Remove(posStart, posEnd - posStart + 1);
        frame = frame.Insert(posStart, "→");
      }
    }

    return frame;
  }

  /// <summary>
  /// Add an <see cref="System.Exception"/> to the Grasshopper log.
  /// </summary>
  /// <param name="exception">Exception to log.</param>
  public static void Add(System.Exception exception) => Add(exception, null);

  /// <summary>
  /// Add an <see cref="System.Exception"/> to the Grasshopper log.
  /// </summary>
  /// <param name="exception">Exception to log.</param>
  /// <param name="context">Context in which the exception was encountered. If left as null, the context will default
  /// to the exception type if applicable, or use a generic context when.</param>
  public static void Add(System.Exception? exception, string? context)
  {
    if (exception is null) return;

    // Extract the context from the exception if necessary.
    if (string.IsNullOrWhiteSpace(context))
    {
      // A LoggedException can still have an empty context; it is then written as is and skipped by
      // the empty-message check.
      if (exception is LoggedException lex) context = lex.Context;
      else context = "No exception context.";
    }

    Add(Level.Exception, context!);
    Add(Level.Exception, "Exception messages:");
    int exId = 0;
    // The first pass lists every message of the inner chain and the second pass their stack
    // traces, both numbered from 1 in the same order.
    for (var ex = exception; ex is not null; ex = ex.InnerException)
    {
      exId++;
      Add(Level.Exception, $"{exId}.  [{ex.GetType().Name}] {ex.Message}");
    }

    exId = 0;
    for (System.Exception? ex = exception; ex is not null; ex = ex.InnerException)
    {
      exId++;
      string? stackTrace = ex.StackTrace;
      if (string.IsNullOrEmpty(stackTrace))
        Add(Level.Exception, $"No stack trace for exception {exId}.");
      else
      {
        Add(Level.Exception, $"Exception callstack {exId}:");
        foreach (string? line in stackTrace!.SplitLines())
          Add(Level.Exception, " " + line);
      }
    }
  }

  static void AddLogEntry(Level level, DateTime stamp, string message)
  {
    if (_stream is null) return;
    // Normalizing to form C makes the same text always encode to the same bytes, so the stored
    // length matches what the reader decodes.
    message = message.Normalize(NormalizationForm.FormC);

    byte[] msg = _encoding.GetBytes(message);
    byte[] stp = BitConverter.GetBytes(stamp.Ticks);
    byte[] sze = BitConverter.GetBytes(msg.Length);
    // Each row is 1 level byte, 8 bytes of UTC ticks, 4 bytes of length and then the UTF-8
    // message; a 5-byte message gives a 18-byte row. The reader below depends on this exact
    // layout.
    var row = new byte[1 + 8 + 4 + msg.Length];

    row[0] = (byte)level;
    Array.Copy(stp, 0, row, 1, 8);
    Array.Copy(sze, 0, row, 9, 4);
    Array.Copy(msg, 0, row, 13, msg.Length);

    _stream.Write(row, 0, row.Length);
    // Flushing every row keeps the file complete up to the last entry if the process dies.
    _stream.Flush();

    _count++;
  }

  static void WipeStream()
  {
    if (_stream is null) return;
    _stream.Flush(true);
    _stream.Seek(0, SeekOrigin.Begin);
    _stream.SetLength(0);
    _count = 0;
  }

  /// <summary>
  /// Creates a time span metric using the specified name and threshold. When the metric is <see cref="IDisposable.Dispose"/>d,
  /// Grasshopper will add a log entry if the threshold has been exceeded.
  /// </summary>
  public static TimeSpanMetric MeasureSpan(string name) => MeasureSpan(TimeSpan.Zero, name);

  /// <summary>
  /// Creates a time span metric using the specified name and threshold. When the metric is <see cref="IDisposable.Dispose"/>d,
  /// Grasshopper will add a log entry if the threshold has been exceeded.
  /// </summary>
  public static TimeSpanMetric MeasureSpan(TimeSpan threshold, string name)
  {
    return new TimeSpanMetric(name, threshold);
  }

  /// <summary>
  /// Reads the current log file and returns all entries as an ordered collection.
  /// </summary>
  public static Entry[] Diagnostics()
  {
    if (string.IsNullOrWhiteSpace(_path)) return Array.Empty<Entry>();

    if (!System.IO.File.Exists(_path)) return Array.Empty<Entry>();

    lock (_lock)
    {
      if (_stream is null) return Array.Empty<Entry>();
      // Entries already queued on the task chain are written before reading; no new ones can be
      // queued while the lock is held.
      _task.ContinueWith(_ => { }).Wait();
      _stream.Flush();
      long pos = _stream.Position;
      long len = _stream.Length;

      // The whole file is read into memory and the cast to int limits it to about 2 GB.
      var bytes = new byte[len];
      _stream.Position = 0;
      _stream.Read(bytes, 0, (int)len);
      // The position is put back so later appends continue at the end of the file.
      _stream.Position = pos;

      return Diagnostics(bytes);
    }
  }

  /// <summary>
  /// Reads the a log file and returns all entries as an ordered collection.
  /// </summary>
  /// <param name="logFile">Path to a Grasshopper log file.</param>
  public static Entry[] Diagnostics(string logFile)
  {
    try { return Diagnostics(System.IO.File.ReadAllBytes(logFile)); }
    catch (Exception e) { Console.WriteLine(e); return Array.Empty<Entry>(); }
  }

  /// <summary>
  /// Deserialize log entries from a chunk of binary data.
  /// </summary>
  /// <param name="bytes">Binary encoded log file.</param>
  public static Entry[] Diagnostics(byte[] bytes)
  {
    var entries = new List<Entry>();

    try
    {
      int i = 0;
      while (i < bytes.Length)
      {
        var level = (Level)bytes[i];
        long stp = BitConverter.ToInt64(bytes, i + 1);
        int len = BitConverter.ToInt32(bytes, i + 9);
        char[]? chars = _encoding.GetChars(bytes, i + 13, len);
        var entry = new Entry(new DateTime(stp), level, new string(chars));
        entries.Add(entry);
        // The offset advances by header plus stored length, so one bad length throws or misaligns
        // every later row; the catch then keeps the entries read so far.
        i += 1 + 8 + 4 + len;
      }
    }
    catch (Exception e) { Console.WriteLine(e); }

    return entries.ToArray();
  }

  /// <summary>
  /// Opens a new form and displays the current log messages in a web browser control.
  /// </summary>
  /// <returns>If non-null, a copy of the diagnostics concatenated to the specified file location.</returns>
  public static string? ShowDiagnosticsInBrowser(IEnumerable<Entry> entries)
  {
    string html = BuildDiagnosticsHtml(entries);

    var form = new Form
               // ReSharper disable once StringLiteralTypo
               { Minimizable = true, Maximizable = false, ShowInTaskbar = false, ShowActivated = true, Title = "Grasshopper Log Dump", ClientSize = new Size(700, 800), MinimumSize = new Size(200, 200), Owner = Editor.ThisOrRhino };
                 var browser = new WebView();
    browser.LoadHtml(html);
    form.Content = browser;

    form.Show();

    string id = Guid.NewGuid().ToString().Substring(0, 8);
    string str = $"log({id}).htm";
    // The page is saved to the desktop first and to the temp folder if that fails; null means both
    // attempts failed.
    return TryWriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), str), html) ?? TryWriteAllText(Path.Combine(Path.GetTempPath(), str), html);
  }

  static string? TryWriteAllText(string file, string content)
  {
    try
    {
      System.IO.File.WriteAllText(file, content);
      return file;
    }
    catch { return null; }
  }

  /// <summary>
  /// Dumps current log entries to a file.
  /// </summary>
  public static bool DumpDiagnosticsToFile(string file, IEnumerable<Entry> entries)
  {
    try
    {
      // Writing to a temporary file first means the target is only replaced once the full page was
      // produced.
      string tempFile = Path.GetTempFileName();
      System.IO.File.WriteAllText(tempFile, BuildDiagnosticsHtml(entries));
      if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
      System.IO.File.Move(tempFile, file);
      return true;
    }
    catch { return false; }
  }

  internal static string BuildDiagnosticsHtml(IEnumerable<Entry> entries)
  {
    using var writer = new StringWriter();
    writer.WriteLine("<!DOCTYPE html>");
    writer.WriteLine("<html>");

    WriteHtmlHead(writer);
    WriteHtmlBody(writer, entries);
    WriteJavaFunction(writer);

    writer.WriteLine("</html>");

    return writer.ToString();
  }

  static void WriteHtmlHead(TextWriter writer)
  {
    writer.WriteLine("<head>");
    writer.WriteLine("<title>Grasshopper 2.0 Log Dump</title>");

    // ReSharper disable StringLiteralTypo
    writer.WriteLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");

    WriteHtmlStyles(writer);
    // ReSharper restore StringLiteralTypo

    writer.WriteLine("</head>");
  }

  static void WriteHtmlStyles(TextWriter writer)
  {
    writer.WriteLine("<style>");
    writer.WriteLine("html * { color: #555555; font-family: \"Bahnschrift\", \"Calibri\", sans-serif; }");
    writer.WriteLine("input { width: 25%; padding: 4px; border: 1px solid #ddd; margin-right: 4px; margin-bottom: 8px; }");
    writer.WriteLine("table { border-collapse: collapse; width: 100%; }");
    writer.WriteLine("td, th { border: 1px solid #e5e5e5; text-align: left; padding: 2px; }");
    writer.WriteLine("tr:nth-child(even) { background-color: #f0f0f0; }");
    writer.WriteLine("* { box-sizing: border-box; }");

    // ReSharper disable StringLiteralTypo
    writer.WriteLine(".time { font-family: \"Consolas\", \"Lucida Console\", monospace; font-style: italic; color: #bbbbbb }");

    writer.WriteLine(".type-info { color: gray; }");
    writer.WriteLine(".type-warning { color: orange; }");
    writer.WriteLine(".type-error { color: crimson; }");
    writer.WriteLine(".type-exception { color: mediumvioletred; }");
    writer.WriteLine(".type-event { color: teal; }");
    writer.WriteLine(".type-timer { color: mediumseagreen; }");
    writer.WriteLine(".type-command { color: deepskyblue; }");
    writer.WriteLine(".type-object { color: indigo; }");
    // ReSharper restore StringLiteralTypo

    writer.WriteLine("</style>");
  }

  static void WriteHtmlBody(TextWriter writer, IEnumerable<Entry> entries)
  {
    writer.WriteLine("<body>");
    writer.WriteLine("<h3>Grasshopper 2.0 Log Dump</h3>");
    writer.WriteLine("<p class=\"time\">" + DateTime.UtcNow.ToLongDateString() + " at " + DateTime.UtcNow.ToLongTimeString() + " (utc)</p>");

    // ReSharper disable StringLiteralTypo
    writer.WriteLine("<input type=\"text\" id=\"timeFilter\" onkeyup=\"FilterRows()\" placeholder=\"Filter Delay\" title=\"Limit to rows of above specified delay.\">");
    writer.WriteLine("<input type=\"text\" id=\"typeFilter\" onkeyup=\"FilterRows()\" placeholder=\"Filter Types\" title=\"Limit to rows of specific types.\">");
    writer.WriteLine("<input type=\"text\" id=\"infoFilter\" onkeyup=\"FilterRows()\" placeholder=\"Filter Messages\" title=\"Limit to rows containing specific messages.\">");

    writer.WriteLine("<table id=\"logTable\">");
    // ReSharper restore StringLiteralTypo

    WriteHtmlTableHead(writer);
    WriteHtmlTableBody(writer, entries);

    writer.WriteLine("</table>");
    writer.WriteLine("</body>");
  }

  static void WriteHtmlTableHead(TextWriter writer)
  {
    writer.WriteLine("<thead>");
    writer.WriteLine("<tr>");
    writer.WriteLine("<th>Time (utc)</th>");
    writer.WriteLine("<th>Delay</th>");
    writer.WriteLine("<th>Type</th>");
    writer.WriteLine("<th>Message</th>");
    writer.WriteLine("</tr>");
    writer.WriteLine("</thead>");
  }

  static void WriteHtmlTableBody(TextWriter writer, IEnumerable<Entry> entries)
  {
    writer.WriteLine("<tbody>");

    Entry? previous = null;
    foreach (var element in entries)
    {
      WriteHtmlTableRow(writer, element, previous);
      previous = element;
    }

    writer.WriteLine("</tbody>");
  }

  static void WriteHtmlTableRow(TextWriter writer, Entry entry, Entry? previous)
  {
    writer.WriteLine("<tr>");

    // The time column shows the entry time in the local long time format with milliseconds in
    // brackets.
    string stamp = string.Format("{0}({1:000})", entry.TimeStamp.ToLongTimeString(), entry.TimeStamp.Millisecond);

    string delay = string.Empty;
    if (previous is not null)
    {
      var delta = entry.TimeStamp - previous.TimeStamp;
      // The delay is the gap to the row before; one second or more shows as seconds with up to two
      // decimals, less as whole milliseconds.
      if (delta.TotalSeconds >= 1.0) delay = string.Format("{0:0.##}s", delta.TotalSeconds);
      else delay = string.Format("{0:0}ms", delta.TotalMilliseconds);
    }

    string cssType = entry.Kind switch
    {
      Level.Info => "type-info",
      Level.Warning => "type-warning",
      Level.Error => "type-error",
      Level.Exception => "type-exception",
      Level.Event => "type-event",
      Level.Timer => "type-timer",
      Level.Command => "type-command",
      Level.Object => "type-object",
      _ => "none",
    };

    writer.WriteLine("<td class=\"time\">" + stamp + "</td>");
    writer.WriteLine("<td class=\"time\">" + delay + "</td>");
    writer.WriteLine(string.Format("<td class=\"{0}\">{1}</td>", cssType, entry.Kind));
    // Messages are HTML-encoded because log text can contain markup characters; the kind comes
    // from the enum and needs no encoding.
    writer.WriteLine("<td class=\"" + cssType + "\">" + WebUtility.HtmlEncode(entry.Message) + "</td>");

    writer.WriteLine("</tr>");
  }

  static void WriteJavaFunction(TextWriter writer)
  {
    writer.WriteLine("<script>");

    // ReSharper disable StringLiteralTypo
    writer.WriteLine("function FilterRows() {");
    writer.WriteLine(" var timeFilterInput = document.getElementById(\"timeFilter\");");
    writer.WriteLine(" var typeFilterInput = document.getElementById(\"typeFilter\");");
    writer.WriteLine(" var infoFilterInput = document.getElementById(\"infoFilter\");");
    // A leading "0" makes an empty filter parse to 0, which lets every row through.
    writer.WriteLine(" var timeFilter = parseInt(\"0\" + timeFilterInput.value, 10);");
    writer.WriteLine(" var typeFilter = typeFilterInput.value.toUpperCase();");
    writer.WriteLine(" var infoFilter = infoFilterInput.value.toUpperCase();");
    writer.WriteLine(" var table = document.getElementById(\"logTable\");");
    writer.WriteLine(" var tr = table.getElementsByTagName(\"tr\");");
    writer.WriteLine(" var i;");
    writer.WriteLine(" for (i = 0; i < tr.length; i++) {");
    writer.WriteLine("  var tds = tr[i].getElementsByTagName(\"td\");");
    writer.WriteLine("  var timeCell = tds[1];");
    writer.WriteLine("  var typeCell = tds[2];");
    writer.WriteLine("  var infoCell = tds[3];");
    // Header rows have no td cells and are never hidden.
    writer.WriteLine("  if (timeCell && typeCell && infoCell) {");
    // The first data row has an empty delay, which parses as NaN and fails any comparison, so it
    // is hidden by every filter.
    writer.WriteLine("   var timeContents = parseInt(timeCell.textContent || timeCell.innerText, 10);");
    writer.WriteLine("   var typeContents = typeCell.textContent || typeCell.innerText;");
    writer.WriteLine("   var infoContents = infoCell.textContent || infoCell.innerText;");
    writer.WriteLine("   if (timeContents >= timeFilter &&");
    writer.WriteLine("       typeContents.toUpperCase().indexOf(typeFilter) > -1 &&");
    writer.WriteLine("       infoContents.toUpperCase().indexOf(infoFilter) > -1) {");
    writer.WriteLine("    tr[i].style.display = \"\";");
    writer.WriteLine("   } else {");
    writer.WriteLine("    tr[i].style.display = \"none\";");
    writer.WriteLine("   }");
    writer.WriteLine("  }");
    writer.WriteLine(" }");
    writer.WriteLine("}");
    // ReSharper restore StringLiteralTypo

    writer.WriteLine("</script>");
  }
}

/// <summary>
/// Measures elapsed time and writes a timer entry on Dispose, depending on the threshold and the
/// logger density.
/// </summary>
public class TimeSpanMetric : IDisposable
{
  private readonly Stopwatch _stopwatch;

  public TimeSpanMetric(string name, TimeSpan threshold)
  {
    if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

    Name = name;
    Threshold = threshold;
    _stopwatch = new Stopwatch();
    _stopwatch.Start();
    // The start entry is written only for metrics without a threshold and when density is not
    // Middling.
    if (Logger.Density != Density.Middling && threshold == TimeSpan.Zero) Logger.Add(Level.Timer, $"Runtime metric '{Name}' started.");
  }

  public string Name { get; }
  public TimeSpan Threshold { get; }
  public TimeSpan Elapsed => _stopwatch.Elapsed;

  public void Start()
  {
    _stopwatch.Start();
  }

  public void Pause()
  {
    _stopwatch.Stop();
  }

  public void Clear()
  {
    _stopwatch.Reset();
  }

  public void Dispose()
  {
    _stopwatch.Stop();
    var elapsed = _stopwatch.Elapsed;
    if (elapsed < Threshold) return;
    if (Logger.Density == Density.None) return;
    if (Logger.Density == Density.Concise) return;
    // At Middling density, spans under one million ticks, that is 100 ms, are not logged.
    if (Logger.Density == Density.Middling && elapsed.Ticks < 1000000L) return;
    if (elapsed.TotalSeconds < 1.0)
      Logger.Add(Level.Timer, string.Format("Runtime metric '{0}' completed: {1:0} ms", Name, elapsed.TotalMilliseconds));
    else if (elapsed.TotalMinutes < 1.0)
      Logger.Add(Level.Timer, string.Format("Runtime metric '{0}' completed: {1:0.0} seconds", Name, elapsed.TotalSeconds));
    else if (elapsed.TotalHours < 1.0)
      Logger.Add(Level.Timer, string.Format("Runtime metric '{0}' completed: {1:mm\\:ss}", Name, elapsed));
    else if (elapsed.TotalHours < 24.0)
      Logger.Add(Level.Timer, string.Format("Runtime metric '{0}' completed: {1:hh\\:mm\\:ss}", Name, elapsed));
    else Logger.Add(Level.Timer, string.Format("Runtime metric '{0}' completed: {1:dd} days, {2:hh} hours, {3:mm} minutes", Name, elapsed, elapsed, elapsed));
  }
}
