/*
 * Opens an interactive terminal for a Python 3 environment that the user selects. `ExecuteWith`
 * finds the latest Python 3 language, asks the model's prompts for an environment, and starts the
 * process built by `CreateProcessStartInfo`. On Windows that process is PowerShell running the
 * environment's `activate.ps1`, with `PIP_CONFIG_FILE` and `PYTHONNOUSERSITE` set on the process.
 * Elsewhere, `EnsureBootstrapScript` writes a script that exports those variables and activates
 * the environment in the user's shell. `WriteExecScript` saves that script and marks it
 * executable, and Terminal is opened on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens new terminal using the selected python 3 environment
/// </summary>
[CommandId("editor.openPythonShell", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class OpenPythonShellCommand : WithEditorReadyNotEmbeddedCommand
{
	public override StateScope StateScope   { get; protected set; } = StateScope.CurrentStateChange | StateScope.LanguagesReadyChanged;

	/// <summary>
	/// This text is printed at the start of each new shell: by PowerShell's echo on Windows, and by
	/// the bootstrap script's cat heredoc elsewhere.
	/// </summary>
	const string HELP_MESSAGE =
	"""
	Run python in this environment:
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

	""";

	const string PIP_CONFIG_FILE_NAME = "pip.ini";
	const string PIP_CONFIG_FILE      = "PIP_CONFIG_FILE";
	const string PYTHONNOUSERSITE     = "PYTHONNOUSERSITE";

	/// <summary>
	/// The generated script is written into cwd under this name and is overwritten on each launch.
	/// It deletes itself through `rm $0` once it runs.
	/// </summary>
	const string BOOTSTRAP_SCRIPT_NAME = "open-shell";
	/// <summary>
	/// Replacements: {0} = HELP_MESSAGE, {1} = env location, {2} = pip.ini location
	/// Env script command will be added after this script
	/// </summary>
	const string BOOTSTRAP_SCRIPT =
	"""
	#!/bin/zsh
	clear
	cat <<EOF
	{0}
	EOF
	envDir={1}
	cd "$envDir"
	export PIP_CONFIG_FILE="{2}"
	export PYTHONNOUSERSITE="1"
	rm $0

	""";
	const string BOOTSTRAP_SCRIPT_ZSH =
	"""
	zsh -c "source $envDir/bin/activate;zsh -i"
	""";

	/// <summary>
	/// This line is chosen only when $SHELL names fish, because fish needs `activate.fish`; every
	/// other shell gets the zsh line.
	/// </summary>
	const string BOOTSTRAP_SCRIPT_FISH =
	"""
	fish -i -C "source $envDir/bin/activate.fish"
	""";

	public OpenPythonShellCommand()
	{
		Title       = LocalizeString("Open Python 3 Shell", 54);
		Description = LocalizeString("Open new terminal window to run python or pip", 55);
	}

	public override async Task ExecuteWith(RCE rce)
	{
		IEditorPrompts prompts           = rce.GetModel().Prompts;
		ILanguage language               = RhinoCode.Languages.QueryLatest(LanguageSpec.Python3);
		IEnviron environ                 = null;
		// The flag is reset to false when the prompt yields no environment, so a cancelled
		// selection ends the command without an error.
		bool prompt_for_environment      = language is not null;

		// Ensure environment is also ready
		if (prompt_for_environment)
		{
			environ = await prompts.SelectEnviron(language);
			prompt_for_environment = environ is not null;
		}

		if (prompt_for_environment)
		{
			try
			{
				// Exceptions thrown while building the start info, including while writing the
				// script, are caught here along with failures to start the process.
				Process.Start(CreateProcessStartInfo(environ));
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error opening python shell | {e}");
				rce.NotifyError(LocalizeString("Error Opening Python 3 Shell", 56));
			}
		}
	}

	public override void UpdateState(RCE rce)
	{
		base.UpdateState(rce);

		// Override enabled state
		Enabled &= RhinoCode.Languages.WherePasses(LanguageSpec.Python3).Any();
	}

	static ProcessStartInfo CreateProcessStartInfo(IEnviron environ)
	{
		string location    = environ.Location;
		// cwd is two levels above the environment: a location of `/a/b/env` gives a cwd of `/a`,
		// which is where `pip.ini` is expected.
		string cwd         = Path.GetDirectoryName(Path.GetDirectoryName(location));

		if (TargetOS.Windows == RhinoCode.TargetOS)
		{
			string scriptDir   = Path.Combine(location, "Scripts");
			// `UseShellExecute` must be false for the `EnvironmentVariables` entries to take
			// effect. `-NoExit` keeps the activated session open.
			return new ProcessStartInfo()
			{
				FileName                                         = "powershell.exe",
				WorkingDirectory                                 = cwd,
				UseShellExecute                                  = false,
				Arguments                                        = $"-NoLogo -NoExit -Command \"\"{scriptDir}\\activate.ps1\";echo \"\"{HELP_MESSAGE}\"\"\"",
				EnvironmentVariables = {
					[PIP_CONFIG_FILE]  = Path.Combine(cwd, PIP_CONFIG_FILE_NAME),
					[PYTHONNOUSERSITE] = "1"
				},
			};
		}

		// Mac OS uses env var to determine shell
		// This is why we need to bootstrap terminal to launch appropriate shell with activation
		string script = EnsureBootstrapScript(cwd, location);
		// `open -b` starts Terminal by bundle id with the script path as its argument. The script
		// itself exports the pip variables.
		return new ProcessStartInfo()
		{
			FileName         = "open",
			WorkingDirectory = cwd,
			UseShellExecute  = false,
			Arguments        = $"-b com.apple.terminal {script}"
		};
	}

	static string EnsureBootstrapScript(string cwd, string envDir)
	{
		// An unset SHELL becomes an empty name and falls through to the zsh ending; for example,
		// `/usr/local/bin/fish` yields fish.
		string shell_env       = Environment.GetEnvironmentVariable("SHELL") ?? string.Empty;
		string script_path     = Path.Combine(cwd, BOOTSTRAP_SCRIPT_NAME);
		string shell_name      = Path.GetFileNameWithoutExtension(shell_env);

		string post_script     = shell_name is "fish" ?
								BOOTSTRAP_SCRIPT_FISH :
								BOOTSTRAP_SCRIPT_ZSH;

		StringBuilder script   = new(string.Format(BOOTSTRAP_SCRIPT, HELP_MESSAGE, envDir, Path.Combine(cwd, PIP_CONFIG_FILE_NAME)));
		script.AppendLine(post_script);
		WriteExecScript(script_path, script.ToString());
		return script_path;
	}

	static void WriteExecScript(string filename, string script)
	{
		using (StreamWriter writer = new(filename))
		{
			// Need LF for executing scripts
			foreach (string line in script.ToLines(true))
			{
				writer.WriteLine(line);
				writer.NewLine = "\n";
			}
		}

		// The execute bit lets Terminal run the file, and the path is quoted so folders with
		// spaces work.
		RhinoCode.RunProcess("/bin/chmod", $"+x \"{filename}\"", CancellationToken.None);
	}
}
