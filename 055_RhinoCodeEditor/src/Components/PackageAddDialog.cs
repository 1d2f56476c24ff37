/*
 * Builds a resizable dialog for installing a package or adding a library reference to a script.
 * The dialog holds a spec input box, an examples area, an "add reference" checkbox, an action
 * button and a status tray. Controls bind to a PackageAddDialogVM set as DataContext. Delegate
 * bindings call the On… handlers whenever the model's web connection status, current environs
 * index, add action kind or query status changes. The button runs the model's async add with a
 * tray progress reporter, and closing is refused while the model is busy. The model's web
 * connection watching starts at the end of construction and stops on unload.
 */
using System;
using System.Text;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class PackageAddDialog : BaseDialog
{
  protected static readonly string s_title = Localization.LocalizeString("Install Package", 547);
  protected static readonly string s_queryingLocalsText = LOC.STR("Searching for installed packages");
  /// <summary>
  /// The {0} placeholder is filled with the spec box search term in OnQueryStateChanged.
  /// </summary>
  protected static readonly string s_queryingSpecsText = LOC.STR("Searching for \"{0}\"");
  protected static readonly string s_selectLibraryText = LOC.STR("Select .NET Library File");
  protected static readonly string s_addButtonAddRefTip = LOC.STR("Scripts carry information about their required packages and can automatically install if packages are missing");
  protected static readonly string s_webRequiredText = LOC.STR("Internet is required to install packages");
  protected static readonly string s_errorAddText = LOC.STR("Error installing package");
  protected static readonly string s_errorPkgSpecText = LOC.STR("Invalid package specification");
  protected static readonly string s_errorQueryingSpecsText = LOC.STR("Error searching for package");

  /// <summary>
  /// Used by every handler, and also assigned as DataContext so all bindings below resolve against
  /// it.
  /// </summary>
  protected readonly PackageAddDialogVM m_model;
  protected readonly StatusTray m_tray;
  protected readonly PackageSpecBox m_specBox;
  protected readonly AddButton m_addButton;
  protected readonly Label m_examplesHeader;
  protected readonly Label m_examples;

  public PackageAddDialog(Window owner, PackageAddDialogVM model)
    : base(owner)
  {
    m_model = model;

    // One tip card is shared by the tip dot and the spec box, both built against the owner window.
    var tipDotCard = new TipDotCard(owner);
    var box = new TipDot(tipDotCard, s_addButtonAddRefTip);
    m_specBox = new PackageSpecBox(tipDotCard, model.SpecAspect);

    m_addButton = new AddButton();
    m_tray = new StatusTray(true);

    // Right alignment and top-only padding put the action button at the trailing edge, spaced from
    // the rows above.
    var dash = new StackLayout
    {
      HorizontalContentAlignment = HorizontalAlignment.Right,
      VerticalContentAlignment = VerticalAlignment.Center,
      Orientation = Orientation.Horizontal,
      Padding = new Padding(0, Theme.LayoutPadding, 0, 0),
      Items = { null, m_addButton }
    };

    var insertCheckbox = new CheckBox
    {
      Text = Localization.LocalizeString("Add Package Reference to Script", 543),
      Checked = true
    };

    // Hidden until UpdateExamples shows an example set, and hidden again by ClearExamples.
    m_examplesHeader = new Label
    {
      Style = "dialogs.leftTopLabel",
      TextColor = SystemColors.DisabledText,
      Text = Localization.LocalizeString("Example(s):", 533),
      Visible = false,
      Width = 100
    };

    m_examples = new Label
    {
      Style = "dialogs.leftTopLabel",
      TextColor = SystemColors.DisabledText,
      Visible = false,
    };


    var controls = new GroupBox
    {
      Content = new TableLayout
      {
        Style = "dialogs.tableContent",
        Rows =
        {
          new StackLayout
          {
            Style = "dialogs.horizStackLayout",
            Items =
            {
              insertCheckbox, 
              box
            }
          }
        }
      }
    };

    var centerDash = new GroupBox
    {
      Content = new TableLayout
      {
        Style = "dialogs.tableContent",
        Rows =
        {
          new TableRow { Cells = { m_specBox }, ScaleHeight = true },
          new StackLayout
          {
            Style = "dialogs.horizStackLayout",
            Items = { m_examplesHeader, m_examples }
          },
          controls,
          dash
        }
      }
    };

    Content = new TableLayout
    {
      Rows =
      {
        new TableRow { ScaleHeight = true, Cells = { centerDash } },
        new TableRow { ScaleHeight = false, Cells = { m_tray } }
      }
    };


    // These bindings take effect once DataContext is assigned at the end of the constructor.
    box.BindDataContext(c => c.Theme, (PackageAddDialogVM m) => m.Themes.CurrentTheme);
    insertCheckbox.BindDataContext(c => c.Enabled, (PackageAddDialogVM m) => m.IsInsertingReferencesOptional);
    // Two-way, so ticking the box writes the choice back into IsInsertingReferences; the line
    // above can disable it when the model says the choice is not optional.
    insertCheckbox.BindDataContext(c => c.Checked, (PackageAddDialogVM m) => m.IsInsertingReferences, DualBindingMode.TwoWay);
    m_tray.BindDataContext(c => c.Theme, (PackageAddDialogVM m) => m.Themes.CurrentTheme);
    m_tray.BindDataContext(c => c.OpenLogsCommand, (PackageAddDialogVM m) => m.OpenLogsCommand);
    m_addButton.BindDataContext(c => c.AddActionKind, (PackageAddDialogVM m) => m.AddActionKind);

    m_addButton.Click += OnAddPackagesClick;

    m_specBox.LibraryFileOpenClicked += (s, e) =>
    {
      // The file dialog is parented to Rhino's main window, not to this dialog's owner; a failed
      // result only reports an error in the tray.
      if (m_model.TryOpenLibraryFile(RhinoEtoApp.MainWindow as Form, s_selectLibraryText, StorageSiteTheme.Empty).Failure)
      {
        m_tray.ShowMessage(MessageKind.Error, Localization.LocalizeString("Error opening file", 645));
      }
    };

    m_specBox.Escaped += (s, e) =>
    {
      Cancel();
    };

    m_specBox.Focus();

    // A delegate binding with a null getter acts as a one-way sink: each model change calls the
    // handler with the new value instead of storing it in a property.
    this.BindDataContext(
      Binding.Delegate<PackageAddDialog, WebConnectionStatus>(
        getValue: null,
        setValue: (c, s) => c.OnWebConnectionChanged(s)),
      Binding.Property((PackageAddDialogVM m) => m.WebConnectionStatus),
      DualBindingMode.OneWay);

    this.BindDataContext(
      Binding.Delegate<PackageAddDialog, int>(
        getValue: null,
        setValue: (c, _) => c.OnCurrentEnvironsChanged()),
      Binding.Property((PackageAddDialogVM m) => m.SpecAspect.Environs.CurrentIndex),
      DualBindingMode.OneWay);

    // A change of action kind also refreshes the examples; the new kind itself is ignored by the
    // handler.
    this.BindDataContext(
      Binding.Delegate<PackageAddDialog, AddActionKind>(
         getValue: null,
         setValue: (c, s) => c.OnCurrentEnvironsChanged()),
      Binding.Property((PackageAddDialogVM m) => m.AddActionKind),
      DualBindingMode.OneWay);

    this.BindDataContext(
      Binding.Delegate<PackageAddDialog, QueryState>(
         getValue: null,
         setValue: (c, s) => c.OnQueryStateChanged(s)),
      Binding.Property((PackageAddDialogVM m) => m.SpecAspect.QueryStatus),
      DualBindingMode.OneWay);

    this.BindDataContext(c => c.Theme, (PackageAddDialogVM m) => m.Themes.CurrentTheme);

    Title = s_title;
    DefaultButton = m_addButton;
    MinimumSize = new Size(550, 400);
    Resizable = true;
    // Assigned after all bindings are declared, so bound values first arrive here; query status
    // can still be null at this point.
    DataContext = m_model;
    // Paired with EndWatchingWebConnection in OnUnLoad.
    m_model.BeginWatchingWebConnection();
  }

  /// <summary>
  /// Convenience overload that builds the view model from the script code, log command and theme
  /// registry.
  /// </summary>
  public PackageAddDialog(
    Window owner,
    Code code,
    OpenLogsCommand openLogsCommand,
    ThemeRegistry themes)
    : this(owner, new PackageAddDialogVM(code, openLogsCommand, themes))
  {
  }

  protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
  {
    // While an install or query is running, any attempt to close the dialog is cancelled,
    // including the Cancel raised by Escape in the spec box.
    if (m_model.IsBusy)
    {
      e.Cancel = true;
      return;
    }

    base.OnClosing(e);
  }

  protected override void OnKeyDown(KeyEventArgs e)
  {
    base.OnKeyDown(e);

    // Runs after base handling on every key press, so environs shortcuts work whichever control
    // has focus.
    m_model.SpecAspect.HandleEnvironsShortcuts(e);
  }

  protected override void OnUnLoad(System.EventArgs e)
  {
    // Releases spec aspect connections and stops web watching before base unload, undoing what the
    // constructor started.
    m_model.SpecAspect.DropConnections();
    m_model.EndWatchingWebConnection();
    base.OnUnLoad(e);
  }

  /// <summary>
  /// Async void event handler, so every exception is caught here rather than left to escape to the
  /// UI loop.
  /// </summary>
  protected virtual async void OnAddPackagesClick(object? sender, EventArgs e)
  {
    var reporter = m_tray.CreateRestoreProgressReporter(true);

    try
    {
      // Captured before the await. A negative index, meaning no candidate was selected, closes the
      // dialog after a successful add; otherwise it stays open.
      var index = m_model.SpecAspect.Candidates.CurrentIndex;
      await m_model.AddPackagesAsync(reporter);

      if (index < 0)
        Submit();
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error installing package | {ex}");
      m_tray.ShowMessage(MessageKind.Error, s_errorAddText);
      // Returns focus to the spec box so the user can correct the spec and retry.
      m_specBox.Focus();
    }
    finally
    {
      // Runs on success and failure alike, so the tray's progress display is always ended.
      reporter.Report(ProgressReport.Complete);
    }
  }

  protected virtual void OnWebConnectionChanged(WebConnectionStatus status)
  {
    // The update runs through Application.Instance.Invoke, so the tray is changed on the UI
    // thread.
    Application.Instance.Invoke(() =>
    {
      // Leaves a running progress display alone rather than replacing it with the connection
      // warning or clearing it.
      if (m_tray.HasProgress)
        return;

      switch (status)
      {
        case WebConnectionStatus.Disconnect:
          m_tray.ShowMessage(MessageKind.Warning, s_webRequiredText);
          break;
        case WebConnectionStatus.None:
        case WebConnectionStatus.Connect:
        default:
          m_tray.ClearCanvas();
          break;
      }
    });
  }

  protected virtual void OnCurrentEnvironsChanged()
  {
    // When there is no current environs choice, the examples are left as they are.
    if (m_model.SpecAspect.TryGetCurrentEnvirons(out var choice))
    {
      UpdateExamples(choice.Environs);
    }
  }

  protected virtual void OnQueryStateChanged(QueryState? qstate)
  {
    // Query state isn't bound at startup, so make sure
    // it isn't null otherwise this causes all status 
    // text to be cleared.
    if (qstate is null || m_model.IsBusy)
      return;

    // Failure is checked before the query source, so a failed remote search shows the error, not
    // the busy text.
    if (qstate.Failure)
    {
      m_tray.ShowMessage(MessageKind.Error, s_errorQueryingSpecsText);
    }
    else if (qstate.QuerySource == QuerySource.Local)
    {
      m_tray.ShowBusyProgressLater(s_queryingLocalsText, 100);
    }
    else if (qstate.QuerySource == QuerySource.Remote)
    {
      m_tray.ShowBusyProgressLater(string.Format(s_queryingSpecsText, m_model.SpecAspect.SearchTerm), 100);
    }
    else
    {
      m_tray.ClearCanvas();
    }
  }

  protected virtual void UpdateExamples(IEnvirons environs)
  {
    switch (environs.Id.Taxon.Family)
    {
      case "nuget":
        ShowNuGetExamples();
        break;
      case "yak":
        ShowYakExamples();
        break;
      case "lib":
        ShowAssemblyExamples();
        break;
      default:
        // For an unrecognized family, a C# script gets the NuGet examples and returns before the
        // Python check.
        if (LanguageSpec.CSharp.Matches(m_model.Language.Id))
        {
          ShowNuGetExamples();
          return;
        }
        break;
    }

    // A Python script gets examples for its language version, replacing any set chosen above.
    if (LanguageSpec.Python.Matches(m_model.Language.Id))
    {
      ShowPythonExamples(m_model.Language.Id);
      return;
    }

    ClearExamples();
  }

  protected virtual void ShowNuGetExamples()
  {
    // Each Show… method replaces the examples text and makes both labels visible; ClearExamples
    // reverses all three.
    var builder = new StringBuilder();
    builder.AppendLine("Rhino.Scripting, 0.7.0");
    builder.AppendLine("Rhino.Scripting>=0.7.0");

    builder.AppendLine("or add directive to your script:");
    builder.AppendLine("#r \"nuget: Rhino.Scripting, 0.7.0\"");

    m_examples.Text = builder.ToString();
    m_examples.Visible = true;
    m_examplesHeader.Visible = true;
  }

  protected virtual void ShowYakExamples()
  {
    var builder = new StringBuilder();
    builder.AppendLine("LunchBox, 2025.5.5.0");
    builder.AppendLine("LunchBox>=2025.5.5.0");

    builder.AppendLine("or add directive to your script:");
    builder.AppendLine("#r \"yak: LunchBox\"");
    builder.AppendLine("#r \"yak: LunchBox, 2025.5.5.0\"");
    builder.AppendLine("#r \"yak: LunchBox, 2025.5.5.0, LunchBoxML.gha\"");

    m_examples.Text = builder.ToString();
    m_examples.Visible = true;
    m_examplesHeader.Visible = true;
  }

  protected virtual void ShowAssemblyExamples()
  {
    var builder = new StringBuilder();
    builder.AppendLine("System.Text.Json.dll");

    // Path examples use backslashes on Windows and forward slashes elsewhere.
    if (RhinoCode.TargetOS == TargetOS.Windows)
    {
      builder.AppendLine("relative\\path\\to\\Library.dll");
      builder.AppendLine("C:\\path\\to\\Library.dll");

      builder.AppendLine("or add directive to your script:");
      builder.AppendLine("#r \"relative\\path\\to\\Library.dll\"");
      builder.AppendLine("#r \"C:\\path\\to\\Library.dll\"");
    }
    else
    {
      builder.AppendLine("relative/path/to/Library.dll");
      builder.AppendLine("/path/to/Library.dll");

      builder.AppendLine("or add directive to your script:");
      builder.AppendLine("#r \"relative/path/to/Library.dll\"");
      builder.AppendLine("#r \"/path/to/Library.dll\"");
    }

    m_examples.Text = builder.ToString();
    m_examples.Visible = true;
    m_examplesHeader.Visible = true;
  }

  protected virtual void ShowPythonExamples(LanguageSpec languageSpec)
  {
    var builder = new StringBuilder();

    // Python 3 gets pip package examples; any other major version gets wheel file paths, styled by
    // target OS.
    if (languageSpec.Version.Major == 3)
    {
      builder.AppendLine("numpy");
      builder.AppendLine("numpy scipy");
      builder.AppendLine("numpy>=1.24 scipy");

      builder.AppendLine("or add directive to your script:");
      builder.AppendLine("#r: numpy scipy");
      builder.AppendLine("#r \"pip: numpy scipy\"");
      builder.AppendLine("#r \"pip: git+https://github.com/huggingface/transformers.git\"");
      builder.AppendLine("#r \"pip: package --index-url https://custom.pypi.org/simple\"");
      builder.AppendLine("#r \"pip: package --find-links https://example.com/packages\"");

    }
    else if(RhinoCode.TargetOS == TargetOS.Windows)
    {
      builder.AppendLine("relative\\path\\to\\package.whl");
      builder.AppendLine("C:\\path\\to\\package.whl");

      builder.AppendLine("or add directive to your script:");
      builder.AppendLine("#r: relative\\path\\to\\package.whl");
      builder.AppendLine("#r: C:\\path\\to\\package.whl");
      builder.AppendLine("#r \"wheel: relative\\path\\to\\package.whl\"");
      builder.AppendLine("#r \"wheel: C:\\path\\to\\package.whl\"");

    }
    else
    {
      // Unlike the Windows branch, only an absolute path is listed before the directives.
      builder.AppendLine("/path/to/package.whl");

      builder.AppendLine("or add directive to your script:");
      builder.AppendLine("#r: relative/path/to/package.whl");
      builder.AppendLine("#r: /path/to/package.whl");
      builder.AppendLine("#r \"wheel: relative/path/to/package.whl\"");
      builder.AppendLine("#r \"wheel: /path/to/package.whl\"");
    }

    m_examples.Text = builder.ToString();
    m_examples.Visible = true;
    m_examplesHeader.Visible = true;
  }

  protected void ClearExamples()
  {
    m_examples.Text = string.Empty;
    m_examples.Visible = false;
    m_examplesHeader.Visible = false;
  }

  /// <summary>
  /// Button whose text and enabled state follow the model's AddActionKind through the binding in
  /// the dialog constructor.
  /// </summary>
  protected class AddButton : Button
  {
    protected static readonly string s_addButtonText = Localization.LocalizeString("Install", 545);
    protected static readonly string s_upgradeButtonText = LOC.STR("Install Upgrade");
    protected static readonly string s_addButtonAddRefText = Localization.LocalizeString("Add Reference", 579);

    protected AddActionKind m_actionKind;

    public AddActionKind AddActionKind
    {
      get => m_actionKind;
      set
      {
        // The value is stored before the switch, so the getter returns it even for kinds the
        // switch does not handle.
        m_actionKind = value;
        switch (m_actionKind)
        {
          case AddActionKind.None:
            // Disables the button but keeps whatever text the previous kind set.
            Enabled = false;
            break;
          case AddActionKind.AddPackage:
            Text = s_addButtonText;
            Enabled = true;
            break;
          case AddActionKind.UpgradePackage:
            Text = s_upgradeButtonText;
            Enabled = true;
            break;
          case AddActionKind.AddReference:
            Text = s_addButtonAddRefText;
            Enabled = true;
            break;
        }
      }
    }

    public AddButton()
    {
      Style = "dialogs.button";
      Width = 200;
      // Starts with the Install text until the binding supplies an action kind.
      Text = s_addButtonText;
    }
  }
}
