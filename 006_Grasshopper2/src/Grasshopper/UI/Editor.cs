/*
 * Builds and manages the single Grasshopper editor window, an Eto form owned by Rhino's main
 * window that stacks a component tab strip, the canvas and a status bar. The constructor registers
 * the shared instance, restores saved window bounds clipped to the screen, and wires the keyboard,
 * close and document events. Closing hides the form rather than disposing it, and HandleShutDown
 * writes the bounds and open document paths to the editor settings, which ReinstateWindow and the
 * MostRecent properties read back later. ShowEditor either re-shows the existing instance or
 * creates a new one, optionally hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Icon;
using Grasshopper.UI.TabbedPanel;
using Rhino;
using Rhino.Render.ChangeQueue;
using Rhino.UI;
using Application = Eto.Forms.Application;
using Command = Rhino.Commands.Command;
using Control = Eto.Forms.Control;
using Panel = Eto.Forms.Panel;
using UI = Grasshopper.UI;

namespace Grasshopper.UI {////The new primary Grasshopper editor window, with a more attractive interface than the old one.
  /// <summary>
  /// The editor represents a form attached to Rhino containing a graph of connected objects and possibly multiple data trees.
  /// </summary>
  public class Editor : Form {
    ////Various compoonents of the form
    public SettingsFile EditorSettings { get; }
    static Editor _instance;
    public static Editor Instance => _instance;
    /// <summary>
    /// Returns the editor only while it exists, is visible and is not disposed; otherwise it falls
    /// back to Rhino's main window.
    /// </summary>
    public static Window ThisOrRhino => _instance is { Visible: true, IsDisposed: false } ? _instance : RhinoEtoApp.MainWindow;
    public Canvas.Canvas Canvas { get; }
    public TabbedPanel.TabControl Tabs { get; }
    public StatusBar StatusBar { get; }
    NotesEditor _notes;
    public bool ShowNotes {
      get => _notes is not null;
      set {
        if (value) {
          if (_notes is null) {
            _notes = new NotesEditor(this);
            // Clearing the field when the window closes makes ShowNotes report false again, so a
            // later true opens a fresh window.
            _notes.Closed += delegate { _notes = null; };
            _notes.Show();
          }
        }
        else {
          // Setting false when no notes window is open does nothing.
          _notes?.Close();
        }
      }
    }

    /// <summary>
    /// Create a static list of all the definedLayouts
    /// </summary>
    public static IEnumerable<string> DefinedLayouts {
      // As an iterator, this scans the ComponentTabs folder again on every enumeration; "None" and
      // "Default" always come first, before any .rules file names.
      get {
        ////Add the default options
        yield return "None";
        yield return "Default";
        ////Then for each .rules file in the project layout folder, add another trigger to the list
        SettingsFolder folder = new("ComponentTabs");
        foreach (string layoutFileFullPath in folder.FileNames("*.rules")) {
          yield return Path.GetFileNameWithoutExtension(layoutFileFullPath);
        }
      }
    }
    public static string InitialLayout {
      get {
        SettingsFolder folder = new("ComponentTabs");
        SettingsSection layoutRuleSetting = folder.GetSettings("CurrentRuleSet");
        // Reads from the CurrentRuleSet settings of the same ComponentTabs folder that
        // DefinedLayouts scans, with an empty string as the fallback.
        return layoutRuleSetting.Get("None", string.Empty);
      }
    }

    public Editor() {
      // Only one editor may exist at a time, so a second construction throws; because closing only
      // hides the form, ShowEditor reuses this instance instead of building another.
      if (_instance is not null) {
        throw new InvalidOperationException("Only a single editor form may be defined at any time.");
      }
      _instance = this;

      Title = "Grasshopper 2 Alpha";
      EditorSettings = SettingsFile.InDefaultFolder("Editor");

      Settings.UpdateUseDays();

      Icon = StandardIcons.Grasshopper2Icon;

      Resizable = true;
      ShowActivated = true;
      ShowInTaskbar = false;
      MinimumSize = new Size(200, 200);

      // Must run after EditorSettings is assigned, because it reads the saved bounds from it.
      ReinstateWindow();
      Menu = new EditorMainMenu();

      // The canvas has to exist before the tabs, since CreateTabControl hands Canvas.TabItemClick
      // to the tab control.
      Canvas = CreateCanvasControl();
      Tabs = CreateTabControl();
      StatusBar = new StatusBar(this);
      // Only the canvas item expands, so the tabs and status bar keep their own heights.
      Content = new StackLayout { Padding = new Padding(0, 0, 0, 0), Spacing = 0, Orientation = Orientation.Vertical, HorizontalContentAlignment = HorizontalAlignment.Stretch, Items = { new StackLayoutItem(Tabs), new StackLayoutItem(Canvas, true), new StackLayoutItem(StatusBar) } };

      ////Give the canvas the keyboard focus once loaded
      LoadComplete += (_, _) => Canvas.Focus();

      ////Set up all the event responses
      KeyDown += KeyDownHandler;

      // Turns a close request into hiding the window, after saving state.
      Closing += (_, e) => {
        ////On the editor's closure, or Rhino's, shut down the program
        HandleShutDown();
        e.Cancel = true; //Prevent the form from disposing, so we can have our instance back if we need it later
        Visible = false;
        RhinoDoc.ActiveDoc?.Views.Redraw();
      };
      // Rhino's own shutdown also triggers the save, even if the editor was never closed.
      RhinoApp.Closing += (_, __) => HandleShutDown();
    }

    /// <summary>
    /// Each saved value falls back to its default when missing, then is clipped to the screen that
    /// holds the rectangle. For example, a saved width of 3000 on a 1920 wide screen starting at X
    /// 0 becomes 1920, and X is then limited to 0 through 1920 - 1920 = 0.
    /// </summary>
    private void ReinstateWindow() {
      //Scale window to approximately the right size
      int width = EditorSettings.Get("Width", 1000);
      int height = EditorSettings.Get("Height", 800);
      int left = EditorSettings.Get("LeftEdge", 100);
      int top = EditorSettings.Get("TopEdge", 100);
      var cand = new Rectangle(left, top, width, height);
      // Uses the primary screen when no screen contains the saved rectangle.
      var screenBounds = (Screen.FromRectangle(cand) ?? Screen.PrimaryScreen).Bounds.ToRectangle();
      cand.Width = cand.Width.Clip(200, screenBounds.Width);
      cand.Height = cand.Height.Clip(200, screenBounds.Height);
      cand.X = cand.X.Clip(screenBounds.X, screenBounds.Right - cand.Width);
      cand.Y = cand.Y.Clip(screenBounds.Y, screenBounds.Bottom - cand.Height);
      Location = cand.Location;
      ClientSize = cand.Size;
    }
    public string MostRecentActiveDocument => EditorSettings.Get<string>("ActiveDoc");
    public string[] MostRecentLoadedDocuments {
      get {
        string docs = EditorSettings.Get<string>("LoadedDocs");
        // No saved value gives an empty array rather than null.
        if (string.IsNullOrWhiteSpace(docs)) return new string[0];
        // Splits on the same separator string that HandleShutDown passes to PathSequence; empty
        // entries are dropped.
        return docs.Split(new[] { "902e24cc" }, StringSplitOptions.RemoveEmptyEntries);
      }
    }
    public int MostRecentCount {
      get {
        var c = 0;
        // Any exception from checking a path is swallowed, so that path is simply not counted.
        try { if (File.Exists(MostRecentActiveDocument)) c++; } catch { }
        foreach (string file in MostRecentLoadedDocuments) { try { if (File.Exists(file)) c++; } catch { } }
        return c;
      }
    }

    private void HandleShutDown() {
      ////Save aspects of the current editor settings for next time
      if (Visible) {
        EditorSettings.Set("LeftEdge", Location.X);
        EditorSettings.Set("TopEdge", Location.Y);
        EditorSettings.Set("Width", Math.Max(10, ClientSize.Width));
        EditorSettings.Set("Height", Math.Max(10, ClientSize.Height));
      }
      EditorSettings.Set("ActiveDoc", Canvas.Document.File.Path);
      EditorSettings.Set("LoadedDocs", Canvas.DocumentStack.PathSequence("902e24cc", true));
      EditorSettings.TrySaveSettingsToFile();
      // ShowEditor sets the document back to Active when the window is shown again.
      Canvas.Document.State = DocumentState.Inactive;
    }
    private void KeyDownHandler(object sender, KeyEventArgs e) {
      // H stops a running solution; when nothing is running, the key is not marked handled and
      // passes through.
      if (e.Key == Keys.H) {
        SolutionServer solution = Canvas?.Document.Solution;
        if (solution is { State: SolutionState.Running }) {
          solution.Stop();
          RhinoApp.WriteLine("ABORT ABORT ABORT");
          e.Handled = true;
        }
      }
    }

    private Canvas.Canvas CreateCanvasControl() {
      Canvas.Canvas canvas = new() { ShowTilesWhenEmpty = true };
      canvas.DocumentChanged += (sender, _) => {
        if (sender is Canvas.Canvas changedCanvas) {
          UpdateWindowTitle();
          // Opens the notes window when the new document has non-blank notes, but never closes it
          // for documents without notes.
          if (!string.IsNullOrWhiteSpace(changedCanvas.Document.Notes)) ShowNotes = true;
        }
      };
      canvas.DocumentModified += (_, _) => UpdateWindowTitle();

      return canvas;
    }
    public void UpdateWindowTitle() {
      // When called off the UI thread, the call is queued onto the UI thread and this call returns
      // without setting the title.
      if (RhinoApp.InvokeRequired) {
        Application.Instance.InvokeAsync(UpdateWindowTitle);
        return;
      }
      this.Title = "Grasshopper 2 Alpha - " + this.Canvas.Document.File.DisplayText;
    }
    private TabbedPanel.TabControl CreateTabControl() {
      Composition initialLayout = CreateCurrentLayout();

      TabbedPanel.TabControl tabs = new("ComponentTabs", 2, ObjectProxies.DefaultRules) {
        Height = 100,
        Organisation = initialLayout,
        RespondToItemClick = Canvas.TabItemClick,
      };

      // Whenever a plugin is loaded or removed, the organisation is rebuilt from the full proxy
      // list, so the tabs match the current set of objects.
      PluginServer.PluginLoaded += (_, _) => tabs.Organisation = CreateCurrentLayout();
      PluginServer.PluginRemoved += (_, _) => tabs.Organisation = CreateCurrentLayout();
      return tabs;
    }

    private Composition CreateCurrentLayout() {
      return Composition.FromItems(ObjectProxies.Proxies, p => p.Nomen, p => p.Icon, p => p.Id);
    }

    /// <summary>
    /// Show the editor form if it already exists, otherwise create and show a new one.
    /// </summary>
    /// <param name="createVisible">If true, create a form that is visible on the screen.<br/>If false, create an editor form that is hidden.</param>
    public static Editor ShowEditor(bool createVisible = true, string layoutRules = null) {
      // For an existing instance, createVisible and layoutRules are ignored; only a hidden window
      // is shown, its document reactivated and Rhino's views redrawn.
      if (_instance is not null) {
        if (!_instance.Visible) {
          _instance.EnsureVisible();
          _instance.Canvas.Document.State = DocumentState.Active;
          RhinoDoc.ActiveDoc?.Views.Redraw();
        }
      }
      else {
        Editor editor = new() { Owner = RhinoEtoApp.MainWindow };
        if (!createVisible) {
          // A hidden editor is still shown once, then hidden again by FormShownHandler, and it
          // sits off-screen in the meantime.
          editor.Shown += FormShownHandler;
          editor.Location = new Point(-10000, -10000); //If it's hidden, make sure it can't cause errors if made visible.
        }
        if (layoutRules is not null) {
          // The rule set name is applied first, then the rules are loaded, applied and laid out in
          // that order before the first show.
          editor.Tabs.CurrentRuleSetName = layoutRules;
          editor.Tabs.UpdateLoadedRules();
          editor.Tabs.ApplyLoadedRules();
          editor.Tabs.PerformTabLayout();
        }
        editor.Show();
      }

      // The constructor has set _instance, so this returns the new editor as well.
      return _instance;
    }

    private static void FormShownHandler(object sender, EventArgs e) {
      if (sender is Form f) {
        // Unsubscribing first means only the first Shown event hides the form; later ShowEditor
        // calls can display it.
        f.Shown -= FormShownHandler;
        f.Visible = false;
      }
    }

    /// <summary>
    /// Makes the form visible, restores it if minimized, and fits it into the working area of the
    /// screen holding its top-left corner. For example, a 2500 wide window at X 100 on a 1920 wide
    /// area starting at 0 gets width 1920 and left 0, since 100 is greater than 1920 - 1920.
    /// </summary>
    internal void EnsureVisible() {
      if (!Visible) Visible = true;
      if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
      var rect = Screen.FromPoint(Location);
      var left = Location.X;
      var top = Location.Y;
      var width = Width;
      var height = Height;
      var updateBounds = false;
      if (width > rect.WorkingArea.Width) {
        width = (int)rect.WorkingArea.Width;
        updateBounds = true;
      }
      if (height > rect.WorkingArea.Height) {
        height = (int)rect.WorkingArea.Height;
        updateBounds = true;
      }
      if (left < rect.WorkingArea.X) {
        left = (int)rect.WorkingArea.X;
        updateBounds = true;
      }
      if (left > rect.WorkingArea.Right - width) {
        left = (int)rect.WorkingArea.Right - width;
        updateBounds = true;
      }
      if (top < rect.WorkingArea.Y) {
        top = (int)rect.WorkingArea.Y;
        updateBounds = true;
      }
      if (top > rect.WorkingArea.Bottom - height) {
        top = (int)rect.WorkingArea.Bottom - height;
        updateBounds = true;
      }
      // Bounds are assigned only when some value changed, so a window that already fits keeps its
      // bounds.
      if (updateBounds) Bounds = new Rectangle(left, top, width, height);
    }
  }
}
