/*
 * The single-instance main editor window. It hosts component tabs, a breadcrumb bar, the canvas
 * and a status bar, and it keeps window bounds and open document paths in a settings file.
 * ShowEditor creates the one instance or brings it back, and closing hides the form instead of
 * destroying it, after saving bounds, document paths and a session record. Events from the
 * document bag decide which document the canvas shows, and canvas events refresh the title and
 * open the notes window. BeginRhinoGetter uses a polling timer to hide the form while Rhino gets
 * input and to show it again afterwards.
 */
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.TabbedPanel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Input;
using Rhino.UI;
using Composition = Grasshopper2.UI.TabbedPanel.Composition;
using TabControl = Grasshopper2.UI.TabbedPanel.TabControl;
using Point = Eto.Drawing.Point;
using StatusBar = Grasshopper2.UI.Canvas.StatusBar;

namespace Grasshopper2.UI
{
  /// <summary>
  /// It's a form!
  /// </summary>
#pragma warning disable CA1515 // "Make this class internal" - Eto needs it public
  public class Editor : RhinoSlavedForm
#pragma warning restore CA1515
  {
    /// <summary>
    /// Set by the constructor; while it is non-null, a second construction throws and ShowEditor
    /// reuses this form.
    /// </summary>
    private static Editor _instance;
    /// <summary>
    /// Joins the loaded document paths into one settings string; HandleClosing writes it through
    /// PathSequence and MostRecentLoadedDocuments splits on it.
    /// </summary>
    private const string PathIOSeparator = "902e24cc";
    /// <summary>
    /// True while the Collapsed setter resizes the form, so the SizeChanged handler does not
    /// overwrite _isCollapsed from the intermediate size.
    /// </summary>
    private bool _collapsing;
    private bool _isCollapsed;
    /// <summary>
    /// Bounds saved before collapsing, with a height of at least 200; expanding restores them.
    /// </summary>
    private global::Eto.Drawing.Rectangle _expandedBounds;
    /// <summary>
    /// Polling timer for BeginRhinoGetter; while it is non-null, a second call returns false.
    /// </summary>
    private static UITimer _getterTimer;
    private NotesEditor _notes;

    /// <summary>
    /// Gets all the defined layouts
    /// </summary>
    public static IEnumerable<string> DefinedLayouts
    {
      get
      {
        // The two built-in names come first, then each *.rules file in the ComponentTabs settings
        // folder without its extension, so "Compact.rules" yields "Compact".
        yield return "None";
        yield return "Default";

        var folder = new SettingsFolder("ComponentTabs");
        foreach (var name in folder.FileNames("*.rules"))
          yield return Path.GetFileNameWithoutExtension(name);
      }
    }

    public static string InitialLayout
    {
      get
      {
        var folder = new SettingsFolder("ComponentTabs");
        var set = folder.GetSettings("CurrentRuleSet");
        return set.Get("None", string.Empty);
      }
    }

#pragma warning disable CA2214 // Do not call overridable methods in constructors
    public Editor()
#pragma warning restore CA2214
    {
      // A second editor cannot be constructed while one exists, even if that one is hidden.
      if (_instance != null) throw new InvalidOperationException("Only a single editor form may be defined at any time.");
      _instance = this;

      Title = "Grasshopper 2";
      EditorSettings = SettingsFile.InDefaultFolder("Editor");
      Settings.UpdateUseDays();

      Icon = StandardIcons.Grasshopper2Icon;
      Resizable = true;
      ShowActivated = true;
      ShowInTaskbar = false;
      Maximizable = true;
      MinimumSize = new Size(200, 0);

      // Must follow the EditorSettings assignment, because it reads the stored bounds from that
      // file.
      ReinstateWindow();

      Menu = new EditorMainMenu();

      Documents = CreateDocumentsBag();

      // The canvas is created before the tabs, because CreateTabControl reads Canvas.TabItemClick;
      // Documents must already exist to supply the first document.
      Canvas = CreateCanvasControl();
      Canvas.Document = Documents.Current;

      BreadCrumbs = new BreadCrumbList(Documents);
      Tabs = CreateTabControl();

      StatusBar = new StatusBar(this);

      // Runs after the bag and canvas exist, because restored documents raise bag events whose
      // handler assigns Canvas.Document.
      RestoreLastSession();

      Content = new StackLayout
      {
        Padding = new Padding(0, 0, 0, 0),
        Spacing = 0,
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(Tabs),
          new StackLayoutItem(BreadCrumbs),
          new StackLayoutItem(Canvas, true),
          new StackLayoutItem(StatusBar)
        }
      };

      LoadComplete += (_, _) => Canvas.Focus();
      KeyDown += KeyDownHandler;
      // Text input goes to the canvas even when another child control has focus.
      TextInput += (_, e) => Canvas.HandleTextInput(e);

      SizeChanged += (_, _) =>
      {
        // A zero client height from user resizing counts as collapsed; resizes made by the
        // Collapsed setter are ignored here.
        if (!_collapsing)
          _isCollapsed = ClientSize.Height == 0;
      };

      // Note that if the editor, when closed, is the last visible Rhino window
      // then Rhino will call this event when the application is closing.
      Closing += (_, e) =>
      {
        HandleClosing();

        // Cancelling keeps the form alive for ShowEditor to reuse; the form is hidden, its
        // document marked inactive and the Rhino view redrawn.
        e.Cancel = true;
        Visible = false;
        Canvas.Document.State = DocumentState.Inactive;

        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
      };

      // Snippet folders load off the UI thread, which is why the SnippetsChanged handler in
      // CreateTabControl marshals its layout rebuild back with AsyncInvoke.
      Task.Run(() =>
      {
        SnippetServer.AddFolder(Folders.CoreSnippetsFolder, false);
        SnippetServer.AddFolder(Folders.UserSnippetsFolder, true);
      });
    }

    private void ReinstateWindow()
    {
      var width = EditorSettings.Get("Width", 1000);
      var height = EditorSettings.Get("Height", 800);
      var left = EditorSettings.Get("LeftEdge", 100);
      var top = EditorSettings.Get("TopEdge", 100);
      var bounds = new global::Eto.Drawing.Rectangle(left, top, width, height);
      // Falls back to the primary screen when no screen matches the stored rectangle.
      var screenBounds = (Screen.FromRectangle(bounds) ?? Screen.PrimaryScreen).Bounds.ToRectangle();

      // Size is limited to between 200 and the screen size, then the origin is limited so the
      // whole rectangle stays on that screen; for example, a stored width of 3000 on a 1920-wide
      // screen becomes 1920 and the left edge becomes the screen's left edge.
      bounds.Width = bounds.Width.Clip(200, screenBounds.Width);
      bounds.Height = bounds.Height.Clip(200, screenBounds.Height);
      bounds.X = bounds.X.Clip(screenBounds.X, screenBounds.Right - bounds.Width);
      bounds.Y = bounds.Y.Clip(screenBounds.Y, screenBounds.Bottom - bounds.Height);

      Location = bounds.Location;
      ClientSize = bounds.Size;
    }

    public string MostRecentActiveDocument => EditorSettings.Get("ActiveDoc", (string)null);
    public string[] MostRecentLoadedDocuments
    {
      get
      {
        var inactive = EditorSettings.Get("LoadedDocs", (string)null);
        if (string.IsNullOrWhiteSpace(inactive))
          return Array.Empty<string>();

        // RemoveEmptyEntries drops empty segments, such as one left by a trailing separator.
        return inactive.Split([PathIOSeparator], StringSplitOptions.RemoveEmptyEntries);
      }
    }

    public int MostRecentCount
    {
      get
      {
        var count = 0;
        try
        {
          // Each existence check has its own try block, so one malformed path does not stop
          // counting the rest.
          if (File.Exists(MostRecentActiveDocument))
            count++;
        }
        catch { }

        foreach (var path in MostRecentLoadedDocuments)
        {
          try
          {
            if (File.Exists(path))
              count++;
          }
          catch { }
        }

        return count;
      }
    }

    /// <summary>
    /// The caller name is only used in the log line, to tell the Closing handler apart from
    /// HandleShutDown.
    /// </summary>
    private void HandleClosing([CallerMemberName]string caller = "")
    {
      Logger.Add(Level.Info, $"{nameof(Editor)}.{nameof(HandleClosing)} entered from {caller}, {nameof(Visible)}={Visible}, bag.Count={Documents.Count}.");
      // Geometry is stored only while the form is visible, so a form hidden by closing or placed
      // off screen keeps the last stored values.
      if (Visible)
      {
        EditorSettings.Set("LeftEdge", Location.X);
        EditorSettings.Set("TopEdge", Location.Y);
        // At least 10 so a collapsed zero height is not stored; ReinstateWindow raises anything
        // below 200 to 200 on the next start.
        EditorSettings.Set("Width", Math.Max(10, ClientSize.Width));
        EditorSettings.Set("Height", Math.Max(10, ClientSize.Height));
      }
      EditorSettings.Set("ActiveDoc", Canvas.Document.File.Path);
      EditorSettings.Set("LoadedDocs", Documents.PathSequence(PathIOSeparator, true));
      EditorSettings.TrySaveSettingsToFile();

      // The session record is saved apart from the settings file, and RestoreLastSession reads it
      // back at the next construction.
      var record = SessionFile.CaptureCurrent(Documents);
      SessionFile.TrySave(record);
    }

    protected override void HandleShutDown()
    {
      HandleClosing();

      // Shutdown leaves the document Inert, unlike the Closing handler, which leaves it Inactive.
      Canvas.Document.State = DocumentState.Inert;
    }

    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      if (e.Key == Keys.H)
      {
        var solution = Canvas?.Document.Solution;
        // The key is marked handled only when a running solution was actually stopped; otherwise H
        // passes on unchanged.
        if (solution is { State.Phase: SolutionPhase.Running })
        {
          solution.Stop();
          e.Handled = true;
        }
      }
    }

    private void RestoreLastSession()
    {
      try
      {
        // Any failure below is logged and swallowed, so a bad session file cannot stop the
        // constructor.
        if (!Settings.ReinstateSession.Value)
          return;

        var record = SessionFile.TryLoad();
        if (record is null) return;
        if (record.Entries.Length == 0) return;

        var restored = Documents.OpenLastUsedDocuments(record);
        Logger.Add(Level.Info, $"Restored {restored} of {record.Entries.Length} documents from previous session.");
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(Editor)}.{nameof(RestoreLastSession)}()");
      }
    }

    private DocumentBag CreateDocumentsBag()
    {
      var bag = new DocumentBag([]);
      bag.Changed += (_, e) =>
      {
        // Only Floated and Restored events point the canvas at the head of the affected stack;
        // other bag events leave it unchanged.
        if (e.Type is DocumentBagEventType.Floated or DocumentBagEventType.Restored)
          Canvas.Document = e.Stack.Head;
      };
      return bag;
    }

    private Canvas.Canvas CreateCanvasControl()
    {
      var canvas = new Canvas.Canvas { ShowTilesWhenEmpty = true };
      canvas.DocumentChanged += (sender, _) =>
      {
        if (sender is Canvas.Canvas editor)
        {
          UpdateWindowTitle();
          // The notes window opens automatically for a document with non-blank notes, but it is
          // not closed when the new document has none.
          if (!string.IsNullOrWhiteSpace(editor.Document.Notes))
            ShowNotes = true;
        }
      };

      canvas.DocumentModified += (_, _) => UpdateWindowTitle();
      return canvas;
    }

    /// <summary>
    /// Updates the title to reflect the current canvas' document name.
    /// Invoke this whenever the canvas is changed, or its <see cref="IStateTag"/> changes.
    /// </summary>
    public void UpdateWindowTitle()
    {
      // Called off the UI thread, it queues itself onto the UI thread and returns without waiting
      // for the title to change.
      if (RhinoApp.InvokeRequired)
      {
        Application.Instance.InvokeAsync(UpdateWindowTitle);
      }
      else
      {
        var text = "Grasshopper 2 - " + Canvas.Document.File.DisplayText;
        Title = text;
      }
    }

    #region Tabs

    private TabControl CreateTabControl()
    {
      var layout = CreateCurrentLayout();
      var tabs = new TabControl("ComponentTabs", 2, ObjectProxies.DefaultRules)
      {
        Height = 100,
        Organisation = layout,
        RespondToItemClick = Canvas.TabItemClick
      };

      // Plugin and fleeting-plugin changes rebuild the layout on whichever thread raises them,
      // while snippet changes are marshalled to the UI thread.
      void UpdateLayout(object sender, EventArgs e)
      {
        tabs.Organisation = CreateCurrentLayout();
      }

      PluginServer.PluginLoaded += UpdateLayout;
      PluginServer.PluginRemoved += UpdateLayout;

      FleetingPlugins.Changed += UpdateLayout;

      SnippetServer.SnippetsChanged += (sender, e) =>
      {
        Application.Instance.AsyncInvoke(() =>
        {
          tabs.Organisation = CreateCurrentLayout();
        });
      };

      return tabs;
    }

    private Composition CreateCurrentLayout()
    {
      // The component chapters come from the object proxies; a snippets chapter, if there is one,
      // is appended as the last chapter.
      var proxyComposition = Composition.FromItems(
        ObjectProxies.Proxies,
        p => p.Nomen,
        p => p.Icon,
        p => p.Id);

      var snippetsChapter = BuildSnippetsChapter();
      if (snippetsChapter is null)
        return proxyComposition;

      // For example, five proxy chapters give an array of six, with the snippets chapter at index
      // 5.
      var allChapters = new CompositionChapter[proxyComposition.Chapters.Length + 1];
      Array.Copy(proxyComposition.Chapters, allChapters, proxyComposition.Chapters.Length);
      allChapters[allChapters.Length - 1] = snippetsChapter;
      return new Composition(allChapters);
    }

    private static CompositionChapter BuildSnippetsChapter()
    {
      // Returning null makes CreateCurrentLayout use the proxy composition unchanged.
      if (SnippetServer.UserCount == 0) return null;

      var composition = new Composition([]);
      foreach (var snippet in SnippetServer.UserSnippets)
      {
        var nomen = snippet.Nomen;
        // Snippets without a nomen or with an empty id are left out of the tabs.
        if (nomen is null || snippet.Id == Guid.Empty) continue;

        // Hidden-rank snippets are still inserted, only marked invisible.
        var isVisible = nomen.Rank != Rank.Hidden;
        composition = composition.Insert(new CompositionItem(nomen, () => snippet.Icon, snippet.Id, isVisible));
      }

      // Every snippet may have been skipped, which leaves no chapter.
      if (composition.Chapters.Length == 0)
        return null;

      var snippetChapter = composition.Chapters[0];
      // Only the first chapter the inserts produced is kept, rebuilt with "~Snippets" as its
      // second argument; any further chapters are not included.
      return new CompositionChapter(snippetChapter.Name, "~Snippets", snippetChapter.Colour, snippetChapter.Sections);
    }

    #endregion

    #region Show Editor
    /// <summary>
    /// Shows a persistent editor.
    /// </summary>
    /// <param name="createVisible"></param>
    /// <param name="layoutRules">Specify a rule set file for the initial layout.</param>
    /// <returns></returns>
    public static Editor ShowEditor(bool createVisible = true, string layoutRules = null)
    {
      if (_instance != null)
      {
        // If the existing form was hidden, for example by closing or by the getter timer, its
        // document is reactivated and Rhino is redrawn.
        var wasHidden = !_instance.Visible;

        _instance.EnsureVisible();

        if (wasHidden) //we may have been hidden from getter
        {
          _instance.Canvas.Document.State = DocumentState.Active;
          RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
        }

        return _instance;
      }

      var editor = new Editor();
      if (!createVisible)
      {
        // An invisible editor is still shown, so loading runs, but it sits off screen and is
        // hidden as soon as Shown fires.
        editor.Shown += FormShownHandler;
        editor.Location = new Point(-10000, -10000); //off screen
      }

      if (layoutRules != null)
      {
        // The rule set name must be set before the rules are loaded, applied and laid out, in this
        // order.
        editor.Tabs.CurrentRuleSetName = layoutRules;
        editor.Tabs.UpdateLoadedRules();
        editor.Tabs.ApplyLoadedRules();
        editor.Tabs.PerformTabLayout();
      }

      editor.Show();
      // The plugin load state advances only after the form has been shown.
      PluginServer.AdvanceLoadState(LoadState.Editor);
      return editor;
    }

    /// <summary>
    /// Hides the form the first time it is shown, for editors created invisible.
    /// </summary>
    private static void FormShownHandler(object sender, EventArgs e)
    {
      if (sender is Form form)
      {
        // Unsubscribing first means only the first Shown event hides the form.
        form.Shown -= FormShownHandler;
        form.Visible = false;
      }
    }
    #endregion

    /// <summary>
    /// Gets or sets whether the form is folded up to a zero-height client area.
    /// </summary>
    public bool Collapsed
    {
      get => _isCollapsed;
      set
      {
        // Setting the current value does nothing, so it cannot overwrite the saved bounds.
        if (value == _isCollapsed) return;

        _collapsing = true;
        if (value)
        {
          _isCollapsed = true;
          _expandedBounds = Bounds;
          // A form collapsed while very short still expands to a usable height of 200.
          _expandedBounds.Height = Math.Max(_expandedBounds.Height, 200);

          // We keep the location of the top and left coordinates.
          ClientSize = new Size(ClientSize.Width, 0);
        }
        else
        {
          _isCollapsed = false;
          Bounds = _expandedBounds;
        }

        _collapsing = false;
      }
    }

    #region Getter Visibility Management

    /// <summary>
    /// Hides the editor while Rhino is getting input and shows it again afterwards.
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    public static bool BeginRhinoGetter(RhinoDoc doc = null)
    {
      // Returns false without starting anything if a watch is already running, there is no active
      // document, or Rhino is already in a get.
      if (_getterTimer != null)
        return false;

      doc ??= RhinoDoc.ActiveDoc;
      if (doc == null)
        return false;

      if (RhinoGet.InGet(doc))
        return false;

      // start0 drives the 2-second timeout; a start1 of MaxValue means the get has not yet been
      // seen to finish.
      var start0 = DateTime.UtcNow;
      var start1 = DateTime.MaxValue;
      _getterTimer = new UITimer { Interval = 0.1 };
      _getterTimer.Elapsed += (_, _) =>
      {
        var instance = Instance;
        // If the editor has gone, the timer disposes itself and clears the field, so a later call
        // can start a new watch.
        if (instance == null || instance.IsDisposed)
        {
          _getterTimer.Stop();
          _getterTimer.Dispose();
          _getterTimer = null;
          return;
        }

        // A form still visible after 2 seconds means no get ever hid it, so the watch ends.
        var now = DateTime.UtcNow;
        // Stop the timer after 2 seconds if the editor is still visible.
        if ((now - start0).TotalSeconds > 2 && instance.Visible)
        {
          _getterTimer.Stop();
          _getterTimer.Dispose();
          _getterTimer = null;
          return;
        }

        // While the get runs, the form stays hidden and start1 is reset, so the delay is measured
        // from the end of the last get.
        if (RhinoGet.InGet(doc))
        {
          if (instance.Visible)
            Instance.Visible = false;

          start1 = DateTime.MaxValue;
        }
        else if (!instance.Visible)
        {
          // Allow time for the get op to finish
          if (now < start1)
          {
            // For example, with a 0.1 s interval, the first tick after the get ends records
            // start1, and the form reappears on the first tick more than 0.25 s later, about the
            // third or fourth tick.
            start1 = now;
          }
          else if ((now - start1).TotalSeconds > 0.25)
          {
            instance.Visible = true;
            instance.Focus();

            _getterTimer.Stop();
            _getterTimer.Dispose();
            _getterTimer = null;
          }
        }
      };
      _getterTimer.Start();
      // Rhino's main window takes focus so the get it starts receives input.
      RhinoApp.SetFocusToMainWindow();
      return true;
    }

    #endregion

    internal void EnsureVisible()
    {
      if (!Visible)
        Visible = true;
      if (WindowState == WindowState.Minimized)
        WindowState = WindowState.Normal;

      // Size and position are limited to the working area of the screen containing the top-left
      // corner; for example, a width of 2500 on a 1920-wide working area becomes 1920 and the left
      // edge moves to WorkingArea.X.
      var screen = Screen.FromPoint(Location);
      var left = Location.X;
      var top = Location.Y;
      var width = Width;
      var height = Height;
      bool wasModified = false;
      if (width > screen.WorkingArea.Width)
      {
        width = (int)screen.WorkingArea.Width;
        wasModified = true;
      }

      if (height > screen.WorkingArea.Height)
      {
        height = (int)screen.WorkingArea.Height;
        wasModified = true;
      }

      if (left < screen.WorkingArea.X)
      {
        left = (int)screen.WorkingArea.X;
        wasModified = true;
      }

      if (left > screen.WorkingArea.Right - width)
      {
        left = (int)screen.WorkingArea.Right - width;
        wasModified = true;
      }

      if (top < screen.WorkingArea.Y)
      {
        top = (int)screen.WorkingArea.Y;
        wasModified = true;
      }

      if (top > screen.WorkingArea.Bottom - height)
      {
        top = (int)screen.WorkingArea.Bottom - height;
        wasModified = true;
      }

      // Bounds are assigned only when a value changed, so an on-screen form is not moved.
      if (wasModified)
        Bounds = new global::Eto.Drawing.Rectangle(left, top, width, height);

      // Brings the static instance to the front, not necessarily this object.
      _instance.BringToFront(); //make sure it's not behind Rhino
    }

    /// <summary>
    /// Settings for this editor.
    /// </summary>
    public SettingsFile EditorSettings { get; }

    public static Editor Instance => _instance;

    public static Window ThisOrRhino
    {
      get
      {
        // Falls back to Rhino's main window when the editor is missing, hidden or disposed, so
        // callers always get a visible owner.
        Window form = _instance;
        if (form is null || !form.Visible || form.IsDisposed)
          form = RhinoEtoApp.MainWindow;
        return form;
      }
    }


    public Canvas.Canvas Canvas { get; }

    /// <summary>
    /// Breadcrumb UI control.
    /// </summary>
    private BreadCrumbList BreadCrumbs { get; }

    /// <summary>
    /// Tab panel control.
    /// </summary>
    public TabControl Tabs { get; }


    public StatusBar StatusBar { get; }

    public DocumentBag Documents { get; }

    public bool ShowNotes
    {
      // True only while the notes window is open; its Closed handler clears the field, so a later
      // true creates a new window.
      get => _notes != null;
      set
      {
        if (value)
        {
          if (_notes == null)
          {
            _notes = new NotesEditor(this);
            _notes.Closed += (_, _) =>
            {
              _notes = null;
            };
            _notes.Show();
          }
        }
        else
        {
          // Closing raises Closed, which clears _notes; the getter then reports false.
          _notes?.Close();
        }
      }
    }
  }
}
