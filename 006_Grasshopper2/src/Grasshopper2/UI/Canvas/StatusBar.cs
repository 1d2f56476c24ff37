/*
 * Draws and runs the status strip along the bottom of the canvas. It shows the current document's
 * name, the threading and solver controls, the solution state and a progress bar on the left, and
 * the display, snapping, dragging and error/warning controls on the right. PerformLayout computes
 * one rectangle per field. Drawing, hover highlighting, dwell tooltips and click handling all
 * hit-test against those same rectangles, so layout must run before any of them. The bar follows
 * the canvas's current document, moving its solution event handlers to each new document and
 * rebuilding the error and warning lists from that document's objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Runtime;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Colour;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Forms;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Sparkles;
using Grasshopper2.UI.Tooltip;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Parallel;
using Point = Eto.Drawing.Point;
using Skin = Grasshopper2.UI.Skinning.Skin;

namespace Grasshopper2.UI.Canvas;

/// <summary>
/// Displays the state and progress of the canvas, including the currently active solution state.
/// </summary>
public sealed class StatusBar : FlexControl
  {

  /// <summary>
  /// Icons are resolved once per instance and drawn into the layout boxes on every paint; the
  /// tooltips reuse them.
  /// </summary>
  private readonly Grasshopper2.UI.Icon.IIcon _thread = AbstractIcon.FromName( "StatusThread" );
  private readonly Grasshopper2.UI.Icon.IIcon _solver = AbstractIcon.FromName( "StatusSolver" );
  private readonly Grasshopper2.UI.Icon.IIcon _stateExpired = AbstractIcon.FromName( "StatusExpired" );
  private readonly Grasshopper2.UI.Icon.IIcon _stateRunning = AbstractIcon.FromName( "StatusRunning" );
  private readonly Grasshopper2.UI.Icon.IIcon _stateCompleted = AbstractIcon.FromName( "StatusCompleted" );
  private readonly Grasshopper2.UI.Icon.IIcon _stateCancelled = AbstractIcon.FromName( "StatusCancelled" );
  private readonly Grasshopper2.UI.Icon.IIcon _stateFaulted = AbstractIcon.FromName( "StatusFaulted" );

  /// <summary>
  /// Linear RGB gradient with grips at 0, 4, 8 and 16, running from faint text colour through
  /// stronger text colour and orange to red.
  /// </summary>
  private readonly Types.Colour.Gradient _fadeTotal = new GripGradient( Progression.Linear, Space3.Rgb, new[] { new GradientGrip( 0, SystemColors.ControlText.WithA( 0.3f ) ), new GradientGrip( 4, SystemColors.ControlText.WithA( 0.8f ) ), new GradientGrip( 8, OpenColor.Orange9 ), new GradientGrip( 16, OpenColor.Red9 ) } );

  private readonly Grasshopper2.UI.Icon.IIcon _snapCanvas = AbstractIcon.FromName( "StatusSnap" );

  private readonly Grasshopper2.UI.Icon.IIcon _dragShapes = AbstractIcon.FromName( "StatusDrag" );

  private readonly Grasshopper2.UI.Icon.IIcon _display = AbstractIcon.FromName( "StatusPreview" );

  private readonly Grasshopper2.UI.Icon.IIcon _displayWire = AbstractIcon.FromName( "StatusPreviewWire" );

  private readonly Grasshopper2.UI.Icon.IIcon _displayMesh = AbstractIcon.FromName( "StatusPreviewMesh" );

  /// <summary>
  /// The solution most recently reported as started; its Phase picks the state icon, the state
  /// tooltip, the click action and the progress bar style.
  /// </summary>
  private Solution _solution;
  /// <summary>
  /// Opacity of the progress bar, animated between 0 and 1 over SolutionFadeDuration so the bar
  /// fades in and out.
  /// </summary>
  private Animated<float> _solutionUx;

  /// <summary>
  /// Set when a solution starts and reset to MinValue when that same solution stops, completes,
  /// cancels or faults; MinValue means nothing is running.
  /// </summary>
  private DateTime _solutionStart = DateTime.MinValue;
  /// <summary>
  /// Each error and warning is paired with the object that reported it, so menu items can navigate
  /// to it; both arrays are null after a wipe.
  /// </summary>
  private (IDocumentObject Object, Message Message)[] _fail;
  private (IDocumentObject Object, Message Message)[] _warn;

  /// <summary>
  /// Tint strength of the message counter, 1 while any error or warning exists and 0 otherwise; the
  /// two count animations let the shown numbers count up or down.
  /// </summary>
  private Animated<float> _failUx = Animators.Finished( 0.0f, Grasshopper2.UI.Animation.Duration.Normal, Grasshopper2.UI.Animation.Motion.Linear );
  private Animated<int> _failCountUx = Animators.Finished( 0, Grasshopper2.UI.Animation.Duration.Normal, Grasshopper2.UI.Animation.Motion.Linear );
  private Animated<int> _warnCountUx = Animators.Finished( 0, Grasshopper2.UI.Animation.Duration.Normal, Grasshopper2.UI.Animation.Motion.Linear );

  /// <summary>
  /// A solution must run for longer than this before the progress bar is asked to appear, so short
  /// solutions cause no flicker.
  /// </summary>
  private static readonly TimeSpan SolutionGraceDelay = TimeSpan.FromMilliseconds( 200 );
  private static readonly TimeSpan SolutionFadeDuration = TimeSpan.FromMilliseconds( 800 );


  /// <summary>
  /// Field currently outlined under the mouse; Empty means no outline.
  /// </summary>
  private RectangleF _hover;
  /// <summary>
  /// Kept so at most one snap settings window and one analysis window are open; each is cleared
  /// when its window closes.
  /// </summary>
  private Form _snapSettingsForm;
  private Form _parallelAnalysisForm;
  /// <summary>
  /// Shared by every status bar and built on first use by ErrorImage and WarningImage.
  /// </summary>
  private static Image _errorImage;
  private static Image _warningImage;



  /// <summary>
  /// Initializes a new instance of the <see cref="StatusBar"/> class. 
  /// </summary>
  public StatusBar( Editor editor )
    {
    // Both the editor and its canvas are required, because the handlers below read the canvas and
    // its document throughout.
    Editor = editor ?? throw new ArgumentNullException( nameof( editor ) );
    Canvas = editor.Canvas ?? throw new ArgumentNullException( nameof( Canvas ) );
    Canvas.DocumentChanged += DocumentChangedHandler;
    Canvas.DocumentModified += DocumentModifiedHandler;
    Document = Canvas.Document;
    // The lists are built before the first paint so the counter is correct at once.
    UpdateTestWarnFailLists();
    // The document already on the canvas gets the solution handlers DocumentChangedHandler attaches.
    if ( Document != null )
      {
      Document.Solution.SolutionStarted += SolutionStartedHandler;
      Document.Solution.SolutionStopped += SolutionStoppedHandler;
      Document.Solution.SolutionCompleted += SolutionCompletedHandler;
      Document.Solution.SolutionFaulted += SolutionExceptionHandler;
      Document.Solution.SolutionCancelled += SolutionCancelledHandler;
      }

    // The strip is a fixed control, so the canvas-style pan, zoom and drop behaviour of
    // FlexControl is turned off.
    AllowPan = false;
    AllowZoom = false;
    AllowDrop = false;

    Draw += DrawHandler;
    // The right-hand fields are placed relative to Width, so every resize needs a new layout.
    SizeChanged += (_, __) => PerformLayout();

    // The solver field is masked while solutions are disabled, so a change to that flag must
    // repaint.
    SolutionServer.EnabledChanged += ( _, __ ) => this.InvalidateSafe();

    MouseDown += MouseDownHandler;
    MouseMove += MouseMoveHandler;
    MouseLeave += MouseLeaveHandler;
    MouseDwell += MouseDwellHandler;
    KeyDown += KeyDownHandler;
    // Typed text is passed to the canvas, but only when this bar is the one the editor instance
    // currently uses.
    TextInput += ( _, e ) => { if ( Editor.Instance?.StatusBar == this ) Editor.Instance.Canvas.HandleTextInput( e ); };


    _solution = null;
    // The animation starts finished at 0, so no progress bar is shown until a solution has run
    // past the grace delay.
    _solutionUx = Animated<float>.CreateFinished( 0.0f, SolutionFadeDuration, Grasshopper2.UI.Animation.Motion.Linear, Interpolators.Interpolate);
    // Height 22 leaves room for the 20 pixel fields at Y = 1 below the top separator line.
    Height = 22;

    Settings.CanvasSnapToObjects.Changed += ( _, __ ) => base.Invalidate();

    // A change to any threading setting makes the thread count be worked out again.
    Settings.MultiThreading.Changed += ( _, __ ) => Settings.ReevaluateThreadCount();
    Settings.IntenseThreads.Changed += ( _, __ ) => Settings.ReevaluateThreadCount();
    Settings.BalancedThreads.Changed += ( _, __ ) => Settings.ReevaluateThreadCount();
    Settings.ReducedThreads.Changed += ( _, __ ) => Settings.ReevaluateThreadCount();

    // The file display mode sets the width of FileBox, and every other left-hand field is placed
    // after it.
    Settings.MultiFileUi.Changed += ( _, __ ) => { PerformLayout(); Invalidate(); };
    }

  private Editor Editor { get; }

  public Canvas Canvas { get; }

  public Document Document { get; private set; }

  private void DocumentChangedHandler( object sender, EventArgs e )
    {
    var newDocument = Canvas.Document;
    // Repeated notifications for the same document do nothing.
    if ( Document == newDocument ) return;

    // When the incoming state has viewport dragging on and the outgoing document did not, an arrow
    // notice is added at the drag field to point it out.
    if ( !(Document?.ViewportDragging ?? false) && Canvas.ViewportDragging )
      {
      Canvas.AddSparkle( new NoticeSparkle( NoticeType.ArrowDown, DragNoticeLocation, false, Skin.Current.Canvas.Edge ) );
      }

    // Handlers are moved from the old solution to the new one, so events from a document no longer
    // shown cannot change this bar.
    if ( Document != null )
      {
      Document.Solution.SolutionStarted -= SolutionStartedHandler;
      Document.Solution.SolutionStopped -= SolutionStoppedHandler;
      Document.Solution.SolutionCompleted -= SolutionCompletedHandler;
      Document.Solution.SolutionFaulted -= SolutionExceptionHandler;
      Document.Solution.SolutionCancelled -= SolutionCancelledHandler;
      }

    if ( newDocument != null )
      {
      newDocument.Solution.SolutionStarted += SolutionStartedHandler;
      newDocument.Solution.SolutionStopped += SolutionStoppedHandler;
      newDocument.Solution.SolutionCompleted += SolutionCompletedHandler;
      newDocument.Solution.SolutionFaulted += SolutionExceptionHandler;
      newDocument.Solution.SolutionCancelled += SolutionCancelledHandler;
      }

    // Forgetting the old solution makes the state field show blank until the new document's
    // solution starts.
    _solution = null;
    _solutionStart = DateTime.MinValue;
    Document = newDocument;
    UpdateTestWarnFailLists();
    PerformLayout();
    this.InvalidateSafe();
    }

  /// <summary>
  /// Passed as a delegate, so the notice follows the drag field's current position; while layout
  /// has hidden that field it returns a point far off screen.
  /// </summary>
  private PointF DragNoticeLocation()
    {
    return DragBox.IsEmpty
        ? new PointF( -1000, -1000 )
        : new PointF( DragBox.MiddleX, Canvas.Height - 2 );
    }

  /// <summary>
  /// An edit can change the document's display text and therefore the width of the file field.
  /// </summary>
  private void DocumentModifiedHandler( object sender, EventArgs e )
    {
    PerformLayout();
    this.InvalidateSafe();
    }


  private void SolutionStartedHandler( object sender, SolutionEventArgs e )
    {
    _solution = e.Solution;
    // The start time drives the grace delay in DrawProgressField.
    _solutionStart = DateTime.UtcNow;
    this.InvalidateSafe();
    }

  private void SolutionStoppedHandler( object sender, SolutionEventArgs e )
    {
    // Ending events from another solution object are ignored, so an older run cannot clear the
    // timer of a newer one.
    if ( ReferenceEquals( _solution, e.Solution ) )
      {
      _solutionStart = DateTime.MinValue;
      }

    // Of the solution handlers, only this one rebuilds the error and warning lists.
    UpdateTestWarnFailLists();
    this.InvalidateSafe();
    }

  private void SolutionCompletedHandler( object sender, SolutionEventArgs e )
    {
    if ( ReferenceEquals( _solution, e.Solution ) )
      {
      _solutionStart = DateTime.MinValue;
      }

    this.InvalidateSafe();
    }

  private void SolutionCancelledHandler( object sender, SolutionEventArgs e )
    {
    if ( ReferenceEquals( _solution, e.Solution ) )
      {
      _solutionStart = DateTime.MinValue;
      }

    this.InvalidateSafe();
    }

  private void SolutionExceptionHandler( object sender, SolutionExceptionEventArgs e )
    {
    if ( ReferenceEquals( _solution, e.Solution ) )
      {
      _solutionStart = DateTime.MinValue;
      }

    this.InvalidateSafe();
    }





  /// <summary>
  /// Zero is fed into each animation, so the tint and counts animate back to nothing instead of
  /// jumping.
  /// </summary>
  private void WipeTestWarnFailLists()
    {
    _warn = null;
    _fail = null;

    _failUx += 0f;
    _warnCountUx += 0;
    _failCountUx += 0;
    }

  private void UpdateTestWarnFailLists()
    {
    var document = Document;
    var objects = document?.Objects;
    // With no document, or a document with no objects, the lists are cleared rather than built.
    if ( objects is null || objects.Count == 0 )
      {
      WipeTestWarnFailLists();
      return;
      }

    var warnings = new List<(IDocumentObject Object, Message Message)>();
    var failures = new List<(IDocumentObject Object, Message Message)>();

    // Every error and every warning becomes its own entry; objects with no state, data or message
    // set add nothing.
    foreach ( var obj in objects.PrimaryAndSecondary )
      {
      var data = obj.State?.Data;
      var messages = data?.Messages;

      if ( messages != null )
        {
        foreach ( var e in messages.Errors )
          failures.Add( (obj, e) );
        foreach ( var w in messages.Warnings )
          warnings.Add( (obj, w) );
        }
      }

    _fail = failures.ToArray();
    _warn = warnings.ToArray();

    // For example, 2 errors and 3 warnings send the counts toward 2 and 3 and the tint toward 1;
    // no messages send the tint toward 0.
    _failCountUx += failures.Count;
    _warnCountUx += warnings.Count;
    _failUx += (failures.Count + warnings.Count) != 0 ? 1.0f : 0f;
    }







  private void MouseDwellHandler( object sender, MouseDwellEventArgs e )
    {
    // Fields are tested in a fixed order and the first one under the pointer gives the tooltip;
    // the same order is used by the move and click handlers.
    if ( DisplayBox.Contains( e.ControlPoint ) )
      {
      Frame.Show( _display, "Display", "Enable or disable the display of the current document.", false );
      }
    else if ( DisplayWireBox.Contains( e.ControlPoint ) )
      {
      Frame.Show( _displayWire, "Display Wires", "Enable or disable the inclusion of wire elements in the display.", false );
      }
    else if ( DisplayMeshBox.Contains( e.ControlPoint ) )
      {
      Frame.Show( _displayMesh, "Display Meshes", "Enable or disable the inclusion of shaded mesh elements in the display.", false );
      }
    else if ( SnapBox.Contains( e.ControlPoint ) )
      {
      string action;
      if ( Settings.CanvasSnapToObjects ) action = "Disable"; else action = "Enable";
      // The verb names what a click would do, based on the current snap setting.
      Frame.Show( _snapCanvas, "Snap Objects", $"{action} layout guides while dragging or resizing objects. Press 'S' to toggle during dragging and resizing. Right click to open layout settings.", false );
      }
    else if ( DragBox.Contains( e.ControlPoint ) )
      {
      // The elevator gesture uses Option on macOS and Ctrl elsewhere.
      var gestures = new[]
          {
          new LazyStrings( "Drag one shape", "LMB" ),
          new LazyStrings( "Drag all shapes", "Shift+LMB" ),
          new LazyStrings( "Elevator mode", HostUtils.RunningOnOSX ? "Option+LMB" : "Ctrl+LMB" ),
          };
      if ( Canvas.ViewportDragging )
        Frame.Show( _dragShapes, "Drag Shapes", "Disable viewport dragging.", gestures, false );
      else
        Frame.Show( _dragShapes, "Drag Shapes", "Enable viewport dragging of shapes in persistent data.", gestures, false );
      }

    else if ( FailBox.Contains( e.ControlPoint ) )
      {
      ShowFailureTooltip();
      }
    else if ( FileBox.Contains( e.ControlPoint ) )
      {
      // Zero and one files get fixed titles; larger counts are written as English words.
      var title = Editor.Documents.Count switch
        {
        0 => "No Loaded Files",
        1 => "One Loaded file.",
        _ => Editor.Documents.Count.ToEnglishNumeral( " " ) + " Loaded Files",
        };

      Frame.Show( null, title, "Click here to see a list of all loaded files.", false );
      }
    else if ( ThreadBox.Contains( e.ControlPoint ) )
      {
      Frame.Show( _thread, "Threading", "Inspect or modify the multi-threading properties of the Grasshopper solver.", false );
      }
    else if ( SolverBox.Contains( e.ControlPoint ) )
      {
      Frame.Show( _solver, "Solver", "Enable or disable the system-wide solver. No changes will be computed while the solver is disabled.", false );
      }
    else if ( StateBox.Contains( e.ControlPoint ) )
      {
      // A null phase means no solution has started since this document was shown.
      switch ( _solution?.Phase )
        {
        case null: Frame.Show( _stateExpired, "Blank", "No solution has yet, or is now being computed for this document.", false ); break;
        case SolutionPhase.Required: Frame.Show( _stateExpired, "Expired", "The current solution for this document has expired, and a new solution will need to be computed to reflect the current state. Click here to start a new solution.", false ); break;
        case SolutionPhase.Running:
        case SolutionPhase.Ending: Frame.Show( _stateRunning, "Running", "A new solution for this document is currently being computed. Click here to cancel running solutions.", false ); break;
        case SolutionPhase.Completed: Frame.Show( _stateCompleted, "Completed", "This document has a valid, up-to-date solution.", false ); break;
        case SolutionPhase.Cancelled: Frame.Show( _stateCancelled, "Cancelled", "The most recent solution for this document was cancelled and did not complete. Click here to start a new solution.", false ); break;
        case SolutionPhase.Faulted: Frame.Show( _stateFaulted, "Faulted", "The most recent solution for this document failed to complete successfully due to one or more unhandled errors. Click here to start a new solution.", false ); break;
        }
      }
    }

  /// <summary>
  /// Shows at most ten warning texts, then one summary line; for 13 warnings that gives ten lines
  /// plus "(and 3 more …)".
  /// </summary>
  private void ShowWarningTooltip()
    {
    var w = _warn;
    if ( w.IsNullOrEmpty() )
      {
      Frame.Show( null, "No warnings.", "There are no warnings in this file.", false );
      }
    else
      {
      var messages = new List<LazyStrings>();
      for ( int i = 0; i < Math.Min( 10, w.Length ); i++ ) messages.Add( w[i].Message.Text );
      if ( w.Length > 10 ) messages.Add( $"(and {w.Length - 10} more …)" );

      if ( w.Length == 1 )
        {
        Frame.Show( null, "One warning.",
          "This file contains a single warning.", messages.ToArray(), false );
        }
      else
        {
        Frame.Show( null, w.Length.ToEnglishNumeral( " " ) + " warnings.",
          $"This file contains {w.Length} warnings.", messages.ToArray(), false );
        }
      }
    }

  /// <summary>
  /// Works like ShowWarningTooltip but for the error list.
  /// </summary>
  private void ShowErrorTooltip()
    {
    var f = _fail;
    if ( f.IsNullOrEmpty() )
      {
      Frame.Show( null, "No errors.", "There are no errors in this file.", false );
      }
    else
      {
      var messages = new List<LazyStrings>();
      for ( int i = 0; i < Math.Min( 10, f.Length ); i++ ) messages.Add( f[i].Message.Text );
      if ( f.Length > 10 ) messages.Add( $"(and {f.Length - 10} more …)" );

      if ( f.Length == 1 )
        {
        Frame.Show( null, "One error.",
          "This file contains a single error.", messages.ToArray(), false );
        }
      else
        {
        Frame.Show( null, f.Length.ToEnglishNumeral( " " ) + " errors.",
          $"This file contains {f.Length} errors.", messages.ToArray(), false );
        }
      }
    }

  /// <summary>
  /// Errors are listed before warnings in one tooltip, with a short numeric title and a longer
  /// sentence in words.
  /// </summary>
  private void ShowFailureTooltip()
    {
    var f = _fail ?? [];
    var w = _warn ?? [];
    if ( f.Length + w.Length == 0 )
      {
      Frame.Show( null, "No Failures", "There are no warnings or errors in this file.", false );
      }
    else
      {
      var messages = new List<LazyStrings>();
      int fi = 0, wi = 0;
      foreach ( var (_, message) in f )
        {
        // The count is checked before each add, so each loop stops once eleven lines exist; for 15
        // errors, 11 are listed, fi ends at 11 and "(and 4 more errors…)" follows.
        if ( messages.Count > 10 ) break;
        fi++;
        messages.Add( message.Text );
        }
      if ( fi == f.Length - 1 ) messages.Add( $"(and 1 more error…)" );
      else if ( fi < f.Length ) messages.Add( $"(and {f.Length - fi} more errors…)" );
      // When errors already filled the list, this loop adds nothing and wi stays 0, so every
      // warning falls into the summary line, singular when there is exactly one.
      foreach ( var (_, message) in w )
        {
        if ( messages.Count > 10 ) break;
        wi++;
        messages.Add( message.Text );
        }
      if ( wi == w.Length - 1 ) messages.Add( $"(and 1 more warning…)" );
      else if ( wi < w.Length ) messages.Add( $"(and {w.Length - wi} more warnings…)" );


      // title1 uses digits, as in "1 error, 3 warnings.", while title spells the same counts in
      // words.
      var title = "This file contains ";
      string title1;
      if ( f.IsNullOrEmpty() )
        {
        title1 = "0 errors, ";
        title += "no errors ";
        }
      else if ( f.Length == 1 )
        {
        title1 = "1 error, ";
        title += "one error ";
        }
      else
        {
        title1 = $"{f.Length} errors, ";
        title += f.Length.ToEnglishNumeral( " " ) + " errors ";
        }

      if ( w.IsNullOrEmpty() )
        {
        title1 += "0 warnings.";
        title += "and no warnings.";
        }
      else if ( w.Length == 1 )
        {
        title1 += "1 warning.";
        title += "and one warning.";
        }
      else
        {
        title1 += $"{w.Length} warnings.";
        title += "and " + w.Length.ToEnglishNumeral( " " ) + " warnings.";
        }

      // The last two arguments tell whether any warnings and any errors exist.
      Frame.Show( null, title1, title,
        messages.ToArray(),
        !w.IsNullOrEmpty(), !f.IsNullOrEmpty() );
      }
    }

  private void MouseMoveHandler( object sender, MouseEventArgs e )
    {
    // The file and progress fields are not highlighted; over them the previous outline is kept,
    // and anywhere else the outline is cleared.
    if ( DisplayBox.Contains( e.Location ) )
      HoverBox = DisplayBox;
    else if ( DisplayWireBox.Contains( e.Location ) )
      HoverBox = DisplayWireBox;
    else if ( DisplayMeshBox.Contains( e.Location ) )
      HoverBox = DisplayMeshBox;
    else if ( SnapBox.Contains( e.Location ) )
      HoverBox = SnapBox;
    else if ( DragBox.Contains( e.Location ) )
      HoverBox = DragBox;
    else if ( FailBox.Contains( e.Location ) )
      HoverBox = FailBox;
    else if ( ThreadBox.Contains( e.Location ) )
      HoverBox = ThreadBox;
    else if ( SolverBox.Contains( e.Location ) )
      HoverBox = SolverBox;
    else if ( StateBox.Contains( e.Location ) )
      HoverBox = StateBox;
    else if ( !FileBox.Contains( e.Location ) && !ProgressBox.Contains( e.Location ) )
      HoverBox = RectangleF.Empty;
    }

  private void MouseLeaveHandler( object sender, MouseEventArgs e )
    {
    HoverBox = RectangleF.Empty;
    }

  private RectangleF HoverBox
    {
    get => _hover;
    set
      {
      // Repainting only on a real change keeps every mouse move from forcing a redraw.
      if ( value.Equals( _hover ) )
        return;

      _hover = value;
      Invalidate();
      }
    }

  private void MouseDownHandler( object sender, MouseEventArgs e )
    {
    if ( DisplayBox.Contains( e.Location ) )
      {
      // Each display toggle also asks the active Rhino document to redraw, so the viewport shows
      // the change at once.
      Document.Display.Enabled = !Document.Display.Enabled;
      RhinoDoc.ActiveDoc?.RedrawAndReturnImmediately();
      }
    else if ( DisplayWireBox.Contains( e.Location ) )
      {
      Document.Display.DrawWires = !Document.Display.DrawWires;
      RhinoDoc.ActiveDoc?.RedrawAndReturnImmediately();
      }
    else if ( DisplayMeshBox.Contains( e.Location ) )
      {
      Document.Display.DrawMeshes = !Document.Display.DrawMeshes;
      RhinoDoc.ActiveDoc?.RedrawAndReturnImmediately();
      }
    else if ( SnapBox.Contains( e.Location ) )
      {
      // A left click toggles snapping; a right click opens the snapping settings.
      if ( e.Buttons == MouseButtons.Primary )
        ToggleSnap();
      else if ( e.Buttons == MouseButtons.Alternate )
        ShowSnapSettings();
      }
    else if ( DragBox.Contains( e.Location ) )
      {
      ToggleDrag();
      }
    else if ( FailBox.Contains( e.Location ) )
      {
      ShowFailMenu( e );
      }
    else if ( ThreadBox.Contains( e.Location ) )
      {
      ShowThreadMenu();
      }
    else if ( SolverBox.Contains( e.Location ) )
      {
      ToggleSolutionLock();
      }
    else if ( StateBox.Contains( e.Location ) )
      {
      ClickStateBox();
      }
    else if ( FileBox.Contains( e.Location ) )
      {
      if ( e.Buttons == MouseButtons.Primary )
        ClickFileBox();
      else if ( e.Buttons == MouseButtons.Alternate )
        ShowFileMenu();
      }

    // Every click repaints, because most actions change a toggle or mask that the bar draws.
    Invalidate();
    }

  private void KeyDownHandler( object sender, KeyEventArgs e )
    {
    if ( e.Key == Keys.Delete || e.Key == Keys.Backspace )
      {
      // A solution is started only when the deletion actually removed something; the key is marked
      // handled either way.
      if ( Document?.Methods.DeleteSelection() > 0 )
        Document?.Solution.Start();
      e.Handled = true;
      }
    }

  private void ToggleSnap()
    {
    Settings.CanvasSnapToObjects.Value = !Settings.CanvasSnapToObjects.Value;
    }

  private void ToggleDrag()
    {
    Canvas.ViewportDragging = !Canvas.ViewportDragging;
    }

  private void ShowSnapSettings()
    {
    // The settings window calls this with each new value, which becomes the global current
    // snapping settings.
    void Update( SnappingSettings newSettings )
      {
      SnappingSettings.Current = newSettings;
      }

    // A second right click while the window is open does nothing.
    if ( _snapSettingsForm != null )
      return;

    var form = SnappingSettings.SettingsForm( SnappingSettings.Current, Update );
    // Clearing the field when the window closes lets the next right click open a new one.
    form.Closing += ( _, __ ) => _snapSettingsForm = null;
    _snapSettingsForm = form;
    form.Owner = ParentWindow;
    form.Show();
    }

  private void ShowFileMenu()
    {
    var menu = new ContextMenu();

    // Picking the tab option sets the mode to 2, which collapses FileBox through the MultiFileUi
    // change handler; the second item only shows the current mode.
    menu.AddItem( Cmd.CreateCheck( "Canvas File Tabs", "Show all loaded files as tabs along the bottom of the canvas.", false, ( _, __ ) => Settings.MultiFileUi.Value = 2 ) );
    menu.AddItem( Cmd.CreateCheck( "Status Bar File", "Access all loaded files from the left side of the status bar.", true, ( _, __ ) => { } ) );
    menu.AddSeparator();

    foreach ( var stack in Editor.Documents.All )
      {
      // One item per document stack, checked for the one on the canvas; choosing it pushes that
      // document to the front.
      menu.AddItem( Cmd.CreateCheck( stack.Head.File.DisplayText, "Load this file into the canvas.", Canvas.Document == stack.Head, ( _, __ ) => Editor.Documents.Push( stack.Head ) ) );
      }

    menu.Show();
    }

  private void ShowThreadMenu()
    {
    var menu = new ContextMenu()
      {
      Items =
        {
        { Cmd.CreateCheck("Analysis…", "Show the multi-threading analysis window.", _parallelAnalysisForm != null, (sender, e) =>
          {
          // The item works as a toggle, closing the analysis window if open and otherwise creating
          // one owned by this window.
          if ( _parallelAnalysisForm != null )
            {
            _parallelAnalysisForm.Close();
            _parallelAnalysisForm = null;
            }
          else
            {
            var control = new ParallelPerformanceControl();
            _parallelAnalysisForm = new Form
              {
              Title = "Multithreading Analysis", ShowInTaskbar = false,
              Width = 650, Height = 450,
              Maximizable = false, Minimizable = false, Content = control,
              Owner = ParentWindow
              };
            _parallelAnalysisForm.Closing += ( _, __ ) => _parallelAnalysisForm = null;
            _parallelAnalysisForm.Show();
            }
          }), 0},
        }
      };

    // Levels 3, 2 and 1 are Intense, Balanced and Reduced; setting one sets off
    // ReevaluateThreadCount through the constructor's handler.
    void HighHandler( object sender, EventArgs e )
      {
      Settings.MultiThreading.Value = 3;
      }

    void MediumHandler( object sender, EventArgs e )
      {
      Settings.MultiThreading.Value = 2;
      }

    void LowHandler( object sender, EventArgs e )
      {
      Settings.MultiThreading.Value = 1;
      }

    menu.Items.AddSeparator();
    menu.Items.Add( Cmd.CreateCheck( "Intense", "Use as many threads as there are logical processors on this computer.", Settings.MultiThreading.Value == 3, HighHandler ) );
    menu.Items.Add( Cmd.CreateCheck( "Balanced", "Use half as many threads as there are logical processors on this computer.", Settings.MultiThreading.Value == 2, MediumHandler ) );
    menu.Items.Add( Cmd.CreateCheck( "Reduced", "Use only a small number of threads.", Settings.MultiThreading.Value == 1, LowHandler ) );

    menu.Show();
    }

  private void ToggleSolutionLock()
    {
    // Turning the solver off also stops the running solution, and turning it on starts one, so the
    // document reflects the new state right away.
    if ( SolutionServer.EnableSolutions )
      {
      SolutionServer.EnableSolutions = false;
      Document.Solution.Stop();
      }
    else
      {
      SolutionServer.EnableSolutions = true;
      Document.Solution.Start();
      }
    }

  private void ClickStateBox()
    {
    // Any idle phase, including no solution yet, starts a solution; a running or ending one is
    // stopped.
    switch ( _solution?.Phase )
      {
      case null:
        Document?.Solution.Start();
        break;

      case SolutionPhase.Required:
      case SolutionPhase.Completed:
      case SolutionPhase.Cancelled:
      case SolutionPhase.Faulted:
        Document?.Solution.Start();
        break;

      case SolutionPhase.Running:
      case SolutionPhase.Ending:
        Document?.Solution.Stop();
        break;
      }
    }

  private void ClickFileBox()
    {
    // The current canvas is captured first, so the current document's panel shows its latest view.
    Canvas.Document.File.Thumbnail = Canvas.DrawToBitmap();

    var count = Editor.Documents.Count;
    var form = new Form
      {
      Topmost = true, Minimizable = false, Maximizable = false, WindowStyle = WindowStyle.None, ShowInTaskbar = false,
      ShowActivated = true, Width = 166, Height = 100 * count + (2 * count - 1)
      };
    var list = new StackLayout()
      {
      Padding = 0, Spacing = 2, Orientation = Orientation.Vertical,
      HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Bottom
      };

    foreach ( var stack in Editor.Documents.All )
      {
      var panel = new DocumentPanel( stack.Head );
      list.Items.Add( new StackLayoutItem( panel, false ) );
      panel.MouseDown += ( _, mde ) =>
        {
        if ( mde.Buttons == MouseButtons.Primary )
          {
          Editor.Documents.Push( panel.Document );
          form.Close();
          }
        };
      }

    form.Content = list;
    // The popup closes on focus loss, on Escape, or after a document is picked.
    form.LostFocus += ( _, __ ) => form.Close();
    form.KeyDown += ( _, ke ) => { if ( ke.Key == Keys.Escape ) form.Close(); };

    // The popup's bottom edge sits on the top of the file field in screen coordinates, so the list
    // opens upward from the strip.
    var sp = RectangleToScreen( FileBox );
    form.Location = new Point( (int)sp.X, (int)(sp.Y - form.Height) );
    form.Show();
    }

  private void ShowFailMenu( MouseEventArgs e )
    {
    var f = _fail ?? [];
    var w = _warn ?? [];
    // With no messages there is nothing to list, so no menu opens.
    if ( f.Length + w.Length == 0 )
      {
      return;
      }



    var menu = new ContextMenu();
    // Errors come first, then warnings, each with its own icon and its own menu item.
    foreach ( var (obj, message) in f ) menu.Items.Add( MessageToItem( message, obj, ErrorImage ) );
    foreach ( var (obj, message) in w ) menu.Items.Add( MessageToItem( message, obj, WarningImage ) );
    menu.Show( this, FailBox.Center );
    }

  /// <summary>
  /// The 16 pixel icon is rendered at 32 × 32 on a transparent background, once for the whole
  /// class.
  /// </summary>
  private static Image ErrorImage => _errorImage ??= AbstractIcon.FromName( "Error_16" ).DrawToBitmap( new Size( 32, 32 ), 0, Colors.Transparent );
  private static Image WarningImage => _warningImage ??= AbstractIcon.FromName( "Warning_16" ).DrawToBitmap( new Size( 32, 32 ), 0, Colors.Transparent );

  private void NavigateTo( IDocumentObject obj )
    {
    var r = obj.Attributes.Bounds;
    // The view is sent to the object's bounds grown by 50 on every side, so the object is framed
    // with a margin.
    Canvas.Navigate( r.AdjustSides( 50 ), (1, 10), Duration.Tedious );
    }

  private MenuItem MessageToItem( Message message, IDocumentObject obj, Image icon )
    {
    var text = message.Text;
    // Text is cut to 40 characters with an ending ellipsis, then a repeat count is added, so "Bad
    // input" reported three times reads "Bad input ×3".
    text = text.Trim( 40, TrimmingMethod.EllipsisEnd );
    if ( message.Valence > 1 ) text += $" ×{message.Valence}";
    text = text.Trim();
    var actions = message.Actions?.ToArrayUnsafe();
    // A message without actions becomes a single item that navigates to its object; one with
    // actions becomes a submenu.
    if ( actions.IsNullOrEmpty() )
      {
      return new ButtonMenuItem( ( sender, args ) => NavigateTo( obj ) )
        {
        Text = text, Image = icon, ToolTip = (message.Info + Environment.NewLine + $"Click to focus on '{obj.Nomen.Name}'.").Trim()
        };
      }

    var sub = new SubMenuItem()
      {
      Text = text,
      Image = icon,
      ToolTip = message.Info
      };

    // The submenu opens with the navigate item and a separator; each action after it receives the
    // object and the message.
    sub.Items.Add( new ButtonMenuItem( ( sender, args ) => NavigateTo( obj ) )
      {
      Text = $"Go to {obj.Nomen.Name}"
      } );
    sub.Items.AddSeparator( 0 );
    foreach ( var action in actions )
      {
      sub.Items.Add( new ButtonMenuItem( ( sender, args ) => action.Delegate( obj, message ) )
        {
        Text = action.Name,
        ToolTip = action.Info.Trim()
        } );
      }

    return sub;
    }



  /// <summary>
  /// Hit and draw rectangles, all set by PerformLayout; a field that does not fit is set to Empty.
  /// </summary>
  private Rectangle FileBox { get; set; }
  private Rectangle ThreadBox { get; set; }
  private Rectangle SolverBox { get; set; }
  private Rectangle StateBox { get; set; }
  private Rectangle ProgressBox { get; set; }
  private Rectangle DisplayBox { get; set; }
  private Rectangle DisplayWireBox { get; set; }
  private Rectangle DisplayMeshBox { get; set; }
  private Rectangle SnapBox { get; set; }
  private Rectangle DragBox { get; set; }
  private Rectangle FailBox { get; set; }


  /// <summary>
  /// Side length of every square field.
  /// </summary>
  private const int Unit = 20;


  private void PerformLayout()
    {
    // In mode 1 the file name is shown on the bar; for a 100 pixel name the width is 110 after the
    // first clip and 120 after the second, and it is never below 80 or above 250.
    if ( Settings.MultiFileUi.Value == 1 )
      {
      var fileWidth = (int)OsFonts.Label().MeasureString( Document?.File.DisplayText ?? "_" ).Width.Clip( 70, 240 ) + 10;
      fileWidth = (fileWidth + 10).Clip( 80, 250 );

      FileBox = new Rectangle( 10, 1, fileWidth, Unit );
      }
    else
      {
      // In any other mode FileBox has no width, so the threading field starts at the left margin.
      FileBox = new Rectangle( 10, 1, 0, Unit );
      }

    // The left fields follow one another, 20 pixels apart: threading, solver, state, then
    // progress.
    ThreadBox = new Rectangle( FileBox.Right, FileBox.Y, Unit, Unit );
    SolverBox = ThreadBox.Move( Unit, 0 );
    StateBox = SolverBox.Move( Unit, 0 );
    ProgressBox = StateBox.Move( Unit, 0 );



    var rightWidth = 28;

    // The right fields are placed from the right edge inward, each relative to the one before,
    // with 40 pixel gaps before the drag and the mesh fields.
    FailBox = new Rectangle( Width - rightWidth - 10, FileBox.Y, rightWidth, Unit );
    DragBox = new Rectangle( FailBox.Left - 40, FailBox.Top, Unit, Unit );
    SnapBox = DragBox.Move( -20, 0 );


    DisplayMeshBox = SnapBox.Move( -40, 0 );
    DisplayWireBox = DisplayMeshBox.Move( -20, 0 );
    DisplayBox = DisplayWireBox.Move( -20, 0 );

    // A field that would overlap the progress field is removed, so a narrow bar drops the display
    // fields first and the counter last.
    if ( DisplayBox.Left < ProgressBox.Right )
      {
      DisplayBox = Rectangle.Empty;
      DisplayWireBox = Rectangle.Empty;
      DisplayMeshBox = Rectangle.Empty;
      }
    if ( SnapBox.Left < ProgressBox.Right )
      SnapBox = Rectangle.Empty;
    if ( DragBox.Left < ProgressBox.Right )
      DragBox = Rectangle.Empty;
    if ( FailBox.Left < ProgressBox.Right )
      FailBox = Rectangle.Empty;


    // The progress field widens into the free space in whole units of 2 to 8; at Width 800 with no
    // file field, the display field sits at 622, the progress field starts at 70, (622 − 70) / 20
    // = 27 is clipped to 8, giving 160 pixels.
    if ( !DisplayBox.IsEmpty )
      {
      var width = (int)(DisplayBox.Left - ProgressBox.Left) / Unit;
      width = width.Clip( 2, 8 );
      ProgressBox = new Rectangle( ProgressBox.X, ProgressBox.Y, width * Unit, Unit );
      }
    }

  private Color Back { get; set; }

  private void DrawHandler( object sender, ControlDrawEventArgs e )
    {
    // The background is recomputed on every paint from the window colour moved 10% toward the text
    // colour, so it follows theme changes; every field and mask uses it.
    Back = OsColours.WindowBackground.MoveTo( SystemColors.ControlText, 0.1f, false ).WithA( 1.0f );

    // A default, all-zero FileBox reports empty, so a paint before the first layout lays out
    // first.
    if ( FileBox.IsEmpty ) PerformLayout();
    var g = e.Graphics.Control;
    g.Clear( Back );

    DrawDocumentName( g );
    DrawThreadingField( e.Graphics.ControlContext );
    DrawSolutionField( e.Graphics.ControlContext );
    DrawStateField( e.Graphics.ControlContext );
    DrawProgressField( e.Graphics.ControlContext );
    DrawSnappingStates( e.Graphics.ControlContext );
    DrawDraggingStates( e.Graphics.ControlContext );
    DrawDisplayStates( e.Graphics.ControlContext );
    DrawMessageStates( e.Graphics.ControlContext );
    // The hover outline is drawn last so it sits above the icons and masks, and the top border
    // line is drawn over everything.
    DrawHoverBox( e.Graphics.ControlContext );

    g.DrawLine( SystemColors.ControlText, 0, 0, Width, 0 );
    }

  private void DrawDocumentName( Graphics g )
    {
    // A zero-width file field means the name is not shown in this mode.
    if ( FileBox.Width < 1 ) return;

    var font = OsFonts.Label();
    var text = Document?.File.DisplayText ?? "…";
    var sz = font.MeasureString( text );

    if ( sz.Width > FileBox.Width )
      {
      // Characters are dropped from the end until the cut text plus an ellipsis fits; a trailing
      // asterisk is kept after the ellipsis.
      var star = text.EndsWith( "*" ) ? "*" : string.Empty;
      for ( int i = text.Length; i > 0; i-- )
        {
        var t = text.Substring( 0, i ) + "…" + star;
        sz = font.MeasureString( t );
        if ( sz.Width <= FileBox.Width )
          {
          text = t;
          break;
          }
        }
      }

    // The text is moved up by half its height, so it is centred on the field's middle line.
    g.DrawText( font, SystemColors.ControlText.WithA( 0.8f ), FileBox.MiddleLeft.Move( 0, (int)(-sz.Height / 2) ), text );
    }


  private void DrawThreadingField( Context context )
    {
    var iconContext = new IconContext( context, ThreadBox.ToInnerSquare().AdjustSides( -1 ), Back );
    _thread?.Draw( iconContext );
    }

  private void DrawSolutionField( Context context )
    {
    var iconContext = new IconContext( context, SolverBox.ToInnerSquare().AdjustSides( -1 ), Back );
    _solver?.Draw( iconContext );

    // The icon is dimmed while solutions are disabled system-wide.
    if ( !SolutionServer.EnableSolutions )
      Mask( context, SolverBox );
    }

  private void DrawStateField( Context context )
    {
    var iconContext = new IconContext( context, StateBox.ToInnerSquare().AdjustSides( -1 ), Back );
    switch ( _solution?.Phase )
      {
      // With no solution the expired icon is drawn dimmed, which marks the blank state.
      case null:
        _stateExpired.Draw( iconContext );
        Mask( context, StateBox );
        break;

      case SolutionPhase.Required:
        _stateExpired.Draw( iconContext );
        break;

      case SolutionPhase.Running:
      case SolutionPhase.Ending:
        _stateRunning.Draw( iconContext );
        break;

      case SolutionPhase.Completed:
        _stateCompleted.Draw( iconContext );
        break;

      case SolutionPhase.Cancelled:
        _stateCancelled.Draw( iconContext );
        break;

      case SolutionPhase.Faulted:
        _stateFaulted.Draw( iconContext );
        break;
      }
    }

  private void DrawProgressField( Context context )
    {
    var schedule = false;
    // During the grace period a repaint is scheduled for when it ends, with the bar kept at 0;
    // started 50 ms ago gives a repaint in 150 ms, and after 200 ms the bar is asked to show.
    if ( _solutionStart != DateTime.MinValue )
      {
      var delay = SolutionGraceDelay - (DateTime.UtcNow - _solutionStart);
      if ( delay > TimeSpan.Zero )
        context.Control?.ScheduleRedraw( delay );
      else
        schedule = true;
      }

    // Once the run ends the target drops to 0 and the bar fades out over SolutionFadeDuration.
    _solutionUx = _solutionUx.Chain( schedule ? 1.0f : 0.0f );
    var solutionUx = context.Animate( _solutionUx );
    if ( solutionUx < 0.01 )
      return;

    // The track is inset 6 pixels at each end and drawn 12 pixels thick in a colour that contrasts
    // with the background, faded by the bar opacity.
    var line = new LineF( ProgressBox.MiddleLeft.Move( 6, 0 ), ProgressBox.MiddleRight.Move( -6, 0 ) );
    using ( var pen = new Pen( Back.Contrast( 0.5f ).WithA( solutionUx ), 12 ) { LineCap = PenLineCap.Round } )
      context.Graphics.DrawLine( pen, line );

    using ( var g = new LinearGradientBrush( Back.WithA( 0.6f ), Back.WithA( 0.8f ), line.Start, line.Start.Move( 20, 0 ) ) )
    using ( var pen = new Pen( g, 10 ) { LineCap = PenLineCap.Round } )
      {
      var clipped = line;

      // The inner line is drawn 10 pixels thick in background tones; no solution or an expired one
      // shows only the track.
      switch ( _solution?.Phase ?? SolutionPhase.Required )
        {
        case SolutionPhase.Required:
          return;

        case SolutionPhase.Cancelled:
        case SolutionPhase.Faulted:
          pen.Thickness = 6;
          // Cancelled and faulted runs show a thin dotted line instead of a solid one.
          pen.SetDash( [0.01f, 1.0f] );
          break;

        case SolutionPhase.Running:
          if ( _solution != null )
            {
            // OverallProgress is read as a percentage; 45 fills 0.45 of the line, and the fraction
            // is kept between 0.01 and 1 so a stroke is always visible.
            var solDone = _solution.OverallProgress / 100f;
            solDone = solDone.Clip( 0.01f, 1.0f );
            clipped = new LineF( line.Start, line.PointAt( solDone ) );
            }

          // Progress changes without a paint event, so a running solution repaints every 200 ms.
          context.Control?.ScheduleRedraw( TimeSpan.FromMilliseconds( 200 ) );
          break;
        }
      // Completed and ending phases leave the line whole, so the bar is drawn full.
      context.Graphics.DrawLine( pen, clipped );
      }
    }


  private void DrawSnappingStates( Context context )
    {
    var iconContext = new IconContext( context, SnapBox.ToInnerSquare().AdjustSides( -1 ), Back );
    _snapCanvas?.Draw( iconContext );

    // Snap and drag icons are always drawn and dimmed when their setting is off.
    if ( !Settings.CanvasSnapToObjects )
      Mask( context, SnapBox );
    }

  private void DrawDraggingStates( Context context )
    {
    var iconContext = new IconContext( context, DragBox.ToInnerSquare().AdjustSides( -1 ), Back );
    _dragShapes?.Draw( iconContext );

    if ( !Canvas.ViewportDragging )
      Mask( context, DragBox );
    }

  private void DrawDisplayStates( Context context )
    {
    var iconContext = new IconContext( context, DisplayBox.ToInnerSquare().AdjustSides( -1 ), Back );
    _display?.Draw( iconContext );

    var iconContextWire = iconContext.Modify( newFrame: DisplayWireBox.ToInnerSquare().AdjustSides( -1 ), newBackground: Back );
    _displayWire?.Draw( iconContextWire );

    var iconContextMesh = iconContext.Modify( newFrame: DisplayMeshBox.ToInnerSquare().AdjustSides( -1 ), newBackground: Back );
    _displayMesh?.Draw( iconContextMesh );

    // The three display icons are drawn even with no document, but are masked only by a document's
    // own display flags.
    if ( Document == null ) return;

    if ( !Document.Display.Enabled )
      Mask( context, DisplayBox );
    if ( !Document.Display.DrawWires )
      Mask( context, DisplayWireBox );
    if ( !Document.Display.DrawMeshes )
      Mask( context, DisplayMeshBox );
    }


  private void DrawMessageStates( Context context )
    {
    // The animated counts decide the tint: red when any errors remain, yellow when only warnings
    // do, and the background colour otherwise.
    var fc = context.Animate( _failCountUx );
    var wc = context.Animate( _warnCountUx );

    var colour = Back;
    if ( fc > 0 )
      colour = OpenColor.Red9;
    else if ( wc > 0 )
      colour = OpenColor.Yellow8;

    DrawMessageCount( context, FailBox, colour, _failUx, fc + wc );
    }

  private void DrawMessageCount( Context context, RectangleF box, Color colour, Animated<float> fade, int n )
    {
    // The text colour blends from a low-contrast grey toward the tint by the animated fade, so the
    // counter fades out when all messages go.
    var c = Back.Contrast( 0.2f ).MoveTo( colour, context.Animate( fade ), true );
    // Counts above 999 are shortened to "1k+" so the text fits the 28 pixel field.
    var text = n <= 999 ? n.ToString() : "1k+";
    var tsz = context.Graphics.MeasurePixelText( text );

    // The text's right edge moves from MiddleX + 5 at zero messages to Right − 2 at 100 or more;
    // for 50 messages f is 0.5 and it lands halfway between.
    var f = 1 - Math.Min( n, 100 ) / 100.0f;
    var a = box.MiddleX + 5.0f;
    var b = box.Right - 2.0f;
    var x = (int)(f * a + (1 - f) * b - tsz.Width);
    var y = (int)(box.MiddleY + tsz.Height / 2);

    context.Graphics.DrawPixelText( text, c, new PointF( x, y ) );
    }


  private void DrawHoverBox( Context context )
    {
    var box = HoverBox;
    if ( box.IsEmpty ) return;


    context.Graphics.DrawRectangle( SystemColors.Highlight, box );
    }

  private void Mask( Context context, RectangleF rectangle )
    {
    // An 80% opaque wash of the background over a field is how the bar shows a disabled toggle.
    context.Graphics.FillRectangle( Back.WithA( 0.8f ), rectangle );
    }
  }
