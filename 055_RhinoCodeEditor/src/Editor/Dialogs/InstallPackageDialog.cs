/*
 * Dialog where the user enters package specs for a script and either adds them as assembly
 * references or installs them. The install button checks the specs, then takes one of two routes.
 * For an assembly source, it writes the specs into the script text and submits. Otherwise, a
 * background task installs them into the shared user NuGet environ or the script's own environ,
 * optionally writes the specs, and submits only on success. While that task runs, the dialog is
 * disabled and closing is cancelled. Changing the package source swaps the button label, locks or
 * restores the add-reference checkbox, and refreshes the example text.
 */
#pragma warning disable

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Microsoft.CodeAnalysis;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Dialogs
{
  internal sealed class InstallPackageDialog : BaseRCEDialog
  {
    /// <summary>
    /// Script whose language picks the spec box and examples, whose environ receives installs and
    /// whose text receives the package specs.
    /// </summary>
    readonly Code _code;
    /// <summary>
    /// Starts hidden; the show and clear methods toggle it together with the examples text.
    /// </summary>
    readonly Label _packageSpecsExampleLabel = new()
    {
      Style = "dialogs.leftTopLabel",
      TextColor = SystemColors.DisabledText,
      Text = Localization.LocalizeString("Example(s):", 533),
      Visible = false,
      Width = 100
    };
    readonly Label _packageSpecsExamples = new()
    {
      Style = "dialogs.leftTopLabel",
      TextColor = SystemColors.DisabledText,
      Visible = false,
      Height = 64
    };
    /// <summary>
    /// Built in the constructor because it needs the script's language.
    /// </summary>
    readonly PackageSpecBox _packageSpecs;
    readonly CheckBox _addRefToScript = new()
    {
      Text = Localization.LocalizeString("Add Package Reference to Script", 543),
      Checked = true
    };
    readonly TipDot _tipDot = new(Localization.LocalizeString("Scripts carry information about their required packages and can automatically install if packages are missing", 544));
    readonly Button _installButton = new()
    {
      Style = "dialogs.button",
      Text = Localization.LocalizeString("Install", 545),
      Width = 200
    };
    readonly DialogStatusTray _statusTray;
    /// <summary>
    /// Label and checkbox state saved when the source switches to assembly, so they can be restored
    /// once it switches away.
    /// </summary>
    Optional<string> _prevInstallTitle;
    Optional<bool> _prevAddRefState;
    /// <summary>
    /// True only while the background install runs; OnClosing reads it to refuse closing.
    /// </summary>
    bool _taskInProgress;

    public InstallPackageDialog(RCE rce, Code code) : base(rce)
    {
      _code = code;
      _packageSpecs = new PackageSpecBox(code.Language);
      _statusTray = new DialogStatusTray(rce);

      // A height of -1 lets the dialog size its height to its content while the width stays 500.
      Size = new Size(500, -1);

      var buttonsLayout = new StackLayout()
      {
        HorizontalContentAlignment = HorizontalAlignment.Center,
        VerticalContentAlignment = VerticalAlignment.Center,
        Orientation = Orientation.Horizontal,
        Padding = new Padding(0, Theme.LayoutPadding, 0, 0),
        Items =
        {
          null,
          _installButton
        }
      };

      var requiredBox = new GroupBox()
      {
        Text = Localization.LocalizeString("Options", 546),
        Content = new TableLayout()
        {
          Style = "dialogs.tableContent",
          Rows =
          {
            new StackLayout()
            {
              Style = "dialogs.horizStackLayout",
              Items =
              {
                _addRefToScript,
                _tipDot
              }
            },
          }
        }
      };

      var layout = new TableLayout()
      {
        Style = "dialogs.tableContent",
        Rows =
        {
          // The required fields
          _packageSpecs,

          new StackLayout()
          {
            VerticalContentAlignment = VerticalAlignment.Top,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Orientation = Orientation.Horizontal,
            AlignLabels = true,
            Items =
            {
              _packageSpecsExampleLabel,
              _packageSpecsExamples
            }
          },

          requiredBox,

          buttonsLayout,
        }
      };

      Content = new TableLayout
      {
        Rows =
        {
          layout,
          _statusTray
        }
      };

      // Styles are applied and examples are chosen for the initial source before the handlers
      // below are attached.
      UpdateStyle(rce);
      UpdateExamples();

      DefaultButton = _installButton;
      Title = string.Format(Localization.LocalizeString("Install Package", 547));

      EnsureInternetAccess(_statusTray);

      _installButton.Click += OnInstallPackageClick;
      _packageSpecs.Edited += OnFieldsEdited;
      // Pressing Escape in the spec box cancels the whole dialog.
      _packageSpecs.Escaped += (s, e) => Cancel();
      _packageSpecs.PackageSourceChanged += OnPackageSourceChanged;
      _packageSpecs.Focus();
    }

    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);
      _packageSpecs.UpdateTheme();
      _statusTray.UpdateTheme();
      _tipDot.UpdateTheme();
    }

    /// <summary>
    /// Cancelling here blocks every close path, including Cancel() from Escape, until the install
    /// finishes.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      // Prevent closing while an async process is in progress.
      if (_taskInProgress)
      {
        e.Cancel = true;
        return;
      }

      base.OnClosing(e);
    }

    /// <summary>
    /// An empty spec list only shows an error and leaves the dialog open. Assembly sources finish
    /// synchronously, and only real installs are awaited.
    /// </summary>
    async void OnInstallPackageClick(object sender, EventArgs e)
    {
      var pkgSpecs = _packageSpecs.QueryPackageSpecs().ToArray();
      if (!pkgSpecs.Any())
      {
        _statusTray.ShowMessage(ControlBoardMessageKind.Error, Localization.LocalizeString("No packages are specified", 548));
        return;
      }

      if (_packageSpecs.IsAssemblySource)
        LoadAssemblies(pkgSpecs);
      else
        await InstallPackages(pkgSpecs);
    }

    /// <summary>
    /// No install happens here. A null checkbox state counts as checked, which matches the locked,
    /// checked box shown for assembly sources.
    /// </summary>
    void LoadAssemblies(PackageSpec[] pkgSpecs)
    {
      // Add refs to script (if enabled)
      if (_addRefToScript.Checked ?? true)
        _code.Text.SetPackageSpecs(pkgSpecs);

      // Submit the dialog
      Submit();
    }

    async Task InstallPackages(PackageSpec[] pkgSpecs)
    {
      // Disable dialog while installing in background
      _taskInProgress = true;
      Enabled = false;

      // Track success
      bool success = false;

      // Because we can process on a task, we need to keep track of these on the main thread
      bool isNugetOverride = _packageSpecs.IsNuGetSourceOverride;
      // A null checkbox state counts as checked, as in LoadAssemblies.
      bool addRef = _addRefToScript.Checked ?? true;
      // The reporter is created on the UI thread and then handed to the background work, which
      // reports Complete only after every step succeeds.
      var reporter = _statusTray.CreateProgressReporter();

      // Install packages in another thread
      await Task.Run(() =>
      {
        // Any failure in the install or in writing the specs is logged. Its message is marshalled
        // back to the UI thread for the tray, and success stays false, so the dialog stays open
        // for another try.
        try
        {
          // We need to handle installation for NuGet overrides slightly differently
          if (isNugetOverride)
            NuGetEnvirons.User.Shared.AddPackages(pkgSpecs, reporter);
          else
            ((IPackageEnviron)_code.Environ).AddPackages(pkgSpecs, reporter);

          // Add refs to script (if enabled)
          if (addRef)
            _code.Text.SetPackageSpecs(pkgSpecs);

          // Send the complete message (successfully)
          reporter.Report(ProgressReport.Complete);
          // Set inside the task but read only after the await, so the read sees the final value.
          success = true;
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error installing package | {ex}");

          // Invoke on main (UI) thread
          Application.Instance.Invoke(() =>
          {
            _statusTray.ShowMessage(ControlBoardMessageKind.Error, ex.Message);
            _packageSpecs.Focus();
          });
        }
      });

      // The install has completed since we awaited, so re-enable the options
      _taskInProgress = false;
      // Re-enabled whether or not the install succeeded.
      Enabled = true;

      // Only if we're 100% successful do we want to close the dialog.
      if (success)
        Submit();
    }

    /// <summary>
    /// A successful validation clears the tray. A failure with an empty message leaves whatever the
    /// tray already shows.
    /// </summary>
    void OnFieldsEdited(IValidatedContext context)
    {
      var result = context.Result;

      // Clear any previous error
      if (result.Success)
      {
        _statusTray.Clear();
        return;
      }

      // Only show an error if there's a message
      if (!string.IsNullOrEmpty(result.Message))
        _statusTray.ShowMessage(ControlBoardMessageKind.Error, result.Message);
    }

    /// <summary>
    /// Entering assembly mode saves the current label and checkbox state, then forces the box
    /// checked and disabled. Leaving it restores each saved value once and re-enables the box.
    /// </summary>
    void OnPackageSourceChanged(object sender, EventArgs e)
    {
      UpdateExamples();

      // Ensure the UI is adjusted based on changes to package source.
      if (_packageSpecs.IsAssemblySource)
      {
        // If we're using an assembly source, we always want to set the refs, so lock it.
        _prevInstallTitle = _installButton.Text;
        _installButton.Text = Localization.LocalizeString("Add Reference", 579);
        _prevAddRefState = _addRefToScript.Checked ?? true;
        _addRefToScript.Checked = true;
        _addRefToScript.Enabled = false;
        return;
      }

      // Now restore the options.
      if (_prevInstallTitle.HasValue)
      {
        _installButton.Text = _prevInstallTitle.Value;
        // Resetting to default clears HasValue, so a later switch between non-assembly sources
        // does not restore a stale label.
        _prevInstallTitle = default;
      }

      if (_prevAddRefState.HasValue)
      {
        _addRefToScript.Checked = _prevAddRefState.Value;
        _prevAddRefState = default;
      }

      _addRefToScript.Enabled = true;
    }

    /// <summary>
    /// Order matters: a NuGet override shows NuGet examples even for a Python script, and an
    /// assembly source wins over the language. For example, a Python 3 script with neither option
    /// set gets the pip-style examples.
    /// </summary>
    void UpdateExamples()
    {
      var lang = _code.Language;
      if (_packageSpecs.IsNuGetSourceOverride)
      {
        ShowNuGetExamples();
      }
      else if (_packageSpecs.IsAssemblySource)
      {
        ShowAssemblyExamples();
      }
      else if (LanguageSpec.CSharp.Matches(lang.Id))
      {
        ShowNuGetExamples();
      }
      else if (LanguageSpec.Python.Matches(lang.Id))
      {
        // The language id is passed along because its major version picks between spec-style and
        // wheel-path examples.
        ShowPythonExamples(lang.Id);

      }
      // Unknown language, clear and hide examples
      else
      {
        ClearExamples();
      }
    }

    void ShowNuGetExamples()
    {
      _packageSpecsExamples.Text = "Rhino.Scripting, 0.7.0\n" +
                                   "Rhino.Scripting>=0.7.0\n" +
                                   "#r \"nuget: Rhino.Scripting, 0.7.0\"";
      _packageSpecsExamples.Visible = true;
      _packageSpecsExampleLabel.Visible = true;
    }

    void ShowAssemblyExamples()
    {
      // A bare file name comes first, then relative and absolute paths in the target OS's
      // separator style.
      _packageSpecsExamples.Text = "System.Text.Json.dll\n";
      if (RhinoCode.TargetOS == TargetOS.Windows)
      {
        _packageSpecsExamples.Text += "relative\\path\\to\\Library.dll\n";
        _packageSpecsExamples.Text += "C:\\path\\to\\Library.dll";
      }
      else
      {
        _packageSpecsExamples.Text += "relative/path/to/Library.dll\n";
        _packageSpecsExamples.Text += "/path/to/Library.dll";
      }
      _packageSpecsExamples.Visible = true;
      _packageSpecsExampleLabel.Visible = true;
    }

    void ShowPythonExamples(LanguageSpec languageSpec)
    {
      // Major version 3 shows name and version-constraint specs; any other major version shows a
      // single wheel file path.
      if (languageSpec.Version.Major == 3)
      {
        _packageSpecsExamples.Text = "numpy\n" +
                                     "numpy, scipy\n" +
                                     "numpy>=1.24, scipy";
        _packageSpecsExamples.Visible = true;
        _packageSpecsExampleLabel.Visible = true;
      }
      else
      {
        _packageSpecsExamples.Text = RhinoCode.TargetOS == TargetOS.Windows
          ? $"C:\\path\\to\\package.whl\n"
          : $"/path/to/package.whl";
        _packageSpecsExamples.Visible = true;
        _packageSpecsExampleLabel.Visible = true;
      }
    }

    /// <summary>
    /// Used for languages that are neither C# nor Python, hiding the label together with the text.
    /// </summary>
    void ClearExamples()
    {
      _packageSpecsExamples.Text = string.Empty;
      _packageSpecsExamples.Visible = false;
      _packageSpecsExampleLabel.Visible = false;
    }
  }
}
