// Stand-in for the CAD host program (a plain stand-in, no part of the repository): it sets the headless
// Eto platform, creates the skin named (the host's splash and start screen) and calls it as start-up
// goes on, loads the plug-in assemblies (their PlugIn classes) through the host SDK stand-in, and
// runs the commands given as arguments, then those typed at its prompt. A command line is read as the
// host reads a macro: a command name, then the answers to its prompts ("_Enter" or "" is Enter,
// "_Escape" cancels, "!" cancels the running command, "_NoEcho" is taken); what is left when the command
// ends is the next command. An unknown command, or one that fails or is cancelled, ends the line. Each
// command's result is printed, then the id and type of each object it added. The host's own commands
// here are Import and Export (a file through the plug-in that offers its extension), New (a new document
// from a template, as a skin's template runs it; with none named, the skin's template chooser), Open (a
// document of a file), Options (the plug-ins' options pages), with a skin About (its help) and Recent
// (its recent-file chooser), and Exit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Input;
using Rhino.PlugIns;
using Rhino.Runtime;

namespace Host
{
  public static class Program
  {
    static readonly List<string> g_plugin_folders = new List<string>();
    static readonly List<PlugIn> g_plugins = new List<PlugIn>();
    static Queue<(string Text, bool Quoted)> g_answers = new Queue<(string Text, bool Quoted)>();
    static bool g_exit;
    static bool g_cancel; // set by "!" while a command runs: that command's next prompt answers cancel
    static List<RhinoObject> g_added; // the objects added while the outermost command runs
    static Skin g_skin; // the skin named with --skin, null without one
#if NETFRAMEWORK
    static System.Windows.Forms.Form g_main_window; // with a skin, the host's main window (never shown: the user works at the console)
#endif

    /// <summary>Host [--skin file] [--plugins folder-or-file[:more]]... [command line]...</summary>
    public static int Main(string[] args)
    {
      Eto.Headless.Platform.Start();
      // Commands run as on the host's UI thread: what they await comes back to the UI thread.
      var callerContext = System.Threading.SynchronizationContext.Current;
      System.Threading.SynchronizationContext.SetSynchronizationContext(Eto.Forms.Application.Instance.Invoke(() => System.Threading.SynchronizationContext.Current));
      var plugins = new List<string>();
      var lines = new List<string>();
      string skinFile = null;
      for (int i = 0; i < args.Length; i++)
      {
        if (args[i] == "--plugins" && i + 1 < args.Length)
          plugins.AddRange(args[++i].Split(new[] { Path.PathSeparator, ',' }, StringSplitOptions.RemoveEmptyEntries));
        else if (args[i] == "--skin" && i + 1 < args.Length)
          skinFile = Path.GetFullPath(args[++i]);
        else
          lines.Add(args[i]);
      }
      if (plugins.Count == 0)
        plugins.Add(AppContext.BaseDirectory);

      // The recently opened files that the host's settings keep between runs: a list in its data folder, most recent first.
      var recentFiles = Path.Combine(RhinoApp.GetDataDirectory(true, false), "RecentFiles.txt");
      if (File.Exists(recentFiles))
      {
        foreach (var file in File.ReadAllLines(recentFiles).Select(l => l.Trim()).Where(l => l.Length > 0).Reverse())
          Rhino.ApplicationSettings.FileSettings.HostAddRecentFile(file);
      }

      AppDomain.CurrentDomain.AssemblyResolve += ResolveNextToPlugIns;
      // The skin is created before the host starts; its splash shows first, then it is told of each step of the start.
      var skin = g_skin = skinFile == null ? null : LoadSkin(skinFile);
      if (skin != null)
      {
        skin.HostShowSplash();
#if NETFRAMEWORK
        // A Windows Forms splash keeps itself above the main window and waits for it before it runs what was chosen on it and hides.
        g_main_window = new System.Windows.Forms.Form { Text = "Host" };
        RhinoApp.HostMainWindowHandle = g_main_window.Handle;
#endif
        skin.HostMainFrameWindowCreated();
        skin.HostLicenseCheckCompleted(); // the licence stand-in answers not licensed
        skin.HostBuiltInCommandsRegistered();
      }
      RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
      var starting = PlugInFiles(plugins).Select(f => LoadPlugInAssembly(f.File, f.InFolder)).Where(a => a != null).ToList();
      skin?.HostBeginLoadAtStartPlugIns(starting.Count);
      foreach (var assembly in starting)
        LoadPlugIn(assembly, skin);
      skin?.HostEndLoadAtStartPlugIns();
      HostInput.Reader = NextAnswer;
      // A dialog or message box that a command shows (on this thread) reads its answer as a prompt does; one that
      // shows on another thread (the UI thread's own, while the prompt may be waiting) is closed unanswered.
      var commandThread = System.Threading.Thread.CurrentThread;
      Eto.Headless.Platform.DialogAnswer = prompt => System.Threading.Thread.CurrentThread == commandThread ? NextAnswer(prompt) : null;
      RhinoApp.ScriptRunner = (script, echo) => RunScript(script);
      RhinoApp.RaiseInitialized();
      skin?.HostHideSplash(); // the host has started: its prompt comes

      foreach (var line in lines)
      {
        if (g_exit)
          break;
        RunScript(line);
      }
      while (!g_exit)
      {
        RhinoApp.RaiseIdle();
        var line = ReadLine("Command");
        if (line == null)
        {
          Console.WriteLine();
          break;
        }
        RunScript(line);
      }

      RhinoApp.RaiseClosing();
      PlugIn.HostShutdown();
      System.Threading.SynchronizationContext.SetSynchronizationContext(callerContext); // a caller in this process (a test) gets its own back
      return 0;
    }

    /// <summary>The files named, and in the folders named the assemblies that use the host SDK.</summary>
    static IEnumerable<(string File, bool InFolder)> PlugInFiles(IEnumerable<string> paths)
    {
      foreach (var path in paths.Select(Path.GetFullPath))
      {
        if (!Directory.Exists(path))
        {
          g_plugin_folders.Add(Path.GetDirectoryName(path));
          yield return (path, false);
          continue;
        }
        g_plugin_folders.Add(path);
        var files = Directory.GetFiles(path, "*.dll").Concat(Directory.GetFiles(path, "*.rhp")).OrderBy(f => f, StringComparer.Ordinal);
        foreach (var file in files.Where(ReferencesHostSdk))
          yield return (file, true);
      }
    }

    static bool ReferencesHostSdk(string file)
    {
      try
      {
        using (var pe = new PEReader(File.OpenRead(file)))
        {
          if (!pe.HasMetadata)
            return false;
          var md = pe.GetMetadataReader();
          return md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == "RhinoCommon");
        }
      }
      catch (BadImageFormatException)
      {
        return false;
      }
    }

    /// <summary>The skin of an assembly file (its one Skin class, created); null when there is none.</summary>
    static Skin LoadSkin(string file)
    {
      try
      {
        g_plugin_folders.Add(Path.GetDirectoryName(file)); // what it uses is found next to it, as for a plug-in
        var skin = Skin.HostLoad(Assembly.LoadFrom(file));
        RhinoApp.WriteLine(skin == null ? $"Skin {Path.GetFileName(file)} did not load: The assembly holds no skin class." : $"Loaded skin {skin.GetType().Name}");
        return skin;
      }
      catch (Exception e)
      {
        RhinoApp.WriteLine($"Skin {Path.GetFileName(file)} did not load: {e.GetBaseException().Message}");
        return null;
      }
    }

    /// <summary>The assembly of a plug-in file; null when it does not load, or when in a folder it holds no plug-in.</summary>
    static Assembly LoadPlugInAssembly(string file, bool inFolder)
    {
      try
      {
        var assembly = Assembly.LoadFrom(file);
        // In a folder, assemblies that use the host SDK but hold no plug-in (libraries, this program) are passed by.
        return !inFolder || HoldsPlugIn(assembly) ? assembly : null;
      }
      catch (Exception e)
      {
        RhinoApp.WriteLine($"Plug-in {Path.GetFileName(file)} did not load: {e.GetBaseException().Message}");
        return null;
      }
    }

    static void LoadPlugIn(Assembly assembly, Skin skin)
    {
      var file = assembly.Location;
      skin?.HostBeginLoadPlugIn(assembly.GetName().Name);
      try
      {
        if (PlugIn.HostLoad(assembly, out var plugIn, out var message) == LoadReturnCode.Success)
        {
          g_plugins.Add(plugIn);
          var names = plugIn.GetCommands().Select(c => c.EnglishName).ToArray();
          RhinoApp.WriteLine($"Loaded plug-in {plugIn.Name}" + (names.Length > 0 ? $" (commands: {string.Join(", ", names)})" : string.Empty));
        }
        else
          RhinoApp.WriteLine($"Plug-in {Path.GetFileName(file)} did not load: {message}");
      }
      catch (Exception e)
      {
        RhinoApp.WriteLine($"Plug-in {Path.GetFileName(file)} did not load: {e.GetBaseException().Message}");
      }
      skin?.HostEndLoadPlugIn();
    }

    static bool HoldsPlugIn(Assembly assembly)
    {
      try
      {
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        return types.Any(t => t.IsClass && !t.IsAbstract && typeof(PlugIn).IsAssignableFrom(t));
      }
      catch (TypeLoadException) { return false; } // Mono: an assembly built on a framework it lacks (WPF) holds no plug-in of ours
    }

    static Assembly ResolveNextToPlugIns(object sender, ResolveEventArgs args)
    {
      var name = new AssemblyName(args.Name);
      var file = g_plugin_folders.Select(f => Path.Combine(f, name.Name + ".dll")).FirstOrDefault(File.Exists);
      return file == null ? null : Assembly.LoadFrom(file);
    }

    /// <summary>Runs a command line (also what RhinoApp.RunScript hands over); false when a command is unknown, failed or was cancelled.</summary>
    static bool RunScript(string script)
    {
      var outer = g_answers;
      g_answers = new Queue<(string Text, bool Quoted)>(Tokens(script));
      bool cancel = false;
      try
      {
        while (g_answers.Count > 0 && !g_exit)
        {
          // Macro words: "!" (alone or before a name) cancels the running command; "_NoEcho" turns off
          // the echo of the script's words, which this host does not echo anyway.
          var (word, quoted) = g_answers.Dequeue();
          if (!quoted && word.StartsWith("!"))
          {
            cancel |= Command.InCommand();
            word = word.Substring(1);
          }
          if (word.Length == 0 || string.Equals(word.TrimStart('_'), "NoEcho", StringComparison.OrdinalIgnoreCase))
            continue;
          if (!RunCommand(word))
            return false;
        }
        return true;
      }
      finally
      {
        g_answers = outer;
        // The running command's line is dropped, and its next prompt answers cancel.
        if (cancel)
        {
          outer.Clear();
          g_cancel = true;
        }
      }
    }

    static bool RunCommand(string name)
    {
      var english = name.TrimStart('_', '-', '!');
      var mode = name.TrimStart('_', '!').StartsWith("-") ? RunMode.Scripted : RunMode.Interactive;
      Func<RhinoDoc, RunMode, Result> run;
      if (string.Equals(english, "Exit", StringComparison.OrdinalIgnoreCase))
        return g_exit = true;
      if (string.Equals(english, "Import", StringComparison.OrdinalIgnoreCase) || string.Equals(english, "Export", StringComparison.OrdinalIgnoreCase))
      {
        bool import = string.Equals(english, "Import", StringComparison.OrdinalIgnoreCase);
        english = import ? "Import" : "Export";
        run = (doc, m) => ReadOrWrite(import, doc, m);
      }
      else if (string.Equals(english, "New", StringComparison.OrdinalIgnoreCase))
      {
        english = "New";
        run = (doc, m) => NewDocument();
      }
      else if (string.Equals(english, "Open", StringComparison.OrdinalIgnoreCase))
      {
        english = "Open";
        run = (doc, m) => OpenDocument();
      }
      else if (g_skin != null && (string.Equals(english, "About", StringComparison.OrdinalIgnoreCase) || string.Equals(english, "Recent", StringComparison.OrdinalIgnoreCase)))
      {
        bool about = string.Equals(english, "About", StringComparison.OrdinalIgnoreCase);
        english = about ? "About" : "Recent";
        run = (doc, m) =>
        {
          if (about)
            g_skin.HostShowHelp();
          else
            g_skin.HostShowChooseRecent();
          return Result.Success;
        };
      }
      else if (string.Equals(english, "Options", StringComparison.OrdinalIgnoreCase))
      {
        english = "Options";
        run = (doc, m) => ShowOptions();
      }
      else
      {
        var command = Command.Find(name);
        if (command == null)
        {
          RhinoApp.WriteLine("Unknown command: " + name);
          return false;
        }
        english = command.EnglishName;
        run = command.Execute;
      }
      // The outermost command prints, after its result, the id and type of each object added while it
      // ran (commands it runs through scripts included) that is still in the document.
      bool outermost = g_added == null;
      if (outermost)
      {
        g_added = new List<RhinoObject>();
        RhinoDoc.AddRhinoObject += OnAddRhinoObject;
      }
      try
      {
        var rc = run(RhinoDoc.ActiveDoc, mode);
        RhinoApp.WriteLine($"{english}: {rc}");
        g_exit |= rc == Result.ExitRhino;
        return rc == Result.Success || rc == Result.Nothing || rc == Result.Cancel && g_answers.Count > 0 && Cancels(g_answers.Peek());
      }
      catch (Exception e)
      {
        RhinoApp.WriteLine($"{english} failed: {e.GetBaseException().Message}");
        return false;
      }
      finally
      {
        if (outermost)
        {
          RhinoDoc.AddRhinoObject -= OnAddRhinoObject;
          foreach (var obj in g_added.Select(o => o.Document?.Objects.Find(o.Id)).Where(o => o != null).Distinct())
            RhinoApp.WriteLine($"Added {obj.ObjectType} {obj.Id}");
          g_added = null;
          g_cancel = false;
        }
      }
    }

    static void OnAddRhinoObject(object sender, RhinoObjectEventArgs e) => g_added.Add(e.TheObject);

    /// <summary>
    /// The host's New command: a new document from the template file named, made active (the template's contents are
    /// not read: that needs the host's file reader); with none named, the skin's template chooser, or else a new document.
    /// </summary>
    static Result NewDocument()
    {
      var template = NextAnswer("Template file name");
      if (template == null)
        return Result.Cancel;
      if (template.Length > 0 && !Found(template))
        return Result.Failure;
      if (template.Length == 0 && g_skin != null)
        g_skin.HostShowChooseTemplate();
      else
        RhinoDoc.CreateNew();
      return Result.Success;
    }

    /// <summary>The host's Open command: a document of the file named, made active, through the host SDK stand-in's Open (the file's contents are not read).</summary>
    static Result OpenDocument()
    {
      var file = NextAnswer("File to open");
      if (string.IsNullOrEmpty(file))
        return Result.Cancel;
      if (!Found(file))
        return Result.Failure;
      RhinoDoc.Open(file, out _);
      return Result.Success;
    }

    /// <summary>Whether the file exists; when not, prints that it was not found.</summary>
    static bool Found(string file)
    {
      if (File.Exists(file))
        return true;
      RhinoApp.WriteLine($"File not found: {file}");
      return false;
    }

    /// <summary>
    /// The host's Options command: the Options window (no screen here) shows in turn each page that the
    /// loaded plug-ins add, printing its title, and is closed as cancelled.
    /// </summary>
    static Result ShowOptions()
    {
      var window = new Eto.Forms.Form { Title = "Options" };
      window.Show();
      var rc = Result.Success;
      foreach (var page in g_plugins.SelectMany(p => p.HostOptionsPages()))
      {
        RhinoApp.WriteLine("Options page: " + page.LocalPageTitle);
        try
        {
          window.Content = page.PageControl as Eto.Forms.Control;
          page.OnActivate(true);
          page.OnCancel();
        }
        catch (Exception e)
        {
          RhinoApp.WriteLine($"The page {page.LocalPageTitle} could not be shown: {e.GetBaseException().Message}");
          rc = Result.Failure;
        }
      }
      window.Close();
      return rc;
    }

    /// <summary>The host's Import and Export commands: the plug-in that offers the file's extension reads or writes it.</summary>
    static Result ReadOrWrite(bool import, RhinoDoc doc, RunMode mode)
    {
      var file = NextAnswer(import ? "File to import" : "File to export to");
      if (string.IsNullOrEmpty(file))
        return Result.Cancel;
      file = Path.GetFullPath(file);
      var extension = Path.GetExtension(file).TrimStart('.');
      foreach (var plugIn in g_plugins)
      {
        if (import && plugIn is FileImportPlugIn reader)
        {
          var options = new FileReadOptions { ImportMode = true, BatchMode = mode == RunMode.Scripted };
          int index = TypeIndex(reader.HostFileTypes(options), extension);
          if (index >= 0)
            return reader.HostReadFile(file, index, doc, options) ? Result.Success : Result.Failure;
        }
        else if (!import && plugIn is FileExportPlugIn writer)
        {
          var options = new FileWriteOptions { SuppressDialogBoxes = mode == RunMode.Scripted, DestinationFileName = file };
          int index = TypeIndex(writer.HostFileTypes(options), extension);
          if (index >= 0)
          {
            var rc = writer.HostWriteFile(file, index, doc, options);
            return rc == WriteFileResult.Success ? Result.Success : rc == WriteFileResult.Cancel ? Result.Cancel : Result.Failure;
          }
        }
      }
      RhinoApp.WriteLine($"No plug-in {(import ? "reads" : "writes")} .{extension} files.");
      return Result.Failure;
    }

    static int TypeIndex(FileTypeList types, string extension)
    {
      for (int i = 0; i < types.Count; i++)
      {
        if (types.GetExtensions(i).Any(e => string.Equals(e.TrimStart('*', '.'), extension, StringComparison.OrdinalIgnoreCase)))
          return i;
      }
      return -1;
    }

    /// <summary>The answer to a prompt: the next word of the command line, else a line typed at the prompt.</summary>
    static string NextAnswer(string prompt)
    {
      if (g_cancel)
      {
        g_cancel = false;
        return null;
      }
      if (g_answers.Count == 0)
      {
        var line = ReadLine(string.IsNullOrEmpty(prompt) ? "Answer" : prompt);
        if (line == null)
          return null;
        foreach (var token in Tokens(line))
          g_answers.Enqueue(token);
        if (g_answers.Count == 0)
          return string.Empty;
      }
      // "!" (alone or before a name) cancels the running command; it stays on the line, which goes on after the command as between commands.
      if (Cancels(g_answers.Peek()))
        return null;
      var answer = g_answers.Dequeue().Text;
      if (string.Equals(answer, "_Escape", StringComparison.OrdinalIgnoreCase))
        return null;
      return string.Equals(answer, "_Enter", StringComparison.OrdinalIgnoreCase) ? string.Empty : answer;
    }

    /// <summary>"!" or "!Name" (not quoted: a quoted word is text) cancels the running command.</summary>
    static bool Cancels((string Text, bool Quoted) word) => !word.Quoted && word.Text.StartsWith("!");

    /// <summary>Prompts and reads a line of standard input; a line that was not typed at the console is echoed.</summary>
    static string ReadLine(string prompt)
    {
      Console.Write(prompt + ": ");
      var line = Console.ReadLine();
      if (line != null && Console.IsInputRedirected)
        Console.WriteLine(line);
      return line;
    }

    /// <summary>The words of a line: split at white space, "double quotes" keep spaces ("" is an empty word); a word is quoted when its first character is.</summary>
    static IEnumerable<(string Text, bool Quoted)> Tokens(string line)
    {
      var word = new StringBuilder();
      bool quoted = false, any = false, firstQuoted = false;
      foreach (char c in line ?? string.Empty)
      {
        if (c == '"')
        {
          quoted = !quoted;
          any = true;
        }
        else if (char.IsWhiteSpace(c) && !quoted)
        {
          if (any)
            yield return (word.ToString(), firstQuoted);
          word.Clear();
          any = false;
        }
        else
        {
          firstQuoted = word.Length == 0 ? quoted : firstQuoted;
          word.Append(c);
          any = true;
        }
      }
      if (any)
        yield return (word.ToString(), firstQuoted);
    }
  }
}
