using System;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.DocumentationEditor
{
  /// <summary>
  /// Lists the registered projects and hosts the well that shows and edits them.
  /// <para/>
  /// One project at a time is active; without one the documentation editing tools are
  /// hidden. The list itself is the shared <see cref="DocumentationProjects"/> store.
  /// </summary>
  sealed class ProjectsForm : Dialog
  {
    readonly Label summary;
    readonly ProjectWell well;

    public ProjectsForm()
    {
      Title = "Documentation Projects";
      Resizable = true;
      Minimizable = false;
      Maximizable = false;
      ShowInTaskbar = false;
      Size = new Size(520, 420);
      MinimumSize = new Size(420, 240);

      summary = new Label { Wrap = WrapMode.Word };
      well = new ProjectWell();

      var close = new Button { Text = "Close" };
      close.Click += (_, __) => Close();

      PositiveButtons.Add(close);
      DefaultButton = close;
      AbortButton = close;

      Content = new StackLayout
      {
        Padding = 10,
        Spacing = 10,
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(summary, expand: false),
          new StackLayoutItem(well, expand: true)
        }
      };

      ShowSummary();

      // Both events lead to the same summary text, so one handler serves both.
      Folders.DocumentationAuthoringFolderChanged += AuthoringFolderChangedHandler;
      DocumentationProjects.Changed += AuthoringFolderChangedHandler;
      Closed += (_, __) =>
      {
        Folders.DocumentationAuthoringFolderChanged -= AuthoringFolderChangedHandler;
        DocumentationProjects.Changed -= AuthoringFolderChangedHandler;
        // Writes the store out when the dialog closes, after the handlers are gone, so the flush
        // cannot refresh a closed form.
        DocumentationProjects.Flush();
      };
    }

    void AuthoringFolderChangedHandler(object sender, EventArgs e) => ShowSummary();

    void ShowSummary()
    {
      var project = DocumentationProjects.Active;
      var folder = Folders.DocumentationAuthoringFolder;

      // An active project takes precedence; a bare folder shows only when none is active.
      if (project != null)
        summary.Text = $"Documentation editing tools read and write content in '{project.Name}'.";
      else if (string.IsNullOrWhiteSpace(folder))
        summary.Text = "No project is active, so documentation editing tools are hidden.";
      else
        summary.Text = $"Documentation is being authored in '{folder}', which is not one of these projects. Activate a project to switch to it.";
    }

    public static void ShowFor(Control owner = null)
    {
      var form = new ProjectsForm();

      if (owner is null)
        form.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
      else
        form.ShowModal(owner);
    }
  }

  /// <summary>
  /// The scrolling list of project cards and the 'Add' button beneath them, with drag
  /// reordering riding on the cards.
  /// </summary>
  sealed class ProjectWell : Scrollable
  {
    const int Inset = 6;
    const int AddHeight = 34;

    readonly PixelLayout layout;
    readonly Button add;
    readonly System.Collections.Generic.List<ProjectCard> cards = new System.Collections.Generic.List<ProjectCard>();

    // The card being dragged, and where it would land if released now.
    ProjectCard dragged;
    /// <summary>
    /// A slot among the cards other than the dragged one, from 0 to that count inclusive.
    /// </summary>
    int dropIndex;
    float dragTop;
    /// <summary>
    /// Distance from the card's top to the pointer at grab time, so the card does not jump to put
    /// its top under the pointer.
    /// </summary>
    float dragOffset;

    public ProjectWell()
    {
      Border = BorderType.Bezel;
      ExpandContentWidth = true;
      BackgroundColor = WellColour;

      layout = new PixelLayout { BackgroundColor = WellColour };
      Content = layout;

      add = new Button
      {
        Text = "Add Documentation Project…",
        ToolTip = "Pick a folder for a new documentation project.",
        Height = AddHeight
      };
      add.Click += (_, __) => AddProject();
      layout.Add(add, Inset, Inset);

      foreach (var project in DocumentationProjects.All)
        AddCard(project);

      SizeChanged += (_, __) => Arrange();
    }

    /// <summary>
    /// The window colour moved slightly towards the text colour, behind the cards.
    /// </summary>
    public static Color WellColour =>
      Grasshopper2.Eto.Drawing.OsColours.WindowBackground.MoveTo(SystemColors.ControlText, 0.05f, true);

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Subscribed on load and dropped on unload, so a closed well is not held by the static
      // event.
      Folders.DocumentationAuthoringFolderChanged += AuthoringFolderChangedHandler;
    }

    protected override void OnUnLoad(EventArgs e)
    {
      Folders.DocumentationAuthoringFolderChanged -= AuthoringFolderChangedHandler;
      base.OnUnLoad(e);
    }

    void AuthoringFolderChangedHandler(object sender, EventArgs e)
    {
      foreach (var card in cards)
        card.ShowProject();
    }

    ProjectCard AddCard(DocumentationProject project)
    {
      var card = new ProjectCard(project);
      card.ActivateRequested += (_, __) => ToggleActive(card);
      card.RemoveRequested += (_, __) => RemoveProject(card);
      card.FolderRequested += (_, __) => PickFolder(card);
      card.HeightChanged += (_, __) => Arrange();
      card.DragStarted += (_, y) => StartDrag(card, y);
      card.Dragging += (_, y) => ContinueDrag(y);
      card.DragEnded += (_, __) => EndDrag();

      cards.Add(card);
      layout.Add(card, Inset, Inset);

      Arrange();
      return card;
    }

    void ToggleActive(ProjectCard card)
    {
      var project = card.Project;

      if (project.IsActive)
      {
        // Returns without refreshing the card; the well relies on store and folder events to
        // repaint it.
        DocumentationProjects.Deactivate();
        return;
      }

      if (!DocumentationProjects.Activate(project, out var reason))
        MessageBox.Show(this, reason, "Documentation Projects", MessageBoxButtons.OK, MessageBoxType.Error);

      // Shown in both outcomes, so a refused activation puts the checkbox back to the project's
      // real state.
      card.ShowProject();
    }

    void RemoveProject(ProjectCard card)
    {
      var project = card.Project;

      var label = string.IsNullOrWhiteSpace(project.Name) ? "this project" : $"'{project.Name}'";
      var answer = MessageBox.Show(this,
        $"Remove {label} from the list? Its folder and files are not deleted.",
        "Documentation Projects", MessageBoxButtons.YesNo, MessageBoxType.Question,
        MessageBoxDefaultButton.Default);

      if (answer != DialogResult.Yes)
        return;

      // Taken from the store first, then from the list and the layout, so no card stays behind for
      // a project that is gone.
      DocumentationProjects.Remove(project);
      cards.Remove(card);
      layout.Remove(card);
      card.Dispose();
      Arrange();
    }

    void AddProject()
    {
      var folder = FolderPreviewForm.PickNew(this);
      if (string.IsNullOrWhiteSpace(folder))
        return;

      // IsTaken already reports the clash, so this only stops.
      if (IsTaken(folder, except: null))
        return;

      var project = DocumentationProjects.Create(folder);
      DocumentationProjects.Add(project);

      // Scrolled so the new card and the 'Add' button below it are on screen.
      var added = AddCard(project);
      ScrollToCard(added);
    }

    /// <summary>
    /// Browses for a project's folder. The choice goes through the same store write as
    /// every other edit.
    /// </summary>
    void PickFolder(ProjectCard card)
    {
      var project = card.Project;
      var folder = FolderPreviewForm.Change(this, project.Folder);
      if (string.IsNullOrWhiteSpace(folder))
        return;

      // Cancelling the browser can hand back the same folder; that records nothing.
      if (DocumentationProject.SameFolder(folder, project.Folder))
        return;

      // The project is skipped so it does not clash with its own entry.
      if (IsTaken(folder, except: project))
        return;

      // Read before the edit, because a project moved to a new folder may lose its active state.
      var wasActive = project.IsActive;
      var edited = project.WithFolder(folder);

      if (!DocumentationProjects.Replace(project, edited))
        return;

      card.Show(edited);

      if (wasActive && !edited.IsActive)
      {
        MessageBox.Show(this,
          $"The new folder could not be activated, so '{edited.Name}' is no longer the active project.",
          "Documentation Projects", MessageBoxButtons.OK, MessageBoxType.Warning);
      }
    }

    /// <summary>
    /// Two projects on one folder would edit the same files. Reports the clash and says no.
    /// </summary>
    bool IsTaken(string folder, DocumentationProject except)
    {
      foreach (var existing in DocumentationProjects.All)
      {
        if (ReferenceEquals(existing, except))
          continue;

        if (DocumentationProject.SameFolder(existing.Folder, folder))
        {
          MessageBox.Show(this,
            $"The folder '{folder}' already belongs to '{existing.Name}'.",
            "Documentation Projects", MessageBoxButtons.OK, MessageBoxType.Warning);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Moves the well so the 'Add' button's bottom edge plus one inset of trailing space
    /// is on screen.
    /// </summary>
    void ScrollToCard(ProjectCard card)
    {
      try
      {
        var addBottom = add.Bounds.Bottom;
        var trailing = Inset;

        var wanted = addBottom + trailing;
        var available = VisibleRect.Height;
        // Clamped at zero so a short list that fits in view is never scrolled.
        var top = Math.Max(0, wanted - available);

        ScrollPosition = new Point(0, top);
      }
      catch (Exception ex)
      {
        Grasshopper2.Diagnostics.Logger.Add(ex, $"{nameof(ProjectWell)}.{nameof(ScrollToCard)}()");
      }
    }

    /// <summary>
    /// Lays the cards out top to bottom at list order, with the card being dragged held
    /// at its own position rather than at its slot.
    /// </summary>
    void Arrange()
    {
      try
      {
        // VisibleRect can be empty before the control is shown, so the control's own width serves
        // instead, never below 1.
        var available = VisibleRect.Width - Inset * 2;
        if (available < 1)
          available = Math.Max(1, Width - Inset * 2);

        var left = Inset;
        var y = Inset;
        var index = 0;

        foreach (var card in cards)
        {
          if (ReferenceEquals(card, dragged))
            continue;

          // Leaves a gap the height of the dragged card at its drop slot, so the other cards move
          // aside.
          if (dragged != null && index == dropIndex)
            y += dragged.Height + Inset;

          card.Width = available;
          layout.Move(card, left, y);
          y += card.Height + Inset;
          index++;
        }

        if (dragged != null)
        {
          // A drop slot after the last card adds its gap only here, at the end of the loop.
          if (index == dropIndex)
            y += dragged.Height + Inset;

          dragged.Width = available;
          // The dragged card follows the pointer, not its slot, and it is moved last so it paints
          // over the others.
          layout.Move(dragged, left, (int)Math.Round(dragTop));
        }

        add.Width = available;
        layout.Move(add, left, y);
      }
      catch (Exception ex)
      {
        Grasshopper2.Diagnostics.Logger.Add(ex, $"{nameof(ProjectWell)}.{nameof(Arrange)}()");
      }
    }

    void StartDrag(ProjectCard card, float screenY)
    {
      dragged = card;
      dropIndex = cards.IndexOf(card);

      var topScreen = layout.PointToScreen(new PointF(0, card.Bounds.Top)).Y;
      dragOffset = screenY - topScreen;
      dragTop = card.Bounds.Top;
    }

    void ContinueDrag(float screenY)
    {
      if (dragged is null)
        return;

      var listTop = layout.PointToScreen(PointF.Empty).Y;
      var raw = screenY - dragOffset - listTop;

      // The card stays between the top inset and the 'Add' button; Math.Max keeps the top inset
      // when the list is shorter than the card.
      var maxTop = Math.Max(Inset, add.Bounds.Top - dragged.Height - Inset);
      dragTop = Math.Max(Inset, Math.Min(maxTop, raw));

      var middle = dragTop + dragged.Height / 2f;
      dropIndex = DropIndex(middle);

      Arrange();
    }

    /// <summary>
    /// The slot under a point, measured against the heights at the time; the held card
    /// keeps its own space rather than contributing one.
    /// </summary>
    int DropIndex(float middle)
    {
      var index = 0;
      var top = (float)Inset;

      foreach (var card in cards)
      {
        if (ReferenceEquals(card, dragged))
          continue;

        // A card is passed once the middle crosses its halfway line, so a swap happens at the
        // midpoint of the neighbour.
        if (middle > top + card.Height / 2f)
          index++;

        top += card.Height + Inset;
      }

      return index;
    }

    void EndDrag()
    {
      var moving = dragged;
      if (moving is null)
        return;

      // Cleared before the reorder so the final Arrange puts the card into its slot instead of
      // leaving it where it was held.
      dragged = null;

      cards.Remove(moving);
      // Clamped so a drop index from a list that changed during the drag still falls inside the
      // list.
      cards.Insert(Math.Max(0, Math.Min(cards.Count, dropIndex)), moving);

      DocumentationProjects.Move(moving.Project, cards.IndexOf(moving));

      Arrange();
    }
  }
}
