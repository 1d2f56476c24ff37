using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.Components;
using Grasshopper.Components.Standard;
using Grasshopper.Data;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Interop;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Special;
using Grasshopper.SpecialObjects;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using Grasshopper.UI.ErrorFeedback;
using Grasshopper.UI.Tooltip;
using Grasshopper.UI.Skinning;
using Attributes = Grasshopper.Doc.Attributes;
using Colour = Grasshopper.Types.Colour.Colour;

namespace Grasshopper.UI.Canvas
{
  /// <summary>
  /// Sealed canvas control built on FlexControl. Projection, Map, VisibleFrame, Invalidate and the
  /// window-selection machinery used throughout are not declared here and come from the base
  /// control or its extensions.
  /// </summary>
  public sealed class Canvas : FlexControl
  {
    /// <summary>
    /// Default pixel size of the bitmap made by the parameterless DrawToBitmap. ThumbnailWidth also
    /// sets the width of the object browser window that the floating button opens.
    /// </summary>
    public const int ThumbnailWidth = 500;
    public const int ThumbnailHeight = 300;

    /// <summary>
    /// Backing field for the Document setter. It stays null until a document is assigned; until
    /// then the getter falls back to the stack head or to a new document, but it never writes this
    /// field, so no document events are attached to such a fallback.
    /// </summary>
    private Document _document;
    /// <summary>
    /// Wire geometry cache for the current document. The Document setter clears it on every change
    /// and rebuilds it for a non-null document, and DrawWires rebuilds it again whenever it is
    /// missing or belongs to another document.
    /// </summary>
    private WireRepository _wires;
    /// <summary>
    /// Attributes that have captured input through a Capture response. Assign it only through
    /// ActiveObjectAttributes so that the ResponsiveState of the old and new attributes stays in
    /// step with this field.
    /// </summary>
    private IResponsiveAttributes _activeAttributes;
    /// <summary>
    /// Non-null exactly while an undo history window opened through ShowUndoHistory is open.
    /// </summary>
    private Form _undoHistoryForm;
    /// <summary>
    /// Null means "use the default skin"; SkinLit and SkinDim substitute Skin.DefaultLit or
    /// Skin.DefaultDim when these are unset.
    /// </summary>
    private Skin _skinLit;
    private Skin _skinDim;
    /// <summary>
    /// Created as the last step of the constructor and never replaced afterwards.
    /// </summary>
    private readonly SolutionProgressPainter _progress;
    /// <summary>
    /// Non-null exactly while ViewportDragging is true; the setter creates it or disables it and
    /// drops it.
    /// </summary>
    private ViewportMouseDragger _dragger;

    #region construction and destruction

    /// <summary>
    /// Subscribes every event before any document exists. Each preference handler is subscribed and
    /// then called once with the current setting, so the animations start in the state the
    /// preferences already require.
    /// </summary>
    public Canvas()  // Constructor creates the Canvas control and all of its listeners.
    {
      // General attribute and event setup:
      AllowPan = true;
      AllowZoom = true;
      AllowDrop = true;

      AllowedActions = new CanvasActions();
      ResizeBehaviour = ContentResizeBehaviour.RetainCentre;
      // The initial view is panned by 50 units on both axes instead of starting at the identity
      // projection.
      Projection = Projection.PerformPan(new SizeF(50.0f, 50.0f));
      // Zoom is clamped to the range 0.05 to 20; the ZUI thresholds set further down sit inside
      // this range.
      MinimumZoom = 0.05f;
      MaximumZoom = 20.0f;
      DrawScrollbars = false;
      DrawContentBoundary = false;
      ShowTilesWhenEmpty = false;
      WindowSelectObjects = true;
      WindowSelectWires = true;
      WindowSelectGroups = true;

      Draw += DrawHandler;
      KeyUp += KeyUpHandler;
      KeyDown += KeyDownHandler;
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseHover += MouseHoverHandler;
      MouseEnter += MouseEnterHandler;
      MouseLeave += MouseLeaveHandler;
      MouseUp += MouseUpHandler;
      LostFocus += LostFocusHandler;
      // When the control unloads, a snapshot of the canvas becomes the document file thumbnail.
      // Reading Document here may create a new document and push it if the stack is empty. Empty
      // documents are skipped, and a null bitmap, which DrawToBitmap returns when painting throws,
      // leaves the old thumbnail in place.
      UnLoad += (_, __) =>
      {
        if (Document.IsEmpty)
        {
          return;
        }
        var r = DrawToBitmap();
        if (r != null)
        {
          Document.File.Thumbnail = r;
        }
      };
      WindowSelection += WindowSelectHandler;
      MouseDoubleClick += MouseDoubleClickHandler;

      PopulateContextMenu += PopulateContextMenuHandler;

      DragEnter += DragEnterHandler;
      DragLeave += DragLeaveHandler;
      DragOver += DragOverHandler;
      DragDrop += DragDropHandler;

      // The browser button is added only when ObjectBrowserForm.StateFile holds non-blank text.
      if (!string.IsNullOrWhiteSpace(ObjectBrowserForm.StateFile))
      {
        var icon = AbstractIcon.FromName("Pencil");
        FloatingButtons.Add(FloatingPosition.TopRight,
          "Browse", "Display the object browser.", OpenColor.Gray2, icon,
          HandleBrowserWindow);
      }

      // Documents:
      DocumentStack = new DocumentStack(this);

      // Zoomable UI:
      ZuiWireDetailingThreshold = 0.8f;
      // Zoom thresholds that UpdateZuiAnimations compares with Projection.Zoom each frame. At zoom
      // 1.0, for example, wire detailing is on (1.0 ≥ 0.8) and the variable-parameter ZUI is off
      // (1.0 < 3), so CreateZuiFades yields form 1 and zuis 0 once the animations settle.
      ZuiVariableParameterThreshold = 3f;

      // Canvas preferences:
      Settings.DarkMode.Changed += DarkModeChangedHandler;
      // Calls the handler directly once so _darkModeUx and _darkIconUx take on the current
      // preference before the first frame.
      DarkModeChangedHandler(Settings.DarkMode);

      Settings.CanvasHints.Changed += CanvasHintsChangedHandler;
      // The initial call only hides hints when the setting is off; it does nothing when hints are
      // on.
      CanvasHintsChangedHandler(Settings.CanvasHints);

      Settings.CanvasDrawLabels.Changed += CanvasNamesChangedHandler;
      CanvasNamesChangedHandler(Settings.CanvasDrawLabels);
      // These label options change only which text ObjectLabelText builds, and it reads them every
      // frame, so a repaint is all these changes need.
      Settings.CanvasLabelName.Changed += (_, __) => this.InvalidateSafe();
      Settings.CanvasLabelPlugin.Changed += (_, __) => this.InvalidateSafe();
      Settings.CanvasLabelProfiler.Changed += (_, __) => this.InvalidateSafe();
      Settings.CanvasLabelSlowOnly.Changed += (_, __) => this.InvalidateSafe();

      Settings.CanvasMessages.Changed += CanvasMessagesChangedHandler;
      CanvasMessagesChangedHandler(Settings.CanvasMessages);

      // Sets the sandbox animation target to 1 when SandBox turns on, which makes the dunes in
      // DrawSandBox rise into view over the next frames.
      Settings.SandBoxChanged += (_, __) =>
      {
        _sandBoxUx += Settings.SandBox ? +1.0f : 0.0f;
        Invalidate();
      };

      // Showing icons and full names alters object sizes, so every attribute layout is marked
      // invalid and not just repainted.
      Settings.CanvasShowIcons.Changed += CanvasInvalidateAllLayouts;
      Settings.CanvasDrawFullNames.Changed += CanvasInvalidateAllLayouts;

      _progress = new SolutionProgressPainter(this);
    }

    #endregion

    #region event co-ordination

    /// <summary>
    /// Nested navigation depends on modifier keys tracked through key events. After focus is lost
    /// the matching KeyUp may never reach this control, so the mode is cleared here and the current
    /// overlay is moved to the dying list.
    /// </summary>
    private void LostFocusHandler(object sender, EventArgs e)
    {
      InNestedNavigationMode = false;
      KillNavigationOverlay();
    }

    /// <summary>
    /// Opens the object browser docked against the right edge of the parent window, with the same
    /// top and height and a width of ThumbnailWidth.
    /// </summary>
    private Response HandleBrowserWindow(FloatingButton button, MouseEventArgs e)
    {
      var bounds = ParentWindow.Bounds;
      var top = new ObjectBrowserForm
      {
        Owner = ParentWindow,
        Bounds = new Rectangle(bounds.Right, bounds.Top, ThumbnailWidth, bounds.Height)
      };
      top.Show();
      return Response.Handled;
    }

    #endregion

    #region documents

    /// <summary>
    /// Raised by the Document setter after the new document is wired up and pushed, and before the
    /// attribute layout and solution start.
    /// </summary>
    public event EventHandler DocumentChanged;

    /// <summary>
    /// Re-raised from the current document's ModifiedChanged event, on the UI thread.
    /// </summary>
    public event EventHandler DocumentModified;

    /// <summary>
    /// Gets or sets the <see cref="Doc.Document"/> currently displayed on the Grasshopper
    /// canvas. If the <see cref="DocumentStack"/> is empty when getting the active document,
    /// a new document will be created on demand and pushed onto the stack.
    /// </summary>
    /// <returns>The <see cref="Doc.Document"/> currently displayed by Grasshopper.</returns>
    public Document Document
    {
      // Getting the value does not assign _document. Until the setter runs, each read returns the
      // current stack head or, when the stack is empty, creates a new active document and pushes
      // it.
      get
      {
        var doc = _document;
        if (doc == null)
        {
          doc = DocumentStack.Head;
          if (doc == null)
          {
            doc = Document.NewActiveDocument();
            DocumentStack.Push(doc);
          }
        }
        return doc;
      }
      // The setter order matters: the old document is snapshotted and detached, the cache is
      // reset, the new document is attached, pushed and announced, and only then laid out, solved,
      // repainted and previewed. Assigning the same instance returns at once without doing any of
      // this.
      internal set
      {
        if (ReferenceEquals(_document, value))
        {
          return;
        }

        var oldDoc = _document;
        if (oldDoc != null)
        {
          // The thumbnail is captured before _document changes, while the canvas still draws the
          // old document.
          oldDoc.File.Thumbnail = DrawToBitmap();
          DisassociateDocumentEvents(oldDoc); // Disassociate event handlers from the old document.
          oldDoc.State = DocumentState.Inactive;
        }

        // Cleared before the null check so that assigning null leaves no cache tied to the old
        // document.
        _wires = null;
 
        if (value != null)
        {
          AssociateDocumentEvents(value); // Remember to disassociate them when we're done.
          value.State = DocumentState.Active;

          _wires = new WireRepository(value);
        }

        _document = value;
        // The new document is pushed even when the old one stays on the stack. An old document
        // that is empty is then popped, so blank documents do not build up when switching.
        DocumentStack.Push(_document);

        if (oldDoc != null && oldDoc.IsEmpty)
        {
          DocumentStack.Pop(oldDoc);
        }

        DocumentChanged?.Invoke(this, EventArgs.Empty);

        if (value != null)
        {
          // Every attribute gets a layout with the current skin shape before the first frame, so
          // bounds are valid for picking right away.
          foreach (var a in value.Objects.Attributes)
          {
            a.Layout(Skin.Shape);
          }
        }

        _document?.Solution.Start();

        Invalidate();
        // This uses the getter and not _document, so after assigning null it schedules a preview
        // on the stack head or on a newly created document.
        Document.Preview.Schedule();
      }
    }

    public CanvasActions AllowedActions { get; }

    public DocumentStack DocumentStack { get; }

    /// <summary>
    /// Loads the previously active file as the active document, then queues the others in the
    /// background without error dialogs. Returns the number that opened; for example, if the active
    /// file fails and two of three others open, it returns 2.
    /// </summary>
    internal int LoadLastUsedDocuments(string active, IEnumerable<string> loaded)
    {
      var count = 0;

      if (TryLoadDocument(active, true, false))
      {
        count++;
      }

      foreach (var file in loaded)
      {
        if (TryLoadDocument(file, false, false))
        {
          count++;
        }
      }

      return count;
    }

    /// <summary>
    /// Opens a file through DocumentIO and returns false on any failure. Only when reportErrors is
    /// true is a failure shown as a modal error dialog; exceptions are never rethrown to the
    /// caller.
    /// </summary>
    public bool TryLoadDocument(string file, bool loadAsActive, bool reportErrors)
    {
      try
      {
        var io = new DocumentIO(null, true, reportErrors);
        if (loadAsActive)
        {
          // The callback pushes the opened document onto the stack, and on success the setter then
          // makes it current and starts its solution.
          if (io.Open(file, DocumentStack.All, doc => DocumentStack.Push(doc)))
          {
            Document = io.Document;
          }
          else
          {
            return false;
          }
        }
        else if (io.Open(file, DocumentStack.All))
        {
          // A document that is not meant to be active is queued on the stack, so the displayed
          // document does not change.
          DocumentStack.Queue(io.Document);
        }
        else
        {
          return false;
        }

        return true;
      }
      catch (UnauthorizedAccessException e)
      {
        // Access-denied errors get their own dialog with a suggestion about the blocking program;
        // every other exception falls through to the generic dialog below.
        if (reportErrors)
        {
          var err = new Error("File Open Error", e)
          {
            Suggestions = "Close whatever program is currently blocking this file, or manually copy the file to a different location."
          };
          err.ShowModal();
        }

        return false;
      }
      catch (Exception e)
      {
        if (reportErrors)
        {
          var err = new Error("Unhandled Error", e);
          err.ShowModal();
        }
        return false;
      }
    }

    /// <summary>
    /// May be null after the Document setter runs with null, or before the first document is
    /// assigned.
    /// </summary>
    internal WireRepository WireDrawCache => _wires;

    /// <summary>
    /// The setter is the only caller, and it pairs this with DisassociateDocumentEvents on the
    /// previous document.
    /// </summary>
    private void AssociateDocumentEvents(Document doc)
    {
      // This function is called after assigning a new document to the canvas.
      // Take care not to call this twice for the same document without first disassociating it.
      doc.Solution.SolutionStarted += SolutionStartedHandler;
      doc.Solution.SolutionStopped += SolutionStoppedHandler;

      doc.ModifiedChanged += ModifiedChangedHandler;
      doc.Objects.ObjectNameChanged += ObjectNameChangedHandler;
      doc.Objects.ObjectEnabledChanged += ObjectEnabledChangedHandler;
      doc.Objects.ObjectDisplayChanged += ObjectDisplayChangedHandler;
      doc.Objects.ObjectRelevanceChanged += ObjectAuxiliaryChangedHandler;
      doc.Objects.ObjectSelectionChanged += ObjectSelectedChangedHandler;
    }

    private void DisassociateDocumentEvents(Document doc)
    {
      // This function is called before assingning a new document to the canvas.
      // Take care not to call it twice for the same document without assigning a new document in the mean time.
      doc.Solution.SolutionStarted -= SolutionStartedHandler;
      doc.Solution.SolutionStopped -= SolutionStoppedHandler;

      doc.ModifiedChanged -= ModifiedChangedHandler;
      doc.Objects.ObjectNameChanged -= ObjectNameChangedHandler;
      doc.Objects.ObjectEnabledChanged -= ObjectEnabledChangedHandler;
      doc.Objects.ObjectDisplayChanged -= ObjectDisplayChangedHandler;
      doc.Objects.ObjectRelevanceChanged -= ObjectAuxiliaryChangedHandler;
      doc.Objects.ObjectSelectionChanged -= ObjectSelectedChangedHandler;
    }

    /// <summary>
    /// The solution and object handlers below only request a repaint; the draw pass rereads all
    /// document state, so no event data is needed.
    /// </summary>
    private void SolutionStartedHandler(object sender, SolutionEventArgs e)
    {
      this.InvalidateSafe();
    }

    private void SolutionStoppedHandler(object sender, SolutionEventArgs e)
    {
      this.InvalidateSafe();
    }

    private void ObjectSelectedChangedHandler(object sender, ObjectEventArgs e)
    {
      this.InvalidateSafe();
    }

    private void ObjectAuxiliaryChangedHandler(object sender, ObjectEventArgs e)
    {
      this.InvalidateSafe();
    }

    private void ObjectDisplayChangedHandler(object sender, ObjectEventArgs e)
    {
      this.InvalidateSafe();
    }

    private void ObjectEnabledChangedHandler(object sender, ObjectEventArgs e)
    {
      this.InvalidateSafe();
    }

    private void ObjectNameChangedHandler(object sender, ObjectNameEventArgs e)
    {
      this.InvalidateSafe();
    }

    /// <summary>
    /// When raised off the UI thread, the handler re-invokes itself on the UI thread and returns,
    /// so DocumentModified subscribers are only called on the UI thread.
    /// </summary>
    private void ModifiedChangedHandler(object sender, EventArgs e)
    {
      if (RhinoApp.InvokeRequired)
      {
        RhinoApp.InvokeOnUiThread(new Action<object, EventArgs>(ModifiedChangedHandler), sender, e);
        return;
      }

      DocumentModified?.Invoke(this, e);
    }


    /// <summary>
    /// Changing the value first resets the old attributes to ResponsiveState.None and then marks
    /// the new ones Captured. Assigning the instance already held does nothing, so its Captured
    /// state is not cleared and set again.
    /// </summary>
    private IResponsiveAttributes ActiveObjectAttributes
    {
      get => _activeAttributes;
      set
      {
        if (ReferenceEquals(_activeAttributes, value))
        {
          return;
        }

        if (_activeAttributes != null)
        {
          _activeAttributes.ResponsiveState = ResponsiveAttributesState.None;
          _activeAttributes = null;
        }

        if (value != null)
        {
          value.ResponsiveState = ResponsiveAttributesState.Captured;
          _activeAttributes = value;
        }
      }
    }

    /// <summary>
    /// Setting true opens the history window once; a second true while it is open is ignored.
    /// Setting false closes and disposes the open window.
    /// </summary>
    public bool ShowUndoHistory
    {
      get => !(_undoHistoryForm is null);
      set
      {
        if (value)
        {
          if (_undoHistoryForm is not null)
          {
            return;
          }

          _undoHistoryForm = History.ShowHistory(this);
          // Clears the field when the user closes the window directly, so the getter reports false
          // afterwards.
          _undoHistoryForm.Closing += (sender, e) => _undoHistoryForm = null;

          return;
        }

        if (_undoHistoryForm is null)
        {
          return;
        }

        // The field is cleared before Close, whose Closing handler clears it as well.
        var form = _undoHistoryForm;
        _undoHistoryForm = null;
        form.Close();
        form.Dispose();
      }
    }

    #endregion

    #region skinning

    /// <summary>
    /// A document with a parent is drawn as a cluster; this selects the canvas skin for the
    /// background and edges.
    /// </summary>
    public CanvasKind Kind
    {
      get { return Document.Parent == null ? CanvasKind.Normal : CanvasKind.Cluster; }
    }

    /// <summary>
    /// Gets or sets the current light-mode <see cref="Skinning.Skin"/> of the
    /// <see cref="Canvas"/>.
    /// </summary>
    /// <returns>The light-mode <see cref="Skinning.Skin"/> associated with this
    /// canvas.</returns>
    public Skin SkinLit
    {
      // Returns the default light skin while no custom skin is set.
      get => _skinLit ?? Skin.DefaultLit;
      set => _skinLit = value;
    }

    /// <summary>
    /// Gets or sets the current dark-mode <see cref="Skinning.Skin"/> of the
    /// <see cref="Canvas"/>.
    /// </summary>
    /// <returns>The dark-mode <see cref="Skinning.Skin"/> associated with this
    /// canvas.</returns>
    public Skin SkinDim
    {
      // Returns the default dark skin while no custom skin is set.
      get => _skinDim ?? Skin.DefaultDim;
      set => _skinDim = value;
    }

    /// <summary>
    /// Gets the current skin, as interpolated between dark-mode and light-mode based
    /// on the canvas settings.
    /// </summary>
    /// <returns>The skin you should use for all your drawing needs.</returns>
    public Skinning.Skin Skin
    {
      get
      {
        // _darkModeUx runs from 0, fully dark, to 1, fully light. Values in between blend SkinDim
        // toward SkinLit; at 0.25, for example, the skin is a quarter of the way from dim to lit,
        // which gives the animated transition.
        var mix = _darkModeUx.ValueNow;
        if (mix <= 0f)
        {
          return SkinDim;
        }
        if (mix >= 1f)
        {
          return SkinLit;
        }

        return SkinDim.Interpolate(SkinLit, mix);
      }
    }

    #endregion

    #region tile set

    public bool ShowTilesWhenEmpty { get; set; }

    public TileSet Tiles { get; internal set; }

    #endregion

    #region window selection

    /// <summary>
    /// Forwards the content-space window to the document's window selection using the current
    /// modifier-based selection mode and the three category flags. The 3D preview is rescheduled
    /// only when something was selected or deselected.
    /// </summary>
    private void WindowSelectHandler(object sender, WindowSelectionEventArgs e)
    {
      var result = Document.Objects.WindowSelect(e.Window,
        this.SelectionMode(), WindowSelectObjects,
        WindowSelectGroups, WindowSelectWires);
      if (result.SelectedCount > 0 || result.DeselectedCount > 0)
      {
        Document.Preview.Schedule();
      }
    }

    public bool WindowSelectObjects { get; set; }

    public bool WindowSelectWires { get; set; }

    public bool WindowSelectGroups { get; set; }

    #endregion

    #region darkmode

    /// <summary>
    /// Sun/moon icon swept across the bottom of the canvas while dark mode changes.
    /// </summary>
    private readonly IIcon _darkModeIcon = StandardIcons.SunMoon(OpenColor.Yellow5, OpenColor.Gray5);
    /// <summary>
    /// Target 0 means dark and 1 means light; Skin reads its current value to choose or blend the
    /// skin.
    /// </summary>
    private Animated<float> _darkModeUx = Animators.Finished(1.0f, Duration.Slow, Motion.Linear);
    /// <summary>
    /// Drives the 3-second icon sweep. DrawDarkModeAnimation draws nothing while it rests at 0 or
    /// 1.
    /// </summary>
    private Animated<float> _darkIconUx = Animators.Finished(1.0f, Duration.Torpid, Motion.Linear);

    private void DarkModeChangedHandler(object sender, EventArgs e)
    {
      DarkModeChangedHandler(Settings.DarkMode);
    }

    private void DarkModeChangedHandler(bool setting)
    {
      // Dark mode on moves the skin target to 0 (dim), and off moves it to 1 (lit).
      _darkModeUx += setting ? 0.0f : 1.0f;

      // Chain starts a new linear 3-second run toward the same end value as the skin, so the icon
      // crosses the screen once for each switch.
      _darkIconUx = _darkIconUx.Chain(
        setting ? 0.0f : 1.0f,
        TimeSpan.FromSeconds(3),
        Motion.Linear);

      Invalidate();
    }

    /// <summary>
    /// Draws only while the icon animation is strictly between 0 and 1. The icon follows a tangent
    /// arc between points 144 units left and right of the bottom middle, and v = sqrt(sin(πu))
    /// makes it swell and fade in the middle. At u = 0.5, v is 1, so the shadow alpha is 0.4 and
    /// the icon is 72 units across. At u = 0.1, v ≈ 0.556 and the icon is about 44.5 units.
    /// </summary>
    private void DrawDarkModeAnimation(Skin skin, ControlGraphics graphics)
    {
      if (_darkModeIcon == null)
      {
        return;
      }

      float u = _darkIconUx.ValueNow;
      if (u <= 0f || u >= 1f)
      {
        return;
      }

      var bounds = new RectangleF(0f, 0f, Width, Height);
      var arc = ArcF.CreateTangent(bounds.MiddleBottom.Move(-144f, 10f), bounds.MiddleBottom.Move(144f, 10f), new SizeF(1f, -3f));
      var p = arc.PointAt(arc.Start + u * arc.Sweep);

      var v = (float) Math.Sqrt(Math.Sin(u * Math.PI));

      var rectangle = RectangleF.FromCenter(p, new SizeF(340f, 340f));
      graphics.Control.FillEllipse(new RadialGradientBrush(Colors.Black.WithA(0.4f * v), Colors.Black.WithA(0f), p, p, new Size(170, 170)), rectangle);

      float d = 62.0f * v + 10f;
      RectangleF r = RectangleF.FromCenter(p, new SizeF(d, d));
      // The icon state is u remapped over the range -0.2 to 1.2 and clipped to 0–1, so the icon
      // changes state across the middle of the sweep rather than over its whole length.
      _darkModeIcon.SetState(u.Map(-0.2f, 1.2f).Clip(0f, 1f), null);
      var ctxt = new IconContext(graphics.ControlContext, r, OpenColor.Gray2);
      _darkModeIcon.Draw(ctxt);
    }

    #endregion

    #region dragdrop

    /// <summary>
    /// Makes a click on a tab item behave like dragging its object in: a synthetic drag-enter
    /// carrying the id as text fills _dropData. MouseMoveProxyHandler then moves the preview with
    /// the mouse, and the next click places the object through MouseDownProxyHandler.
    /// </summary>
    internal void TabItemClick(Guid id)
    {
      var data = new DataObject
      {
        Text = id.ToString()
      };
      var ev = new DragEventArgs(this, data, DragEffects.All, PointF.Empty, Keys.None, MouseButtons.Primary, null);
      DragEnterHandler(ev.Source, ev);
    }

    /// <summary>
    /// Decides what a drag carries and stores it in _dropData. The checks run in order: a guid
    /// naming an object proxy or a legacy object, an existing file path, an example-viewer link,
    /// URIs, any other text, then an image; the first match wins. A disallowed action returns
    /// without setting Effects. A guid that matches nothing falls through to the later text checks.
    /// </summary>
    private void DragEnterHandler(object sender, DragEventArgs e)
    {
      if (e.Buttons != MouseButtons.Primary)
      {
        return;
      }
      if (e.AllowedEffects == DragEffects.None)
      {
        return;
      }

      // Tiles are buried during a drag and shown again in DragLeaveHandler.
      Tiles?.Bury();

      if (e.Data.ContainsText && TryParseGuid(e.Data.Text, out Guid id))
      {
        if (!AllowedActions.AllowMakeObject)
        {
          return;
        }

        // A registered proxy makes one object at once through proxy.Emit, so the object that is
        // later dropped is the same instance made here.
        var proxy = ObjectProxies.FindById(id);
        if (proxy != null)
        {
          _dropData = DropData.FromObject(proxy);
          e.Effects = e.AllowedEffects;
          return;
        }

        // This isn't a plugin object, but it might still be a GH1 object.
        try
        {
          // Fallback for ids unknown to the proxy registry. A component the interop instance can
          // create is wrapped in GH1InteropComponent; otherwise CreateAndUpgrade is tried. Errors
          // are logged and the text moves on to the file and text checks.
          var gh1 = Grasshopper1.Instance;
          if (gh1.CreateObject(id) is IGH_Component component)
          {
            var convert = new GH1InteropComponent(component);
            _dropData = DropData.FromObject(convert);
            e.Effects = e.AllowedEffects;
            return;
          }

          var upgraded = gh1.CreateAndUpgrade(id, PointF.Empty);
          if (!upgraded.IsNullOrEmpty())
          {
            _dropData = DropData.FromObject(upgraded);
            e.Effects = e.AllowedEffects;
            return;
          }
        }
        catch (Exception err)
        {
          Logger.Add(err, $"{nameof(Canvas)}.{nameof(DragEnterHandler)} → try load GH1 component.");
        }
      }

      if (e.Data.ContainsText && TryParseFile(e.Data.Text, out var file))
      {
        if (!AllowedActions.AllowDropFile)
        {
          return;
        }
        
        _dropData = DropData.FromFile(file);
        e.Effects = e.AllowedEffects;
        return;
      }

      if (e.Data.ContainsText && TryParseExampleFile(e.Data.Text, out file))
      {
        if (!AllowedActions.AllowDropFile)
        {
          return;
        }
        
        _dropData = DropData.FromExample(file);
        e.Effects = e.AllowedEffects;
        return;
      }

      if (e.Data.ContainsUris)
      {
        if (!AllowedActions.AllowDropFile)
        {
          return;
        }
        
        if (e.Data.Uris.Length == 1)
        {
          var txt = Uri.UnescapeDataString(e.Data.Uris[0].ToString());

          if (txt.StartsWith("file:///"))
          {
            txt = txt.Substring(8);
          }

          _dropData = DropData.FromFile(txt);
          e.Effects = e.AllowedEffects;
          return;
        }

        e.Effects = DragEffects.None;
        return;
      }

      // Any remaining text becomes a text drop, which DropText turns into a text input object.
      if (e.Data.ContainsText)
      {
        if (!AllowedActions.AllowMakeObject)
        {
          return;
        }
        
        _dropData = DropData.FromText(e.Data.Text);
        e.Effects = e.AllowedEffects;
        return;
      }

      if (e.Data.ContainsImage)
      {
        if (!AllowedActions.AllowMakeObject)
        {
          return;
        }
        _dropData = DropData.FromImage(e.Data.Image);
        e.Effects = e.AllowedEffects;
        return;
      }

      e.Effects = DragEffects.None;
    }

    /// <summary>
    /// Hexadecimal digits in both cases, used by TryParseEmbeddedHexadecimalGuid.
    /// </summary>
    private static readonly HashSet<char> _hex = new HashSet<char>("0123456789ABCDEFabcdef");

    /// <summary>
    /// Tries, in order: the whole text as a guid, a localhost link whose path decrypts to text
    /// holding a guid, and finally any 32-digit hexadecimal run inside the raw text.
    /// </summary>
    private static bool TryParseGuid(string text, out Guid id)
    {
      // Try parse as a straight guid.
      if (Guid.TryParse(text, out id))
      {
        return true;
      }

      // Try parse as a panel URI.
      if (text.StartsWith("http://localhost:", StringComparison.OrdinalIgnoreCase))
      {
        var index = "http://localhost:".Length;
        var rem = text.Substring(index);
        var colon = rem.IndexOf('/');
        if (colon > 0)
        {
          rem = rem.Substring(colon + 1);
          rem = Documentation.Docs.Database.DecryptUri(rem);
          if (TryParseEmbeddedHexadecimalGuid(rem, out id))
          {
            return true;
          }
        }
      }

      // Check for any embedded hexadecimal guids.
      if (TryParseEmbeddedHexadecimalGuid(text, out id))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Scans each start position that holds a hex digit and collects following hex digits while
    /// skipping dashes, stopping at any other character. As soon as 32 digits are collected they
    /// are parsed as a guid. In "id=0f8fad5b-d9cb-469f-a165-70867728950e", the run starting at 'd'
    /// stops at '='; the run from '0' collects 32 digits and succeeds. A longer run yields its
    /// first 32 digits. Start positions only go up to Length − 33, so texts of 32 characters or
    /// fewer are not scanned.
    /// </summary>
    private static bool TryParseEmbeddedHexadecimalGuid(string text, out Guid id)
    {
      for (var ix = 0; ix < text.Length - 32; ix++)
      {
        if (_hex.Contains(text[ix]))
        {
          var builder = new StringBuilder();
          builder.Append(text[ix]);
          for (var jix = ix + 1; jix < text.Length; jix++)
          {
            if (text[jix] != '-')
            {
              if (!_hex.Contains(text[jix]))
              {
                break;
              }
              builder.Append(text[jix]);
              if (builder.Length == 32 && Guid.TryParse(builder.ToString(), out id))
              {
                return true;
              }
            }
          }
        }
      }

      id = Guid.Empty;
      return false;
    }

    /// <summary>
    /// Any existing path counts. The out value is set to the text even when the method returns
    /// false.
    /// </summary>
    private static bool TryParseFile(string text, out string file)
    {
      // Very simple.
      file = text;
      return System.IO.File.Exists(text);
    }

    /// <summary>
    /// Handles example-viewer links: the path after the port is decrypted, the part after "file="
    /// is taken, image extensions are removed, and the result is resolved through
    /// Documentation.Docs.Database.FindFile. Any exception is swallowed and reported as false with
    /// a null file.
    /// </summary>
    private static bool TryParseExampleFile(string text, out string file)
    {
      try
      {
        // A drop from the example viewer yields a local uri encrypting the relative path, so we unpack it.
        if (text.StartsWith("http://localhost:", StringComparison.OrdinalIgnoreCase))
        {
          var index = "http://localhost:".Length;
          var rem = text.Substring(index);
          var colon = rem.IndexOf('/');
          if (colon > 0)
          {
            rem = rem.Substring(colon + 1);
            rem = Documentation.Docs.Database.DecryptUri(rem);

            var ix = rem.IndexOf("file=");
            // The test is ix > 0, so "file=" at the very start of the decrypted text is not
            // accepted.
            if (ix > 0)
            {
              rem = rem.Substring(ix + 5);

              rem = rem.Replace(".png", string.Empty);
              rem = rem.Replace(".jpg", string.Empty);
              rem = rem.Replace(".jpeg", string.Empty);

              rem = Documentation.Docs.Database.FindFile(rem);
              if (System.IO.File.Exists(rem))
              {
                file = rem;
                return true;
              }
            }
          }
        }
      }
      catch
      {
      }

      file = null;
      return false;
    }

    /// <summary>
    /// Keeps _dropData so that dragging back in restores the preview, but flags it as outside the
    /// control. DrawDragDropImage then hides the preview and MouseDownProxyHandler does not drop
    /// it.
    /// </summary>
    private void DragLeaveHandler(object sender, DragEventArgs e)
    {
      if (_dropData != null)
      {
        _dropData.ElvisHasLeftTheBuilding = true;
      }

      Tiles?.Show();
      Invalidate();
    }

    /// <summary>
    /// Without drop data the drag is refused. Otherwise both coordinate forms are refreshed and any
    /// wire insertion target is recomputed on every move, so the stored pair always matches the
    /// current pointer position.
    /// </summary>
    private void DragOverHandler(object sender, DragEventArgs e)
    {
      if (_dropData == null)
      {
        e.Effects = DragEffects.None;
        return;
      }

      _dropData.ControlCoordinates = e.Location;
      _dropData.CanvasCoordinates = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

      _dropData.InsertSource = null;
      _dropData.InsertTarget = null;
      // Insertion is checked only for a single object. The wire cache reports which source and
      // target parameters that object can be inserted between at the drop point, and DropObject
      // passes them on.
      if (!_dropData.Objects.IsNullOrEmpty() && _dropData.Objects.Length == 1 && _wires.CanInsertObject(_dropData.Objects[0], _dropData.CanvasCoordinates, out var src, out var tgt))
      {
        _dropData.InsertSource = src;
        _dropData.InsertTarget = tgt;
      }

      e.Effects = e.AllowedEffects;
      Invalidate();
    }

    /// <summary>
    /// Dispatches on the drop type. The finally block always clears _dropData, repaints and takes
    /// focus, even when a drop throws; such errors are logged and not rethrown. DropType.File and
    /// ImageFile drops do nothing.
    /// </summary>
    private void DragDropHandler(object sender, DragEventArgs e)
    {
      try
      {
        if (_dropData == null)
        {
          return;
        }

        switch (_dropData.Type)
        {
          case DropType.Text:
            DropText();
            break;

          case DropType.Image:
            DropImage();
            break;

          case DropType.Object:
            DropObject();
            break;

          case DropType.GhzFile:
            DropGhzFile(_dropData.Text);
            break;

          case DropType.GhzTutorial:
            DropGhzTutorialFile(_dropData.Text);
            break;

          case DropType.GhzDocumentation:
            DropGhzDocumentationFile(_dropData.Text);
            break;

          case DropType.TxtFile:
          case DropType.GhData:
          case DropType.ModelFile:
            DropDependencyFile(_dropData.Text);
            break;

          case DropType.ImageFile:
            // This doesn't do anything, since there is no image object.
            break;
        }
      }
      catch (Exception err)
      {
        Logger.Add(err, $"{nameof(Canvas)}.{nameof(DragDropHandler)}()");
      }
      finally
      {
        _dropData = null;
        Invalidate();
        Focus();
      }
    }

    /// <summary>
    /// Drops every object at the same canvas point with the same insertion pair, starts one
    /// solution for all of them, and offers a hint about the first object.
    /// </summary>
    private void DropObject()
    {
      if (!AllowedActions.AllowMakeObject)
      {
        return;
      }

      var data = _dropData;
      if (data == null)
      {
        return;
      }

      var objs = data.Objects;
      if (objs.IsNullOrEmpty())
      {
        return;
      }

      foreach (var o in objs)
      {
        Document.Methods.DropObject(o, data.CanvasCoordinates, data.InsertSource, data.InsertTarget, null);
      }

      Document.Solution.Start();

      ShowHint(objs[0]);
    }

    /// <summary>
    /// Opens a dropped file as the active document with error dialogs on, after checking again that
    /// it exists.
    /// </summary>
    private void DropGhzFile(string path)
    {
      if (!AllowedActions.AllowDropFile)
      {
        return;
      }

      if (System.IO.File.Exists(path))
      {
        TryLoadDocument(path, true, true);
      }
    }

    /// <summary>
    /// Like DropGhzFile, but after a successful load it also calls File.Clear on the newly active
    /// document.
    /// </summary>
    private void DropGhzTutorialFile(string path)
    {
      if (!AllowedActions.AllowDropFile)
      {
        return;
      }

      if (System.IO.File.Exists(path))
      {
        if (TryLoadDocument(path, true, true))
        {
          #pragma warning disable CS0618
          Document.File.Clear();
          #pragma warning restore CS0618
        }
      }
    }

    private void DropGhzDocumentationFile(string path)
    {
      if (!AllowedActions.AllowDropFile)
      {
        return;
      }

      if (System.IO.File.Exists(path))
      {
        if (TryLoadDocument(path, true, true))
        {
          #pragma warning disable CS0618
          Document.File.Clear();
          #pragma warning restore CS0618
        }
      }
    }

    /// <summary>
    /// Dependency objects need an existing object to resolve a path, so a Listen is built from the
    /// file's source filter name and a path made relative to the current document file. It is
    /// placed at the drop point, which is still valid because this runs before DragDropHandler
    /// clears _dropData.
    /// </summary>
    private void DropDependencyFile(string path)
    {
      if (!AllowedActions.AllowMakeObject)
      {
        return;
      }

      if (System.IO.File.Exists(path))
      {
        // An existing depencency object is needed to resolved a path. So we make one.
        var name = DocumentDependencies.PickSourceFilter(path);
        var obj = new Listen
        {
          UserName = name,
          DependencyIndex = 0,
          DependencyA = AbsRelPaths.FromAbsolute(path, Document.File.Path),
        };
        _document.Methods.AddDependency(_dropData.CanvasCoordinates, obj, null);
      }
    }

    /// <summary>
    /// Wraps the dropped text in a TextInputObject at the drop point, with no wire insertion, and
    /// starts a solution.
    /// </summary>
    private void DropText()
    {
      var data = _dropData;
      if (data == null)
      {
        // We're fine filtering this one at the drag-enter stage.
        return;
      }

      var obj = new TextInputObject("txt", data.Text);
      Document.Methods.DropObject(obj, data.CanvasCoordinates, null, null, null);
      Document.Solution.Start();
    }

    private void DropImage()
    {
    }
      
    /// <summary>
    /// The pending drop. It is set on drag-enter or by TabItemClick, moved by DragOverHandler and
    /// MouseMoveProxyHandler, and cleared on drop, on a proxy click, or by Escape.
    /// </summary>
    private DropData _dropData;
    /// <summary>
    /// File is the result for unrecognised extensions, and no drop case acts on it.
    /// </summary>
    private enum DropType { Object, Image, Text, File, TxtFile, GhzFile, GhzTutorial, GhzDocumentation, GhData, ModelFile, ImageFile }

    /// <summary>
    /// A drop payload: the kind, text or path, preview bitmap and objects are fixed at creation,
    /// while pointer positions and the insertion pair are updated as the drag moves.
    /// </summary>
    private sealed class DropData
    {
      /// <summary>
      /// Renders the proxy's preview bitmap, clears its checkerboard to transparent, and emits one
      /// object instance to drop.
      /// </summary>
      public static DropData FromObject(ObjectProxy proxy)
      {
        var image = proxy.Draw(1f, 10);
        using (var locked = image.Lock())
        {
          locked.ClearCheckerBoard(Colors.Transparent, 1);
        }

        return new DropData(DropType.Object, null, image, new IDocumentObject[] {proxy.Emit(null)});
      }

      /// <summary>
      /// Previews the first object only, so objs must hold at least one element. All of them are
      /// dropped later.
      /// </summary>
      public static DropData FromObject(params IDocumentObject[] objs)
      {
        var image = ObjectProxy.Draw(objs[0], 1f, 10);
        using (var locked = image.Lock())
        {
          locked.ClearCheckerBoard(Colors.Transparent, 1);
        }

        return new DropData(DropType.Object, null, image, objs);
      }

      public static DropData FromText(string text)
      {
        return new DropData(DropType.Text, text, null, null);
      }

      /// <summary>
      /// An image that is not a Bitmap is copied into a new 32-bit RGBA Bitmap of the same size,
      /// because the preview is drawn from a Bitmap.
      /// </summary>
      public static DropData FromImage(Image image)
      {
        var bitmap = image as Bitmap;
        if (bitmap == null)
        {
          bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppRgba);
          using (var graphics = new Graphics(bitmap))
          {
            graphics.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
          }
        }

        return new DropData(DropType.Image, null, bitmap, null);
      }

      public static DropData FromFile(string file)
      {
        // The extension is lower-cased before matching, so "Model.3DM" gives ModelFile. A path
        // with no extension yields an empty string and falls to the default File type.
        switch (Path.GetExtension(file).ToLowerInvariant())
        {
          case ".ghz"    : return new DropData(DropType.GhzFile, file, null, null);
          case ".ghdata" : return new DropData(DropType.GhData,  file, null, null);
          case ".3dm"    : return new DropData(DropType.ModelFile, file, null, null);
          case ".txt"    : return new DropData(DropType.TxtFile, file, null, null);
          case ".bmp":
          case ".png":
          case ".jpg":
          case ".jpeg":
            return new DropData(DropType.ImageFile, file, null, null);
          default:return new DropData(DropType.File, file, null, null);
        }
      }

      public static DropData FromTutorial(string file)
      {
        return new DropData(DropType.GhzTutorial, file, null, null);
      }

      public static DropData FromExample(string file)
      {
        return new DropData(DropType.GhzDocumentation, file, null, null);
      }

      private DropData(DropType type, string text, Bitmap image, IDocumentObject[] objects)
      {
        Type = type;
        Text = text;
        Image = image;
        Objects = objects;
      }

      public DropType Type { get; }

      public string Text { get; }

      public Bitmap Image { get; }

      public IDocumentObject[] Objects { get; }

      /// <summary>
      /// True while the pointer is outside the control during a drag or proxy move. While true, the
      /// preview is not drawn and a mouse-down does not place the object.
      /// </summary>
      public bool ElvisHasLeftTheBuilding { get; set; }

      /// <summary>
      /// Position in canvas content space, where objects are placed; ControlCoordinates is the same
      /// point in control pixels, used to centre the preview image.
      /// </summary>
      public PointF CanvasCoordinates { get; set; }

      public PointF ControlCoordinates { get; set; }

      /// <summary>
      /// Both are null unless exactly one object is being dropped over a wire that it can be
      /// inserted into.
      /// </summary>
      public IParameter InsertSource { get; set; }
      public IParameter InsertTarget { get; set; }
    }

    #endregion

    #region drawing and redraw

    /// <summary>
    /// The durations below are smoothed per frame by EndProfiling. A zero value means no sample has
    /// been taken yet.
    /// </summary>
    public TimeSpan FullFrameDuration { get; private set; }

    public TimeSpan GridDuration { get; private set; }

    public TimeSpan WireDuration { get; private set; }

    public TimeSpan TextDuration { get; private set; }

    public TimeSpan IconDuration { get; private set; }

    public TimeSpan ShapeDuration { get; private set; }

    public TimeSpan LayoutDuration { get; private set; }

    /// <summary>
    /// Set for the length of DrawHandler and reset to null in its finally block, so code running
    /// during a paint can find the canvas that is drawing.
    /// </summary>
    public static Canvas CurrentlyDrawingCanvas { get; private set; }

    private bool ShowDebugOverlay { get; set; }

    /// <summary>
    /// A BeforePaintBackground handler can set DefaultOverridden to skip the grid and sandbox; the
    /// After event is raised in either case.
    /// </summary>
    public event EventHandler<CanvasBackgroundPaintEventArgs> BeforePaintBackground;
    public event EventHandler<CanvasPaintEventArgs> AfterPaintBackground;
    public event EventHandler<CanvasPaintEventArgs> BeforePaintGroups;
    public event EventHandler<CanvasPaintEventArgs> AfterPaintGroups;
    public event EventHandler<CanvasPaintEventArgs> BeforePaintWires;
    public event EventHandler<CanvasPaintEventArgs> AfterPaintWires;
    public event EventHandler<CanvasPaintEventArgs> BeforePaintObjects;
    public event EventHandler<CanvasPaintEventArgs> AfterPaintObjects;

    /// <summary>
    /// Reset each frame by BeginProfiling and stopped by EndProfiling; the draw passes start and
    /// stop several of them around their own work.
    /// </summary>
    internal readonly Stopwatch _fullRendering = new Stopwatch();
    internal readonly Stopwatch _gridRendering = new Stopwatch();
    internal readonly Stopwatch _wireRendering = new Stopwatch();
    internal readonly Stopwatch _textRendering = new Stopwatch();
    internal readonly Stopwatch _iconRendering = new Stopwatch();
    internal readonly Stopwatch _capsRendering = new Stopwatch();
    internal readonly Stopwatch _layoutProcess = new Stopwatch();

    /// <summary>
    /// Restarts the full-frame stopwatch at once but leaves the others reset and stopped, so each
    /// one measures only the time spent between its own Start and Stop calls.
    /// </summary>
    private void BeginProfiling()
    {
      _fullRendering.Stop(); _fullRendering.Reset(); _fullRendering.Start();
      _gridRendering.Stop(); _gridRendering.Reset();
      _wireRendering.Stop(); _wireRendering.Reset();
      _textRendering.Stop(); _textRendering.Reset();
      _iconRendering.Stop(); _iconRendering.Reset();
      _capsRendering.Stop(); _capsRendering.Reset();
      _layoutProcess.Stop(); _layoutProcess.Reset();
    }

    /// <summary>
    /// Each duration becomes an exponential moving average: 80% of the old value plus 20% of the
    /// new sample. For example, 10 ms then a 20 ms frame gives 12 ms. A stored zero takes the raw
    /// sample instead.
    /// </summary>
    private void EndProfiling()
    {
      _fullRendering.Stop();
      _gridRendering.Stop();
      _wireRendering.Stop();
      _textRendering.Stop();
      _iconRendering.Stop();
      _capsRendering.Stop();
      _layoutProcess.Stop();

      if (FullFrameDuration.Ticks == 0)
      {
        FullFrameDuration = _fullRendering.Elapsed;
      }
      else
      {
        FullFrameDuration = TimeSpan.FromMilliseconds(0.8 * FullFrameDuration.TotalMilliseconds + 0.2 * _fullRendering.Elapsed.TotalMilliseconds);
      }

      if (GridDuration.Ticks == 0)
      {
        GridDuration = _gridRendering.Elapsed;
      }
      else
      {
        GridDuration = TimeSpan.FromMilliseconds(0.8 * GridDuration.TotalMilliseconds + 0.2 * _gridRendering.Elapsed.TotalMilliseconds);
      }

      if (GridDuration.Ticks == 0)
      {
        GridDuration = _gridRendering.Elapsed;
      }
      else
      {
        GridDuration = TimeSpan.FromMilliseconds(0.8 * GridDuration.TotalMilliseconds + 0.2 * _gridRendering.Elapsed.TotalMilliseconds);
      }

      if (WireDuration.Ticks == 0)
      {
        WireDuration = _wireRendering.Elapsed;
      }
      else
      {
        WireDuration = TimeSpan.FromMilliseconds(0.8 * WireDuration.TotalMilliseconds + 0.2 * _wireRendering.Elapsed.TotalMilliseconds);
      }

      if (TextDuration.Ticks == 0)
      {
        TextDuration = _textRendering.Elapsed;
      }
      else
      {
        TextDuration = TimeSpan.FromMilliseconds(0.8 * TextDuration.TotalMilliseconds + 0.2 * _textRendering.Elapsed.TotalMilliseconds);
      }

      if (IconDuration.Ticks == 0)
      {
        IconDuration = _iconRendering.Elapsed;
      }
      else
      {
        IconDuration = TimeSpan.FromMilliseconds(0.8 * IconDuration.TotalMilliseconds + 0.2 * _iconRendering.Elapsed.TotalMilliseconds);
      }

      if (ShapeDuration.Ticks == 0)
      {
        ShapeDuration = _capsRendering.Elapsed;
      }
      else
      {
        ShapeDuration = TimeSpan.FromMilliseconds(0.8 * ShapeDuration.TotalMilliseconds + 0.2 * _capsRendering.Elapsed.TotalMilliseconds);
      }

      if (LayoutDuration.Ticks == 0)
      {
        LayoutDuration = _layoutProcess.Elapsed;
      }
      else
      {
        LayoutDuration = TimeSpan.FromMilliseconds(0.8 * LayoutDuration.TotalMilliseconds + 0.2 * _layoutProcess.Elapsed.TotalMilliseconds);
      }
    }

    #endregion

    #region raster rendering

    /// <summary>
    /// Draws the current canvas content into a new bitmap of thumbnail size.
    /// Current projection, zoom and rotation are preserved.
    /// </summary>
    /// <returns>A new bitmap. Careful with those dispose calls.</returns>
    public Bitmap DrawToBitmap()
    {
      // Thumbnail-sized snapshot including background, wires and message icons, as used by the
      // Document setter and the unload handler.
      return DrawToBitmap(ThumbnailWidth, ThumbnailHeight, true, true, true);
    }

    /// <summary>
    /// Repeats the frame's layout, group, wire, object and message passes into an offscreen bitmap,
    /// without the grid, hints, selection, drag preview or animations. The background is the Normal
    /// canvas colour whatever the Kind, or transparent white. Any exception is logged and the
    /// method returns null.
    /// </summary>
    public Bitmap DrawToBitmap(int width, int height, bool drawBackground, bool drawWires, bool drawMessages)
    {
      var bmp = new Bitmap(width, height, PixelFormat.Format32bppRgba);
      using (var gfx = new ControlGraphics(bmp))
      {
        var skin = Skin;
        try
        {
          // Uses the same ZUI fades as the live canvas, so the snapshot matches the level of
          // detail at the current zoom.
          skin = skin.WithFades(CreateZuiFades());
          if (skin.Fades.Form < 1f)
          {
            skin.WithShape(skin.Shape.WithCorners(skin.Shape.Corners * skin.Fades.Form));
          }

          if (drawBackground)
          {
            gfx.Control.Clear(skin.Canvasses[CanvasKind.Normal].Background);
          }
          else
          {
            gfx.Control.Clear(new Color(1f, 1f, 1f, 0f));
          }

          // LayoutAttributes fills _visibleAttributes, which DrawWires, DrawObjects and
          // DrawMessageIcons read, so it must run before them.
          LayoutAttributes(skin);

          DrawGroups(skin, gfx);

          if (drawWires)
          {
            DrawWires(skin, gfx);
          }

          DrawObjects(skin, gfx);

          if (drawMessages)
          {
            DrawMessageIcons(skin, gfx);
          }
        }
        catch (Exception e)
        {
          Logger.Add(e, $"{nameof(Canvas)}.{nameof(DrawToBitmap)}()");
          RhinoApp.WriteLine($"Error in canvas painting: {e.Message}");
          return null;
        }
      }

      return bmp;
    }

    /// <summary>
    /// Renders a debug map of what ResolvePick sees. Each device pixel is mapped into the visible
    /// frame and picked: nothing stays white, grips are black, and groups, objects and wires get
    /// palette colours. For example, an 800-unit wide control at a logical pixel size of 1.5 yields
    /// 1200 columns. The cost is one full pick per pixel.
    /// </summary>
    public Bitmap DrawPickMap()
    {
      var scale = Screen.FromRectangle(Map(Bounds, CoordinateSystem.Control, CoordinateSystem.Screen)).LogicalPixelSize;
      var pixels = new Bitmap((int)(Width * scale), (int)(Height * scale), PixelFormat.Format32bppRgba);
      using (var data = pixels.Lock())
      {
        data.ClearRectangle(new Rectangle(0, 0, pixels.Width, pixels.Height), new Color(1f, 1f, 1f, 1f));
        var col_outlet = Colors.Black;
        var palette_wires   = new OpenPalette(OpenColor.Family.Yellow, OpenColor.Family.Orange, OpenColor.Family.Red);
        var palette_groups  = new OpenPalette(OpenColor.Family.Teal,   OpenColor.Family.Cyan);
        var palette_objects = new OpenPalette(OpenColor.Family.Blue,   OpenColor.Family.Grape, OpenColor.Family.Violet,
          OpenColor.Family.Pink);
        var r = VisibleFrame;
        for (var u = 0; u < pixels.Width; u++)
        {
          for (var v = 0; v < pixels.Height; v++)
          {
            // Pixel indices become fractions of the bitmap, which PointAt maps to the matching
            // point of the visible content frame.
            var t = new PointF(u / (float) pixels.Width, v / (float) pixels.Height);
            var p = r.PointAt(t.X, t.Y);

            var res = ResolvePick(p, true, true, true, true, false);

            switch (res.Kind)
            {
              case Pick.None:
                continue;

              case Pick.Inlet:
              case Pick.Outlet:
                data.SetPixel(u, v, col_outlet);
                continue;

              case Pick.BackgroundObject:
              case Pick.ForegroundObject:
                var found = Document.Objects.Find(res.ObjectUnderPick);
                if (found is Group grp)
                {
                  data.SetPixel(u, v, palette_groups.Colour(grp.InstanceId));
                }
                else
                {
                  data.SetPixel(u, v, palette_objects.Colour(found.InstanceId));
                }
                break;

              case Pick.Wire:
                // Wires are keyed by the hash of their string form, so a given wire gets one
                // colour for this map.
                data.SetPixel(u, v, palette_wires.Colour(res.WireUnderPick.ToString().GetHashCode()));
                break;
            }
          }
        }
      }
      return pixels;
    }

    /// <summary>
    /// Hands out colours in the order keys are first seen. Key number ix takes family ix % families
    /// and shade _idx[(ix / families) % 6]. With three families, keys 0–2 get shade 7 of each
    /// family, keys 3–5 get shade 4, and the cycle repeats after 18 keys. The cache returns the
    /// same colour for a repeated key.
    /// </summary>
    private sealed class OpenPalette
    {
      private readonly OpenColor.Family[] _fam;
      
      private readonly Dictionary<int, Color> _dic;
      private readonly int[] _idx = { 7, 4, 5, 8, 6, 9 };

      public OpenPalette(params OpenColor.Family[] families)
      {
        _fam = families;
        _dic = new Dictionary<int, Color>();
      }

      public Color Colour(Guid id) { return Colour(id.GetHashCode()); }
      public Color Colour(int key)
      {
        if (_dic.TryGetValue(key, out var col)) { return col; }

        var ix = _dic.Count;
        var si = (ix / _fam.Length) % _idx.Length;
        var fi = ix % _fam.Length;
        col = OpenColor.Create(_fam[fi], _idx[si]);
        _dic.Add(key, col);
        return col;
      }
    }

    #endregion

    #region event-driven drawing

    /// <summary>
    /// The full paint. It animates, computes ZUI fades, then draws the background, selection fill,
    /// layout, groups, wires, objects, hints, message icons, selection edge and label, drag
    /// preview, dark-mode sweep and tiles, in that order, so later layers cover earlier ones.
    /// Exceptions are logged and printed instead of thrown, and profiling always ends.
    /// </summary>
    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      CurrentlyDrawingCanvas = this;
      // Cleared every frame; MouseMoveProxyHandler sets it again for as long as a proxy drop
      // follows the mouse.
      RedrawOnMouseMove = false;

      e.Control.Animate(_darkModeUx);
      e.Control.Animate(_darkIconUx);

      var skin = Skin;

      try
      {
        // Track time taken to complete the frame.
        BeginProfiling();

        // First, advance any global animations:
        UpdateZuiAnimations();
        AdvanceZuiAnimations(e.Graphics);

        // Now, draw attributes:
        skin = skin.WithFades(CreateZuiFades());
        if (skin.Fades.Form < 1f)
        {
          skin.WithShape(skin.Shape.WithCorners(skin.Shape.Corners * skin.Fades.Form));
        }
        DrawBackground(skin, e.Graphics);
        DrawWindowSelectionFill();
        LayoutAttributes(skin);
        DrawGroups(skin, e.Graphics);
        DrawWires(skin, e.Graphics);
        DrawObjects(skin, e.Graphics);
        DrawHint(e.Graphics);
        DrawMessageIcons(skin, e.Graphics);
        DrawWindowSelectionEdge();
        DrawWindowSelectionLabel(e.Graphics);
        DrawDragDropImage(e.Graphics);
        DrawDarkModeAnimation(skin, e.Graphics);

        // Tiling system:
        var tiles = Tiles;
        // Tiles are created lazily, only for an empty document with ShowTilesWhenEmpty set, and
        // are kept once created.
        if (tiles == null && ShowTilesWhenEmpty && Document.IsEmpty)
        {
          tiles = new TileSet(this);
          Tiles = tiles;
        }
        tiles?.Draw(e.Graphics.ControlContext);

        if (ShowDebugOverlay)
        {
          DrawDebug(e.Graphics);
        }
      }
      catch (Exception err)
      {
        Logger.Add(err, $"{nameof(Canvas)}.{nameof(DrawHandler)}()");
        RhinoApp.WriteLine($"Error in canvas painting: {err.Message}");
      }
      finally
      {
        // Done with the frame.
        EndProfiling();

        CurrentlyDrawingCanvas = null;
      }
    }

    /// <summary>
    /// Lets subscribers take over the background. Otherwise the canvas skin for the current Kind
    /// draws the grid, timed by _gridRendering, and the sandbox dunes follow.
    /// </summary>
    private void DrawBackground(Skin skin, ControlGraphics graphics)
    {
      if (BeforePaintBackground != null)
      {
        var bgArgs = new CanvasBackgroundPaintEventArgs(this, graphics, skin);
        BeforePaintBackground(this, bgArgs);

        if (bgArgs.DefaultOverridden)
        {
          AfterPaintBackground?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
          return;
        }
      }

      _gridRendering.Start();
      skin.Canvasses[Kind].DrawCanvas(graphics.Content, Projection, VisibleFrame, 1f, 1f);
      _gridRendering.Stop();

      DrawSandBox(graphics.ControlContext, skin.Canvasses[Kind]);

      AfterPaintBackground?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
    }

    /// <summary>
    /// Target 1 while the SandBox setting is on; the dunes are not drawn while it sits at 0.
    /// </summary>
    private Animated<float> _sandBoxUx = Animators.Finished(0.0f, Duration.Tedious, Motion.EaseInOut);

    /// <summary>
    /// Draws three noise-based dune layers rising from below the bottom edge. With Height 600 and
    /// the animation at 1, the top elevations are 570, 580 and 590; at 0 they are 700, 800 and 900,
    /// off screen. Each layer's noise offset follows -Projection.Origin.X at a different rate, so
    /// the layers shift by different amounts when the view pans horizontally.
    /// </summary>
    private void DrawSandBox(Context context, CanvasSkin skin)
    {
      var ux = context.Animate(_sandBoxUx);
      if (ux <= 0.0f)
      {
        return;
      }
      var nudge = this.Height + (100.0f - ux * 130.0f);
      var nodge = this.Height + (200.0f - ux *220.0f);
      var nidge = this.Height + (300.0f - ux * 310.0f);
      var noise = 0.0008f * -Projection.Origin.X;
      var nanoe = 0.003f * -Projection.Origin.X + 34.0f;
      var nynoe = 0.008f * -Projection.Origin.X - 159.0f;
      var left = -2;
      var right = Width + 2;
      var pointy = new List<PointF>(right - left);

      // Samples the noise every 2 pixels from 2 pixels left of the control to 2 pixels past its
      // right edge, then closes the outline at elevation + 2 × amplitude so the fill covers
      // everything below the wave.
      void DrawLayer(float elevation, float offset, float wavelength, float amplitude, Color colour)
      {
        pointy.Clear();
        for (var x = left; x <= right; x+=2)
        {
          var y = (float) SimplexNoise.Generate(x / wavelength + offset);
          y = elevation + amplitude * y;
          pointy.Add(new PointF(x, y));
        }
        pointy.Add(new PointF(pointy.Last().X, elevation + 2f * amplitude));
        pointy.Add(new PointF(pointy.First().X, elevation + 2f * amplitude));
        context.Graphics.FillPolygon(colour, pointy.ToArray());
      }

      DrawLayer(nudge, noise, 130f,  32f,  Color.FromRgb(0xEA9A1B));
      DrawLayer(nodge, nanoe,  80f,  16f,  Color.FromRgb(0xF2B446));
      DrawLayer(nidge, nynoe,  50f,   8f,  Color.FromRgb(0xF7CB66));
    }

    /// <summary>
    /// Resets the stack shape of every pin attribute in the current document to PinStackShape.None.
    /// </summary>
    private void RevertPinAttributes()
    {
      var doc = Document;
      if (doc == null)
      {
        return;
      }

      foreach (var att in doc.Objects.Attributes)
      {
        if (att is Attributes.PinAttributes pin)
        {
          pin.StackShape = Attributes.PinStackShape.None;
        }
      }
    }

    /// <summary>
    /// Rebuilt by every LayoutAttributes call. It holds only foreground objects near the view, and
    /// wires, objects and message icons are drawn from it.
    /// </summary>
    private readonly List<IAttributes> _visibleAttributes = new List<IAttributes>();

    /// <summary>
    /// Lays out every foreground object and keeps those whose pivot or bounds touch the view grown
    /// by 100 units. Background objects such as groups are laid out but never listed; groups get
    /// the frame start time so their layout can depend on time.
    /// </summary>
    private void LayoutAttributes(Skin skin)
    {
      _visibleAttributes.Clear();
      var doc = Document;
      if (doc == null)
      {
        return;
      }

      var window = VisibleFrame.AdjustSides(100.0f);
      const bool hideStrays = false;

      foreach (var foreground in doc.Objects.ObjectsAboveWires(hideStrays))
      {
        var attr = foreground.Attributes;
        attr.Layout(skin.Shape);
        if (window.Contains(attr.Pivot, 0f) || window.Intersects(attr.Bounds))
        {
          _visibleAttributes.Add(attr);
        }
      }

      var time = ((IFlexControl)this).DrawStartTime.Ticks;
      foreach (var background in doc.Objects.ObjectsBelowWires(true))
      {
        var attr = background.Attributes;
        if (attr is GroupAttributes ga)
        {
          ga.Layout(skin.Shape, time);
        }
        else
        {
          attr.Layout(skin.Shape);
        }
      }
    }

    /// <summary>
    /// Replaces the wire cache when it is missing or belongs to another document, then draws wires
    /// using the visible frame, a window grown by 100 units and the visible attributes. The Before
    /// and After events are raised even if drawing throws midway.
    /// </summary>
    private void DrawWires(Skin skin, ControlGraphics graphics)
    {
      var doc = Document;

      BeforePaintWires?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));

      // Assign a new wire draw cache if we have none.
      _wireRendering.Start();
      if (_wires == null || !ReferenceEquals(_wires.Document, doc))
      {
        _wires = new WireRepository(doc);
      }
      var window = VisibleFrame.AdjustSides(100.0f);
      _wires?.DrawWires(graphics.ContentContext, skin, VisibleFrame, window, _visibleAttributes);
      _wireRendering.Stop();

      AfterPaintWires?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
    }

    /// <summary>
    /// Groups are drawn with no culling, so every group is drawn every frame.
    /// </summary>
    private void DrawGroups(Skin skin, ControlGraphics graphics)
    {
      BeforePaintGroups?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
      foreach (var group in Document.Objects.Groups)
      {
        group.Attributes.Draw(graphics.ContentContext, skin);
      }
      AfterPaintGroups?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
    }

    /// <summary>
    /// The label scale is the label animation times the form fade. At or below 0.01 the per-object
    /// label animations are cleared so they restart when labels come back. Each label is drawn
    /// before its object, so the object covers any overlap; the nested-navigation overlays are
    /// drawn last.
    /// </summary>
    private void DrawObjects(Skin skin, ControlGraphics graphics)
    {
      BeforePaintObjects?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));

      // Object labels:
      float scale = this.Animate(_zuiLabels);
      scale *= skin.Fades.Form;
      if (scale <= 0.01f)
      {
        _identifierAnimation.Clear();
        scale = 0f;
      }

      var includeName = Settings.CanvasLabelName;
      var includePlugin = Settings.CanvasLabelPlugin;
      var includeProfiler = Settings.CanvasLabelProfiler;
      var slowObjectsOnly = Settings.CanvasLabelSlowOnly;
      foreach (var att in _visibleAttributes)
      {
        att.Layout(skin.Shape);
        DrawObjectLabel(skin, graphics, att, scale, includeName, includePlugin, includeProfiler, slowObjectsOnly);
        att.Draw(graphics.ContentContext, skin);
      }

      DrawObjectNavigation(skin, graphics);

      AfterPaintObjects?.Invoke(this, new CanvasPaintEventArgs(this, graphics, skin));
    }

    /// <summary>
    /// Each object label has its own fade: it heads toward full when the object's bounds are wholly
    /// inside the view and toward zero otherwise. The text balloon is 1.05 times the object width
    /// and sits above or below it. The shade is remapped so that the text uses the apex colour, the
    /// apex uses the edge colour and the edge is transparent.
    /// </summary>
    private void DrawObjectLabel(Skin skin, ControlGraphics graphics, IAttributes att, float scale, bool includeName,
      bool includePlugin, bool includeProfiler, bool slowObjectsOnly)
    {
      if (scale <= 0.01f)
      {
        return;
      }

      // Pin stacks receive a grades pseudo-label, which is not the label that should be drawn.
      if (att is PinAttributes {StackShape: not Attributes.PinStackShape.None})
      {
        return;
      }

      var bounds = att.Bounds;
      if (VisibleFrame.Contains(bounds))
      {
        _identifierAnimation.MoveToFinal(att.Owner.InstanceId);
      }
      else
      {
        _identifierAnimation.MoveToInitial(att.Owner.InstanceId);
      }
      scale *= _identifierAnimation.Animate(att.Owner.InstanceId, graphics);
      if (scale < 0.01f)
      {
        return;
      }

      var font = StandardFonts.Sans(FontSize.Small, FontStyle.Italic);
      if (!ObjectLabelText(att.Owner, includeName, includePlugin, includeProfiler, slowObjectsOnly,
        out var name, out var plugin, out var profiler))
      {
        return;
      }

      _textRendering.Start();
      TextBalloonF descriptor;
      var width = 1.05f * bounds.Width;
      if (Settings.CanvasLabelAbove)
      {
        // The lines are given in the opposite order to the below-object case, so the name comes
        // last above the object and first below it.
        descriptor = TextBalloonF.Create(font, bounds.MiddleTop.Move(0f, +1f), 1, width, profiler, plugin, name);
      }
      else
      {
        descriptor = TextBalloonF.Create(font, bounds.MiddleBottom.Move(0f, -1f), 0, width, name, plugin, profiler);
      }
      var shade = skin.Shades[att.Owner];
      shade = shade.WithText(shade.Apex).WithApex(shade.Edge).WithEdge(Colors.Transparent);
      descriptor.Draw(graphics.Content, shade, (float) Math.Round(scale, 3));
      descriptor.Dispose();
      _textRendering.Stop();
    }

    /// <summary>
    /// Builds up to three label lines and returns whether any was requested. A completed duration
    /// of 250 ms gives "250 ms", 1.2 s gives "2 s" (rounded up), and 90 s gives "1.5 min". With
    /// slowObjectsOnly, 5 ms or less gives no profiler text, but the method still returns true.
    /// Objects still in Gestation contribute nothing.
    /// </summary>
    private bool ObjectLabelText(IDocumentObject obj, bool includeName, bool includePlugin, bool includeProfiler, bool slowObjectsOnly, out string name, out string plugin, out string profiler)
    {
      var anyInclude = false;
      if (includeName)
      {
        name = obj.Nomen.Name;
        anyInclude = true;
      }
      else
      {
        name = null;
      }
      if (includePlugin)
      {
        // Note that this imposes a per-object cost to draw.
        plugin = PluginServer.FindPluginForObject(obj).Nomen.Name;
        anyInclude = true;
      }
      else
      {
        plugin = null;
      }

      if (includeProfiler)
      {
        if (obj.Phase != Phase.Gestation)
        {
          switch (obj.Phase)
          {
            case Phase.Completed:
              var time = obj.State.Data.Duration;
              if (slowObjectsOnly && time.TotalMilliseconds <= 5.0)
              {
                profiler = null;
              }
              else if (time.Ticks < 0)
              {
                profiler = "??? ms";
              }
              else if (time.TotalSeconds > 60.0)
              {
                profiler = $"{time.TotalMinutes:0.0} min";
              }
              else if (time.TotalSeconds >= 1.0)
              {
                profiler = $"{(int) Math.Ceiling(time.TotalSeconds)} s";
              }
              else
              {
                profiler = $"{time.Milliseconds} ms";
              }
              break;
            case Phase.Faulted:
              profiler = "Faulted";
              break;
            case Phase.Cancelled:
              profiler = "Aborted";
              break;
            default:
              profiler = $"{obj.ProgressPercentage}%";
              break;
          }
          anyInclude = true;
        }
        else
        {
          profiler = null;
        }
      }
      else
      {
        profiler = null;
      }

      return anyInclude;
    }

    /// <summary>
    /// Draws the live overlay and each dying overlay. A dying overlay is removed once Completed;
    /// the loop runs backwards so removing an entry does not skip the next one.
    /// </summary>
    private void DrawObjectNavigation(Skin skin, ControlGraphics graphics)
    {
      var context = graphics.ContentContext;
      var colour = skin.Canvasses[Kind].Edge;
      _nnAlive?.Overlay.Draw(context, colour);
      for (var i = _nnDying.Count - 1; i >= 0; i--)
      {
        if (_nnDying[i].Overlay.Completed)
        {
          _nnDying.RemoveAt(i);
          continue;
        }
        _nnDying[i].Overlay.Draw(context, colour);
      }
    }

    /// <summary>
    /// Centres the preview on the pointer and hides it while the drag is outside the control.
    /// </summary>
    private void DrawDragDropImage(ControlGraphics graphics)
    {
      if (_dropData is { ElvisHasLeftTheBuilding: true })
      {
        return;
      }

      if (_dropData?.Image is { } img)
      {
        var pos = _dropData.ControlCoordinates;
        pos.X -= img.Width / 2;
        pos.Y -= img.Height / 2;
        graphics.Control.DrawImage(img, pos);
      }
    }

    /// <summary>
    /// Draws the object count, solution state and each visible active object's phase and current
    /// id, for debugging only.
    /// </summary>
    private void DrawDebug(ControlGraphics graphics)
    {
      var doc = Document;
      var ib = graphics.AssociatedControl.InnerBounds;
      ib = ib.AdjustSides(-5f);

      var objectCount = $"Objects: {doc.Objects.Count}";
      var runningState = $"Running: {doc.Solution.State}[{doc.Solution.CurrentlyRunning?.Id}]";

      var b1 = SystemFonts.Bold();

      graphics.Control.DrawAnchoredText(b1, Colors.Black, objectCount, TextAnchor.LowerLeft, ib.BottomLeft);
      graphics.Control.DrawAnchoredText(b1, Colors.Black, runningState, TextAnchor.LowerRight, ib.BottomRight);

      var fill = new Color(0f, 0f, 0f, 0.3f);
      foreach (var o in doc.Objects.Objects)
      {
        if (o is ActiveObject ao)
        {
          var r = o.Attributes.Bounds;
          if (!graphics.AssociatedControl.VisibleFrame.Intersects(r))
          {
            continue;
          }
          var s = ao.State;
          graphics.Content.DrawCenteredText(r.MiddleTop.Move(0f, -8f), SystemFonts.Bold(), fill, s.Phase.ToString());
          graphics.Content.DrawCenteredText(r.MiddleBottom.Move(0f, +8f), SystemFonts.Bold(), fill, $"{s.CurrentId}");
        }
      }
    }

    /// <summary>
    /// Shown only while one or more categories are excluded from window selection. It names the
    /// excluded categories just above the middle of the selection box; for example, "no wires" when
    /// only wires are excluded.
    /// </summary>
    private void DrawWindowSelectionLabel(ControlGraphics graphics)
    {
      if (WindowSelectObjects && WindowSelectWires && WindowSelectGroups)
      {
        return;
      }

      var sel = CurrentWindowSelection;
      if (sel == null)
      {
        return;
      }

      if (sel.Box.IsEmpty)
      {
        return;
      }

      var fmt = new SentenceFormatter();
      if (!WindowSelectObjects)
      {
        fmt.AddClause("no objects");
      }

      if (!WindowSelectWires)
      {
        fmt.AddClause("no wires");
      }

      if (!WindowSelectGroups)
      {
        fmt.AddClause("no groups");
      }

      var pos = Map(sel.Box.MiddleTop, CoordinateSystem.Content, CoordinateSystem.Control);
      pos = pos.Move(0f, -2f);
      graphics.Control.DrawAnchoredText(StandardFonts.Sans(FontSize.Small, FontStyle.None), OpenColor.Blue7,
        fmt.ToString(),
        TextAnchor.LowerMiddle,
        pos);
    }

    #endregion

    #region zoomable ui – message icons

    /// <summary>
    /// Target 1 while the CanvasMessages setting is on; icons are not drawn while it is at or below
    /// 0.05 after the form fade is applied.
    /// </summary>
    private Animated<float> _zuiMessageIcons = Animators.Finished(0.0f, Duration.Normal, Motion.EaseInOut);

    private void CanvasMessagesChangedHandler(object sender, EventArgs e)
    {
      CanvasMessagesChangedHandler(Settings.CanvasMessages);
    }

    private void CanvasMessagesChangedHandler(bool setting)
    {
      _zuiMessageIcons += setting ? 1f : 0f;
      Invalidate();
    }

    private readonly List<MessageSymbol> _messageSymbols = new List<MessageSymbol>();

    /// <summary>
    /// Counts remarks, warnings and errors over each visible object's whole family, counting a
    /// fault exception as an error. Symbols are placed right to left from 12 units inside the right
    /// edge, 14 units apart, in the order error, warning, remark; with Right = 200 they land at
    /// 188, 174 and 160. The list is rebuilt every frame for hit testing.
    /// </summary>
    private void DrawMessageIcons(Skin skin, ControlGraphics graphics)
    {
      _messageSymbols.Clear();
      var u = this.Animate(_zuiMessageIcons);
      u *= skin.Fades.Form;
      if (u <= 0.05f)
      {
        return;
      }
      foreach (var att in _visibleAttributes)
      {
        var remarks = 0;
        var warnings = 0;
        var errors = 0;
        foreach (var obj in att.Owner.EntireFamily)
        {
          if (obj.State?.FaultException != null)
          {
            errors++;
          }

          var msg = obj.State?.Data?.Messages;
          if (msg == null)
          {
            continue;
          }

          remarks += msg.RemarkCount;
          warnings += msg.WarningCount;
          errors += msg.ErrorCount;
        }

        if (remarks + warnings + errors == 0)
        {
          continue;
        }

        // Compute top left co-ordinates for the symbol trains.
        var x = att.Bounds.Right - 12f;
        var y = att.Bounds.Top;
        if (skin.Fades.Zuis > 0)
        {
          if (att is ComponentAttributes {_zuiInTopRight: true})
          {
            // Components flagged _zuiInTopRight slide their symbols toward the centre as the ZUI
            // fades in. With zuis at 0.5, x = 188 and MiddleX = 150, x becomes 169.
            x = (1f - skin.Fades.Zuis) * x + skin.Fades.Zuis * att.Bounds.MiddleX;
          }
        }

        if (errors > 0)
        {
          var sym = new MessageSymbol(att.Owner, MessageLevel.Error, new PointF(x, y), u);
          sym.Draw(graphics.Content, skin);
          _messageSymbols.Add(sym);
          x -= 14f;
        }

        if (warnings > 0)
        {
          var sym = new MessageSymbol(att.Owner, MessageLevel.Warning, new PointF(x, y), u);
          sym.Draw(graphics.Content, skin);
          _messageSymbols.Add(sym);
          x -= 14f;
        }

        if (remarks > 0)
        {
          var sym = new MessageSymbol(att.Owner, MessageLevel.Remark, new PointF(x, y), u);
          sym.Draw(graphics.Content, skin);
          _messageSymbols.Add(sym);
        }
      }
    }

    /// <summary>
    /// Hit tests against the symbols drawn in the last frame, in content coordinates, and returns
    /// the first one that contains the point.
    /// </summary>
    private MessageSymbol MessageSymbolAt(PointF point)
    {
      foreach (var sym in _messageSymbols)
      {
        if (sym.Contains(point))
        {
          return sym;
        }
      }
      return null;
    }

    #endregion

    #region zoomable ui - hints

    /// <summary>
    /// Created on first use. Hints not yet shown (_hints0) are yielded before hints shown once
    /// (_hints1), so unseen hints are preferred.
    /// </summary>
    private IEnumerable<IHint> Hints
    {
      get
      {
        if (_hints0 == null)
        {
          _hints0 = new List<IHint>(CreateHints());
          _hints1 = new List<IHint>(_hints0.Count);
        }

        for (var i = 0; i < _hints0.Count; i++)
        {
          yield return _hints0[i];
        }
        for (var i = 0; i < _hints1.Count; i++)
        {
          yield return _hints1[i];
        }
      }
    }

    private IHint _visibleHint;
    private IDocumentObject _hintTarget;
    private List<IHint> _hints0;
    private List<IHint> _hints1;

    /// <summary>
    /// Creates one instance of every accessible IHint class in the loaded plugin assemblies, then
    /// shuffles them by sorting against random weights so the order differs each session.
    /// </summary>
    private static IHint[] CreateHints()
    {
      var list = new List<IHint>();
      foreach (var asm in PluginServer.State.LoadedAssemblies)
      {
        foreach (var type in asm.AllAccessibleClassImplementations(typeof(IHint), true))
        {
          if (Activator.CreateInstance(type) is IHint instance)
          {
            list.Add(instance);
          }
        }
      }
      var hints = list.ToArray();
      var rng = new Random();
      var weights = rng.CreateDoubleArray(hints.Length);
      Array.Sort(weights, hints);
      return hints;
    }

    private void CanvasHintsChangedHandler(object sender, EventArgs e)
    {
      CanvasHintsChangedHandler(Settings.CanvasHints);
    }

    /// <summary>
    /// Turning hints off hides the current one. Turning them on shows nothing until the next
    /// ShowHint call.
    /// </summary>
    private void CanvasHintsChangedHandler(bool setting)
    {
      if (setting)
      {
        return;
      }

      HideHints();
      Invalidate();
    }

    /// <summary>
    /// Moving a hint from the unseen list to the seen list, and dropping it entirely when it is
    /// hidden from the seen list, means each hint can be shown at most twice.
    /// </summary>
    private void HideHints()
    {
      var visible = _visibleHint;
      _visibleHint = null;
      _hintTarget = null;
      if (visible == null)
      {
        return;
      }
      if (_hints0.Contains(visible))
      {
        _hints0.Remove(visible);
        _hints1.Add(visible);
      }
      else if (_hints1.Contains(visible))
      {
        _hints1.Remove(visible);
      }
    }

    /// <summary>
    /// The target's family is sorted by InstanceId to give a stable order, and the first hint that
    /// applies to the first member that has one is shown.
    /// </summary>
    private void ShowHint(IDocumentObject target)
    {
      HideHints();
      if (Settings.CanvasHints == false)
      {
        return;
      }
      var candidates = Hints;
      var objects = target.EntireFamily.ToArrayUnsafe();
      Array.Sort(objects.Convert(p => p.InstanceId), objects);
      foreach (var obj in objects)
      {
        foreach (var hint in candidates)
        {
          if (hint.Applies(obj))
          {
            ShowHint(hint, obj);
            return;
          }
        }
      }
    }

    private void ShowHint(IHint hint, IDocumentObject target)
    {
      HideHints();
      if (Settings.CanvasHints == false)
      {
        return;
      }
      _visibleHint = hint;
      _hintTarget = target;
      if (hint != null)
      {
        hint.Canvas = this;
      }
    }

    /// <summary>
    /// A hint whose target is no longer in the current document is hidden instead of drawn.
    /// Otherwise it is anchored below the target: at the bottom-left corner for inputs, the
    /// bottom-right for outputs, and the bottom middle for everything else.
    /// </summary>
    private void DrawHint(ControlGraphics graphics)
    {
      var hint = _visibleHint;
      if (hint is null)
      {
        return;
      }

      var target = _hintTarget;
      if (!ReferenceEquals(Document, target?.Document))
      {
        HideHints();
        return;
      }
      var kind = Parameters.Kind.Floating;
      if (target is Parameters.IParameter p)
      {
        kind = p.Kind;
      }
      PointF anchor = target.Attributes.Bounds.MiddleBottom;
      switch (kind)
      {
        case Parameters.Kind.Input:
          anchor = target.Attributes.Bounds.BottomLeft;
          break;
        case Parameters.Kind.Output:
          anchor = target.Attributes.Bounds.BottomRight;
          break;
      }

      hint.Draw(graphics.ControlContext, StandardFonts.Script(FontSize.Large, FontStyle.Bold), OpenColor.Teal9, anchor, target);
    }

    #endregion

    #region gestures – keyboard shortcuts

    /// <summary>
    /// Captured attributes see keys first. The character B opens the instantiation popup at the
    /// control centre. Delete and Backspace delete the selection, and Escape cancels a pending
    /// drop. Character keys return before the nested navigation mode is updated.
    /// </summary>
    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      KeyDownActiveHandler(e);
      if (e.Handled)
      {
        return;
      }

      if (e.IsChar)
      {
        if (e.Key == Keys.B)
        {
          e.Handled = true;
          ShowInstantiationPopup(false);
        }
        return;
      }
              
      switch (e.Key)
      {
        case Keys.Delete:
        case Keys.Backspace:
          DeleteSelection();
          e.Handled = true;
          return;
        case Keys.Escape:
          if (_dropData != null)
          {
            _dropData = null;
            Invalidate();
            e.Handled = true;
            return;
          }
          break;
      }

      ReevaluateNestedNavigationMode();
    }

    /// <summary>
    /// Handled and Capture keep the capture, Release ends it, and Ignored lets the key pass on. Any
    /// other response value throws.
    /// </summary>
    private void KeyDownActiveHandler(KeyEventArgs e)
    {
      var active = ActiveObjectAttributes;
      if (active == null)
      {
        return;
      }

      var response = active.RespondToKeyDown(e);
      switch (response)
      {
        case Response.Handled:
        case Response.Capture:
          e.Handled = true;
          break;

        case Response.Release:
          ActiveObjectAttributes = null;
          e.Handled = true;
          break;

        case Response.Ignored:
          break;

        default:
          throw new ArgumentOutOfRangeException($"Response unknown: {response}");
      }
    }

    private void KeyUpHandler(object sender, KeyEventArgs e)
    {
      ReevaluateNestedNavigationMode();
    }

    /// <summary>
    /// Deletes through the document methods with a null argument, then restarts the solution,
    /// reschedules the preview and repaints.
    /// </summary>
    public void DeleteSelection()
    {
      var doc = Document;
      doc.Methods.DeleteSelection(null);
      doc.Solution.Start();
      doc.Preview.Schedule();
      Invalidate();
    }

    #endregion

    #region gestures - mouse hover

    /// <summary>
    /// Hover tooltips go to tiles first, then message symbols, then objects or wires; the first
    /// that shows a tooltip stops the chain.
    /// </summary>
    private void MouseHoverHandler(object sender, MouseHoverEventArgs e)
    {
      if (MouseHoverHandlerTiles(e))
      {
        return;
      }

      if (MouseHoverHandlerSymbols(e))
      {
        return;
      }

      MouseHoverHandlerObjects(e);
    }
    private bool MouseHoverHandlerTiles(MouseHoverEventArgs e)
    {
      return Tiles is { } t && t.ShowTooltip(e.ControlPoint);
    }

    private bool MouseHoverHandlerSymbols(MouseHoverEventArgs e)
    {
      var sym = MessageSymbolAt(e.ContentPoint);
      if (sym == null)
      {
        return false;
      }

      sym.ShowTooltip();
      return true;
    }

    /// <summary>
    /// Picks recursively. A wire tooltip describes both ends, and when the source is an
    /// AbstractParameter it adds that parameter's data description. Objects show their own tooltip;
    /// wires whose ends cannot be found show nothing.
    /// </summary>
    private bool MouseHoverHandlerObjects(MouseHoverEventArgs e)
    {
      var doc = Document;
      var pk = ResolvePick(e.ContentPoint, false, true, true, true, true);
      switch (pk.Kind)
      {
        case Pick.Wire:
          var seg = pk.WireUnderPick;
          var p0 = doc.Objects.FindParameter(seg.Source);
          var p1 = doc.Objects.FindParameter(seg.Target);
          if (p0 == null || p1 == null)
          {
            break;
          }
          var text = $"A wire connecting {DescribeObject(p0)} and {DescribeObject(p1)}.";
          if (p0 is AbstractParameter p0p)
          {
            Frame.Show(StandardIcons.Parameters.Connection(), "Wire", text, p0p.VolatileDataDescription(), false, false);
          }
          else
          {
            Frame.Show(StandardIcons.Parameters.Connection(), "Wire", text, false, false);
          }
          return true;

        case Pick.BackgroundObject:
        case Pick.ForegroundObject:
          var best = doc.Objects.Find(pk.ObjectUnderPick);
          best?.Attributes.ShowTooltipAt(e.ContentPoint);
          return true;
      }

      return false;
    }

    /// <summary>
    /// Builds wording such as "the 'Radius' input of {article} Circle component", where the article
    /// comes from Prose.DefaultArticle and the component name is the founding object's name.
    /// Floating parameters read "parameter" and other objects read "object".
    /// </summary>
    private static string DescribeObject(IParameter p)
    {
      var nickname = p.FoundingObject.Nomen.Name;
      var name = p.DisplayName;
      switch (p.Kind)
      {
        case Parameters.Kind.Input:
          return $"the '{name}' input of {Prose.DefaultArticle(nickname)} {nickname} component";

        case Parameters.Kind.Output:
          return $"the '{name}' output of {Prose.DefaultArticle(nickname)} {nickname} component";

        default:
          if (p.Attributes is Attributes.FloatingParameterAttributes)
          {
            return $"{Prose.DefaultArticle(nickname)} {nickname} parameter";
          }
          return $"{Prose.DefaultArticle(nickname)} {nickname} object";
      }
    }

    #endregion

    #region gestures – mouse-down

    /// <summary>
    /// Handlers run in priority order and the first that sets Handled ends the chain. The pick is
    /// resolved only after the handlers that do not need it. An unhandled primary click falls
    /// through to starting a window selection on empty space.
    /// </summary>
    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      var doc = Document;

      MouseDownProxyHandler(e);           if (e.Handled) { return; }
      MouseDownActiveHandler(e);          if (e.Handled) { return; }
      MouseDownCloseHintHandler(e);       if (e.Handled) { return; }
      MouseDownMessageSymbolHandler(e);   if (e.Handled) { return; }
      MouseDownBeginNavigationHandler(e); if (e.Handled) { return; }
      var c = e.MapToContent(this);
      var pick = ResolvePick(c.Location, true, true, true, true, false);
      MouseDownResponsivesHandler(e, pick);         if (e.Handled) { return; }
      MouseDownWireInteractionHandler(e, pick);     if (e.Handled) { return; }
      Tiles?.RespondToMouseDown(e);                 if (e.Handled) { return; }
      MouseDownSelectionHandler(doc, e, pick);      if (e.Handled) { return; }
      if (e.Buttons == MouseButtons.Primary)
      {
        BeginWindowSelect();
      }
    }

    /// <summary>
    /// A pending proxy drop that is inside the control is placed on click. The finally block clears
    /// the drop even if placing it throws.
    /// </summary>
    private void MouseDownProxyHandler(MouseEventArgs e)
    {
      if (_dropData != null && _dropData.Type == DropType.Object && !_dropData.ElvisHasLeftTheBuilding)
      {
        try
        {
          e.Handled = true;
          DropObject();
        }
        finally
        {
          _dropData = null;
          Invalidate();
          Focus();
        }
      }
    }

    /// <summary>
    /// A primary click on the visible hint's text closes it and consumes the click.
    /// </summary>
    private void MouseDownCloseHintHandler(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        var hint = _visibleHint;
        if (hint == null)
        {
          return;
        }

        if (hint.TextBounds.Contains(e.Location, 0f))
        {
          e.Handled = true;
          HideHints();
          Invalidate();
        }
      }
    }

    private void MouseDownActiveHandler(MouseEventArgs e)
    {
      if (!AllowedActions.AllowObjectResponse)
      {
        return;
      }

      var active = ActiveObjectAttributes;
      if (active == null)
      {
        return;
      }

      // Captured attributes get the event in content coordinates. A Release response ends the
      // capture and also consumes the click.
      var mapped = e.MapToContent(this);
      var response = active.RespondToMouseDown(mapped);
      switch (response)
      {
        case Response.Handled:
        case Response.Capture:
          e.Handled = true;
          return;

        case Response.Release:
          e.Handled = true; // No further processing of this click.
          ActiveObjectAttributes = null;
          return;

        case Response.Ignored:
          break;

        default:
          throw new ArgumentOutOfRangeException($"Response unknown: {response}");
      }
    }

    /// <summary>
    /// Clicking a message symbol opens its menu instead of selecting the object beneath it.
    /// </summary>
    private void MouseDownMessageSymbolHandler(MouseEventArgs e)
    {
      var localized = e.MapToContent(this);
      var sym = MessageSymbolAt(localized.Location);
      if (sym == null)
      {
        return;
      }

      e.Handled = true;
      sym.ShowMenu();
    }

    /// <summary>
    /// Clicking a grip starts a wire gesture: a rewire in Inverse selection mode, otherwise a new
    /// wire. The click is consumed even when the chosen action is not allowed, so grips never start
    /// a selection.
    /// </summary>
    private void MouseDownWireInteractionHandler(MouseEventArgs e, SelectionResult pick)
    {
      var doc = Document;
      if (doc == null)
      {
        return;
      }

      IParameter grip = null;
      if (pick.Kind == Pick.Inlet)
      {
        grip = doc.Objects.FindParameter(pick.InletUnderPick);
      }
      if (pick.Kind == Pick.Outlet)
      {
        grip = doc.Objects.FindParameter(pick.OutletUnderPick);
      }

      if (grip == null)
      {
        return;
      }

      if (this.SelectionMode() == SelectionMode.Inverse)
      {
        if (AllowedActions.AllowModifyWire)
        {
          PushInteraction(new RewireInteraction(this, doc, grip, pick.Kind == Pick.Outlet));
        }
      }
      else
      {
        if (AllowedActions.AllowMakeWire)
        {
          PushInteraction(new WireInteraction(this, doc, grip, pick.Kind == Pick.Outlet));
        }
      }

      e.Handled = true;
    }

    /// <summary>
    /// Offers the click to responsive attributes under the pointer. Capture makes them the active
    /// attributes. Release without a prior capture is logged as an error and the state is reset.
    /// </summary>
    private void MouseDownResponsivesHandler(MouseEventArgs e, SelectionResult pick)
    {
      var doc = Document;
      if (doc == null)
      {
        return;
      }

      if (doc.Objects.Count == 0)
      {
        return;
      }

      if (!AllowedActions.AllowObjectResponse)
      {
        return;
      }

      if (pick.Kind != Pick.BackgroundObject && pick.Kind != Pick.ForegroundObject)
      {
        return;
      }

      if (doc.Objects.Find(pick.ObjectUnderPick)?.Attributes is IResponsiveAttributes responsive)
      {
        var response = responsive.RespondToMouseDown(e.MapToContent(this));
        switch (response)
        {
          case Response.Capture:
            e.Handled = true;
            ActiveObjectAttributes = responsive;
            break;

          case Response.Handled:
            e.Handled = true;
            break;

          case Response.Release:
            Logger.Add(Level.Error, $"Responsive attributes '{responsive.GetType()}' returned 'Release' without being 'Capture' first.");
            responsive.ResponsiveState = ResponsiveAttributesState.None;
            e.Handled = true;
            break;

          case Response.Ignored:
            break;

          default:
            throw new ArgumentOutOfRangeException($"Response unknown: {response}");
        }
      }
    }

    /// <summary>
    /// Applies pick selection. In Replace mode a press on an object also starts a drag of the
    /// objects it collects. The click counts as handled whenever anything was picked, so window
    /// selection only starts on empty canvas.
    /// </summary>
    private void MouseDownSelectionHandler(Document doc, MouseEventArgs e, SelectionResult pick)
    {
      if (doc == null)
      {
        return;
      }

      if (doc.Objects.Count == 0)
      {
        return;
      }

      if (e.Buttons != MouseButtons.Primary)
      {
        return;
      }

      var mode = this.SelectionMode();
      if (AllowedActions.AllowObjectSelect)
      {
        doc.Objects.PickSelect(pick, mode);
      }

      if (AllowedActions.AllowDrag)
      {
        if (pick.Kind == Pick.BackgroundObject || pick.Kind == Pick.ForegroundObject)
        {
          if (mode == SelectionMode.Replace)
          {
            var drag = new ObjectDragInteraction(doc, pick.Point.Value);
            if (drag.Count > 0)
            {
              PushInteraction(drag);
            }
          }
        }
      }

      e.Handled = pick.Kind != Pick.None;
      if (pick.SelectedCount != 0 || pick.DeselectedCount != 0)
      {
        doc.Preview.Schedule();
      }
    }

    /// <summary>
    /// pickedAnObject is true when the document pick found nothing, or when it found a group
    /// background. Only then are wires tested within 6 units, and a wire hit replaces the result,
    /// so wires are picked through groups but never through objects.
    /// </summary>
    public SelectionResult ResolvePick(PointF point, bool includeGrips, bool includeForeground,
      bool includeBackground, bool includeWires, bool recursive)
    {
      var doc = Document;
      // Note: worst-case O(n^2) time complexity.
      var res = doc.Objects.ResolvePick(point, includeGrips, includeForeground, includeBackground, recursive);
      var pickedAnObject = res.Kind == Pick.None;
      if (res.Kind == Pick.BackgroundObject && doc.Objects.Find(res.ObjectUnderPick) is Group)
      {
        pickedAnObject = true;
      }

      if (includeWires & pickedAnObject)
      {
        var wire = _wires.WireAt(point, 6f, null);
        if (wire >= 0)
        {
          res = new SelectionResult(doc, point);
          res.SetPickedWire(_wires[wire].Pair);
        }
      }

      return res;
    }

    #endregion

    #region gestures – mouse-move

    /// <summary>
    /// Unlike mouse-down, the pick here comes straight from the document and ignores wires. A proxy
    /// drop, an active navigation gesture or captured attributes each end the chain before the
    /// cursor and navigation feedback are updated.
    /// </summary>
    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (RedrawOnMouseMove)
      {
        Invalidate();
      }

      MouseMoveProxyHandler(e);                 if (e.Handled) { return; }
      var c = e.MapToContent(this);
      var pick = Document.Objects.ResolvePick(c.Location, true, true, true, true);
      MouseMoveContinueNavigationHandler(e);    if (e.Handled) { return; }
      MouseMoveActiveHandler(e);                if (e.Handled) { return; }
      Tiles?.RespondToMouseMove(e);
      MouseMoveCursorHandler(pick, e);
      MouseMoveHintNavigationHandler(pick, e);
    }

    /// <summary>
    /// While a proxy drop follows the mouse with no button pressed, a synthetic drag-over updates
    /// its position and insertion target every move.
    /// </summary>
    private void MouseMoveProxyHandler(MouseEventArgs e)
    {
      if (_dropData != null && e.Buttons == MouseButtons.None)
      {
        var de = new DragEventArgs(this, null, DragEffects.All, e.Location, Keys.None, MouseButtons.Primary, null);
        DragOverHandler(this, de);
        e.Handled = true;
        RedrawOnMouseMove = true;
        Invalidate();
      }
    }

    private void MouseMoveActiveHandler(MouseEventArgs e)
    {
      var active = ActiveObjectAttributes;
      if (active == null)
      {
        return;
      }

      var mapped = e.MapToContent(this);
      var response = active.RespondToMouseMove(mapped);
      switch (response)
      {
        case Response.Handled:
        case Response.Capture:
          Invalidate();
          e.Handled = true;
          return;

        case Response.Release:
          ActiveObjectAttributes = null;
          Invalidate();
          e.Handled = true;
          return;

        case Response.Ignored:
          break;

        default:
          throw new ArgumentOutOfRangeException($"Response unknown: {response}");
      }
    }

    /// <summary>
    /// The finally block sets the cursor on every path, falling back to the default, so an early
    /// return or a missing object resets it.
    /// </summary>
    private void MouseMoveCursorHandler(SelectionResult pick, MouseEventArgs e)
    {
      Cursor target = null;
      try
      {
        var doc = Document;
        if (doc == null)
        {
          return;
        }

        if (doc.Objects.Count == 0)
        {
          return;
        }
        switch (pick.Kind)
        {
          case Pick.Inlet:
          case Pick.Outlet:
            if (e.Buttons == MouseButtons.None)
            {
              target = Cursors.Crosshair;
            }

            break;

          case Pick.BackgroundObject:
          case Pick.ForegroundObject:
            if (doc.Objects.Find(pick.ObjectUnderPick)?.Attributes is ICursorAwareAttributes cursor)
            {
              target = cursor.CursorAt(Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content));
            }
            break;
        }
      }
      finally
      {
        Cursor = target ?? Cursors.Default;
      }
    }

    private void ResetCursor()
    {
      Cursor = Cursors.Default;
    }

    public bool RedrawOnMouseMove { get; set; }

    #endregion

    #region gestures - mouse-enter/leave

    /// <summary>
    /// Re-entering with no button pressed marks a pending drop as inside again, so its preview
    /// reappears.
    /// </summary>
    private void MouseEnterHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.None)
      {
        var data = _dropData;
        if (data != null)
        {
          data.ElvisHasLeftTheBuilding = false;
          Invalidate();
        }
      }
    }

    private void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
      var data = _dropData;
      if (data != null)
      {
        data.ElvisHasLeftTheBuilding = true;
        Invalidate();
      }

      Tiles?.RespondToMouseMove(e);
    }

    #endregion

    #region gestures - mouse up

    /// <summary>
    /// Captured attributes see the release first; only if they ignore it can a navigation gesture
    /// end.
    /// </summary>
    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
      MouseUpActiveHandler(e);
      if (e.Handled) { return; }
      MouseUpEndNavigationHandler(e);
    }

    private void MouseUpActiveHandler(MouseEventArgs e)
    {
      var active = ActiveObjectAttributes;
      if (active == null)
      {
        return;
      }

      var mapped = e.MapToContent(this);
      var response = active.RespondToMouseUp(mapped);
      switch (response)
      {
        case Response.Handled:
        case Response.Capture:
          e.Handled = true;
          return;

        case Response.Release:
          ActiveObjectAttributes = null;
          e.Handled = true;
          Invalidate();
          return;

        case Response.Ignored:
          break;

        default:
          throw new ArgumentOutOfRangeException($"Response unknown: {response}");
      }
    }

    #endregion

    #region gestures – double click

    /// <summary>
    /// Objects get the double click first; otherwise, when creating objects is allowed, the
    /// instantiation popup opens at the mouse.
    /// </summary>
    private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
    {
      var doc = Document;

      MouseDoubleClickDocumentObjectHandler(doc, e);
      if (e.Handled)
      {
        return;
      }

      if (AllowedActions.AllowMakeObject)
      {
        ShowInstantiationPopup(true);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Double clicks go first to the attributes of the founding object, for example a component for
    /// one of its parameters, and only then to the clicked object's own attributes. Responsive
    /// attributes answer through responses; others use HandleDoubleClick.
    /// </summary>
    private void MouseDoubleClickDocumentObjectHandler(Document doc, MouseEventArgs e)
    {
      if (doc == null)
      {
        return;
      }

      if (doc.Objects.Count == 0)
      {
        return;
      }

      if (!AllowedActions.AllowObjectResponse)
      {
        return;
      }

      var mapped = e.MapToContent(this);

      bool DeferToAttributes(IAttributes a)
      {
        if (a is IResponsiveAttributes responsive)
        {
          var response = responsive.RespondToMouseDoubleClick(mapped);
          switch (response)
          {
            case Response.Ignored:
              return false;

            case Response.Capture:
              // Capture makes these attributes active; Release and Handled clear any active
              // attributes and reset this one to None.
              ActiveObjectAttributes = responsive;
              return true;

            case Response.Release:
            case Response.Handled:
              ActiveObjectAttributes = null;
              responsive.ResponsiveState = ResponsiveAttributesState.None;
              return true;

            default:
              throw new ArgumentOutOfRangeException($"Response unknown: {response}");
          }
        }

        return a.HandleDoubleClick(mapped.Location);
      }

      var pick = doc?.Objects.ResolvePick(mapped.Location, false, true, true, true);
      var obj = doc?.Objects.Find(pick.ObjectUnderPick);
      if (obj == null)
      {
        return;
      }

      // Any double click on an object is consumed, even if neither set of attributes acts on it,
      // so the instantiation popup does not open over objects.
      e.Handled = true;
      if (DeferToAttributes(obj.FoundingObject.Attributes))
      {
        return;
      }

      if (!ReferenceEquals(obj, obj.FoundingObject))
      {
        DeferToAttributes(obj.Attributes);
        return;
      }
    }

    #endregion

    #region global double-click menu

    /// <summary>
    /// The popup opens at the control centre, or at the mouse position mapped into control space
    /// when mouseCentred is true; nothing opens unless creating objects is allowed.
    /// </summary>
    public void ShowInstantiationPopup(bool mouseCentred)
    {
      if (!AllowedActions.AllowMakeObject)
      {
        return;
      }

      // Default to the centre of the control.
      var pos = new PointF(this.Width / 2, this.Height / 2);
      if (mouseCentred)
      {
        // Use the mouse location when invoked by double clicking.
        pos = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Control);
      }

      var form = new PopupInstantiatorForm(this, pos);
      form.Owner = ParentWindow;
      form.Show();
    }

    public void ShowSearchPopup()
    {
    }

    #endregion

    #region nested navigation

    /// <summary>
    /// True while exactly Control or Control+Shift is held; the key handlers keep it updated.
    /// </summary>
    public bool InNestedNavigationMode { get; private set; }

    private enum NestedNavMode { None, Pan, Zoom }
    
    /// <summary>
    /// Mode None means hover feedback only. State holds the token from BeginPan or BeginZoom, which
    /// is passed back into each Continue call, and Origin is the content point where the gesture
    /// began.
    /// </summary>
    private class NestedNavData
    {
      public NestedNavMode Mode;
      public object State;
      public PointF Origin;

      public readonly NavigationOverlay Overlay;
      public readonly INestedNavigation Target;

      public NestedNavData(INestedNavigation target, NavigationOverlay overlay = null)
      {
        Target = target;
        Overlay = overlay ?? new NavigationOverlay(target.MotionBoundary);
        Mode = NestedNavMode.None;
      }
    }

    /// <summary>
    /// The modifiers must match exactly, so Control+Alt does not enter the mode. Feedback is
    /// recomputed only when the mode flips.
    /// </summary>
    private void ReevaluateNestedNavigationMode()
    {
      var inputA = Keyboard.Modifiers == Keys.Control;
      var inputB = Keyboard.Modifiers == (Keys.Control | Keys.Shift);
      var mode = inputA || inputB;
      if (InNestedNavigationMode != mode)
      {
        InNestedNavigationMode = mode;
        UpdateNavigationFeedback();
      }
    }

    private void UpdateNavigationFeedback()
    {
      var p = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
      var pk = Document.Objects.ResolvePick(p, false, true, true, false);
      UpdateNavigationFeedback(pk);
    }

    private NestedNavData _nnAlive;
    private readonly List<NestedNavData> _nnDying = new List<NestedNavData>();

    /// <summary>
    /// Feedback is frozen while a pan or zoom is under way. A hovered target that supports motion
    /// gets a new overlay and replaces any other, and the old overlay moves to the dying list.
    /// Hovering over something that does not support nested navigation leaves the current overlay
    /// as it is.
    /// </summary>
    private void UpdateNavigationFeedback(SelectionResult pick)
    {
      if (_nnAlive != null && _nnAlive.Mode != NestedNavMode.None)
      {
        return;
      }

      if (!InNestedNavigationMode)
      {
        KillNavigationOverlay();
        return;
      }

      var att = Document.Objects.Find(pick.ObjectUnderPick)?.Attributes;
      if (att is INestedNavigation nn)
      {
        if (nn.MotionTypes == MotionType.None)
        {
          KillNavigationOverlay();
          return;
        }

        if (_nnAlive == null)
        {
          _nnAlive = new NestedNavData(nn);
          Invalidate();
          return;
        }

        if (ReferenceEquals(_nnAlive.Target, nn))
        {
          // The same target stays active; a repaint is requested only when Hint returns true.
          if (_nnAlive.Overlay.Hint())
          {
            // Currently in this mode.
            Invalidate();
          }
          return;
        }

        KillNavigationOverlay();
        _nnAlive = new NestedNavData(nn);
        Invalidate();
      }
    }

    /// <summary>
    /// Hides and recentres the overlay and moves it to the dying list, so DrawObjectNavigation can
    /// play its closing animation until it completes.
    /// </summary>
    private void KillNavigationOverlay()
    {
      if (_nnAlive == null)
      {
        return;
      }

      _nnAlive.Overlay.Hide();
      _nnAlive.Overlay.Recentre();
      _nnAlive.Mode = NestedNavMode.None;
      _nnDying.Add(_nnAlive);
      _nnAlive = null;
      Invalidate();
    }

    private void MouseMoveHintNavigationHandler(SelectionResult pick, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.None)
      {
        UpdateNavigationFeedback(pick);
      }
    }

    /// <summary>
    /// A gesture starts only with the alternate button, while in the mode, with a hover overlay and
    /// no gesture yet, and inside the target's motion boundary. Control starts a pan and
    /// Control+Shift starts a zoom, each only when the target supports it and accepts the start.
    /// </summary>
    private void MouseDownBeginNavigationHandler(MouseEventArgs e)
    {
      if (!InNestedNavigationMode)
      {
        return;
      }

      if (e.Buttons != MouseButtons.Alternate)
      {
        return;
      }

      if (_nnAlive == null)
      {
        return;
      }

      if (_nnAlive.Mode != NestedNavMode.None)
      {
        return;
      }

      e = e.MapToContent(this);

      if (!_nnAlive.Target.MotionBoundary.Contains(e.Location, 0f))
      {
        UpdateNavigationFeedback();
        return;
      }

      var obj = _nnAlive.Target;

      switch (Keyboard.Modifiers)
      {
        case Keys.Control:
          {
            if ((obj.MotionTypes.HasFlag(MotionType.PanVertical) || obj.MotionTypes.HasFlag(MotionType.PanHorizontal)) && obj.BeginPan(e.Location, out var token))
            {
              _nnAlive.Overlay.Show();
              _nnAlive.State = token;
              _nnAlive.Mode = NestedNavMode.Pan;
              _nnAlive.Origin = e.Location;
              e.Handled = true;
              Invalidate();
              return;
            }
          }
          break;
        case Keys.Control | Keys.Shift:
          {
            if (obj.MotionTypes.HasFlag(MotionType.Zoom) && obj.BeginZoom(e.Location, out var token))
            {
              _nnAlive.Overlay.Show();
              _nnAlive.State = token;
              _nnAlive.Mode = NestedNavMode.Zoom;
              _nnAlive.Origin = e.Location;
              e.Handled = true;
              Invalidate();
              return;
            }
          }
          break;
        default:
          KillNavigationOverlay();
          break;
      }
    }

    /// <summary>
    /// dx and dy are measured from the gesture origin, not from the last move, and axes the target
    /// cannot pan along are zeroed. Starting at (100,100), moving to (130,90) with only horizontal
    /// pan allowed gives dx 30 and dy 0. Zoom uses dy alone.
    /// </summary>
    private void MouseMoveContinueNavigationHandler(MouseEventArgs e)
    {
      var data = _nnAlive;
      if (data == null)
      {
        return;
      }

      var obj = data.Target;
      e = e.MapToContent(this);

      var dx = e.Location.X - data.Origin.X;
      var dy = e.Location.Y - data.Origin.Y;

      if (data.Mode == NestedNavMode.Pan)
      {
        if (!obj.MotionTypes.HasFlag(MotionType.PanVertical))
        {
          dy = 0f;
        }
        if (!obj.MotionTypes.HasFlag(MotionType.PanHorizontal))
        {
          dx = 0f;
        }
        obj.ContinuePan(data.Origin, dx, dy, data.State);
        data.Overlay.Pan(dx, dy);
        Invalidate();
        e.Handled = true;
        return;
      }

      if (data.Mode == NestedNavMode.Zoom)
      {
        obj.ContinueZoom(data.Origin, dy, data.State);
        data.Overlay.Zoom(dy);
        Invalidate();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Only releasing the alternate button ends a gesture. The overlay recentres and feedback is
    /// recomputed from a fresh pick under the pointer.
    /// </summary>
    private void MouseUpEndNavigationHandler(MouseEventArgs e)
    {
      var data = _nnAlive;
      if (data == null)
      {
        return;
      }

      if (e.Buttons != MouseButtons.Alternate)
      {
        return;
      }

      if (data.Mode == NestedNavMode.None)
      {
        return;
      }

      e.Handled = true;
      data.Mode = NestedNavMode.None;
      data.Overlay.Recentre();

      var doc = Document;
      var pick = doc.Objects.ResolvePick(e.MapToContent(this).Location, false, true, true, false);
      UpdateNavigationFeedback(pick);
    }

    #endregion

    #region viewport dragging

    /// <summary>
    /// True creates and enables a viewport dragger; false disables it, which clears its hover
    /// hints, and drops it.
    /// </summary>
    public bool ViewportDragging
    {
      get => _dragger != null;
      set
      {
        if (value == ViewportDragging)
        {
          return;
        }

        if (value)
        {
          _dragger = new ViewportMouseDragger(this);
          return;
        }

        _dragger.Enabled = false;
        _dragger = null;
      }
    }

    #endregion

    #region zoomable ui

    public float ZuiVariableParameterThreshold { get; set; }

    /// <summary>
    /// Animated 0–1 value that follows ZuiVariableParameterThreshold; it feeds the zuis fade.
    /// </summary>
    public float ZuiVariableParameterState { get; private set; }

    public float ZuiWireDetailingThreshold { get; set; }

    /// <summary>
    /// Animated 0–1 value that follows ZuiWireDetailingThreshold; it feeds the form, shade, eyes
    /// and messages fades.
    /// </summary>
    public float ZuiWireDetailingState { get; private set; }

    /// <summary>
    /// Sets each animation's target to 1 at or above its zoom threshold and 0 below it. The
    /// animations then ease toward that target rather than jumping.
    /// </summary>
    private void UpdateZuiAnimations()
    {
      var z = Projection.Zoom;
      if (z < ZuiVariableParameterThreshold)
      {
        _zuisAnim += 0.0f;
      }
      else
      {
        _zuisAnim += 1.0f;
      }

      if (z < ZuiWireDetailingThreshold)
      {
        _wireAnim += 0.0f;
      }
      else
      {
        _wireAnim += 1.0f;
      }
    }

    private void AdvanceZuiAnimations(ControlGraphics graphics)
    {
      ZuiWireDetailingState = this.Animate(_wireAnim);
      ZuiVariableParameterState = this.Animate(_zuisAnim);
    }

    /// <summary>
    /// Both start settled: the variable-parameter ZUI off and wire detailing on.
    /// </summary>
    private Animated<float> _zuisAnim = Animators.Finished(0.0f, Duration.Normal, Motion.Linear);
    private Animated<float> _wireAnim = Animators.Finished(1.0f, Duration.Normal, Motion.Linear);

    /// <summary>
    /// Icons stay at full strength at every zoom level, while the other fades follow the two ZUI
    /// states.
    /// </summary>
    private Fades CreateZuiFades()
    {
      return new Fades
      (
        form: ZuiWireDetailingState, shade: ZuiWireDetailingState,
        eyes: ZuiWireDetailingState, icons: 1.0f,
        messages: ZuiWireDetailingState, zuis: ZuiVariableParameterState
      );
    }

    #endregion

    #region zoomable ui - labels

    /// <summary>
    /// Target 1 while labels are enabled, 0 otherwise.
    /// </summary>
    private Animated<float> _zuiLabels = Animators.Finished(0.0f, Duration.Normal, Motion.EaseInOut);
    /// <summary>
    /// Per-object label fades keyed by InstanceId; DrawObjectLabel moves each one toward its
    /// initial or final value.
    /// </summary>
    private readonly GuidAnimatedList _identifierAnimation = new GuidAnimatedList(0f, 1f, Duration.Normal, Motion.EaseInOutDelayed);

    private void CanvasNamesChangedHandler(object sender, EventArgs e)
    {
      CanvasNamesChangedHandler(Settings.CanvasDrawLabels);
    }

    private void CanvasNamesChangedHandler(bool setting)
    {
      _zuiLabels += setting ? 1f : 0f;
      Invalidate();
    }

    private void CanvasInvalidateAllLayouts(object sender, EventArgs e)
    {
      CanvasInvalidateAllLayouts();
    }

    /// <summary>
    /// Invalidates the layout of every object, nested ones included, then repaints so the next
    /// LayoutAttributes rebuilds them all.
    /// </summary>
    private void CanvasInvalidateAllLayouts()
    {
      foreach (var obj in Document.Objects.AllObjects)
      {
        obj.Attributes.Invalidate();
      }

      Invalidate();
    }

    #endregion

    #region context menus

    /// <summary>
    /// Tiles add their entries first, and a menu that is already a menu stops there. After that, an
    /// object under the pointer takes over; otherwise wire entries are added, then the general
    /// canvas menu, each gated by its AllowedActions flag.
    /// </summary>
    private void PopulateContextMenuHandler(object sender, PopulateContextMenuEventArgs e)
    {
      Tiles?.PopulateMenu(e.Menu, e.MouseEvent.Location);

      if (e.IsMenu)
      {
        return;
      }

      var pos = Map(e.MouseEvent.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      var pick = ResolvePick(pos, false, true, true, true, true);

      // Some menu interactions are specific to a hovered object.
      if (AllowedActions.AllowObjectMenu)
      {
        PopulateDocumentObjectMenu(e, pick);
      }

      // A handled menu event will not interact further with other menus.
      if (e.MouseEvent.Handled)
      {
        return;
      }

      // Some menu interactions are specific to a maintained selection.
      if (AllowedActions.AllowWireMenu)
      {
        PopulateWireConnectionMenu(e, pick);
      }

      if (e.IsMenu)
      {
        return;
      }

      if (AllowedActions.AllowCanvasMenu)
      {
        PopulateCanvasMenu(Document, e);
      }
    }

    /// <summary>
    /// Marks the event handled as soon as an object is found, so right-clicking an object never
    /// shows the canvas menu, even when its input panel ends up empty and nothing is shown.
    /// </summary>
    private void PopulateDocumentObjectMenu(PopulateContextMenuEventArgs e, SelectionResult pick)
    {
      var obj = Document?.Objects.Find(pick.ObjectUnderPick);
      if (obj == null)
      {
        return;
      }

      e.MouseEvent.Handled = true;

      var panel = new InputPanel.InputPanel();
      obj.AppendToInputPanel(panel);
      if (panel.Count == 0)
      {
        return;
      }

      var rect = Map(obj.Attributes.Bounds, CoordinateSystem.Content, CoordinateSystem.Control);
      panel.ShowAsForm(this, e.MouseEvent.Location, rect);
    }

    /// <summary>
    /// Wire entries need a wire under the pointer that the wire cache knows. Navigation requires
    /// panning and insertions require object creation.
    /// </summary>
    private void PopulateWireConnectionMenu(PopulateContextMenuEventArgs e, SelectionResult pick)
    {
      if (pick.Kind != Pick.Wire)
      {
        return;
      }

      var doc = Document;
      if (doc == null)
      {
        return;
      }

      var wr = _wires;
      if (wr == null)
      {
        return;
      }

      var wire = wr[pick.WireUnderPick];
      if (wire.IsEmpty)
      {
        return;
      }

      var point = pick.Point.Value;

      #region stock items

      e.Menu.AddItem(Cmd.Create("Navigate To Start", "Zoom in on the start of this wire.",
        (_, __) => NavigateToStart(wire))).Enabled = AllowPan;
      e.Menu.AddItem(Cmd.Create("Navigate To End", "Zoom in on the end of this wire.",
        (_, __) => NavigateToEnd(wire))).Enabled = AllowPan;
      e.Menu.AddSeparator();

      e.Menu.AddItem(Cmd.Create("Inspect", "Inspect the data flowing through this wire.",
        (_, __) => InspectWire(wire)));
      e.Menu.AddSeparator();

      e.Menu.AddItem(Cmd.Create("Insert Relay", "Insert a relay into the wire at this location.",
        (_, __) => InsertRelayIntoWire(doc, point, wire))).Enabled = AllowedActions.AllowMakeObject;
      e.Menu.AddItem(Cmd.Create("Insert Panel", "Insert a data panel into the wire at this location.",
        (_, __) => InsertPanelIntoWire(doc, point, wire))).Enabled = AllowedActions.AllowMakeObject;
      e.Menu.AddItem(Cmd.Create("Split Wire", "Insert a shout+listen pair into the wire at this location.",
        (_, __) => SplitWire(doc, point, wire))).Enabled = AllowedActions.AllowMakeObject;

      #endregion

      #region cross wires tool

      // Cross Wires is enabled only when exactly two wires are selected, modifying wires is
      // allowed, the clicked wire is one of the two, and the wires share neither source nor
      // target. Otherwise w0 and w1 stay default and the item is disabled.
      WireEnds w0 = default;
      WireEnds w1 = default;
      if (doc.Objects.SelectedWireCount == 2)
      {
        var arr = doc.Objects.SelectedWires.ToArray();
        w0 = arr[0];
        w1 = arr[1];
      }
      var cross = e.Menu.AddItem(Cmd.Create("Cross Wires", "Cross the selected wires by swapping their end-points.",
        (_, __) => CrossWires(doc, w0, w1)));

      if (!AllowedActions.AllowModifyWire)
      {
        cross.Enabled = false;
        return;
      }

      if (!doc.Objects.IsWireSelected(wire.Pair))
      {
        cross.Enabled = false;
        return;
      }

      if (w0.Source == w0.Target || w1.Source == w1.Target || w0.Source == w1.Source || w0.Target == w1.Target)
      {
        cross.Enabled = false;
      }

      #endregion
    }

    internal static void InspectWire(WireRepository.WireData w)
    {
      MessageBox.Show("This feature isn't ready yet.", MessageBoxType.Information);
    }

    /// <summary>
    /// Navigates the view to the wire's start with the zoom range fixed at 2.
    /// </summary>
    private void NavigateToStart(WireRepository.WireData w)
    {
      Navigate(w.Shape.Source, (2f, 2f), Duration.Normal);
    }

    private void NavigateToEnd(WireRepository.WireData w)
    {
      Navigate(w.Shape.Target, (2f, 2f), Duration.Normal);
    }

    /// <summary>
    /// Inserts a new Relay into the wire at the clicked point, between its source and target, and
    /// restarts the solution.
    /// </summary>
    private static void InsertRelayIntoWire(Document doc, PointF point, WireRepository.WireData w)
    {
      doc.Methods.DropObject(new Relay(), point, w.Source, w.Target, null);
      doc.Solution.Start();
    }

    /// <summary>
    /// Inserts a 120 × 40 data panel between the wire's source and target.
    /// </summary>
    private static void InsertPanelIntoWire(Document doc, PointF point, WireRepository.WireData w)
    {
      var dp = new DataPanelObject();
      ((DataPanelAttributes)dp.Attributes).Size = new SizeF(120f, 40f);
      doc.Methods.DropObject(dp, point, w.Source, w.Target, null);
      doc.Solution.Start();
    }

    /// <summary>
    /// Replaces the wire at the point with a Shout and Listen pair; the created objects are
    /// discarded here.
    /// </summary>
    private static void SplitWire(Document doc, PointF point, WireRepository.WireData w)
    {
      doc.Methods.SplitWire(w.Source, w.Target, null, point, out Shout _, out Listen _, null);
      doc.Solution.Start();
    }

    /// <summary>
    /// Swaps the sources of two wires: A→P1 and B→P2 become A→P2 and B→P1. Wires that loop back on
    /// themselves, share a source or share a target are refused, as are parameters that cannot be
    /// found. On success the new wires are selected, one undo record is stored, and the document
    /// autosaves and solves.
    /// </summary>
    private static void CrossWires(Document doc, WireEnds a, WireEnds b)
    {
      // We don't bother to invalidate when these aren't what we're after.
      if (a.Source == a.Target)
      {
        return;
      }

      if (b.Source == b.Target)
      {
        return;
      }

      if (a.Source == b.Source)
      {
        return;
      }

      if (a.Target == b.Target)
      {
        return;
      }

      var m1 = doc.Objects.FindParameter(a.Source);
      var m2 = doc.Objects.FindParameter(b.Source);
      var p1 = doc.Objects.FindParameter(a.Target);
      var p2 = doc.Objects.FindParameter(b.Target);
      if (m1 == null)
      {
        return;
      }

      if (m2 == null)
      {
        return;
      }

      if (p1 == null)
      {
        return;
      }

      if (p2 == null)
      {
        return;
      }

      var acts = new ActionList();
      if (Connections.SwapSources(m1, m2, p1, p2, acts))
      {
        doc.Objects.SelectWire(a.Source, b.Target);
        doc.Objects.SelectWire(b.Source, a.Target);
        doc.Undo.Do(new VerbNoun("Cross", "Wires"), acts);
        doc.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.WireRemoved);
        doc.Solution.Start();
      }
    }

    /// <summary>
    /// The canvas menu has sections for creation, preview, view, dependencies and links to settings
    /// and documentation; the last two run Rhino commands.
    /// </summary>
    private void PopulateCanvasMenu(Document doc, PopulateContextMenuEventArgs e)
    {
      e.Menu.AddItem(Cmd.Create("Create Object…", "Create a new object.",
        (_, __) => ShowInstantiationPopup(true))).Enabled = AllowedActions.AllowMakeObject;

      e.Menu.AddItem(Cmd.Create("Find Objects…", "Find objects using custom filters.",
        (_, __) => ShowSearchPopup()));
      e.Menu.AddSeparator();

      PopulatePreviewMenu(doc, e);
      e.Menu.AddSeparator();

      PopulateViewMenu(doc, e);
      e.Menu.AddSeparator();

      PopulateDependencyMenu(doc, e);
      e.Menu.AddSeparator();

      e.Menu.AddItem(Cmd.Create("Preferences…", "Show the Grasshopper preferences.",
        (_, __) => RhinoApp.RunMenuScript("G2Settings")));
      e.Menu.AddItem(Cmd.Create("Documentation…", "Show the Grasshopper documentation browser.",
        (_, __) => RhinoApp.RunMenuScript("G2Docs")));
    }

    /// <summary>
    /// Every preview action counts what it changed and repaints and reschedules the preview only if
    /// that count is above zero. The items are enabled from the current selection when the menu is
    /// built.
    /// </summary>
    private void PopulatePreviewMenu(Document doc, PopulateContextMenuEventArgs e)
    {
      var item1 = e.Menu.AddItem(Cmd.Create("Hide Selected", "Hide the 3D preview of all selected objects.",
        (_, __) =>
        {
          var diff = doc.Methods.HidePreviewSelected(null);
          if (diff > 0)
          {
            RedrawAfterPreviewTweak();
          }
        }));
      var item2 = e.Menu.AddItem(Cmd.Create("Show Selected", "Show the 3D preview of all selected objects. Note that individually hidden inputs or outputs remain hidden.",
        (_, __) =>
        {
          var diff = doc.Methods.ShowPreviewSelected(null);
          if (diff > 0)
          {
            RedrawAfterPreviewTweak();
          }
        }));

      var count = doc.Objects.SelectedCount;
      var somethingSelected = count > 0;
      item1.Enabled = somethingSelected;
      item2.Enabled = somethingSelected;

      var item = new SubMenuItem {Text = "Preview Control", ToolTip = "Access the more exotic preview modifiers."};
      e.Menu.Items.Add(item);
      var item3 = item.Items.Add(Cmd.Create("Hide Inputs", "Hide the 3D preview of the inputs of all selected components.",
        (_, __) =>
        {
          var diff = doc.Methods.HideSelectedInputs(null);
          if (diff > 0)
          {
            RedrawAfterPreviewTweak();
          }
        }), 0);
      var item4 = item.Items.Add(Cmd.Create("Show Inputs", "Hide the 3D preview of the inputs of all selected components.",
        (_, __) =>
        {
          var diff = doc.Methods.ShowSelectedInputs(null);
          if (diff > 0)
          {
            RedrawAfterPreviewTweak();
          }
        }), 0);
      var item5 = item.Items.Add(Cmd.Create("Hide Outputs", "Hide the 3D preview of the outputs of all selected components.",
        (_, __) =>
        {
          var diff = doc.Methods.HideSelectedOutputs(null);
          if (diff > 0)
          {
            RedrawAfterPreviewTweak();
          }
        }), 0);
      var item6 = item.Items.Add(Cmd.Create("Show Outputs", "Hide the 3D preview of the outputs of all selected components.",
        (_, __) =>
        {
          var diff = doc.Methods.ShowSelectedOutputs(null);
          if (diff > 0)
          {
            RedrawAfterPreviewTweak();
          }
        }), 0);

      // Input and output counts are summed over the selected components only, so the input and
      // output items stay disabled when the selection holds only floating parameters.
      var inputs = 0;
      var outputs = 0;
      foreach (var o in doc.Objects.SelectedObjects)
      {
        if (o is Components.Component c)
        {
          inputs += c.Parameters.InputCount;
          outputs += c.Parameters.OutputCount;
        }
      }

      item3.Enabled = inputs > 0;
      item4.Enabled = inputs > 0;
      item5.Enabled = outputs > 0;
      item6.Enabled = outputs > 0;

      item.Items.AddSeparator(0);
      item.Items.Add(Cmd.Create("Clear Colour Override", "Clear the preview colour overrides of all selected parameters.",
        (_, __) =>
        {
          var diff = doc.Methods.SetColourOverrideSelected(null, null);
          if (diff > 0)
          {
            RedrawAfterPreviewTweak();
          }
        }), 0);
      // A 1×1 bitmap painted with each override colour becomes that menu entry's image.
      var image = new Bitmap(1, 1, PixelFormat.Format32bppRgba);
      foreach (var oc in DocumentObject.StandardColourOverrides)
      {
        if (item.Items.Add(Cmd.Create($"{oc.Item1} Override",
          $"Assign {oc.Item1} preview colour overrides to all selected parameters.",
          (_, __) =>
          {
            var diff = doc.Methods.SetColourOverrideSelected((Colour)oc.Item2, null);
            if (diff > 0)
            {
              RedrawAfterPreviewTweak();
            }
          }), 0) is ButtonMenuItem entry)
        {
          image.SetPixel(0, 0, oc.Item2);
          entry.Image = image;
        }
      }

      void RedrawAfterPreviewTweak()
      {
        this.Invalidate();
        doc.Preview.Schedule();
      }
    }

    /// <summary>
    /// Zoom Extents frames all objects with 20 units of margin, with zoom allowed between 0.01 and
    /// the larger of 1 and the current zoom, so it never forces a zoom in past the current level.
    /// </summary>
    private void PopulateViewMenu(Document doc, PopulateContextMenuEventArgs e)
    {
      e.Menu.AddItem(Cmd.Create("Zoom Extents", "Zoom to see all objects on the canvas.",
        (_, __) =>
        {
          if (doc == null)
          {
            return;
          }

          var bounds = doc.Objects.AttributeBounds.AdjustSides(20f);
          Navigate(bounds, (0.01f, Math.Max(1f, Projection.Zoom)), Duration.Normal);
        }));
      e.Menu.AddItem(Cmd.Create("Zoom Selection", "Zoom to see all selected objects.",
        (_, __) =>
        {
          if (doc == null)
          {
            return;
          }

          // Starts empty, unions the bounds of selected attributes and selected wire shapes, and
          // finally pads the result by 20 units.
          var sel = RectangleF.Empty;
          foreach (var att in doc.Objects.AllAttributes)
          {
            if (!att.Owner.Selected)
            {
              continue;
            }
            if (sel.IsEmpty)
            {
              sel = att.Bounds;
            }
            else
            {
              sel.Union(att.Bounds);
            }
          }
          foreach (var wire in doc.Objects.SelectedWires)
          {
            var src = doc.Objects.FindParameter(wire.Source);
            var dst = doc.Objects.FindParameter(wire.Target);
            
            // Wires whose ends lack parameter attributes are skipped, because their shape cannot
            // be rebuilt.
            if (src.Attributes is not IParameterAttributes a0 || dst.Attributes is not IParameterAttributes a1)
            {
              continue;
            }

            var w = WireShape.Create(a0.Outlet, a1.Inlet);
            if (sel.IsEmpty)
            {
              sel = w.Bounds;
            }
            else
            {
              sel.Union(w.Bounds);
            }
          }

          sel = sel.AdjustSides(20f);
          Navigate(sel, (0.01f, Math.Max(1f, Projection.Zoom)), Duration.Normal);
        }));

      var item = new SubMenuItem
      {
        Text = "Named Views"
      };
      item.Items.Add(Cmd.Create("Add From Projection…", "Create a named view based on the current canvas projection.",
        (_, __) =>
        {
          // The suggested view name is the current time; the view stores the visible frame or the
          // selected instance ids.
          if (Dialogs.ShowEditBox("View Name", "Specify a new name.", DateTime.Now.ToLongTimeString(), false,
            out var res))
          {
            doc.NamedViews.Add(new NamedView(String.Empty, res, VisibleFrame));
          }
        }), 0);
      item.Items.Add(Cmd.Create("Add From Selection…", "Create a named view based on the currently selected objects.",
        (_, __) =>
        {
          if (Dialogs.ShowEditBox("View Name", "Specify a new name.", DateTime.Now.ToLongTimeString(), false,
            out var res))
          {
            doc.NamedViews.Add(new NamedView(String.Empty, res, doc.Objects.SelectedObjects.ToArray().Convert(o => o.InstanceId)));
          }
        }), 0).Enabled = doc.Objects.SelectedCount > 0;
      if (doc != null && doc.NamedViews.Count > 0)
      {
        item.Items.AddSeparator(0);
        var current = string.Empty;
        foreach (var view in doc.NamedViews.OrderedViews)
        {
          // Category labels are added whenever the category changes, ignoring case, as the loop
          // walks OrderedViews.
          if (!string.Equals(current, view.Category, StringComparison.OrdinalIgnoreCase))
          {
            current = view.Category;
            item.Items.AddLabel(current, null);
          }

          item.Items.Add(Cmd.Create(view.Name, $"Restore the '{view.Name}' named view.",
            (_, __) =>
            {
              if (view.ResolveRectangle(doc, out var rect))
              {
                Navigate(rect, (0.001f, 100f), Duration.Normal);
              }
            }), 0);
        }
      }

      e.Menu.Items.Add(item);
    }

    /// <summary>
    /// The dependency point is captured when the menu is built, so a new dependency lands where the
    /// menu was opened. Listen objects with a current dependency each get an entry that selects
    /// them alone and navigates to them.
    /// </summary>
    private void PopulateDependencyMenu(Document doc, PopulateContextMenuEventArgs e)
    {
      var pt = Map(e.MouseEvent.Location, CoordinateSystem.Control, CoordinateSystem.Content);

      e.Menu.AddItem(Cmd.Create("Add Dependency…", "Add a new dependency to another file.",
        (_, __) => doc?.Methods.AddDependency(pt, null))).Enabled = AllowedActions.AllowMakeObject;

      var submenu = new SubMenuItem { Text = "Dependencies" };
      var empty = true;

      if (doc != null)
      {
        foreach (var obj in doc.Objects.ActiveObjects)
        {
          if (obj is Listen l && l.CurrentDependency != null)
          {
            var nickname = l.DisplayName;
            var filename = Path.GetFileName(l.CurrentDependencyPath);
            var bounds = l.Attributes.Bounds.AdjustSides(20f);
            empty = false;
            submenu.Items.Add(Cmd.Create(nickname, $"Navigate to '{nickname}' which depends on '{filename}'.",
              (_, __) =>
              {
                doc?.Methods.DeselectAll();
                obj.Selection = ObjectSelection.Selected;
                Navigate(bounds, (1.0f, Math.Max(Projection.Zoom, 2.0f)), Duration.Normal);
              }), 0).Enabled = AllowPan;
          }
        }
      }

      if (empty)
      {
        submenu.Items.AddLabel("No Dependencies", "This document contains no file dependencies.");
      }

      e.Menu.Items.Add(submenu);

      // The graph item is enabled only when at least one dependency was listed.
      e.Menu.AddItem(Cmd.Create("Dependency Graph…", "Show a graph of the document dependencies.",
        (_, __) => doc?.Methods.ShowDependencyGraph())).Enabled = !empty;
    }

    #endregion

    /// <summary>
    /// Per-drag state. Ray and Hit are fixed at mouse-down; the mode and motion are recomputed on
    /// every move, and HasUndo makes sure one undo record is made per drag.
    /// </summary>
    private sealed class DragState
    {
      public DragState(DragRay ray, DragHit hit)
      {
        HasUndo = false;
        Ray = ray;
        Hit = hit;
        DragStarted = false;
      }

      public DragRay Ray { get; }

      public DragHit Hit { get; }

      public DraggingMode DragMode { get; set; }

      public Vector3d DragMotion { get; set; }

      public bool DragStarted { get; set; }

      public bool HasUndo { get; set; }
    }

    /// <summary>
    /// Rhino mouse callback used for direct dragging in viewports. Hover moves shoot rays on
    /// background tasks to show what would be picked, a left press resolves a hit, and moving with
    /// the button down translates the hit parameter's persistent data while motion guides are
    /// drawn.
    /// </summary>
    private sealed class ViewportMouseDragger : MouseCallback
    {
      /// <summary>
      /// Working data for clipping a guide line: ts holds six line parameters, four from the side
      /// frustum planes plus two padded ends.
      /// </summary>
      private struct FrustumClip
      {
        public Line line;
        public double[] ts;
        public DisplayPipeline display;
      }
      private Guid _hintView;
      private Curve[] _hintCurves;
      private Point3d[] _hintPoints;
      private DragPickingMode _hintMode;
      private CancellationTokenSource _hintCancellation = null;
      private bool _hintDrawHandlerAttached = false;

      public ViewportMouseDragger(Canvas canvas)
      {
        Enabled = true;

        Canvas = canvas;
        PickMode = DragPickingMode.Default;
        DragMode = DraggingMode.Default;
      }

      /// <summary>
      /// Disabling first clears the hover hints through ResolveDragHints with a null event.
      /// </summary>
      public new bool Enabled
      {
        get => base.Enabled;
        set
        {
          if (value == Enabled)
          {
            return;
          }
          if (value == false)
          {
            ResolveDragHints(null, CancellationToken.None);
          }
          base.Enabled = value;
        }
      }

      private Canvas Canvas { get; }

      public DraggingMode DragMode { get; set; }

      public DragPickingMode PickMode { get; set; }

      /// <summary>
      /// A Default pick mode is resolved from the modifiers: Control gives SubObject, otherwise
      /// Shift gives AllObjects, and neither gives OneObject. An explicit mode is used as it is.
      /// </summary>
      public DragPickingMode ResolvePickMode(bool shift, bool control)
      {
        var pick = PickMode;
        if (pick == DragPickingMode.Default)
        {
          pick = DragPickingMode.OneObject;
          if (control)
          {
            pick = DragPickingMode.SubObject;
          }
          else if (shift)
          {
            pick = DragPickingMode.AllObjects;
          }
        }

        return pick;
      }

      #region hints

      protected override void OnMouseDown(MouseCallbackEventArgs e)
      {
        OnMouseDownBeginDrag(e);
      }

      /// <summary>
      /// Hover moves with no button update hints for the hovered viewport. Moves with the drag
      /// button drive the drag; moves with other buttons are ignored.
      /// </summary>
      protected override void OnMouseMove(MouseCallbackEventArgs e)
      {
        _hintView = default;

        if (e.MouseButton == MouseButton.None)
        {
          _hintView = e.View.ActiveViewportID;
          OnMouseMoveHinting(e);
          return;
        }

        if (e.MouseButton == DragButton)
        {
          OnMouseMoveDrag(e);
        }
      }

      /// <summary>
      /// Releasing the drag button ends the drag, removes the motion guides, refreshes the hover
      /// hints and redraws the document.
      /// </summary>
      protected override void OnMouseUp(MouseCallbackEventArgs e)
      {
        if (e.MouseButton == DragButton)
        {
          State = null;
          DisplayPipeline.PostDrawObjects -= DrawMotionPipeline;
          _hintView = e.View.ActiveViewportID;
          OnMouseMoveHinting(e);
          RhinoDoc.ActiveDoc.Redraw(true, true, true, false);
        }
      }

      /// <summary>
      /// Each hover cancels and disposes the previous hint job before starting a new one. While a
      /// Rhino get is running, hints are cleared instead.
      /// </summary>
      private void OnMouseMoveHinting(MouseCallbackEventArgs e)
      {
        if (_hintCancellation != null)
        {
          _hintCancellation.Cancel();
          _hintCancellation.Dispose();
          _hintCancellation = null;
        }

        if (e == null || RhinoGet.InGet(RhinoDoc.ActiveDoc))
        {
          _hintMode = DragPickingMode.Default;
          _hintView = Guid.Empty;
          _hintCurves = null;
          _hintPoints = null;
          return;
        }

        _hintCancellation = new CancellationTokenSource();
        Task.Run(() => ResolveDragHints(e, _hintCancellation.Token));
      }

      /// <summary>
      /// Runs on a worker task and checks for cancellation before and after shooting the ray, so
      /// stale results are dropped. curves and points hold arrays of different types, so
      /// ReferenceEquals is true only when both are null. That means a miss clears the hints and
      /// redraws only when hints were shown.
      /// </summary>
      private void ResolveDragHints(MouseCallbackEventArgs e, CancellationToken token)
      {
        if (token.IsCancellationRequested)
        {
          return;
        }

        var doc = Canvas.Document;
        if (doc == null || e == null)
        {
          _hintCurves = null;
          _hintPoints = null;
          _hintMode = DragPickingMode.Default;
          return;
        }

        var mode = ResolvePickMode(e.ShiftKeyDown, e.CtrlKeyDown);
        var ray = new DragRay(e.View.ActiveViewport, CreateViewLine(e), mode);

        var attempt = doc.Objects.ShootRay(ray, token, out var hit);
        if (token.IsCancellationRequested)
        {
          return;
        }

        if (!attempt)
        {
          if (!ReferenceEquals(_hintCurves, _hintPoints))
          {
            _hintCurves = null;
            _hintPoints = null;
            _hintMode = DragPickingMode.Default;
            if (_hintDrawHandlerAttached)
            {
              _hintDrawHandlerAttached = false;
              DisplayPipeline.PostDrawObjects -= DrawHintsPipeline;
            }
            // The redraw is marshalled to the UI thread through the application Invoke.
            Application.Instance.Invoke(e.View.Redraw);
          }
        }
        else
        {
          _hintPoints = hit.ShapePoints;
          _hintCurves = hit.ShapeCurves;
          _hintMode = ray.PickMode;
          if (!_hintDrawHandlerAttached)
          {
            _hintDrawHandlerAttached = true;
            DisplayPipeline.PostDrawObjects += DrawHintsPipeline;
          }
          Application.Instance.Invoke(e.View.Redraw);
        }
      }

      /// <summary>
      /// Draws only in the viewport last hovered and not during a get. Indigo marks a one-object
      /// pick, pink a sub-object pick and lime an all-objects pick. Depth testing is off so the
      /// hints show through other geometry.
      /// </summary>
      private void DrawHintsPipeline(object sender, DrawEventArgs e)
      {
        if (e.Viewport.Id == _hintView)
        {
          if (RhinoGet.InGet(e.RhinoDoc))
          {
            return;
          }

          var col = OpenColor.Indigo6.ToGdi();
          if (_hintMode == DragPickingMode.SubObject)
          {
            col = OpenColor.Pink7.ToGdi();
          }
          else if (_hintMode == DragPickingMode.AllObjects)
          {
            col = OpenColor.Lime8.ToGdi();
          }
          e.Display.PushDepthTesting(false);
          e.Display.PushDepthWriting(true);

          var pts = _hintPoints;
          if (!pts.IsNullOrEmpty())
          {
            foreach (var p in pts)
            {
              e.Display.DrawPoint(p, PointStyle.RoundSimple, col, col, 5f, 0f, 0f, 0f, true, true);
            }
          }

          var crv = _hintCurves;
          if (!crv.IsNullOrEmpty())
          {
            foreach (var c in crv)
            {
              e.Display.DrawCurve(c, col, 5);
            }
          }

          e.Display.PopDepthTesting();
          e.Display.PopDepthWriting();
        }
      }
      
      #endregion

      #region drag management

      public MouseButton DragButton => MouseButton.Left;

      /// <summary>
      /// Begins a drag only for a left press with a document and no running get, and only when the
      /// ray hits something. The handler is removed before it is added so that it is never attached
      /// twice.
      /// </summary>
      private bool OnMouseDownBeginDrag(MouseCallbackEventArgs e)
      {
        if (Canvas.Document == null)
        {
          return false;
        }

        if (e.MouseButton != DragButton)
        {
          return false;
        }

        if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
        {
          return false;
        }

        State = ResolveDragHit(e);
        if (State == null)
        {
          return false;
        }

        DisplayPipeline.PostDrawObjects -= DrawMotionPipeline;
        DisplayPipeline.PostDrawObjects += DrawMotionPipeline;

        return true;
      }

      private DragState State { get; set; }

      /// <summary>
      /// Shoots the same kind of ray as the hover hints, but synchronously and without
      /// cancellation, and returns null on a miss.
      /// </summary>
      private DragState ResolveDragHit(MouseCallbackEventArgs e)
      {
        var doc = Canvas.Document;
        if (doc == null || e == null)
        {
          _hintCurves = null;
          _hintPoints = null;
          return null;
        }

        var mode = ResolvePickMode(e.ShiftKeyDown, e.CtrlKeyDown);
        var ray = new DragRay(e.View.ActiveViewport, CreateViewLine(e), mode);

        var hit = doc.Objects.ShootRay(ray, CancellationToken.None, out var res);
        if (!hit)
        {
          return null;
        }

        if (res == null)
        {
          return null;
        }

        return new DragState(ray, res);
      }

      /// <summary>
      /// Control gives Normal (along the construction plane normal), Shift gives Ortho, and neither
      /// gives Planar. This is re-evaluated on each move, so the modifiers can change mid-drag.
      /// </summary>
      private DraggingMode ResolveDragMode(MouseCallbackEventArgs e, DraggingMode mode)
      {
        if (mode == DraggingMode.Default)
        {
          if (e.CtrlKeyDown)
          {
            return DraggingMode.Normal;
          }
          if (e.ShiftKeyDown)
          {
            return DraggingMode.Ortho;
          }

          return DraggingMode.Planar;
        }

        return mode;
      }

      /// <summary>
      /// The motion is measured from the original hit point. DragOneObject and DragAllObjects both
      /// transform the tree captured at hit time, so each move replaces the previous offset instead
      /// of adding to it. A change is followed by a delayed expiry of the hit object, then the
      /// viewports redraw and Rhino's own handling of the move is cancelled.
      /// </summary>
      private void OnMouseMoveDrag(MouseCallbackEventArgs e)
      {
        var state = State;
        if (state == null)
        {
          return;
        }

        EnsureUndo(state);

        state.DragMode = ResolveDragMode(e, DraggingMode.Default);
        state.DragMotion = CreateDragMotion(e, state.DragMode);

        var changed = false;
        switch (state.Ray.PickMode)
        {
          case DragPickingMode.SubObject:
            changed = DragSubObject(state);
            break;

          case DragPickingMode.OneObject:
            changed = DragOneObject(state);
            break;

          case DragPickingMode.AllObjects:
            changed = DragAllObjects(state);
            break;
        }

        if (changed)
        {
          if (state.Hit.Object is IDocumentObject obj)
          {
            obj.Document?.Solution.DelayedExpire(obj);
          }
        }

        RhinoDoc.ActiveDoc.Redraw(true, true, true, false);
        e.Cancel = true;
      }

      /// <summary>
      /// Records the parameter's persistent data once, before the first change, with a label that
      /// names the pick mode.
      /// </summary>
      private void EnsureUndo(DragState state)
      {
        if (state.HasUndo)
        {
          return;
        }

        state.HasUndo = true;
        if (state.Hit.Object is IParameter p)
        {
          var dec = new VerbNoun("Drag", "Shape");
          switch (state.Ray.PickMode)
          {
            case DragPickingMode.SubObject:
              dec = new VerbNoun("Drag", "Shape Fragment");
              break;

            case DragPickingMode.AllObjects:
              dec = new VerbNoun("Drag", "Shapes");
              break;
          }
          p.AddUndoRecord(dec, new PersistentDataAction(p));
        }
      }

      private bool DragSubObject(DragState state)
      {
        return state.Hit.Object.DragShape(state.DragMotion, state.Hit);
      }

      /// <summary>
      /// Translates only the item at the hit site, taken from the original tree, and writes it into
      /// the current data. A failed or empty transform writes the current data back unchanged. Any
      /// parameter returns true.
      /// </summary>
      private bool DragOneObject(DragState state)
      {
        if (state.Hit.Object is IParameter p)
        {
          var data = p.PersistentDataWeak;
          var pear = state.Hit.Tree.Pears[state.Hit.Site];
          TypeAssistantServer.Transform(pear, Transform.Translation(state.DragMotion), out pear);
          if (pear != null && !pear.IsEmpty)
          {
            data = data.WithSite(state.Hit.Site, pear);
          }

          p.PersistentDataWeak = data;
          return true;
        }

        return false;
      }

      /// <summary>
      /// Translates every non-empty item of the original tree. Items that cannot be transformed
      /// keep their original value, and the tree is rebuilt with the same paths.
      /// </summary>
      private bool DragAllObjects(DragState state)
      {
        if (state.Hit.Object is IParameter p)
        {
          var xform = Transform.Translation(state.DragMotion);
          var original = state.Hit.Tree;
          var twigs = original.AllTwigs.ToArrayUnsafe();
          for (var i = 0; i < twigs.Length; i++)
          {
            var pears = twigs[i].ToPearArray(ToArrayMethod.Always);
            for (var j = 0; j < pears.Length; j++)
            {
              var pear = pears[j];
              if (pear.IsEmpty)
              {
                continue;
              }
              if (TypeAssistantServer.Transform(pear, xform, out pear))
              {
                pears[j] = pear;
              }
            }

            twigs[i] = Garden.ITwigFromPears(pears);
          }

          original = Garden.ITreeFromITwigs(original.Paths, twigs);
          p.PersistentDataWeak = original;
          return true;
        }

        return false;
      }

      #endregion

      #region drawing

      /// <summary>
      /// Draws the guide that matches the current dragging mode, without depth testing so it stays
      /// visible.
      /// </summary>
      private void DrawMotionPipeline(object sender, DrawEventArgs e)
      {
        var state = State;
        if (state == null)
        {
          return;
        }

        e.Display.PushDepthTesting(false);
        e.Display.PushDepthWriting(true);

        switch (state.DragMode)
        {
          case DraggingMode.Planar:
            DrawPlanarHint(e.Display, state);
            break;

          case DraggingMode.Ortho:
            DrawOrthoHint(e.Display, state);
            break;

          case DraggingMode.Normal:
            DrawNormalHint(e.Display, state);
            break;
        }

        e.Display.PopDepthTesting();
        e.Display.PopDepthWriting();
      }

      /// <summary>
      /// A single segment from the hit point along the drag vector; nothing is drawn for a tiny
      /// motion.
      /// </summary>
      private void DrawOrthoHint(DisplayPipeline display, DragState state)
      {
        Point3d p0 = state.Hit.PointOnShape;
        var v = state.DragMotion;
        if (v.IsTiny())
        {
          return;
        }

        DrawLine(display, new Line(p0, v), OpenColor.Blue9);
      }

      private void DrawNormalHint(DisplayPipeline display, DragState state)
      {
        var p0 = state.Hit.PointOnShape;
        var v = state.DragMotion;
        if (v.IsTiny())
        {
          return;
        }

        DrawLine(display, new Line(p0, v), OpenColor.Blue9);
      }

      /// <summary>
      /// Draws an L in the construction plane: first along its u axis, then along v. A start at
      /// (0,0) and an end at (3,4) give the segments (0,0)–(3,0) and (3,0)–(3,4).
      /// </summary>
      private void DrawPlanarHint(DisplayPipeline display, DragState state)
      {
        var p0 = state.Hit.PointOnShape;
        var v = state.DragMotion;
        var p = state.Ray.CPlane;
        p.ClosestParameter(p0, out var a0, out var b0);
        p.ClosestParameter(p0 + v, out var a1, out var b1);
        DrawLine(display, new Line(p.PointAt(a0, b0), p.PointAt(a1, b0)), OpenColor.Blue9);
        DrawLine(display, new Line(p.PointAt(a1, b0), p.PointAt(a1, b1)), OpenColor.Blue9);
      }

      /// <summary>
      /// Intersects the guide's infinite line with the four side planes of the frustum, using 10000
      /// for parallel planes, sorts the hits and pads the ends by 1000. The first span whose
      /// midpoint is visible is drawn dashed, so the line's extension across the view appears, and
      /// the real segment is drawn solid on top.
      /// </summary>
      private void DrawLine(DisplayPipeline display, Line line, Color colour, bool drawText = false)
      {
        var a = default(FrustumClip);
        a.line = line;
        a.display = display;
        a.display.Viewport.GetFrustumBottomPlane(out var frustumBottom);
        a.display.Viewport.GetFrustumTopPlane(out var frustumTop);
        a.display.Viewport.GetFrustumLeftPlane(out var frustumLeft);
        a.display.Viewport.GetFrustumRightPlane(out var frustumRight);
        a.ts = new double[6];
        IntersectFrustumPlane(frustumBottom, 1, ref a);
        IntersectFrustumPlane(frustumTop, 2, ref a);
        IntersectFrustumPlane(frustumLeft, 3, ref a);
        IntersectFrustumPlane(frustumRight, 4, ref a);
        Array.Sort(a.ts, 1, 4);
        a.ts[0] = a.ts[1] - 1000;
        a.ts[5] = a.ts[4] + 1000;

        var seg = a.line;
        for (var i = 0; i < 5; i++)
        {
          if (TryGetVisibleSegment(i, out seg, ref a))
          {
            DrawDash(a.display, seg.From, seg.To, colour);
            break;
          }
        }
        DrawSolid(a.display, a.line.From, a.line.To, colour);
      }

      /// <summary>
      /// Dashes of 8 on and 8 off are measured in screen units, because PatternLengthInWorldUnits
      /// is false. Near-zero lengths are skipped.
      /// </summary>
      private void DrawDash(DisplayPipeline display, Point3d a, Point3d b, Color colour)
      {
        if (a.DistanceTo(b) < 0.0001)
        {
          return;
        }

        var pen = new DisplayPen
        {
          Color = colour.ToGdi(),
          Thickness = 3f
        };
        pen.SetPattern(new[] { 8f, 8f });
        pen.PatternLengthInWorldUnits = false;
        display.DrawCurve(new LineCurve(a, b), pen);
      }

      private void DrawSolid(DisplayPipeline display, Point3d a, Point3d b, Color colour)
      {
        if (a.DistanceTo(b) < 0.0001)
        {
          return;
        }

        var pen = new DisplayPen
        {
          Color = colour.ToGdi(),
          Thickness = 4f
        };
        display.DrawCurve(new LineCurve(a, b), pen);
      }

      private static void IntersectFrustumPlane(Plane p, int i, ref FrustumClip a)
      {
        if (Intersection.LinePlane(a.line, p, out var t))
        {
          a.ts[i] = t;
        }
        else
        {
          a.ts[i] = 10000;
        }
      }

      /// <summary>
      /// Tests the midpoint of span i, between ts[i] and ts[i + 1], for visibility and returns that
      /// whole span when it is visible.
      /// </summary>
      private static bool TryGetVisibleSegment(int i, out Line segment, ref FrustumClip a)
      {
        var t = 0.5 * a.ts[i] + 0.5 * a.ts[i + 1];
        var p = a.line.PointAt(t);
        if (a.display.Viewport.IsVisible(p))
        {
          segment = new Line(a.line.PointAt(a.ts[i]), a.line.PointAt(a.ts[i + 1]));
          return true;
        }

        segment = default;
        return false;
      }
      #endregion

      #region shared resources

      /// <summary>
      /// Turns the mouse pixel into a world line and trims it to the frustum's near and far planes,
      /// returning it from near to far.
      /// </summary>
      private static Line CreateViewLine(MouseCallbackEventArgs e)
      {
        var v = e.View.ActiveViewport;
        Line view = e.View.ActiveViewport.ClientToWorld(e.ViewportPoint);
        v.GetFrustumFarPlane(out var far);
        v.GetFrustumNearPlane(out var near);
        Intersection.LinePlane(view, far, out var far0);
        Intersection.LinePlane(view, near, out var near0);
        var p4 = view.PointAt(far0);
        var p3 = view.PointAt(near0);
        return new Line(p3, p4);
      }
      
      /// <summary>
      /// Planar and Ortho moves intersect the view line with the construction plane moved to the
      /// hit point on the ray. Ortho keeps the distance but rounds the in-plane angle to a multiple
      /// of the Rhino ortho angle. Normal finds the closest points between the view line and the
      /// plane normal through the hit point. A parallel case returns zero motion.
      /// </summary>
      private Vector3d CreateDragMotion(MouseCallbackEventArgs e, DraggingMode mode)
      {
        var line = CreateViewLine(e);
        switch (mode)
        {
          case DraggingMode.Default:
          case DraggingMode.Planar:
          case DraggingMode.Ortho:
            var plane = State.Ray.CPlane;
            plane.Origin = State.Hit.PointOnRay;
            if (!Intersection.LinePlane(line, plane, out var tp))
            {
              return Vector3d.Zero;
            }

            var destination = line.PointAt(tp);
            if (mode == DraggingMode.Ortho)
            {
              plane.ClosestParameter(destination, out var d1u, out var d1v);
              var a = Math.Atan2(d1v, d1u);
              var originp = plane.Origin;
              var lenp = originp.DistanceTo(destination);
              var angleTolp = Rhino.ApplicationSettings.ModelAidSettings.OrthoAngle;
              a = Math.Round(a / angleTolp) * angleTolp;
              destination = plane.PointAt(lenp * Math.Cos(a), lenp * Math.Sin(a));
            }
            return destination - plane.Origin;

          case DraggingMode.Normal:
            var start = State.Hit.PointOnShape;
            var normalplane = State.Ray.CPlane;
            var normal = new Line(start, normalplane.Normal);
            if (!Intersection.LineLine(line, normal, out var tl, out var tn, 0, false))
            {
              return Vector3d.Zero;
            }

            return normal.PointAt(tn) - normal.From;
        }

        return Vector3d.Zero;
      }
      #endregion
    }
  }
}
