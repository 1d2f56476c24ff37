/*
 * Opens an operating-system terminal with a chosen Python 3 environment activated. Execute picks
 * the latest Python 3 language, lets the user select one of its environments, and starts a process
 * built by CreateProcessStartInfo. On Windows that process is PowerShell running the activation
 * script; elsewhere it is a generated shell script launched in Terminal. The command is enabled
 * while the editor's languages aspect lists a Python 3 language, which is tracked by resubscribing
 * whenever that aspect is replaced.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class PythonOpenShellCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IMainEditor
  {
    const string HELP_MESSAGE = @"Run python in this environment:
    python

Run pip in this environment:
    pip

List already installed packages in this environment:
    pip list

Install a package into this environment:
    pip install <package-name>

Uninstall a package from this environment:
Make sure Rhino is closed to avoid errors!
    pip uninstall <package-name>

Note:
PIP_CONFIG_FILE  env var is set to custom ./pip.ini file on this shell
PYTHONNOUSERSITE env var is set to 1 to avoid including user packages on this shell
";

    const string PIP_CONFIG_FILE_NAME = "pip.ini";
    const string PIP_CONFIG_FILE = "PIP_CONFIG_FILE";
    const string PYTHONNOUSERSITE = "PYTHONNOUSERSITE";
    const string BOOTSTRAP_SCRIPT_NAME = "open-shell";
    /// <summary>
    /// Format slots: {0} is the help text, {1} the environment directory and {2} the pip.ini path.
    /// The script deletes itself with rm $0 after exporting the variables, and a shell-specific
    /// activation line is appended after it.
    /// </summary>
    const string BOOTSTRAP_SCRIPT = @"#!/bin/zsh
clear
cat <<EOF
{0}
EOF
envDir=""{1}""
cd ""$envDir""
export PIP_CONFIG_FILE=""{2}""
export PYTHONNOUSERSITE=""1""
rm $0
";
    const string BOOTSTRAP_SCRIPT_ZSH = "zsh -c \"source \\\"$envDir/bin/activate\\\";zsh -i\"";
    const string BOOTSTRAP_SCRIPT_FISH = "fish -i -C \"source \\\"$envDir/bin/activate.fish\\\"\"";

    protected ILanguagesAspect? m_languages;

    public override void Bind (TEditor editor) {
      base.Bind(editor);
      Bind<ILanguagesAspect>(OnLanguagesChanged, editor, nameof(editor.Languages));
    }

    public override async Task Execute (CancellationToken token) {
      ILanguage? lang = RhinoCode.Languages.QueryLatest(LanguageSpec.Python3);
      // If there is no Python 3 language or no environment is chosen, the command ends with
      // nothing started and no message.
      IEnviron? environ = lang is null ? null : await m_editor.Prompts.SelectEnviron(lang);
      if (environ != null) {
        try {
          Process.Start(CreateProcessStartInfo(environ));
        }
        catch (Exception exc) {
          RhinoCode.Logger.Error($"Error opening python shell | {exc}");
          m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
      }
    }

    protected virtual void OnModelChanged () =>
      CanExecute = m_languages?.GetItems().Any(l => LanguageSpec.Python3.Matches(l.Id)) is true;

    /// <summary>
    /// Unsubscribing from the previous aspect first keeps a replaced aspect from still driving
    /// CanExecute; the state is recomputed at once for the new one.
    /// </summary>
    protected virtual void OnLanguagesChanged (ILanguagesAspect? languages) {
      if (m_languages is not null) {
        m_languages.CollectionChanged -= OnReadyLanguagesChanged;
      }
      m_languages = languages;
      if (m_languages is not null) {
        m_languages.CollectionChanged += OnReadyLanguagesChanged;
      }
      OnModelChanged();
    }

    protected void OnReadyLanguagesChanged (object? sender, NotifyCollectionChangedEventArgs e) => 
      OnModelChanged();

    static ProcessStartInfo CreateProcessStartInfo (IEnviron environ) {
      string envDir = environ.Location;
      // The working directory is two levels above the environment: for an environment at
      // /a/b/envs/py it is /a/b, which is also where pip.ini is looked for.
      string cwd = Path.GetDirectoryName(Path.GetDirectoryName(envDir)) ?? string.Empty;
      if (TargetOS.Windows == RhinoCode.TargetOS) {
        string scriptDir = Path.Combine(envDir, "Scripts");
        return new ProcessStartInfo {
          FileName = "powershell.exe",
          WorkingDirectory = cwd,
          UseShellExecute = false,
          Arguments = $"-NoLogo -NoProfile -NoExit -Command \"\"{scriptDir}\\activate.ps1\";echo \"\"{HELP_MESSAGE}\"\"\"",
          EnvironmentVariables = {
            [PIP_CONFIG_FILE] = Path.Combine(cwd, PIP_CONFIG_FILE_NAME),
            [PYTHONNOUSERSITE] = "1"
          }
        };
      }
      else {
        string script = EnsureBootstrapScript(cwd, envDir);
        return new ProcessStartInfo {
          FileName = "open",
          WorkingDirectory = cwd,
          UseShellExecute = false,
          Arguments = $"-b com.apple.terminal \"{script}\""
        };
      }
    }

    /// <summary>
    /// On Unix the pip and path env vars need to be set on a local shell instance.
    /// To do this a script is written to the filesystem and executed with the open
    /// -b option. The script writes out the HELP_MESSAGE and sets the env vars and 
    /// sources the env dirs bin/activate file.
    /// </summary>
    /// <param name="cwd">The command working directory where script is written to</param>
    /// <param name="envDir">The environments directory</param>
    static string EnsureBootstrapScript(string cwd, string envDir) {
      string shell = Environment.GetEnvironmentVariable("SHELL") ?? string.Empty;
      string filename = Path.Combine(cwd, BOOTSTRAP_SCRIPT_NAME);
      // A SHELL whose file name is fish gets the fish activation line; any other or unset shell
      // falls back to zsh.
      string args = Path.GetFileNameWithoutExtension(shell) == "fish" ? BOOTSTRAP_SCRIPT_FISH : BOOTSTRAP_SCRIPT_ZSH;
      string script = string.Format(BOOTSTRAP_SCRIPT, HELP_MESSAGE, envDir, Path.Combine(cwd, PIP_CONFIG_FILE_NAME));
      var bootScript = new StringBuilder(script);
      bootScript.AppendLine(args);
      WriteExecScript(filename, bootScript.ToString());
      return filename;
    }

    static void WriteExecScript(string filename, string script) {
      using (var stream = new StreamWriter(filename)) {
        foreach (string line in script.ToLines(false)) {
          stream.WriteLine(line);
          // From this point on, lines end in a bare \n, the ending the shell expects.
          stream.NewLine = "\n";
        }
      }
      // The script must be executable for Terminal to run it; the chmod runs with no cancellation
      // token.
      RhinoCode.RunProcess("/bin/chmod", $"+x \"{filename}\"", CancellationToken.None);
    }
  }
}
