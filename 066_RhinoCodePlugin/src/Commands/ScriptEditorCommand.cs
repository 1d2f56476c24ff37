/*
 * Provides a scripting command that opens the script editor at once when run interactively. Run
 * from a script or macro, it instead offers options to edit, run a script, open a script in the
 * editor, or run a tests directory. A script comes from a Browse dialog or from typed text, which
 * is tried first as inline source in parentheses and then as a file path. Opening and testing
 * start discarded async tasks, so the command returns Success before the editor appears, and any
 * exception is written to the command line. Running a script happens synchronously inside the
 * command.
 */
using System;
using System.Threading.Tasks;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodePlatform.PriviZa;
using RhinoCodePlatform.PriviZa.Projects;

using LANG = Rhino.Runtime.Code.Languages;
using Result = Rhino.Commands.Result;

namespace RhinoCodePlugin.Commands
{
  [CommandStyle(Style.ScriptRunner)]
  public sealed class ScriptEditorCommand : Command
  {
    /// <summary>
    /// Besides storing the instance, the constructor starts scripting and asks
    /// PriviZaScriptEditor.TryStore to run when the platform unloads, so these hooks are in place
    /// before RunCommand is first called.
    /// </summary>
    public ScriptEditorCommand()
    {
      Instance = this;

      Registrar.StartScripting(true);

      PriviZaPlatform.Instance.Unloaded += _ => PriviZaScriptEditor.TryStore();

      // The editor's opening and closing are passed on to the listeners of this command (the script garage).
      PriviZaScriptEditor.ScriptEditorOpening += model => ScriptEditorOpened?.Invoke(model);
      PriviZaScriptEditor.ScriptEditorClosing += _ => ScriptEditorClosed?.Invoke();
    }

    public static ScriptEditorCommand Instance { get; private set; }

    /// <summary>Raised when the script editor opens, with its view model.</summary>
    public static event ScriptEditorOpened ScriptEditorOpened;

    /// <summary>Raised when the script editor closes.</summary>
    public static event ScriptEditorClosed ScriptEditorClosed;

    public override string EnglishName => LOC.COMMANDNAME("ScriptEditor");

    /// <summary>
    /// Localized once during type initialization; s_scriptCtxName and the messages containing {0}
    /// are format strings filled later with string.Format.
    /// </summary>
    static readonly string s_openCodePrompt = Localization.LocalizeString("Open Code", 3);
    static readonly string s_scriptPathOpenPrompt = Localization.LocalizeString("Path of script to open", 5);
    static readonly string s_scriptPathRunPrompt = Localization.LocalizeString("Path of script to run", 6);
    static readonly string s_testPathRunPrompt = Localization.LocalizeString("Path of tests to run", 4);
    static readonly string s_scriptCtxName = Localization.LocalizeString("Run \"{0}\"", 11);
    static readonly string s_badScriptMsg = Localization.LocalizeString("Input string is not formatted as script source or file path", 12);
    static readonly string s_badTestDirMsg = Localization.LocalizeString("Tests directory path does not exist or is not valid path", 13);
    static readonly string s_errorGetTestDirMsg = Localization.LocalizeString("Error selecting tests directory | {0}", 17);
    static readonly string s_openCodeErrMsg = Localization.LocalizeString("Error opening code | {0}", 18);
    static readonly string s_fileNotFoundMsg = Localization.LocalizeString("File {0} not found, unable to open", 19);
    static readonly string s_selectTestsDir = Localization.LocalizeString("Select Tests Directory", 839);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Interactive runs skip the option prompt, and Success here means only that opening was
      // started.
      if (mode == RunMode.Interactive)
      {
        _ = TryOpenEditorAsync();
        return Result.Success;
      }

      // Non-interactive runs, such as scripted ones, prompt for an option instead.
      var go = new GetOption();
      go.SetCommandPrompt(Localization.LocalizeString("Select Option", 1));
      int openIndex = go.AddOption(Localization.LocalizeCommandOptionName("Edit", 7));
      int runScriptIndex = go.AddOption(Localization.LocalizeCommandOptionName("Run", 8));
      int openScriptIndex = go.AddOption(Localization.LocalizeCommandOptionName("Open", 9));
      int runTestsIndex = go.AddOption(Localization.LocalizeCommandOptionName("Test", 22));
      int closeIndex = int.MinValue;
      int devModeIndex = int.MinValue;

      var result = Result.Cancel;
      // Every branch sets a result other than Result.Nothing, and an unmatched option leaves
      // Cancel, so the loop ends after the first option; input that is not an option ends it at
      // once with Cancel.
      while (GetResult.Option == go.Get())
      {
        int optionIndex = go.Option().Index;

        if (optionIndex == openIndex)
        {
          _ = TryOpenEditorAsync();
          result = Result.Success;
        }
        else if (optionIndex == runScriptIndex)
        {
          result = RunScript(this, doc, mode);
        }
        else if (optionIndex == openScriptIndex)
        {
          _ = TryOpenScriptInEditorAsync();
          result = Result.Success;
        }
        else if (optionIndex == runTestsIndex)
        {
          _ = TryTestScriptInEditorAsync();
          result = Result.Success;
        }
        else if (optionIndex == closeIndex)
        {
          result = PriviZaScriptEditor.TryClose() ? Result.Success : Result.Failure;
        }
        else if (optionIndex == devModeIndex)
        {
          Registrar.ToggleDesignMode();
          result = Result.Success;
        }

        if (result != Result.Nothing)
          break;
      }

      return result;
    }

    private static Result RunScript(Command command, RhinoDoc doc, RunMode mode)
    {
      // Passing true limits only the Browse dialog to executable scripts; typed text is not
      // filtered.
      if (TryGetScript(s_scriptPathRunPrompt, out var script, true))
      {
        // The script's language is started before the code is created and run.
        Registrar.StartScriptingLanguages(script.LanguageSpec, true);

        // With the English text, a script titled "Box.py" gives a context named Run "Box.py".
        string ctxName = string.Format(s_scriptCtxName, script.Title);
        var ctx = PriviZaProjectServer.Instance.CreateContext(command, doc, mode, ctxName);
        var code = script.CreateCode();
        // This plug-in's own assembly is added as a compile reference, so the script can refer to
        // its types.
        code.References.Add(CompileReference.FromAssembly(typeof(ScriptEditorCommand)));
        RhinoCode.RunScript(code, ctx);

        return Result.Success;
      }

      return Result.Cancel;
    }

    /// <summary>
    /// Callers discard the task, so this catch is the only place an exception from opening is seen.
    /// </summary>
    private static async Task TryOpenEditorAsync()
    {
      try
      {
        await PriviZaScriptEditor.OpenAsync();
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine($"Error opening script editor | {ex}");
      }
    }

    private static async Task TryOpenScriptInEditorAsync()
    {
      try
      {
        // Passing false lets Browse offer any script, not only executable ones.
        if (TryGetScript(s_scriptPathOpenPrompt, out var script, false))
        {
          await PriviZaScriptEditor.OpenCodeAsync(script);
        }
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine($"Error opening script editor | {ex}");
      }
    }

    private static async Task TryTestScriptInEditorAsync()
    {
      try
      {
        if (TryGetTests(s_testPathRunPrompt, out var tests))
        {
          await PriviZaScriptEditor.OpenTestsAsync(tests.LocalPath, true);
        }
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine($"Error opening script editor for testing | {ex}");
      }
    }

    private static bool TryGetScript(string prompt, out Template script, bool executablesOnly)
    {
      var gs = new GetString();
      gs.SetCommandPrompt(prompt);
      gs.AddOption(Localization.LocalizeCommandOptionName("Browse", 10));

      // GetLiteralString keeps spaces, so paths with spaces and inline source arrive as one
      // string.
      var r = gs.GetLiteralString();

      if (r == GetResult.Option)
      {
        int optionIndex = gs.Option().Index;

        // Browse is the only option added, so its index is expected to be 1; if browsing fails or
        // is cancelled, this method prints nothing more and returns false.
        if (optionIndex == 1 && TryBrowseScript(out script, executablesOnly))
        {
          return true;
        }
      }
      else if (r == GetResult.String)
      {
        var str = gs.StringResult().Trim();
        // Inline source wins over a path: "(print(1))" becomes the source print(1), while
        // scripts/a.py falls through to TryGetScriptFromPath.
        if (TryGetScriptFromText(str, out script))
        {
          return true;
        }
        else
        {
          if (TryGetScriptFromPath(str, out script))
          {
            return true;
          }
          else
          {
            // Printed only when neither interpretation succeeds.
            RhinoApp.WriteLine(s_badScriptMsg);
          }
        }
      }

      script = null;
      return false;
    }

    private static bool TryGetTests(string prompt, out Uri testsDirectory)
    {
      var gs = new GetString();
      gs.SetCommandPrompt(prompt);
      gs.AddOption(Localization.LocalizeCommandOptionName("Browse", 10));

      var r = gs.GetLiteralString();

      if (r == GetResult.Option)
      {
        int optionIndex = gs.Option().Index;

        if (optionIndex == 1 && TryBrowseTests(out testsDirectory))
        {
          return true;
        }
      }
      else if (r == GetResult.String)
      {
        var str = gs.StringResult().Trim();

        if (!string.IsNullOrWhiteSpace(str))
        {
          // A relative path is resolved against the current directory before the existence check.
          string fullPath = System.IO.Path.GetFullPath(str);
          if (fullPath != null && System.IO.Directory.Exists(fullPath))
          {
            var uri = StorageExtensions.ToUri(fullPath);
            if (uri is not null)
            {
              testsDirectory = uri;
              return true;
            }
          }
        }
        // Printed for any typed string that is blank, is not an existing directory, or cannot be
        // turned into a Uri.
        RhinoApp.WriteLine(s_badTestDirMsg);
      }

      testsDirectory = null;
      return false;
    }
    private static bool TryBrowseScript(out Template script, bool executablesOnly)
    {
      // The out value is set first because the catch path returns without the prompt having set
      // it.
      script = null;

      try
      {
        return PriviZaScriptEditor.PromptOpenScript(s_openCodePrompt, out script, executablesOnly);
      }
      catch (Exception ex)
      {
        // Only the exception message is shown here, not the full exception as in the async
        // helpers.
        RhinoApp.WriteLine(string.Format(s_openCodeErrMsg, ex.Message));
      }

      return false;
    }

    private static bool TryBrowseTests(out Uri testsDirectory)
    {
      testsDirectory = null;

      try
      {
        return PriviZaScriptEditor.PromptOpenUri(s_selectTestsDir, out testsDirectory);
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine(string.Format(s_errorGetTestDirMsg, ex.Message));
      }

      return false;
    }

    private static bool TryGetScriptFromText(string inputStr, out Template script)
    {
      script = null;

      // Only the outermost pair is stripped, so "()" yields empty source.
      if (inputStr.StartsWith("(") && inputStr.EndsWith(")"))
      {
        script = new SourceCode(inputStr.Substring(1, inputStr.Length - 2));
        return true;
      }

      return false;
    }

    private static bool TryGetScriptFromPath(string inputStr, out Template script)
    {
      script = null;

      if (string.IsNullOrEmpty(inputStr))
        return false;

      var tmpStr = inputStr.Trim();
      // One surrounding pair of double quotes is removed, as in a pasted "my scripts/a.py", and
      // the inner text is trimmed again.
      if (tmpStr.StartsWith("\"") && tmpStr.EndsWith("\""))
      {
        tmpStr = tmpStr.Substring(1, tmpStr.Length - 2);
        tmpStr = tmpStr.Trim();
      }

      tmpStr = tmpStr.ExpandPath();

      try
      {
        // Any exception from building the Uri or the SourceCode is reported as file-not-found,
        // naming the unexpanded input.
        script = new SourceCode(tmpStr.ToUri());
        return true;
      }
      catch
      {
        RhinoApp.WriteLine(string.Format(s_fileNotFoundMsg, inputStr));
      }

      return false;
    }
  }
}
