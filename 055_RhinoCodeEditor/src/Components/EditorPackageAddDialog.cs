/*
 * Shows a dialog for adding packages, with its state in a PackageAddDialogVM set as DataContext.
 * The controls read and write that model through data-context bindings, and the spec box gets the
 * model's package spec as its own context. While the dialog is loaded, the model watches the web
 * connection and its spec aspect queries and holds connections; these are released again on
 * unload. The add button runs the model's package add and reports progress to the status messages,
 * and its caption and enabled state follow the model's action kind. A hint label shows input
 * examples, chosen by the current environment's family or else by the script language.
 */
using System;
using System.Text;
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Binding = Eto.Forms.Binding;

namespace RhinoCodeEditor.Components;

public class EditorPackageAddDialog : BaseDialog
{
  protected readonly PackageSpecBox m_specBox;
  protected readonly TipCard m_tipCard;
  protected readonly Button m_addButton;
  protected readonly Label m_examples;

  public EditorPackageAddDialog(Window owner) : base(owner)
  {
    m_addButton = new()
    {
      Style = "dialogs.button",
      Width = 200
    };

    // Hidden until UpdateExamples picks an example set for the current environment.
    m_examples = new()
    {
      Style = "dialogs.leftTopLabel",
      TextColor = SystemColors.DisabledText,
      Visible = false
    };

    // One tip card is shared: the spec box and the tip dot both receive it, and this dialog
    // disposes it.
    m_tipCard = new(owner);
    m_tipCard.ThemeBinding.Bind(this, (EditorPackageAddDialog c) => c.Theme);
    
    m_specBox = new(m_tipCard);

    var statusBar = new StatusBar();
    StackLayout panel3 = new()
    {
      HorizontalContentAlignment = HorizontalAlignment.Right,
      VerticalContentAlignment = VerticalAlignment.Center,
      Orientation = Orientation.Horizontal,
      Padding = new Padding(0, Theme.LayoutPadding, 0, 0),
      Items = { null, m_addButton }
    };

    var tipDot = new TipDot(m_tipCard);

    var check = new CheckBox();
    check.TextBinding.BindDataContext((PackageAddDialogVM m) => m.AddPackageOptionText);

    GroupBox options;

    options = new()
    {
      Content = new TableLayout
      {
        Style = "dialogs.tableContent",
        Rows =
        {
          new TableRow()
          {
            Cells =
            {
              new TableCell(new StackLayout
              {
                Style = "dialogs.horizStackLayout",
                Items =
                {
                  check,
                  tipDot
                }
              }),
            }
          },
        },
      }
    };

    var table = new TableLayout
    {
      Style = "dialogs.tableContent",
      Rows =
      {
        new TableRow()
        {
          Cells =
          {
            m_specBox,
          },
          ScaleHeight = true,
        },
        m_examples,
        options,
        panel3,
      },
    };

    Content = new TableLayout
    {
      Rows =
      {
        new TableRow()
        {
          ScaleHeight = true,
          Cells =
          {
            table
          }
        },
        new TableRow()
        {
          ScaleHeight = false,
          Cells =
          {
            statusBar
          }
        },
      },
    };

    // The options group is usable only while the model reports a valid entry. The checkbox inside
    // it is also gated by whether inserting references is optional, and its checked state writes
    // back to the model.
    options.BindDataContext(c => c.Enabled, (PackageAddDialogVM m) => m.IsValid);

    tipDot.BindDataContext(c => c.Tip, (PackageAddDialogVM m) => m.AddButtonAddRefTip);
    tipDot.ThemeBinding.Bind(this, (EditorPackageAddDialog c) => c.Theme);

    check.BindDataContext(c => c.Enabled, (PackageAddDialogVM m) => m.IsInsertingReferencesOptional);
    check.BindDataContext(c => c.Checked, (PackageAddDialogVM m) => m.IsInsertingReferences, DualBindingMode.TwoWay);

    statusBar.BindDataContext(c => c.InspectCommand, (PackageAddDialogVM m) => m.InspectLogsCommand);
    statusBar.MessagesBinding.BindDataContext((PackageAddDialogVM m) => m.Messages);
    statusBar.ThemeBinding.Bind(this, (EditorPackageAddDialog c) => c.Theme);

    // When the dialog is built through the second constructor, DataContext is not yet set at this
    // point, so this initial caption has no model to read. The AddActionKind binding below later
    // sets the caption through UpdateActionKind.
    m_addButton.Text = GetModel()?.AddButtonInstallText;
    m_addButton.Click += OnAddPackagesClick;

    m_specBox.ThemeBinding.Bind(this, (EditorPackageAddDialog c) => c.Theme);
    
    m_specBox.LibraryFileOpenClicked += (s, e) =>
    {
      // The file picker is parented to the main Rhino window, not to this dialog; if that window
      // is not a Form, null is passed.
      GetModel()?.OpenLibraryFile(RhinoEtoApp.MainWindow as Form);
    };

    m_specBox.Escaped += (s, e) =>
    {
      // Pressing Escape inside the spec box cancels the whole dialog.
      Cancel();
    };

    m_specBox.Focus();

    // These delegate bindings discard the bound value. Any change of the current environment index
    // re-runs example selection, and any change of the action kind updates the add button.
    this.BindDataContext(
      Binding.Delegate<EditorPackageAddDialog, int>(null, (pd, _) => pd.OnCurrentEnvironsChanged()),
      Binding.Property((PackageAddDialogVM m) => m.SpecAspect.Environs.CurrentIndex));

    this.BindDataContext(
      Binding.Delegate<EditorPackageAddDialog, AddActionKind>(null, (pd, k) => pd.UpdateActionKind(k)),
      Binding.Property((PackageAddDialogVM m) => m.AddActionKind));

    TitleBinding.BindDataContext((PackageAddDialogVM m) => m.Title);

    DefaultButton = m_addButton;
    MinimumSize = new Size(550, 400);
    Resizable = true;
  }
  
  public EditorPackageAddDialog(Window owner, PackageAddDialogVM model) : this(owner)
  {
    // This runs after the main constructor has built and bound every control, so assigning
    // DataContext here activates those bindings and OnDataContextChanged.
    DataContext = model;
  }

  protected PackageAddDialogVM? GetModel()
  {
    return DataContext as PackageAddDialogVM;
  }

  protected override void OnDataContextChanged(EventArgs e)
  {
    base.OnDataContextChanged(e);

    // The spec box works on the package spec alone; a context that is not an IPackageAddAspect
    // sets it to null.
    m_specBox.DataContext = (DataContext as IPackageAddAspect)?.PackageSpec;
  }

  protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
  {
    // Closing is vetoed while the model is busy, for example during an add. With no model, the
    // dialog closes normally.
    if (GetModel()?.IsBusy is true)
    {
      e.Cancel = true;
      return;
    }

    base.OnClosing(e);
  }

  protected override void OnKeyDown(KeyEventArgs e)
  {
    base.OnKeyDown(e);

    // Base key handling runs first, then the spec aspect may act on environment shortcuts.
    GetModel()?.SpecAspect.HandleEnvironsShortcuts(e);
  }

  protected override void OnLoad(EventArgs e)
  {
    base.OnLoad(e);

    // The web-connection watch starts before the first spec query; OnUnLoad reverses that order,
    // dropping spec connections before it ends the watch.
    GetModel()?.BeginWatchingWebConnection();
    GetModel()?.SpecAspect.Query();
  }

  protected override void OnUnLoad(EventArgs e)
  {
    GetModel()?.SpecAspect.DropConnections();
    GetModel()?.EndWatchingWebConnection();

    base.OnUnLoad(e);
  }

  protected virtual async void OnAddPackagesClick(object? sender, EventArgs e)
  {
    // This is an async void event handler, so the try block below keeps failures from the add or
    // from Submit inside this method. With no model, the click does nothing.
    if (GetModel() is not { } m)
      return;
    
    var rep = new StatusBoardRestoreProgressReporter(m.Messages, true);

    try
    {
      // The candidate index is read before the add. The dialog submits after a successful add only
      // when no candidate was selected (an index below zero, such as -1); with a candidate
      // selected, it stays open.
      int current = m.SpecAspect.Candidates.CurrentIndex;

      await m.AddPackages(rep);

      if (current < 0)
        Submit();
    }
    catch
    {
      // On any failure the dialog stays open and focus returns to the spec box so the entry can be
      // edited.
      m_specBox.Focus();
    }
    finally
    {
      // Runs on both success and failure, so the status messages always receive a completion
      // report.
      rep.Report(ProgressReport.Complete);
    }
  }

  protected virtual void OnCurrentEnvironsChanged()
  {
    // Examples change only when the spec aspect yields a current environment; otherwise the
    // previous text stays.
    if (GetModel()?.SpecAspect.TryGetCurrentEnvirons(out var res) is true)
      UpdateExamples(res.Environs);
  }

  protected virtual void UpdateActionKind(AddActionKind actionKind)
  {
    // Kinds not listed fall to the default branch and leave the button unchanged. None keeps the
    // install caption but disables the button. Captions come from the model, so they are null when
    // no model is set.
    switch (actionKind)
    {
      default:
        break;
      case AddActionKind.Install:
        m_addButton.Text = GetModel()?.AddButtonInstallText;
        m_addButton.Enabled = true;
        break;
      case AddActionKind.Upgrade:
        m_addButton.Text = GetModel()?.AddButtonUpgradeText;
        m_addButton.Enabled = true;
        break;
      case AddActionKind.AddRef:
        m_addButton.Text = GetModel()?.AddButtonAddRefText;
        m_addButton.Enabled = true;
        break;
      case AddActionKind.None:
        m_addButton.Text = GetModel()?.AddButtonInstallText;
        m_addButton.Enabled = false;
        break;
    }
  }

  protected virtual void UpdateExamples(IEnvirons environs)
  {
    // Known families each pick a fixed example set. Any other family falls back on the script
    // language: C# gets the NuGet examples, Python gets examples chosen by version, and any other
    // language hides the label.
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
        var v = LanguageSpec.CSharp.Matches(GetModel()?.Language.Id);

        if (v)
          ShowNuGetExamples();
        else if (LanguageSpec.Python.Matches(GetModel()?.Language.Id))
          ShowPythonExamples(GetModel()!.Language.Id);
        else
          ClearExamples();
        break;
    }
  }
  
  protected virtual void ShowNuGetExamples()
  {
    // Each example form goes on its own line through AppendLine; the text is fixed and does not
    // depend on the model.
    var build = new StringBuilder();
    
    build.AppendLine("Rhino.Scripting, 0.7.0");
    build.AppendLine("Rhino.Scripting>=0.7.0");
    build.AppendLine("or add directive to your script:");
    build.AppendLine("#r \"nuget: Rhino.Scripting, 0.7.0\"");

    m_examples.Text = build.ToString();
    m_examples.Visible = true;
  }

  protected virtual void ShowYakExamples()
  {
    var build = new StringBuilder();

    build.AppendLine("LunchBox, 2025.5.5.0");
    build.AppendLine("LunchBox>=2025.5.5.0");
    build.AppendLine("or add directive to your script:");
    build.AppendLine("#r \"yak: LunchBox\"");
    build.AppendLine("#r \"yak: LunchBox, 2025.5.5.0\"");
    build.AppendLine("#r \"yak: LunchBox, 2025.5.5.0, LunchBoxML.gha\"");

    m_examples.Text = build.ToString();
    m_examples.Visible = true;
  }

  protected virtual void ShowAssemblyExamples()
  {
    var build = new StringBuilder();

    build.AppendLine("System.Text.Json.dll");

    // Path examples follow the target OS: backslashes and a drive root on Windows, forward slashes
    // and a root slash elsewhere.
    if (RhinoCode.TargetOS is TargetOS.Windows)
    {
      build.AppendLine("relative\\path\\to\\Library.dll");
      build.AppendLine("C:\\path\\to\\Library.dll");
      build.AppendLine("or add directive to your script:");
      build.AppendLine("#r \"relative\\path\\to\\Library.dll\"");
      build.AppendLine("#r \"C:\\path\\to\\Library.dll\"");
    }
    else
    {
      build.AppendLine("relative/path/to/Library.dll");
      build.AppendLine("/path/to/Library.dll");
      build.AppendLine("or add directive to your script:");
      build.AppendLine("#r \"relative/path/to/Library.dll\"");
      build.AppendLine("#r \"/path/to/Library.dll\"");
    }

    m_examples.Text = build.ToString();
    m_examples.Visible = true;
  }

  protected virtual void ShowPythonExamples(LanguageSpec languageSpec)
  {
    var build = new StringBuilder();

    // Python 3 gets pip package-name and directive examples. Any other major version gets wheel
    // file path examples, again split by target OS.
    if (languageSpec.Version.Major is 3)  
    {
      build.AppendLine("numpy");
      build.AppendLine("numpy scipy");
      build.AppendLine("numpy>=1.24 scipy");
      build.AppendLine("or add directive to your script:");
      build.AppendLine("#r: numpy scipy");
      build.AppendLine("#r \"pip: numpy scipy\"");
      build.AppendLine("#r \"pip: git+https://github.com/huggingface/transformers.git\"");
      build.AppendLine("#r \"pip: package --index-url https://custom.pypi.org/simple\"");
      build.AppendLine("#r \"pip: package --find-links https://example.com/packages\"");
    }
    else if (RhinoCode.TargetOS is TargetOS.Windows)
    {
      build.AppendLine("relative\\path\\to\\package.whl");
      build.AppendLine("C:\\path\\to\\package.whl");
      build.AppendLine("or add directive to your script:");
      build.AppendLine("#r: relative\\path\\to\\package.whl");
      build.AppendLine("#r: C:\\path\\to\\package.whl");
      build.AppendLine("#r \"wheel: relative\\path\\to\\package.whl\"");
      build.AppendLine("#r \"wheel: C:\\path\\to\\package.whl\"");
    }
    else
    {
      build.AppendLine("/path/to/package.whl");
      build.AppendLine("or add directive to your script:");
      build.AppendLine("#r: relative/path/to/package.whl");
      build.AppendLine("#r: /path/to/package.whl");
      build.AppendLine("#r \"wheel: relative/path/to/package.whl\"");
      build.AppendLine("#r \"wheel: /path/to/package.whl\"");
    }

    m_examples.Text = build.ToString();
    m_examples.Visible = true;
  }

  protected void ClearExamples()
  {
    // Clearing the text and hiding the label returns it to the state the constructor sets.
    m_examples.Text = string.Empty;
    m_examples.Visible = false;    
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // The tip card is created here and handed to child controls, so it is disposed only on
      // managed disposal, before the base dialog disposes.
      m_tipCard.Dispose();
    }

    base.Dispose(disposing);
  }
}
