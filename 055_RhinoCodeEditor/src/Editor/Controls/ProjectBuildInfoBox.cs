/*
 * Builds the project's build settings panel from two stacked tables: one holds the build target
 * and publish target drop-downs, and the other holds the build path box with Browse and Open
 * buttons. Every child control is built from the same rce and the project held by the base
 * ProjectContainer. UpdateProject tells each child to write its current value back into that
 * project. Browse asks the local storage site for a folder path and puts it in the path box. Open
 * passes the box's current path to the box's own OpenPath.
 */
using System;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class ProjectBuildInfoBox : ProjectContainer
{
  public ProjectBuildTargetSelector BuildTargets { get; }
  public ProjectPublishTargetSelector PublishTargets { get; }
  public ProjectPathBox BuildPath { get; }

  private readonly Button _pathSelectButton = new Button
  {
    Text = Localization.LocalizeString("Browse", 641),
    Style = "dialogs.button"
  };

  private readonly Button _pathOpenButton = new Button
  {
    Text = Localization.LocalizeString("Open", 449),
    Style = "dialogs.button"
  };

  public ProjectBuildInfoBox(RCE rce, IProject project) : base(rce, project)
  {
    Style = "dialogs.tableContent";

    BuildTargets = new ProjectBuildTargetSelector(rce, m_project);
    PublishTargets = new ProjectPublishTargetSelector(rce, m_project);
    BuildPath = new ProjectPathBox(rce, m_project);

    // The label column is sized to its text, and the ScaleWidth cell takes the rest of the row's
    // width, so the selectors stretch with the dialog.
    Rows.Add(new TableLayout
    {
      Style = "dialogs.tableLayout",
      Rows =
      {
        new TableRow
        {
          Cells =
          {
            new Label
            {
              Text = Localization.LocalizeString("Build Target", 447),
              Style = "publishDialog.leftLabel"
            },
            new TableCell
            {
              ScaleWidth = true,
              Control = BuildTargets
            }
          }
        },
        new TableRow
        {
          Cells =
          {
            new Label
            {
              Text = "Publish Target",
              Style = "publishDialog.leftLabel"
            },
            new TableCell
            {
              ScaleWidth = true,
              Control = PublishTargets
            }
          }
        },
      }
    });

    // This row is a separate table so that the two buttons can sit after the path box without
    // adding empty cells to the selector rows above.
    Rows.Add(new TableLayout
    {
      Style = "dialogs.tableLayout",
      Rows =
      {
        new TableRow
        {
          Cells =
          {
            new Label
            {
              Text = Localization.LocalizeString("Build Path", 450),
              Style = "publishDialog.leftLabel"
            },
            new TableCell
            {
              ScaleWidth = true,
              Control = BuildPath
            },
            _pathSelectButton,
            _pathOpenButton
          }
        }
      }
    });

    // The handlers are attached once, here, after both buttons have been placed in the layout.
    _pathSelectButton.Click += OnSelectPath;
    _pathOpenButton.Click += OnOpenPath;
  }

  /// <summary>
  /// Each child writes only its own setting, so calling order does not matter; nothing is copied to
  /// the project until this is called.
  /// </summary>
  public void UpdateProject()
  {
    BuildTargets.UpdateProject();
    PublishTargets.UpdateProject();
    BuildPath.UpdateProject();
  }

  private void OnSelectPath(object sender, EventArgs e)
  {
    // If there is no local storage site, the click does nothing.
    if (RhinoCode.StorageSites.LocalSite<Control>() is { } site)
    {
      // The context is disposed when the method returns, after the path prompt has closed.
      using var context = site.Open<Control>(this, ThemeRegistry.StorageSiteTheme);
      // A null result, such as a cancelled prompt, leaves BuildPath unchanged.
      if (context.GetPath(Localization.LocalizeString("Select Build Path", 451)) is { } uri)
      {
        BuildPath.Path = uri;
      }
    }
  }

  private void OnOpenPath(object sender, EventArgs e)
  {
    BuildPath.OpenPath();
  }
}
