#nullable enable

using Eto.Forms;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// <see cref="ProjectDetails"/> identity settings UI container.
/// </summary>
internal sealed class ProjectIdentityBox : ProjectContainer, IValidatedContext
{
  /// <summary>
  /// Only displays the project Id; UpdateProject never writes it back.
  /// </summary>
  private readonly TextBox _id;

  private readonly ProjectIconBox _icons;
  private readonly ProjectNameBox _name;
  private readonly ProjectDescriptionBox _description;
  private readonly ProjectVersionBox _version;
  private readonly ProjectPublisherSelector _publisherSelector;
  private readonly ProjectCopyrightBox _copyright;
  private readonly ProjectLicenseBox _license;
  private readonly ProjectWebsiteBox _url;

  private readonly Button _publishersEditButton;
  private readonly Button _copyrightSetButton;

  public new Result Result
  {
    get
    {
      var success = _name.Result.Success && _version.Result.Success && _publisherSelector.Result.Success && _url.Result.Success;
      var message = string.Empty;
      // The message comes from the first failure in the order name, version, author, URL; for
      // example, if both version and URL fail, the version message is returned.
      if (_name.Result.Failure) message = _name.Result.Message;
      else if (_version.Result.Failure) message = _version.Result.Message;
      else if (_publisherSelector.Result.Failure) message = _publisherSelector.Result.Message;
      else if (_url.Result.Failure) message = _url.Result.Message;

      return success ? Result.Ok : Result.Fail(message);
    }
  }

  /// <summary>
  /// Raised with this box as its argument whenever a subscribed child reports an edit, so listeners
  /// can read the combined Result.
  /// </summary>
  public event ValidatedContextHandler? Edited;

  public ProjectIdentityBox(RCE rce, IProject project) : base(rce, project)
  {
    _id = new TextBox { ReadOnly = true };
    _id.BackgroundColor = ThemeRegistry.ActiveTheme.FieldColor;
    _publishersEditButton = new Button { Text = Localization.LocalizeString("Edit", 452), Style = "dialogs.button" };
    _copyrightSetButton = new Button { Text = ProjectCopyrightBox.Default, Style = "dialogs.button" };

    // The Id is shown in its upper-case string form.
    _id.Text = project.Id.ToString().ToUpper();

    // Every child gets the same project through the inherited m_project and reads its own field
    // from it.
    _icons = new ProjectIconBox(rce, m_project);
    _name = new ProjectNameBox(rce, m_project);
    _description = new ProjectDescriptionBox(rce, m_project);
    _version = new ProjectVersionBox(rce, m_project);
    _publisherSelector = new ProjectPublisherSelector(rce, m_project);
    _copyright = new ProjectCopyrightBox(rce, m_project);
    _license = new ProjectLicenseBox(rce, m_project);
    _url = new ProjectWebsiteBox(rce, m_project);

    // Seven children forward their edits through OnChanged; the icon box is not subscribed.
    _name.Edited += OnChanged;
    _description.Edited += OnChanged;
    _version.Edited += OnChanged;
    _publisherSelector.Edited += OnChanged;
    _copyright.Edited += OnChanged;
    _license.Edited += OnChanged;
    _url.Edited += OnChanged;

    _publishersEditButton.Click += OnEditPublishIdentity;
    _copyrightSetButton.Click += OnSetCopyright;

    Style = "dialogs.tableContent";

    // An empty label keeps the icon box aligned with the field column of the rows below.
    Rows.Add(new TableRow
    {
      Cells = { new Label(), new TableCell { ScaleWidth = true, Control = _icons }}
    });

    Rows.Add(new TableRow
    {
      Cells =
      {
        new Label { Text = Localization.LocalizeString("Id", 516), Style = "publishDialog.leftLabel", Font = SystemFonts.Bold() },
        new TableCell { ScaleWidth = true, Control = _id }
      }
    });

    Rows.Add(new TableRow
    {
      Cells =
      {
        new Label { Text = Localization.LocalizeString("Name", 453), Style = "publishDialog.leftLabel", Font = SystemFonts.Bold() },
        new TableCell { ScaleWidth = true, Control = _name }
      }
    });

    // Only the description row stretches vertically, and it uses the top-aligned label style.
    Rows.Add(new TableRow
    {
      Cells =
      {
        new Label { Text = Localization.LocalizeString("Description", 454), Style = "publishDialog.leftLabelTop" },
        new TableCell { ScaleWidth = true, Control = _description }
      },
      ScaleHeight = true
    });

    Rows.Add(new TableRow
    {
      Cells =
      {
        new Label { Text = Localization.LocalizeString("Version", 455), Style = "publishDialog.leftLabel", Font = SystemFonts.Bold() },
        new TableCell { ScaleWidth = true, Control = _version }
      }
    });

    // A nested two-cell layout lets the selector stretch while the Edit button keeps its own
    // width.
    Rows.Add(new TableRow
    {
      Cells =
      {
        new Label { Text = Localization.LocalizeString("Author", 456), Style = "publishDialog.leftLabel", Font = SystemFonts.Bold() },
        new TableCell
        {
          ScaleWidth = true,
          Control = new TableLayout
          {
            Style = "dialogs.tableLayout",
            Rows = { new TableRow { Cells = { new TableCell { ScaleWidth = true, Control = _publisherSelector }, _publishersEditButton } } }
          }
        }
      }
    });

    Rows.Add(new TableRow
    {
      Cells =
      {
        new Label { Text = Localization.LocalizeString("Copyright", 457), Style = "publishDialog.leftLabel" },
        new TableCell
        {
          ScaleWidth = true,
          Control = new TableLayout
          {
            Style = "dialogs.tableLayout",
            Rows = { new TableRow { Cells = { new TableCell { ScaleWidth = true, Control = _copyright }, _copyrightSetButton } } }
          }
        }
      }
    });

    Rows.Add(new TableRow
    {
      Cells =
      {
        new Label { Text = Localization.LocalizeString("License", 458), Style = "publishDialog.leftLabel" },
        new TableCell { ScaleWidth = true, Control = _license }
      }
    });

    Rows.Add(new TableRow
    {
      Cells =
      {
        new Label { Text = Localization.LocalizeString("URL", 459), Style = "publishDialog.leftLabel" },
        new TableCell { ScaleWidth = true, Control = _url }
      }
    });
  }

  /// <summary>
  /// Writes every child's current value into the project in row order, whatever Result currently
  /// reports.
  /// </summary>
  public void UpdateProject()
  {
    _icons.UpdateProject();
    _name.UpdateProject();
    _description.UpdateProject();
    _version.UpdateProject();
    _publisherSelector.UpdateProject();
    _copyright.UpdateProject();
    _license.UpdateProject();
    _url.UpdateProject();
  }

  /// <summary>
  /// Restyles the container first and then each child through its IStyledControl implementation; a
  /// child without that interface would make its cast throw.
  /// </summary>
  public override void UpdateStyle(RCE rce)
  {
    base.UpdateStyle(rce);
    ((IStyledControl)_icons).UpdateStyle(rce);
    ((IStyledControl)_name).UpdateStyle(rce);
    ((IStyledControl)_description).UpdateStyle(rce);
    ((IStyledControl)_version).UpdateStyle(rce);
    ((IStyledControl)_publisherSelector).UpdateStyle(rce);
    ((IStyledControl)_copyright).UpdateStyle(rce);
    ((IStyledControl)_license).UpdateStyle(rce);
    ((IStyledControl)_url).UpdateStyle(rce);
  }

  /// <summary>
  /// The sending field is ignored; this box reports itself so listeners see the combined state.
  /// </summary>
  private void OnChanged(IValidatedContext field)
  {
    Edited?.Invoke(this);
  }

  private void OnEditPublishIdentity(object? sender, EventArgs e)
  {
    // The selector opens the publishers dialog, then rebuilds its list and revalidates.
    _publisherSelector.Edit();
  }

  private void OnSetCopyright(object? sender, EventArgs e)
  {
    _copyright.SetToDefault(_publisherSelector.SelectedPublisher);
  }
}
