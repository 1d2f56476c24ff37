/*
 * Builds the project publishing dialog, with rows for picking a package server, a build target, a
 * build path and a tests path, and buttons to save, package, open package actions and publish.
 * Almost every control property is bound to the DataContext through IMainPublisher expressions, so
 * the model supplies labels, values, enabled states and tips. Theme, tip card and tip-dot
 * visibility are bound to the dialog itself. Button clicks go back to the model through GetModel,
 * mostly cast to IPublisherAspect. The constructor that takes a model sets the DataContext only
 * after the whole layout and all bindings exist, and OnLoad and OnUnLoad start and stop the
 * model's web connection watching for as long as the dialog is loaded.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// All controls are created and bound once in the constructor. Because they bind through
  /// BindDataContext, setting a new DataContext re-targets every binding without rebuilding the
  /// layout.
  /// </summary>
  public class MainProjectPublishDialog : ProjectDialog
  {
    public MainProjectPublishDialog(Window owner)
    : base(owner)
    {
      // The minimum is 100 smaller in each direction than the starting size, so the user can
      // shrink the dialog only that far.
      Size = new Size(650, 650);
      MinimumSize = new Size(550, 550);

      #region publisher area

      ProjectFieldLabel identity = new ProjectFieldLabel(true, VerticalAlignment.Center)
      {
      };
      identity.TextBinding.BindDataContext((IMainPublisher m) => m.DestinationLabelText);
      // The label shows a modified marker whenever the model reports that the server choice
      // differs from its saved state.
      identity.IsModifiedBinding.BindDataContext((IMainPublisher m) => m.Servers.IsModified);
      identity.ThemeBinding.Bind(this, (c) => c.Theme);

      TipDot serversTip = new TipDot()
      {
      };
      serversTip.CardBinding.Bind(this, (c) => c.Card);
      serversTip.TipBinding.BindDataContext((IMainPublisher m) => m.Servers.Tip);
      serversTip.ShowDotBinding.Bind(this, (c) => c.ShowTipDots);
      serversTip.ThemeBinding.Bind(this, (c) => c.Theme);

      ChoiceListDropDown servers = new ChoiceListDropDown()
      {
        Width = 200,
        Height = Ruler.ButtonHeight,
        ItemTextBinding = Binding.Delegate<ProjectPackageServer, string>(t => t.Title),
        ItemKeyBinding = Binding.Delegate<ProjectPackageServer, string>(e => e.Id),
      };
      // The forward conversion turns the model's Servers aspect into a plain enumerable for the
      // drop-down, and a null aspect gives a null data store. The reverse conversion always yields
      // null, so changes to the drop-down's item list never write a list back to the model.
      servers.DataStoreBinding.Convert((e) => null as IBuildServersAspect, (e) => e?.CastEnumerableOfObject()).BindDataContext((IMainPublisher m) => m.Servers);
      // Selection is synced by index with Servers.CurrentIndex, so the item order must match the
      // model's list.
      servers.SelectedIndexBinding.BindDataContext((IMainPublisher m) => m.Servers.CurrentIndex);
      servers.EnabledBinding.BindDataContext((IMainPublisher m) => m.Servers.HasChoice);
      servers.ThemeBinding.Bind(this, (c) => c.Theme);
      // A second binding on Enabled also disables the drop-down while the model reports IsBusy.
      servers.EnabledBinding.Inverse().BindDataContext((IMainPublisher m) => m.IsBusy);

      ProjectFieldLabel target = new ProjectFieldLabel(true, VerticalAlignment.Center)
      {
      };
      target.TextBinding.BindDataContext((IMainPublisher m) => m.TargetLabelText);
      target.IsModifiedBinding.BindDataContext((IMainPublisher m) => m.Targets.IsModified);
      target.ThemeBinding.Bind(this, (c) => c.Theme);

      TipDot targetsTip = new TipDot()
      {
      };
      targetsTip.CardBinding.Bind(this, (c) => c.Card);
      targetsTip.TipBinding.BindDataContext((IMainPublisher m) => m.Targets.Tip);
      targetsTip.ShowDotBinding.Bind(this, (c) => c.ShowTipDots);
      targetsTip.ThemeBinding.Bind(this, (c) => c.Theme);

      ChoiceListDropDown targets = new ChoiceListDropDown()
      {
        Width = 200,
        Height = Ruler.ButtonHeight,
        ItemTextBinding = Binding.Delegate<ProjectPackageBuild, string>(m => m.Title),
        ItemKeyBinding = Binding.Delegate<ProjectPackageBuild, string>(m => m.Slug),
      };
      // Same one-way list conversion as the servers drop-down. Targets are keyed by Slug rather
      // than Id.
      targets.DataStoreBinding.Convert((e) => null as IBuildTargetsAspect, (e) => e?.CastEnumerableOfObject()).BindDataContext((IMainPublisher m) => m.Targets);
      targets.SelectedIndexBinding.BindDataContext((IMainPublisher m) => m.Targets.CurrentIndex);
      targets.EnabledBinding.BindDataContext((IMainPublisher m) => m.Targets.HasChoice);
      targets.ThemeBinding.Bind(this, (c) => c.Theme);
      targets.EnabledBinding.Inverse().BindDataContext((IMainPublisher m) => m.IsBusy);

      ProjectFieldLabel buildPath = new ProjectFieldLabel(true, VerticalAlignment.Center)
      {
      };
      buildPath.TextBinding.BindDataContext((IMainPublisher m) => m.BuildPathLabelText);
      buildPath.IsModifiedBinding.BindDataContext((IMainPublisher m) => m.BuildPath.IsModified);
      buildPath.ThemeBinding.Bind(this, (c) => c.Theme);

      TipDot buildPathTip = new TipDot()
      {
      };
      buildPathTip.CardBinding.Bind(this, (c) => c.Card);
      buildPathTip.TipBinding.BindDataContext((IMainPublisher m) => m.BuildPath.Tip);
      buildPathTip.ShowDotBinding.Bind(this, (c) => c.ShowTipDots);
      buildPathTip.ThemeBinding.Bind(this, (c) => c.Theme);

      SafeTextBox buildPathTextBox = new SafeTextBox()
      {
        Style = "dialogs.safeTextBox",
      };
      buildPathTextBox.TextBinding.BindDataContext((IMainPublisher m) => m.BuildPath.Value);
      buildPathTextBox.PlaceholderTextBinding.BindDataContext((IMainPublisher m) => m.BuildPathPlaceholder);
      // Status comes from the model, so validation feedback for the typed path is shown by the
      // text box and not computed here.
      buildPathTextBox.StatusBinding.BindDataContext((IMainPublisher m) => m.BuildPath.Status);
      buildPathTextBox.ThemeBinding.Bind(this, (t) => t.Theme);

      // Escape is marked handled before Cancel runs, so the key press is consumed by the dialog
      // and is not processed further by the text box.
      buildPathTextBox.InnerTextBox.KeyDown += (s, e) => { if (Keys.Escape == e.Key) { e.Handled = true; Cancel(); } };
      buildPathTextBox.EnabledBinding.Inverse().BindDataContext((IMainPublisher m) => m.IsBusy);

      IconButton buildPathBrowseButton = new IconButton(Icons.Browse)
      {
      };
      buildPathBrowseButton.TooltipBinding.BindDataContext((IMainPublisher m) => m.PathBrowseButtonTip);
      buildPathBrowseButton.ThemeBinding.Bind(this, t => t.Theme);
      buildPathBrowseButton.EnabledBinding.Inverse().BindDataContext((IMainPublisher m) => m.IsBusy);
      // The path picker gets the owner as parent only when the owner is a Form; otherwise it
      // receives null. With no model, the click does nothing.
      buildPathBrowseButton.Click += (s, e) =>
      {
        (GetModel() as IPublisherAspect)?.BuildPath.SelectPath(Owner as Form);
      };

      IconButton buildPathOpenButton = new IconButton(Icons.Reveal)
      {
      };
      buildPathOpenButton.TooltipBinding.BindDataContext((IMainPublisher m) => m.PathOpenButtonTip);
      buildPathOpenButton.EnabledBinding.BindDataContext((IMainPublisher m) => m.BuildPath.HasReachablePath);
      buildPathOpenButton.ThemeBinding.Bind(this, t => t.Theme);
      buildPathOpenButton.Click += (s, e) =>
      {
        // The `?? false` treats a missing model the same as a failed lookup, so uri is only used
        // after TryGetAbsoluteUri succeeds.
        if ((GetModel() as IPublisherAspect)?.BuildPath.TryGetAbsoluteUri(out Uri uri) ?? false)
          uri.OpenFileBrowser();
      };

      // This label is created with false, unlike the other three field labels, which pass true.
      ProjectFieldLabel testsPath = new ProjectFieldLabel(false, VerticalAlignment.Center)
      {
      };
      testsPath.TextBinding.BindDataContext((IMainPublisher m) => m.TestsPathLabelText);
      testsPath.IsModifiedBinding.BindDataContext((IMainPublisher m) => m.TestsPath.IsModified);
      testsPath.ThemeBinding.Bind(this, (c) => c.Theme);

      TipDot testsPathTip = new TipDot()
      {
      };
      testsPathTip.CardBinding.Bind(this, (c) => c.Card);
      testsPathTip.TipBinding.BindDataContext((IMainPublisher m) => m.TestsPath.Tip);
      testsPathTip.ShowDotBinding.Bind(this, (c) => c.ShowTipDots);
      testsPathTip.ThemeBinding.Bind(this, (c) => c.Theme);

      SafeTextBox testsPathTextBox = new SafeTextBox()
      {
        Style = "dialogs.safeTextBox",
      };
      testsPathTextBox.TextBinding.BindDataContext((IMainPublisher m) => m.TestsPath.Value);
      testsPathTextBox.StatusBinding.BindDataContext((IMainPublisher m) => m.TestsPath.Status);
      // The tests path box, and its browse button, are enabled only when the model has a tests
      // aspect. Unlike the build path controls, they are not bound to IsBusy.
      testsPathTextBox.EnabledBinding.BindDataContext((IMainPublisher m) => m.HasTestsAspect);
      testsPathTextBox.ThemeBinding.Bind(this, (t) => t.Theme);

      testsPathTextBox.InnerTextBox.KeyDown += (s, e) => { if (Keys.Escape == e.Key) { e.Handled = true; Cancel(); } };

      IconButton testsPathBrowseButton = new IconButton(Icons.Browse)
      {
      };
      testsPathBrowseButton.TooltipBinding.BindDataContext((IMainPublisher m) => m.PathBrowseButtonTip);
      testsPathBrowseButton.EnabledBinding.BindDataContext((IMainPublisher m) => m.HasTestsAspect);
      testsPathBrowseButton.ThemeBinding.Bind(this, t => t.Theme);
      testsPathBrowseButton.Click += (s, e) =>
      {
        (GetModel() as IPublisherAspect)?.TestsPath.SelectPath(Owner as Form);
      };

      IconButton testsPathOpenButton = new IconButton(Icons.Reveal)
      {
      };
      testsPathOpenButton.TooltipBinding.BindDataContext((IMainPublisher m) => m.PathOpenButtonTip);
      // The reveal button is enabled only while the tests path resolves to a reachable location,
      // so the click normally finds a URI to open.
      testsPathOpenButton.EnabledBinding.BindDataContext((IMainPublisher m) => m.TestsPath.HasReachablePath);
      testsPathOpenButton.ThemeBinding.Bind(this, t => t.Theme);
      testsPathOpenButton.Click += (s, e) =>
      {
        if ((GetModel() as IPublisherAspect)?.TestsPath.TryGetAbsoluteUri(out Uri uri) ?? false)
          uri.OpenFileBrowser();
      };

      SimpleButton saveButton = new SimpleButton()
      {
        Style = "dialogs.button",
      };
      saveButton.TextBinding.BindDataContext((IMainPublisher m) => m.SaveButtonText);
      saveButton.EnabledBinding.BindDataContext((IMainPublisher m) => m.CanSave);

      // Saving is delegated entirely to the model. CanSave decides when the button is usable.
      saveButton.Click += (s, e) => { (GetModel() as IPublisherAspect)?.ApplyChangesAndSave(); };

      TipDot buttonsTip = new TipDot()
      {
      };
      buttonsTip.CardBinding.Bind(this, (c) => c.Card);
      buttonsTip.TipBinding.BindDataContext((IMainPublisher m) => m.ButtonsTip);
      buttonsTip.ShowDotBinding.Bind(this, (c) => c.ShowTipDots);
      buttonsTip.ThemeBinding.Bind(this, (c) => c.Theme);

      // This narrow companion to the package button shares its CanPackage enabled state. It is
      // shown only when the model supports package actions.
      SimpleButton packageActionButton = new SimpleButton()
      {
        Width = 36,
        Height = Ruler.ButtonHeight,
      };
      packageActionButton.TextBinding.BindDataContext((IMainPublisher m) => m.PackageActionButtonText);
      packageActionButton.EnabledBinding.BindDataContext((IMainPublisher m) => m.CanPackage);
      packageActionButton.VisibleBinding.BindDataContext((IMainPublisher m) => m.SupportsPackageActions);
      packageActionButton.Click += async (s, e) =>
      {
        // Each click builds a new EditorMenu from the model's current action menus and shows it
        // over this dialog. If no menu is available, nothing appears.
        if (GetModel()?.TryGetPackageActionsMenu(out IGroupMenu m) ?? false)
          new EditorMenu() { DataStore = m.Menus, Theme = Theme, }.Show(this);
      };


      SimpleButton packageButton = new SimpleButton()
      {
        Style = "dialogs.button",
      };
      packageButton.TextBinding.BindDataContext((IMainPublisher m) => m.PackageButtonText);
      packageButton.EnabledBinding.BindDataContext((IMainPublisher m) => m.CanPackage);
      packageButton.Click += async (s, e) => 
      { 
        // Packaging runs asynchronously. Awaiting keeps the handler alive until the model's action
        // finishes, while the IsBusy bindings disable the input controls.
        await ((IPublisherAspect)GetModel())?.DoPackageAction(); 
      };

      SimpleButton publishButton = new SimpleButton()
      {
        Style = "dialogs.button",
      };
      publishButton.TextBinding.BindDataContext((IMainPublisher m) => m.PublishButtonText);
      publishButton.EnabledBinding.BindDataContext((IMainPublisher m) => m.CanPublish);
      // Publishing is gated by CanPublish, and the model performs the actual upload.
      publishButton.Click += async (s, e) => { await (GetModel() as IPublisherAspect)?.DoPublish(); };

      // Each field row gets its own TableLayout, so column widths are computed per row rather than
      // aligned across rows.
      var table = new TableLayout()
      {
        Style = "dialogs.tableContent",
        Rows =
        {
          new TableLayout()
          {
            Style = "dialogs.tableLayout",
            Rows =
            {
              new TableRow()
              {
                // Only the drop-down cell scales, so the label and tip dot keep their natural
                // width and the drop-down takes the rest.
                Cells =
                {
                  identity,
                  serversTip,
                  new TableCell { ScaleWidth = true, Control = servers, },
                }
              }
            }
          },

          new TableLayout()
          {
            Style = "dialogs.tableLayout",
            Rows =
            {
              new TableRow()
              {
                Cells =
                {
                  target,
                  targetsTip,
                  new TableCell { ScaleWidth = true, Control = targets, },
                }
              }
            }
          },

          new TableLayout()
          {
            Style = "dialogs.tableLayout",
            Rows =
            {
              new TableRow()
              {
                // The text box cell absorbs spare width, while the browse and reveal buttons stay
                // at their fixed size on the right.
                Cells =
                {
                  buildPath,
                  buildPathTip,
                  new TableCell{ ScaleWidth = true, Control = buildPathTextBox, },
                  buildPathBrowseButton,
                  buildPathOpenButton
                }
              }
            }
          },

          new TableLayout()
          {
            Style = "dialogs.tableLayout",
            Rows =
            {
              new TableRow()
              {
                Cells =
                {
                  testsPath,
                  testsPathTip,
                  new TableCell{ ScaleWidth = true, Control = testsPathTextBox, },
                  testsPathBrowseButton,
                  testsPathOpenButton
                }
              }
            }
          },
        }
      };

      // The save button sits before the null item, and the tip, the package button pair and the
      // publish button follow it. Content is right-aligned.
      var buildTableButtons = new StackLayout()
      {
        Style = "dialogs.stackContent",
        HorizontalContentAlignment = HorizontalAlignment.Right,
        VerticalContentAlignment = VerticalAlignment.Center,
        Orientation = Orientation.Horizontal,
        Items =
        {
          saveButton,
          null,
          buttonsTip,
          new StackLayout()
          {
            Orientation = Orientation.Horizontal,
            Items =
            {
              packageButton,
              packageActionButton
            }
          },
          publishButton
        }
      };

      // m_identity and m_statusBar are inherited from ProjectDialog. Only the identity row scales
      // vertically, so extra height goes to it while the fields, buttons and status bar keep their
      // size.
      var publisherArea = new TableLayout()
      {
        Rows =
        {
          new TableRow() { ScaleHeight = true, Cells = { m_identity } },
          new TableRow() {  ScaleHeight = false, Cells = { table } },
          new TableRow() { ScaleHeight = false, Cells = { buildTableButtons } },
          new TableRow() { ScaleHeight = false, Cells = { m_statusBar } },
        }
      };
      #endregion

      // The window title follows the model, so it updates when the DataContext changes.
      TitleBinding.BindDataContext((IMainPublisher m) => m.Title);
      Content = publisherArea;
      // Pressing Enter triggers packaging rather than publishing or saving.
      DefaultButton = packageButton;
    }

    /// <summary>
    /// Chaining to the owner-only constructor first means all bindings already exist when
    /// DataContext is assigned, so they fill in from the model at once.
    /// </summary>
    public MainProjectPublishDialog(Window owner, IMainPublisher model)
      : this(owner)
    {
      DataContext = model;
    }

    protected override void OnLoad(EventArgs e)
    {
      // Watching starts after base loading and stops in OnUnLoad before base unloading, so the
      // model watches the web connection only while the dialog is loaded. With no model, both
      // calls are skipped.
      base.OnLoad(e);
      (GetModel() as IPublisherAspect)?.BeginWatchingWebConnection();
    }

    protected override void OnUnLoad(EventArgs e)
    {
      (GetModel() as IPublisherAspect)?.EndWatchingWebConnection();
      // The base unload runs last, after the model has stopped watching.
      base.OnUnLoad(e);
    }
  }
}
