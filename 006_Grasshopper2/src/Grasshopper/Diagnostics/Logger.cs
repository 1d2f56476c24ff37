/*
 * Writes diagnostic messages to a binary log file in the diagnostics folder, reads them back as
 * entries and can render them as a filterable HTML table. Add filters by Density and creates the
 * file on first use, writing a header of system details and hooking AppDomain exception events. It
 * then appends each write as a continuation on one shared Task, under one lock, so records reach
 * the file in call order. Clear and Diagnostics queue behind or wait on that same chain. Each
 * record is a 13-byte header followed by the UTF-8 message. TimeSpanMetric times a block and logs
 * its duration on Dispose when density and threshold allow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Prose;
using Grasshopper.UI;

namespace Grasshopper.Diagnostics
{
  /// <summary>
  /// Provides static methods and properties to access the Grasshopper runtime message log.
  /// </summary>
  [SuppressMessage("ReSharper", "LocalizableElement")]
  public static class Logger
  {
    #region constants

    /// <summary>
    /// Gets or sets the desired diagnostics density. If you set this property value to <see cref="Density.Off"/>,
    /// then any new diagnostic entries will be ignored.
    /// </summary>
    public static Density Density { get; set; }

    /// <summary>
    /// The total number of entries in the log stream.
    /// </summary>
    public static int Count => _count;

    /// <summary>
    /// Used to serialize access to _task.
    /// </summary>
    static readonly object _lock = new object();

    /// <summary>
    /// A trailing Task that everything gets added to, this way we can
    /// process log entries asynchronously.
    /// </summary>
    static Task _task = Task.CompletedTask;

    /// <summary>
    /// Useful, product neutral localised prefixes used for stack lines.
    /// </summary>
    static readonly string[] _stackFramePrefixes =
    {
      "at ",
      "GrasshopperPlugin.",
      "Grasshopper2Plugin.",
      "Grasshopper.",
      "Grasshopper2.",
      "GrasshopperIO"
    };

    /// <summary>
    /// The encoding used to convert strings to bytes and back again.
    /// </summary>
    static readonly UTF8Encoding _encoding = new UTF8Encoding(false);

    #endregion

    #region members
    /// <summary>
    /// Incremented once per record written and reset by WipeStream, so it counts records since the
    /// file was created or last wiped.
    /// </summary>
    static int _count = 0;
    /// <summary>
    /// Both stay null until the first accepted Add creates the file; if File.Create throws, _path
    /// is set but _stream stays null, so the next Add tries again.
    /// </summary>
    static string _path = null;
    static FileStream _stream = null;

    /// <summary>
    /// Read only by CreateStream, so it must be set before the first accepted Add to mask the
    /// header values.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool HideSensitiveInformationFromLog = false;
    #endregion

    #region logging
    /// <summary>
    /// Adds information about the system.
    /// </summary>
    public static void LogCurrentState()
    {
      // Reads the heap estimate without forcing a collection first.
      var memory = GC.GetTotalMemory(false);
      var size = ByteSize.FromBytes(memory);

      // Generations run from 0 to GC.MaxGeneration inclusive, hence the + 1.
      var generations = GC.MaxGeneration + 1;
      var collections = new int[generations];
      for (var g = 0; g < generations; g++)
        collections[g] = GC.CollectionCount(g);

      // Environment.TickCount is milliseconds since system start; it is printed below as
      // days.hours:minutes:seconds.
      var span = TimeSpan.FromMilliseconds(Environment.TickCount);

      // Each line goes through Add, so all of them are dropped unless the density admits Info.
      Add(Level.Info, string.Format("System information collected at " + DateTime.Now.ToLongTimeString()));
      Add(Level.Info, string.Format("System age:        {0:dd\\.hh\\:mm\\:ss}", span));
      Add(Level.Info, string.Format("Memory estimate:   {0}", size));

      for (var g = 0; g < collections.Length; g++)
        Add(Level.Info, string.Format("GC generation {0}:   {1} collections", g, collections[g]));
    }

    /// <summary>
    /// Writes a message to the log stream.
    /// </summary>
    /// <param name="level">Log level (verbosity) of the message.</param>
    /// <param name="message">Message to add.</param>
    public static void Add(Level level, string message)
    {
      // Null and empty messages both throw ArgumentNullException; whitespace-only messages are
      // accepted.
      if (string.IsNullOrEmpty(message)) throw new ArgumentNullException(nameof(message));
      if (level == Level.None || Density == Density.Off) return;
      // Level and Density are combined as bit flags: a message passes only if its level shares at
      // least one bit with the current density.
      if (((int)level & (int)Density) == 0) return;

      lock (_lock)
      {
        // The file is created inside the lock, so two threads calling Add at once cannot both
        // create it.
        if (_path == null || _stream == null)
          EnsureStream();

        // Chaining onto the previous task keeps writes in call order; the timestamp is taken when
        // the continuation runs, not when Add is called.
        _task = _task.ContinueWith(_ => AddLogEntry(level, DateTime.UtcNow, message));
      }
    }

    /// <summary>
    /// Clears entries in the log file.
    /// </summary>
    public static void Clear()
    {
      lock (_lock)
      {
        // Nothing to wipe before the file exists.
        if (_path == null || _stream == null)
          return;

        // Queued on the same chain, so entries added before Clear are written first and then
        // truncated with the rest.
        _task = _task.ContinueWith(_ => WipeStream());
      }
    }

    /// <summary>
    /// Initialize the stream.
    /// </summary>
    static void EnsureStream()
    {
      try
      {
        // A failure is only printed to the console; Add still queues entries, and AddLogEntry
        // drops them because _stream is null.
        CreateStream();
      }
      catch (Exception e)
      {
        Console.WriteLine(@"Error creating Grasshopper log destination file: ");
        Console.WriteLine(@"  " + e.Message);
      }
    }

    static void CreateStream()
    {
      var stamp = DateTime.UtcNow;
      var guid = Guid.NewGuid();
      // The name is the first eight hex digits of a new Guid (format "N" has no dashes), then a
      // dash and the UTC date as yyyyMMdd.
      var name = guid.ToString("N").Substring(0, 8) + string.Format("-{0:yyyyMMdd}", stamp);

      _path = Folders.DiagnosticsFolder + name + ".ghlog";
      // File.Create truncates any existing file of that name and leaves the stream open for all
      // later writes.
      _stream = File.Create(_path);
      
      var addLogEntries = new[]
      {
        string.Format("Beginning of Grasshopper log on {0}", stamp.ToLongDateString()),
        string.Format("Rhino Build Date: {0}, {1}", Rhino.RhinoApp.BuildDate.ToLongDateString(), Rhino.RhinoApp.BuildDate.ToLongTimeString()),
        string.Format("Rhino Id:      {0}", Rhino.RhinoApp.CurrentRhinoId),
        string.Format("Rhino Version: {0}", Rhino.RhinoApp.Version),
        string.Format("Rhino License: {0}", Rhino.RhinoApp.InstallationType),
        string.Format("Running on VM: {0}", Rhino.RhinoApp.RunningOnVMWare()),
        string.Format("Grasshopper:   {0}", "2.0 Wip"),
        string.Format("User Name:     {0}", Environment.UserName),
        string.Format("Machine Name:  {0}", Environment.MachineName),
        string.Format("OS Version:    {0}", Environment.OSVersion),
        string.Format("Processors:    {0}", Environment.ProcessorCount),
        string.Format("Framework:     {0}", Environment.Version),
      };
      
      // Indices 2, 4, 7 and 8 are the Rhino Id, Rhino License, User Name and Machine Name lines;
      // MaskEntryValue keeps each label and hides its value.
      if (HideSensitiveInformationFromLog)
        foreach (var i in new[] { 2, 4, 7, 8 })
          addLogEntries[i] = MaskEntryValue(addLogEntries[i]);
      
      // Written synchronously with the creation stamp, not queued: this runs under the lock inside
      // Add before the caller's own entry is chained. These lines skip the Density filter.
      for (int i = 0; i < addLogEntries.Length; i++)
        AddLogEntry(Level.Info, stamp, addLogEntries[i]);

      // Hooked only after the file opens; since CreateStream runs only while _stream is null, the
      // handlers are added once per successfully created file.
      AppDomain.CurrentDomain.FirstChanceException += FirstChanceException;
      AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
    }

    /// <summary>
    /// Delete old log files in the .../diagnostics folder.
    /// </summary>
    public static int DeleteOldLogFiles()
    {
      // The default retirement age is 24 hours.
      return DeleteOldLogFiles(TimeSpan.FromHours(24));
    }

    /// <summary>
    /// Delete old log files in the .../diagnostics folder.
    /// </summary>
    /// <param name="retirementAge">The timespan before now after which files become old.</param>
    public static int DeleteOldLogFiles(TimeSpan retirementAge)
    {
      // In sandbox mode nothing is deleted and 0 is returned.
      if (Settings.SandBox)
        return 0;

      var now = DateTime.UtcNow;
      // Files last written before this UTC moment are deleted: with a 24-hour age, a file last
      // written 25 hours ago goes and one written 23 hours ago stays.
      var drop = now - retirementAge;
      var count = 0;

      var dir = Folders.DiagnosticsFolder;
      try
      {
        // Only *.ghlog files directly in the folder are considered.
        foreach (var file in Directory.EnumerateFiles(dir, "*.ghlog", SearchOption.TopDirectoryOnly))
        {
          // A file whose time cannot be read or that cannot be deleted is skipped and not counted;
          // only a failure to enumerate the folder is logged.
          try
          {
            var last = File.GetLastWriteTimeUtc(file);
            if (last >= drop)
              continue;

            File.Delete(file);
            count++;
          }
          catch { } // Silence file error.
        }
      }
      catch (Exception e)
      {
        Add(e, "Logger.DeleteOldLogFiles()");
      }

      // The number of files actually deleted.
      return count;
    }

    /// <summary>
    /// Replaces everything after the first colon and the spaces that follow it with '?', keeping
    /// the label and padding: "Machine Name:  abc" becomes "Machine Name:  ???". Without a colon
    /// the string comes back unchanged, because i runs past the end before the masking loop.
    /// </summary>
    static string MaskEntryValue(string entry)
    {
      var chars = entry.ToCharArray();
      int i = 0;
      for (; i < chars.Length; i++)
        if (chars[i] == ':')
          break;
      i++;
      for (; i < chars.Length; i++)
        if (chars[i] != ' ')
          break;
      for (; i < chars.Length; i++)
        chars[i] = '?';
      return new string(chars);
    }
    
    /// <summary>
    /// Only exception objects deriving from Exception are logged; the message tells whether the
    /// AppDomain is terminating.
    /// </summary>
    static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
    {
      if (e.ExceptionObject is Exception ex)
      {
        if (e.IsTerminating)
          Add(ex, "Unhandled exception at terminating AppDomain.");
        else Add(ex, "Unhandled exception at AppDomain.");
      }
    }

    /// <summary>
    /// Raised for every exception when it is thrown, before any catch runs, but only
    /// LoggedException instances are recorded: context, quoted message and each processed stack
    /// frame as separate Exception entries.
    /// </summary>
    static void FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
    {
      if (e.Exception is LoggedException le)
      {
        // Any failure while logging is swallowed, so this handler does not throw out of exception
        // dispatch.
        try
        {
          if (string.IsNullOrEmpty(le.Context))
            Add(Level.Exception, "Exception without context.");
          else Add(Level.Exception, "Context: " + le.Context);

          Add(Level.Exception, string.Format("\"{0}\"", le.Message));
          var st = le.StackTrace;
          // With no stack trace, only the context and message lines are logged.
          if (string.IsNullOrEmpty(st))
            return;
          
          Add(Level.Exception, "Stack trace:");
          foreach (var stackFrame in st.SplitLines())
            Add(Level.Exception, ProcessStackFrame(stackFrame));
        }
        catch
        {
          // Silence exception.
        }
      }
    }

    /// <summary>
    /// Shortens one stack-trace line: trims it, strips known leading prefixes, and replaces the
    /// source path between ") in " and the last path separator with an arrow.
    /// </summary>
    static string ProcessStackFrame(string frame)
    {
      frame = frame.Trim();

      if (string.IsNullOrEmpty(frame))
        return "empty frame...";

      // Prefixes are tried in array order on the already shortened text, so "at Grasshopper.Foo()"
      // loses "at " and then "Grasshopper.", leaving "Foo()".
      foreach (var prefix in _stackFramePrefixes)
        if (frame.StartsWith(prefix))
          frame = frame.Substring(prefix.Length);
      var index = frame.IndexOf(") in ", StringComparison.Ordinal);
      // Without ") in ", or with it at position 0 or 1, there is no file part to shorten.
      if (index <= 1)
        return frame;
      
      index++;
      var filenameStart = frame.LastIndexOf('\\');
      if (filenameStart < 0)
        filenameStart = frame.LastIndexOf('/');
      // A separator before the ")" means the path cannot be isolated, so the frame is kept as is.
      if (filenameStart < index)
        return frame;
      
      frame = frame.Remove(index, filenameStart - index + 1);
      frame = frame.Insert(index, "→");
      return frame;
    }

    /// <summary>
    /// Logs an exception in the Grasshopper message log.
    /// If the exception does not contain any data, this method will silently return.
    /// </summary>
    /// <seealso cref="Add(Exception, string)"/>
    public static void Add(Exception exception)
    {
      Add(exception, null);
    }

    /// <summary>
    /// Logs an exception in the Grasshopper message log.
    /// If the exception does not contain any data, this method will silently return.
    /// </summary>
    /// <param name="exception">Exception to log not doing anything if null.</param>
    /// <param name="context">Context in which the exception was thrown.</param>
    /// <seealso cref="Add(Exception)"/>
    public static void Add(Exception exception, string context)
    {
      // A null exception logs nothing.
      if (exception == null) return;

      // An explicit context wins; otherwise a LoggedException's own Context is used, and failing
      // that a fixed placeholder.
      if (string.IsNullOrWhiteSpace(context))
      {
        if (exception is LoggedException le && !string.IsNullOrWhiteSpace(le.Context))
          context = le.Context;
        else
          context = "No exception context.";
      }
      Add(Level.Exception, context);

      // Exception messages.
      Add(Level.Exception, "Exception messages:");
      // Walks the InnerException chain and numbers each message: an exception with one inner gives
      // "1.  outer message" and "2.  inner message".
      var ei = exception;
      var ec = 0;
      while (ei != null)
      {
        ec++;
        Add(Level.Exception, ec + ".  " + ei.Message);

        ei = ei.InnerException;
      }

      // Stack trace.
      var stackTrace = exception.StackTrace;
      // Only the outermost exception's stack trace is written, one entry per line, each prefixed
      // with a space.
      if (string.IsNullOrEmpty(stackTrace))
      {
        Add(Level.Exception, "No stack trace.");
        return;
      }

      Add(Level.Exception, "Exception callstack:");
      var trace = stackTrace.SplitLines();
      foreach (var frame in trace)
        Add(Level.Exception, " " + frame);
    }
    #endregion

    /// <summary>
    /// Low-level method to add entries from a different source to the log.
    /// </summary>
    static void AddLogEntry(Level level, DateTime stamp, string message)
    {
      // Runs on the task chain or directly from CreateStream; entries are dropped when no file
      // could be created.
      if (_stream == null)
        return;

      // Record layout: byte 0 is the level, bytes 1 to 8 the timestamp ticks, bytes 9 to 12 the
      // UTF-8 byte length, then the message bytes; Diagnostics(byte[]) reads them back in the same
      // order. BitConverter uses the machine's byte order for both numbers.
      byte[] data = _encoding.GetBytes(message);
      byte[] tick = BitConverter.GetBytes(stamp.Ticks);
      byte[] size = BitConverter.GetBytes(data.Length);

      // A 5-byte message such as "hello" gives an 18-byte record.
      byte[] buffer = new byte[data.Length + 13];
      buffer[0] = (byte)level;
      Array.Copy(tick, 0, buffer, 1, 8);
      Array.Copy(size, 0, buffer, 9, 4);
      Array.Copy(data, 0, buffer, 13, data.Length);

      _stream.Write(buffer, 0, buffer.Length);
      // Flushed after each record so the bytes leave the stream buffer rather than waiting for
      // later writes.
      _stream.Flush();

      _count++;
    }

    /// <summary>
    /// Truncates the file to zero length in place, keeping the same stream and path, and resets the
    /// count; Flush(true) first pushes buffered bytes to disk.
    /// </summary>
    static void WipeStream()
    {
      if (_stream == null)
        return;

      _stream.Flush(true);
      _stream.Seek(0, SeekOrigin.Begin);
      _stream.SetLength(0);
      _count = 0;
    }

    #region extra
    /// <summary>
    /// Instantiate a new metric.
    /// </summary>
    /// <param name="name">Metric name, will show up in logs.</param>
    public static TimeSpanMetric MeasureSpan(string name)
    {
      // A zero threshold lets any duration pass the threshold check in Dispose.
      return MeasureSpan(TimeSpan.Zero, name);
    }

    /// <summary>
    /// Instantiate a new metric.
    /// </summary>
    /// <param name="threshold">Metric threshold, will not be logged if it doesn't exceed the threshold.</param>
    /// <param name="name">Metric name, will show up in logs.</param>
    public static TimeSpanMetric MeasureSpan(TimeSpan threshold, string name)
    {
      return new TimeSpanMetric(name, threshold);
    }
    #endregion

    #region diagnostics
    /// <summary>
    /// Retrieves the current log entries.
    /// </summary>
    /// <returns>An array of log entries. This array can be empty but never null.</returns>
    public static Entry[] Diagnostics()
    {
      // Returns empty before the log file exists or once it is gone from disk.
      if (string.IsNullOrWhiteSpace(_path))
        return new Entry[0];

      if (!File.Exists(_path))
        return new Entry[0];

      lock (_lock)
      {
        if (_stream == null)
          return new Entry[0];

        // Entries already queued on the task chain are written before reading; no new ones can be
        // queued while the lock is held.
        _task.ContinueWith(_ => { }).Wait();
        // Flushed so Length covers every record the chain has written.
        _stream.Flush();

        // The write position is saved and restored after reading, so later records still append at
        // the end.
        var position = _stream.Position;
        var length = _stream.Length;

        var bytes = new byte[length];
        _stream.Position = 0;
        _stream.Read(bytes, 0, (int)length);

        _stream.Position = position;

        // Parsing works on a snapshot of the whole file taken inside the lock.
        return Diagnostics(bytes);
      }
    }

    /// <summary>
    /// Reads a log entry file from the disk and tries to deserialize it.
    /// </summary>
    public static Entry[] Diagnostics(string logFile)
    {
      // Any read or parse failure is printed to the console and yields an empty array.
      try
      {
        var bytes = File.ReadAllBytes(logFile);
        return Diagnostics(bytes);
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
        return new Entry[0];
      }
    }

    /// <summary>
    /// Attempts to deserialize an array of bytes into an array of Log entries.
    /// </summary>
    /// <param name="bytes">Array of bytes to deserialize. This method will return an empty collection if it is null.</param>
    /// <returns>An array of log entries. This array can be empty but never null.</returns>
    public static Entry[] Diagnostics(byte[] bytes)
    {
      // Parses records back to back with the layout AddLogEntry writes. A truncated last record
      // throws, is printed, and the entries parsed before it are still returned; a null array
      // throws at once and gives an empty result.
      var rc = new List<Entry>();

      try
      {
        int index = 0;
        while (index < bytes.Length)
        {
          var kind = (Level)bytes[index + 0];
          var tick = BitConverter.ToInt64(bytes, index + 1);
          var size = BitConverter.ToInt32(bytes, index + 9);

          var text = _encoding.GetChars(bytes, index + 13, size);
          // Ticks came from DateTime.UtcNow, so these stamps are UTC even though the DateTime's
          // Kind is left unspecified.
          var entry = new Entry(new DateTime(tick), kind, new string(text));

          rc.Add(entry);
          // Skips the 13-byte header and the message: a 5-byte message moves index forward by 18.
          index += 13 + size;
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }

      return rc.ToArray();
    }


		/// <summary>
		/// Shows a diagnostic dump in your web browser.
		/// </summary>
		/// <param name="entries">Entries to show.</param>
		/// <returns>The filepath to where the dump was saved if successful, otherwise null.</returns>
		public static string ShowDiagnosticsInBrowser(IEnumerable<Entry> entries)
    {
      // Writes the dump to the desktop as log(xxxxxxxx).htm from the first eight characters of a
      // new Guid, then shows that HTML in an Eto WebView inside a non-modal form owned by
      // Editor.ThisOrRhino. When the file cannot be written nothing is shown and null is returned.
      var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

      var guid = Guid.NewGuid().ToString().Substring(0, 8);
      var fileName = $"{desktop}{Path.DirectorySeparatorChar}log({guid}).htm";

      if (DumpDiagnosticsToFile(fileName, entries))
      {
	      var form = new Form();
	      form.Minimizable = true;
	      form.Maximizable = false;
	      form.ShowInTaskbar = false;
	      form.ShowActivated = true;
	      form.Title = "Grasshopper Log Dump";
	      form.ClientSize = new Size(700, 800);
	      form.MinimumSize = new Size(200, 200);
	      form.Owner = Editor.ThisOrRhino;

				var web = new WebView();
	      web.LoadHtml(File.ReadAllText(fileName));
	      form.Content = web;

	      form.Show();

				return fileName;
			}

			return null;
    }

    /// <summary>
    /// Dumps an HTML formatted log file to disk.
    /// The format is identical to the one used by the <see cref="ShowDiagnosticsInBrowser"/> method.
    /// </summary>
    public static bool DumpDiagnosticsToFile(string file, IEnumerable<Entry> entries)
    {
      try
      {
        // Written to a temp file and moved into place only after the writer closes, so a failure
        // while writing leaves any existing target untouched; every exception becomes false.
        var temp = Path.GetTempFileName();
        using (var writer = File.CreateText(temp))
        {
          writer.WriteLine(@"<!DOCTYPE html>");
          writer.WriteLine(@"<html>");
          // Order matters: head with styles, body with the table, then the script that defines
          // FilterRows for the inputs.
          WriteHtmlHead(writer);
          WriteHtmlBody(writer, entries);
          WriteJavaFunction(writer);
          writer.WriteLine(@"</html>");
        }

        if (File.Exists(file))
          File.Delete(file);
        File.Move(temp, file);

        return true;
      }
      catch { return false; }
    }

    static void WriteHtmlHead(StreamWriter writer)
    {
      writer.WriteLine(@"<head>");
      writer.WriteLine(@"<title>Grasshopper 2.0 Log Dump</title>");
      writer.WriteLine(@"<meta name=""viewport"" content=""width=device-width, initial-scale=1"">");
      WriteHtmlStyles(writer);
      writer.WriteLine(@"</head>");
    }

    static void WriteHtmlStyles(StreamWriter writer)
    {
      writer.WriteLine(@"<style>");
      writer.WriteLine(@"html * { color: #555555; font-family: ""Bahnschrift"", ""Calibri"", sans-serif; }");

      writer.WriteLine(@"input { width: 25%; padding: 4px; border: 1px solid #ddd; margin-right: 4px; margin-bottom: 8px; }");
      writer.WriteLine(@"table { border-collapse: collapse; width: 100%; }");
      writer.WriteLine(@"td, th { border: 1px solid #e5e5e5; text-align: left; padding: 2px; }");
      writer.WriteLine(@"tr:nth-child(even) { background-color: #f0f0f0; }");
      writer.WriteLine(@"* { box-sizing: border-box; }");

      writer.WriteLine(@".time { font-family: ""Consolas"", ""Lucida Console"", monospace; font-style: italic; color: #bbbbbb }");
      writer.WriteLine(@".type-info { color: gray; }");
      writer.WriteLine(@".type-warning { color: orange; }");
      writer.WriteLine(@".type-error { color: crimson; }");
      writer.WriteLine(@".type-exception { color: mediumvioletred; }");
      writer.WriteLine(@".type-event { color: teal; }");
      writer.WriteLine(@".type-timer { color: mediumseagreen; }");
      writer.WriteLine(@".type-command { color: deepskyblue; }");
      writer.WriteLine(@".type-object { color: indigo; }");
      writer.WriteLine(@"</style>");
    }

    static void WriteHtmlBody(StreamWriter writer, IEnumerable<Entry> entries)
    {
      writer.WriteLine(@"<body>");

      writer.WriteLine(@"<h3>Grasshopper 2.0 Log Dump</h3>");
      // The dump's own timestamp is UTC, matching the entry times.
      writer.WriteLine(@"<p class=""time"">" + DateTime.UtcNow.ToLongDateString() + @" at " + DateTime.UtcNow.ToLongTimeString() + @" (utc)</p>");
      // Each input calls FilterRows on every key release; its id must match the one the script
      // reads.
      writer.WriteLine(@"<input type=""text"" id=""timeFilter"" onkeyup=""FilterRows()"" placeholder=""Filter Delay"" title=""Limit to rows of above specified delay."">");
      writer.WriteLine(@"<input type=""text"" id=""typeFilter"" onkeyup=""FilterRows()"" placeholder=""Filter Types"" title=""Limit to rows of specific types."">");
      writer.WriteLine(@"<input type=""text"" id=""infoFilter"" onkeyup=""FilterRows()"" placeholder=""Filter Messages"" title=""Limit to rows containing specific messages."">");
      writer.WriteLine(@"<table id=""logTable"">");
      WriteHtmlTableHead(writer);
      WriteHtmlTableBody(writer, entries);
      writer.WriteLine(@"</table>");

      writer.WriteLine(@"</body>");
    }

    static void WriteHtmlTableHead(StreamWriter writer)
    {
      writer.WriteLine(@"<thead>");
      writer.WriteLine(@"<tr>");
      writer.WriteLine(@"<th>Time (utc)</th>");
      writer.WriteLine(@"<th>Delay</th>");
      writer.WriteLine(@"<th>Type</th>");
      writer.WriteLine(@"<th>Message</th>");
      writer.WriteLine(@"</tr>");
      writer.WriteLine(@"</thead>");
    }

    static void WriteHtmlTableBody(StreamWriter writer, IEnumerable<Entry> entries)
    {
      writer.WriteLine(@"<tbody>");
      // The first row has no previous entry, so its delay cell stays empty.
      Entry lastEntry = null;
      foreach (var entry in entries)
      {
        WriteHtmlTableRow(writer, entry, lastEntry);
        lastEntry = entry;
      }
      writer.WriteLine(@"</tbody>");
    }

    static void WriteHtmlTableRow(StreamWriter writer, Entry entry, Entry previous)
    {
      writer.WriteLine(@"<tr>");

      // Long time string plus zero-padded milliseconds; 7 ms shows as "(007)".
      var now = $"{entry.TimeStamp.ToLongTimeString()}({entry.TimeStamp.Millisecond:000})";
      var delay = string.Empty;
      if (previous != null)
      {
        var spn = entry.TimeStamp - previous.TimeStamp;
        // Gaps of a second or more show in seconds with up to two decimals, shorter ones in whole
        // milliseconds: 1500 ms gives "1.5s", 250 ms gives "250ms".
        if (spn.TotalSeconds >= 1.0)
          delay = $"{spn.TotalSeconds:0.##}s";
        else delay = $"{spn.TotalMilliseconds:0}ms";
      }

      // Levels without a case keep class "none", which has no style rule.
      var type = "none";
      switch (entry.Kind)
      {
        case Level.Info:
          type = "type-info"; break;
        case Level.Warning:
          type = "type-warning"; break;
        case Level.Error:
          type = "type-error"; break;
        case Level.Exception:
          type = "type-exception"; break;
        case Level.Event:
          type = "type-event"; break;
        case Level.Timer:
          type = "type-timer"; break;
        case Level.Command:
          type = "type-command"; break;
        case Level.Object:
          type = "type-object"; break;
      }

      writer.WriteLine($@"<td class=""time"">{now}</td>");
      writer.WriteLine($@"<td class=""time"">{delay}</td>");
      writer.WriteLine($@"<td class=""{type}"">{entry.Kind}</td>");
      // Only the message is HTML-encoded; the other cells come from formatted times and enum
      // names.
      writer.WriteLine($@"<td class=""{type}"">{HttpUtility.HtmlEncode(entry.Message)}</td>");

      writer.WriteLine(@"</tr>");
    }

    /// <summary>
    /// The emitted script hides each row whose delay cell parses below the typed number or whose
    /// type or message cell lacks the typed text, compared case-insensitively; the header row has
    /// no td cells and is left visible.
    /// </summary>
    static void WriteJavaFunction(StreamWriter writer)
    {
      writer.WriteLine(@"<script>");
      writer.WriteLine(@"function FilterRows() {");
      writer.WriteLine(@" var timeFilterInput = document.getElementById(""timeFilter"");");
      writer.WriteLine(@" var typeFilterInput = document.getElementById(""typeFilter"");");
      writer.WriteLine(@" var infoFilterInput = document.getElementById(""infoFilter"");");
      writer.WriteLine(@" var timeFilter = parseInt(""0"" + timeFilterInput.value, 10);");
      writer.WriteLine(@" var typeFilter = typeFilterInput.value.toUpperCase();");
      writer.WriteLine(@" var infoFilter = infoFilterInput.value.toUpperCase();");
      writer.WriteLine(@" var table = document.getElementById(""logTable"");");
      writer.WriteLine(@" var tr = table.getElementsByTagName(""tr"");");
      writer.WriteLine(@" var i;");
      writer.WriteLine(@" for (i = 0; i < tr.length; i++) {");
      writer.WriteLine(@"  var tds = tr[i].getElementsByTagName(""td"");");
      writer.WriteLine(@"  var timeCell = tds[1];");
      writer.WriteLine(@"  var typeCell = tds[2];");
      writer.WriteLine(@"  var infoCell = tds[3];");
      writer.WriteLine(@"  if (timeCell && typeCell && infoCell) {");
      writer.WriteLine(@"   var timeContents = parseInt(timeCell.textContent || timeCell.innerText, 10);");
      writer.WriteLine(@"   var typeContents = typeCell.textContent || typeCell.innerText;");
      writer.WriteLine(@"   var infoContents = infoCell.textContent || infoCell.innerText;");
      writer.WriteLine(@"   if (timeContents >= timeFilter &&");
      writer.WriteLine(@"       typeContents.toUpperCase().indexOf(typeFilter) > -1 &&");
      writer.WriteLine(@"       infoContents.toUpperCase().indexOf(infoFilter) > -1) {");
      writer.WriteLine(@"    tr[i].style.display = """";");
      writer.WriteLine(@"   } else {");
      writer.WriteLine(@"    tr[i].style.display = ""none"";");
      writer.WriteLine(@"   }");
      writer.WriteLine(@"  }");
      writer.WriteLine(@" }");
      writer.WriteLine(@"}");
      writer.WriteLine(@"</script>");
    }

    #endregion

  }

  /// <summary>
  /// Measures time from construction and logs it on Dispose, so a using block times its body; Start
  /// and Pause resume and halt the stopwatch, and Clear resets it to zero and stops it.
  /// </summary>
  public class TimeSpanMetric : IDisposable
  {
    readonly Stopwatch _stopwatch;

    public TimeSpanMetric(string name, TimeSpan threshold)
    {
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentNullException(nameof(name));

      Name = name;
      Threshold = threshold;

      _stopwatch = new Stopwatch();
      _stopwatch.Start();

      // The start message is skipped under Middling density or with a non-zero threshold; Add may
      // still drop it by level.
      if (Logger.Density != Density.Middling && threshold == TimeSpan.Zero)
        Logger.Add(Level.Timer, "Runtime metric '" + Name + "' started.");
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
      var span = _stopwatch.Elapsed;

      // Durations below the threshold are not logged.
      if (span < Threshold)
        return;

      if (Logger.Density == Density.Off)
        return;

      // Concise density suppresses every completion message, whatever the span.
      if (Logger.Density == Density.Concise)
        return;

      // Middling logs only spans of at least 1,000,000 ticks, which is 100 ms.
      if (Logger.Density == Density.Middling && span.Ticks < 1000000)
        return;

      // The format grows with duration: 250 ms gives "250 ms", 12.34 s gives "12.3 seconds", 90 s
      // gives "01:30", 2 hours 5 minutes gives "02:05:00", and 24 hours or more switches to days,
      // hours and minutes.
      if (span.TotalSeconds < 1)
      {
        Logger.Add(Level.Timer, $"Runtime metric '{Name}' completed: {span.TotalMilliseconds:0} ms");
        return;
      }

      if (span.TotalMinutes < 1)
      {
        Logger.Add(Level.Timer, $"Runtime metric '{Name}' completed: {span.TotalSeconds:0.0} seconds");
        return;
      }

      if (span.TotalHours < 1)
      {
        Logger.Add(Level.Timer, $"Runtime metric '{Name}' completed: {span:mm\\:ss}");
        return;
      }

      if (span.TotalHours < 24)
      {
        Logger.Add(Level.Timer, $"Runtime metric '{Name}' completed: {span:hh\\:mm\\:ss}");
        return;
      }

      Logger.Add(Level.Timer, $"Runtime metric '{Name}' completed: {span:dd} days, {span:hh} hours, {span:mm} minutes");
    }
  }
}
