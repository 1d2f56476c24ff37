/*
 * Drop-down of known publishers that preselects the author stored in the project. Refresh rebuilds
 * the items from RCE.Publishers and reselects a given publisher or else the first item; with no
 * publishers it shows a disabled "No Author" placeholder. Edit opens the publishers dialog
 * modally, then refreshes to the dialog's selection and revalidates.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Editor.Dialogs;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// <see cref="ProjectDetails"/> publish identity UI container.
/// </summary>
internal sealed class ProjectPublisherSelector : ProjectDropDown
{
  /// <summary>
  /// Falls back to PublisherIdentity.Empty when the selected value is not a publisher item.
  /// </summary>
  public PublisherIdentity SelectedPublisher => SelectedValue is PublisherSelectorItem item ? item.Publisher : PublisherIdentity.Empty;

  public ProjectPublisherSelector(RCE rce, IProject project) : base(rce, project)
  {
    Style = "dialogs.dropDown";
    Refresh();

    if (m_project.Identity.Publisher.IsValid)
    {
      // Items are compared by publisher equality, so an invalid or unlisted stored publisher
      // leaves the first item selected.
      if (Items.FirstOrDefault(i => ((PublisherSelectorItem)i).Publisher == m_project.Identity.Publisher) is PublisherSelectorItem item)
      {
        SelectedValue = item;
        return;
      }
    }

    SelectedIndex = 0;
  }

  public void Edit()
  {
    var dialog = new PublishersEditDialog(m_rce) { Owner = ParentWindow, SelectedPublisher = SelectedPublisher };
    _ = dialog.ShowModal();
    Refresh(dialog.SelectedPublisher);
    ValidateInput();
  }

  public override void UpdateProject()
  {
    m_project.Identity.Publisher = SelectedPublisher;
  }

  protected override void Validate()
  {
    // Fails when the list is empty or holds the empty publisher, which is what happens after
    // Refresh adds the placeholder.
    if (!Items.Any() || Items.OfType<PublisherSelectorItem>().Any(i => i.Publisher == PublisherIdentity.Empty))
    {
      throw new Exception(Localization.LocalizeString("Author is required", 461));
    }
  }

  private void Refresh(PublisherIdentity? selected = null)
  {
    // Without an explicit choice, the current selection is carried across the rebuild.
    selected ??= SelectedPublisher;
    Items.Clear();
    Items.AddRange(RCE.Publishers.Select(p => new PublisherSelectorItem(p)));
    Enabled = Items.Any();
    if (!Items.Any())
    {
      Enabled = false;
      Items.Add(PublisherSelectorItem.Empty);
    }

    if (selected.IsValid)
    {
      if (Items.FirstOrDefault(i => ((PublisherSelectorItem)i).Publisher == selected) is PublisherSelectorItem item)
      {
        SelectedValue = item;
        return;
      }
    }

    SelectedIndex = 0;
  }
}
