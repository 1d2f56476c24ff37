/*
 * Routes canvas mouse, keyboard-modifier and drag-and-drop input to document objects, and keeps
 * the nested scrollbars, the nested navigation overlay and the zoom-dependent detail levels up to
 * date. Drag and drop is a three-step pipeline that shares `_dropData`: DragEnter classifies the
 * payload into a `DropData` record, DragOver refreshes its coordinates and wire-insertion target,
 * and DragDrop dispatches on its type and always clears it. Nested navigation shares `_nnAlive`:
 * modifier changes switch the mode, idle mouse moves choose the target, an Alternate-button press
 * starts a pan or zoom, and later moves and the release continue and end it. Double-clicks go
 * first to the object under the mouse and only then open the instantiation popup.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Text;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper2.Components.Standard;
using Grasshopper2.Diagnostics;
using Grasshopper2.Documentation;
using Grasshopper2.Doc;
using static Grasshopper2.Eto.Drawing.OpenColor;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Undo;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Canvas
{
  public sealed partial class Canvas : FlexControl
  {
    /// <summary>
    /// Any scrollbar drag in progress is ended first, whether or not a responsive object holds the
    /// mouse. The event then goes to `ActiveResponsive`. Capture and Handled keep it as the
    /// receiver, Release drops it and repaints, and an unknown response value throws.
    /// </summary>
    void MouseUpActiveHandler(MouseEventArgs e)
    {
      foreach (var bar in ScrollBars)
      {
        if (bar.Dragging) bar.EndDrag();
      }

      var alive = ActiveResponsive;
      if (alive is null) return;
      e.MapToContent(this);
      var response = alive.MouseUp(new(this, e));
      switch (response)
      {
        case Response.Handled:
        case Response.Capture:
          e.Handled = true;
          break;
        case Response.Release:
          ActiveResponsive = null;
          e.Handled = true;
          Invalidate();
          break;
        case Response.Ignored:
          break;
        default: throw new ArgumentOutOfRangeException($"Response unknown: {response}");
      }
    }

    /// <summary>
    /// The document object under the cursor gets the double-click first. The instantiation popup
    /// opens only when no object marked the event handled and object creation is allowed.
    /// </summary>
    void MouseDoubleClickHandler(object? sender, MouseEventArgs e)
    {
      MouseDoubleClickDocumentObjectHandler(Document, e);
      if (e.Handled) return;

      if (AllowedActions.AllowMakeObject)
      {
        ShowInstantiationPopup(mouseCentred: true);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Picks the topmost object at the mapped location and offers the double-click to the
    /// attributes of its founding object first. If they decline and the object is not its own
    /// founding object, the object's own attributes get a turn. Once any object is found the event
    /// counts as handled, even if neither set of attributes responds.
    /// </summary>
    void MouseDoubleClickDocumentObjectHandler(Document? doc, MouseEventArgs e)
    {
      if (doc is null) return;
      if (doc.Objects.Count==0) return;
      if (!AllowedActions.AllowObjectResponse) return;
      
      var mapped = e.MapToContent(this);
      // Responsive attributes go through their responder, and the result decides whether they keep
      // capturing later mouse events through `ActiveResponsive`. Non-responsive attributes fall
      // back to `HandleDoubleClick`, whose boolean is returned directly.
      bool DeferToAttributes(IAttributes a)
      {
        if(a is IResponsive responsive)
        {
          var resps = responsive.Responder;
          var b = resps.MouseDoubleClick(new(this, e));
          if (b == Response.Ignored && Platform.Instance.IsMac)
          {
            b = resps.MouseDown(new(this, e)); // On Mac there is only "MouseDown"
          }
          switch (b)
          {
            case Response.Ignored: return false;
            case Response.Capture: ActiveResponsive = resps; return true;
            case Response.Release:
            case Response.Handled: ActiveResponsive = null; return true;
            default: throw new ArgumentOutOfRangeException($"Response unknown: {b}");
          }
        }
        return a.HandleDoubleClick(mapped.Location);
      }

      var pick = doc?.Objects.ResolvePick(mapped.Location, false, true, true, true);
      var obj = doc?.Objects.Find(pick!.ObjectUnderPick);
      if (obj is null) return;
      e.Handled = true;

      // Returning here skips the object's own attributes once the founding object's attributes
      // have handled the click.
      if (DeferToAttributes(obj.FoundingObject.Attributes)) return;
      if (!ReferenceEquals(obj, obj.FoundingObject))
      {
        DeferToAttributes(obj.Attributes);
        return;
      }
    }

    /// <summary>
    /// Positions the popup at the centre of the control, or at the mouse mapped from screen to
    /// control coordinates. It does nothing when object creation is not allowed.
    /// </summary>
    public void ShowInstantiationPopup(bool mouseCentred, string? initialText = null)
    {
      if (!AllowedActions.AllowMakeObject) return;

      var location = new PointF(Width / 2, Height / 2);
      if (mouseCentred)
      {
        location = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Control);
      }
      
      var popup = new PopupInstantiatorForm(this, location, initialText)
      {
        Owner = ParentWindow // This is important; otherwise switching focus would cause it to close.
      };
      popup.Show();
    }

    public void ShowSearchPopup()
    {
    }

    #region Nested interactive object navigation
    static readonly TimeSpan NestedGestureIdle = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// Set only by `ReevaluateNestedNavigationMode`. It is true while the held modifiers are
    /// exactly Shift, or exactly Shift and Control.
    /// </summary>
    public bool InNestedNavigationMode { get; private set; }

    /// <summary>
    /// Runs against a fresh pick. Idle scrollbars whose active region does not contain the pick
    /// point start fading. If the picked object's attributes scroll on an axis and no bar on that
    /// axis already targets them, a new bar is created for that axis.
    /// </summary>
    void UpdateScrollBars(SelectionResult pick)
    {
      if(pick.Point is not null)
      {
        foreach(var bar in ScrollBars)
        {
          if (bar.Dragging || bar.Fading) continue;
          var active = bar.ActiveRegion;
          if (!active.Contains(pick.Point.Value))
          {
            bar.Fade();
            this.Invalidate();
            continue;
          }
        }
      }

      if(pick.ObjectUnderPick != Guid.Empty)
      {
        var obj = this.Document!.Objects.Find(pick.ObjectUnderPick);
        if(obj?.Attributes is INestedScroller scr)
        {
          // A NaN offset means the attributes do not scroll on this axis, so no bar is made for
          // it.
          if(!float.IsNaN(scr.ScrollOffsetY))
          {
            bool newTarget = true;
            foreach(var bar in _vScroll)
            {
              if(object.ReferenceEquals(bar.Target, scr))
              {
                newTarget = false;
                break;
              }
            }

            if (newTarget)
            {
              var bar = new ScrollY(this, scr);
              // A bar with an empty grip is thrown away, so content that needs no scrolling gets
              // no bar.
              if(!bar.Grip.IsEmpty)
              {
                // Look for objects through which the scrollbar can be manipulated.
                foreach(var similar in this.Document!.Objects.SelectedObjects)
                {
                  if (ReferenceEquals(similar, obj)) continue;
                  if (similar.Attributes is not INestedScroller other) continue;
                  if (float.IsNaN(other.ScrollOffsetY)) continue;
                  bar.AddParallelScroller(similar.InstanceId, other.ScrollOffsetY);
                }
                _vScroll.Add(bar);
                Invalidate();
              }
            }
          }

          if (!float.IsNaN(scr.ScrollOffsetX))
          {
            bool newTarget = true;
            foreach(var bar in _hScroll)
            {
              if(object.ReferenceEquals(bar.Target, scr))
              {
                newTarget = false;
                break;
              }
            }

            if (newTarget)
            {
              var bar = new ScrollX(this, scr);
              if(!bar.Grip.IsEmpty)
              {
                // Look for objects through which the scrollbar can be manipulated.
                foreach(var similar in this.Document!.Objects.SelectedObjects)
                {
                  if (ReferenceEquals(similar, obj)) continue;
                  if (similar.Attributes is not INestedScroller other) continue;
                  if (float.IsNaN(other.ScrollOffsetX)) continue;
                  bar.AddParallelScroller(similar.InstanceId, other.ScrollOffsetX);
                }
                _hScroll.Add(bar);
                Invalidate();
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Yields every vertical bar and then every horizontal bar, reading the lists lazily by index
    /// at the moment of enumeration.
    /// </summary>
    IEnumerable<ScrollBar> ScrollBars
    {
      get
      {
        for(int i = 0; i < _vScroll.Count; ++i)
        {
          yield return _vScroll[i];
        }
        for(int i = 0; i < _hScroll.Count; ++i)
        {
          yield return _hScroll[i];
        }
      }
    }

    /// <summary>
    /// Any other modifier combination, such as Shift and Alt, switches the mode off. Feedback is
    /// refreshed only when the mode actually changes, not on every key event.
    /// </summary>
    void ReevaluateNestedNavigationMode()
    {
      var shift = Keyboard.Modifiers == Keys.Shift;
      var shift_ctrl = Keyboard.Modifiers == (Keys.Shift | Keys.Control);
      var z = shift || shift_ctrl;
      if (InNestedNavigationMode != z)
      {
        InNestedNavigationMode = z;
        UpdateNavigationFeedback();
      }
    }

    void UpdateNavigationFeedback()
    {
      // Picks at the current mouse position without grips, background or recursion, so only
      // top-level foreground objects can become navigation targets.
      var pt = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
      var pick = Document!.Objects.ResolvePick(pt, includeGrips: false, includeForeground: true, includeBackground: false, recursive: false);
      UpdateNavigationFeedback(pick);
    }
    /// <summary>
    /// Chooses which object shows the navigation overlay. While a pan or zoom is running, the
    /// target is frozen. Leaving the mode hides the overlay. Pointing at an object without motion
    /// types hides it as well. A new target replaces the old one. A pick that finds no navigable
    /// object leaves the current overlay as it is.
    /// </summary>
    void UpdateNavigationFeedback(SelectionResult pick)
    {
      if (_nnAlive is not null && _nnAlive.Mode != NestedNavMode.None) return;
      if (!InNestedNavigationMode)
      {
        KillNavigationOverlay();
        return;
      }
      var obj = Document!.Objects.Find(pick.ObjectUnderPick);
      if (obj?.Attributes is INestedNavigation nav)
      {
        if (nav is null || nav.MotionTypes == MotionType.None)
        {
          KillNavigationOverlay();
          return;
        }

        if (_nnAlive is null)
        {
          _nnAlive = new NestedNavData(nav);
          Invalidate();
          return;
        }

        // Actually, we don't care about pick location, we just care
        // about what's under it. So it's already in the same spot,
        // nothing to do here.
        if (ReferenceEquals(_nnAlive.Target, nav))
        {
          return;
        }

        // If the target has changed.
        KillNavigationOverlay();
        _nnAlive = new NestedNavData(nav);
        Invalidate();
        return;
      }
    }

    /// <summary>
    /// The overlay is hidden and recentred, and its record is moved to `_nnDying` instead of being
    /// discarded. That leaves `_nnAlive` null, so the next hint creates a fresh record.
    /// </summary>
    void KillNavigationOverlay()
    {
      if (_nnAlive is null) return;
      _nnAlive.Overlay.Hide();
      _nnAlive.Overlay.Recentre();
      _nnAlive.Mode = NestedNavMode.None;

      _nnDying.Add(_nnAlive);
      _nnAlive = null;
      Invalidate();
    }

    /// <summary>
    /// Hints are only refreshed while no button is held, so moving the mouse during a drag cannot
    /// switch targets.
    /// </summary>
    void MouseMoveHintNavigationHandler(SelectionResult pick, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.None)
      {
        UpdateNavigationFeedback(pick);
      }
    }
    /// <summary>
    /// Starts a gesture only in navigation mode, on the Alternate button, when a target is shown
    /// and idle. A press outside the target's motion boundary just re-picks the target. If the
    /// target refuses `BeginPan` or `BeginZoom`, the event stays unhandled and nothing starts.
    /// </summary>
    void MouseDownBeginNavigationHandler(MouseEventArgs e)
    {
      if (!InNestedNavigationMode) return;
      if (e.Buttons != MouseButtons.Alternate) return;
      if (_nnAlive is null) return;
      if (_nnAlive.Mode != NestedNavMode.None) return;

      e = e.MapToContent(this);
      if(!_nnAlive.Target.MotionBoundary.Contains(e.Location, 0f))
      {
        UpdateNavigationFeedback();
        return;
      }

      var target = _nnAlive.Target;
      var modifiers = Keyboard.Modifiers;
      // Shift alone pans and requires at least one pan axis. Shift with Control zooms. The
      // returned state object is kept so that every later `ContinuePan` or `ContinueZoom` call
      // receives it.
      if (modifiers == Keys.Shift)
      {
        if
        (
          (
            target.MotionTypes.HasFlag(MotionType.PanVertical)
            || target.MotionTypes.HasFlag(MotionType.PanHorizontal)
          )
          && target.BeginPan(e.Location, out var state)
        )
        {
          _nnAlive.Overlay.Show();
          _nnAlive.State = state;
          _nnAlive.Mode = NestedNavMode.Pan;
          _nnAlive.Origin = e.Location;
          e.Handled = true;
          Invalidate();
          return;
        }
      }
      else if (modifiers == (Keys.Shift | Keys.Control))
      {
        if (target.MotionTypes.HasFlag(MotionType.Zoom) && target.BeginZoom(e.Location, out var state))
        {
          _nnAlive.Overlay.Show();
          _nnAlive.State = state;
          _nnAlive.Mode = NestedNavMode.Zoom;
          _nnAlive.Origin = e.Location;
          e.Handled = true;
          Invalidate();
          return;
        }
      }
      else
      {
        // Without modifiers, there will be a context menu.
        KillNavigationOverlay();
      }
    }
    /// <summary>
    /// Offsets are measured from the press origin, not from the previous move. For example, with
    /// the origin at (100, 50) and the mouse at (130, 40), dx is 30 and dy is -10. If the target
    /// pans only horizontally, `ContinuePan` receives (30, 0).
    /// </summary>
    void MouseMoveContinueNavigationHandler(MouseEventArgs e)
    {
      var nn = _nnAlive;
      if (nn is null) return;

      var target = nn.Target;
      e = e.MapToContent(this);
      var dx = e.Location.X - nn.Origin.X;
      var dy = e.Location.Y - nn.Origin.Y;
      
      // Ensure that the computations cannot fail due to this.
      if(nn.Mode == NestedNavMode.Pan)
      {
        if(!target.MotionTypes.HasFlag(MotionType.PanVertical))
          dy = 0;
        if (!target.MotionTypes.HasFlag(MotionType.PanHorizontal))
          dx = 0;
        target.ContinuePan(nn.Origin, dx, dy, nn.State);
        nn.Overlay.Pan(dx, dy);
        Invalidate();
        e.Handled = true;
        return;
      }
      // Zoom is driven only by vertical motion. In the example above, `ContinueZoom` would receive
      // -10.
      if(nn.Mode == NestedNavMode.Zoom)
      {
        target.ContinueZoom(nn.Origin, dy, nn.State);
        nn.Overlay.Zoom(dy);
        Invalidate();
        e.Handled = true;
        return;
      }
    }
    /// <summary>
    /// Releasing the Alternate button ends a running gesture. The target is then re-picked under
    /// the release point, which works only because the mode was reset to None first:
    /// `UpdateNavigationFeedback` ignores picks while a gesture runs.
    /// </summary>
    void MouseUpEndNavigationHandler(MouseEventArgs e)
    {
      var nn = _nnAlive;
      if (nn is not null && e.Buttons == MouseButtons.Alternate)
      {
        if (nn.Mode != NestedNavMode.None)
        {
          e.Handled = true;
          nn.Mode = NestedNavMode.None;
          nn.Overlay.Recentre();

          e = e.MapToContent(this);
          var pick = Document!.Objects.ResolvePick(e.Location, includeGrips: false, includeForeground: true, includeBackground: false, recursive: false);
          UpdateNavigationFeedback(pick);
        }
      }
    }
    #endregion
    #region Tiles
    /// <summary>
    /// Clicking a tile fakes a drag-enter that carries the id as text with the primary button. This
    /// sends it through the same classification as a real drag, and the resulting drop data then
    /// follows the mouse.
    /// </summary>
    internal void TabItemClick(Guid id)
    {
      var data = new DataObject()
      {
        Text = id.ToString(),
      };
      var e = new DragEventArgs(this, data, DragEffects.All, PointF.Empty, Keys.None, MouseButtons.Primary, null);
      DragEnterHandler(e.Source, e);
    }
    #endregion
    #region Drag and drop handling
    /// <summary>
    /// Any failure during classification is logged, clears the drop data and refuses the drag, and
    /// the tiles are shown again because `DragEnterUnsafe` may already have buried them.
    /// </summary>
    void DragEnterHandler(object? sender, DragEventArgs e)
    {
      try
      {
        DragEnterUnsafe(e);
      }
      catch (Exception error)
      {
        Logger.Add(error, $"{nameof(Canvas)}.{nameof(DragEnterHandler)}()");
        _dropData = null;
        e.Effects = DragEffects.None;
        Tiles?.Show();
      }
    }
    /// <summary>
    /// Classifies the payload in a fixed order, and the first match wins. The order is: example
    /// link, id (proxy, then snippet, then Grasshopper 1 object), existing file path, a single URI,
    /// any other text, then an image. Because the plain-text branch accepts everything that is
    /// left, an id that matches none of the lookups becomes a text drop, unless it also names an
    /// existing file.
    /// </summary>
    void DragEnterUnsafe(DragEventArgs e)
    {
      if (e.Buttons != MouseButtons.Primary) return;
      if (e.AllowedEffects == DragEffects.None) return;

      // The tiles are buried before any check, so they stay hidden even if the drag is then
      // rejected.
      Tiles?.Bury();
      string? fn;
      if (e.Data.ContainsText && TryParseExampleFile(e.Data.Text, out fn))
      {
        if (!AllowedActions.AllowDropFile) return;

        _dropData = DropData.FromExample(fn);
        e.Effects = e.AllowedEffects;
        return;
      }
      if (e.Data.ContainsText && TryParseGuid(e.Data.Text, out var id))
      {
        if (!AllowedActions.AllowMakeObject) return;

        // Grasshopper2 proxies
        var proxy = ObjectProxies.FindById(id);
        if (proxy is not null)
        {
          _dropData = DropData.FromObject(proxy);
          e.Effects = e.AllowedEffects;
          return;
        }

        // Snippets
        var snippet = SnippetServer.FindById(id);
        if (snippet is not null)
        {
          _dropData = DropData.FromSnippet(snippet);
          e.Effects = e.AllowedEffects;
          return;
        }

        // Grasshopper1 -> Conversion an plugins supporting multiple objects?
        try
        {
          var gh1 = Grasshopper1.Instance;
          if (gh1.CreateObject(id) is IGH_Component gh1comp)
          {
            var inst = new GH1InteropComponent(gh1comp);
            _dropData = DropData.FromObject(new IDocumentObject[] { inst });
            e.Effects = e.AllowedEffects;
            return;
          }

          // Ideally we would delay migration to later, when we have received control over the objects.
          // That would consist of: Binding this to the returned event, and then discard the conversion if it was unaccepted - presumably undoing the migration of course.
          var objs = gh1.CreateAndMigrate(id, PointF.Empty);
          if (!objs.IsNullOrEmpty())
          {
            _dropData = DropData.FromObject(objs);
            e.Effects = e.AllowedEffects;
            return;
          }
        }
        catch(Exception error)
        {
          Logger.Add(error, $"{nameof(Canvas)}.{nameof(DragEnterHandler)} → try load GH1 component.");
        }
      }
      if (e.Data.ContainsText && TryParseFile(e.Data.Text, out var file))
      {
        if (!AllowedActions.AllowDropFile) return;

        _dropData = DropData.FromFile(file);
        e.Effects = e.AllowedEffects;
        return;
      }
      // Only a single URI is accepted. A file URI uses its local path, and any other URI is
      // unescaped, so "%20" becomes a space before `DropData.FromFile` receives it.
      if (e.Data.ContainsUris)
      {
        if (!AllowedActions.AllowDropFile) return;

        var uris = e.Data.Uris;
        if (uris.Length == 1)
        {
          var uri = uris[0];
          var filepath = uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.ToString());
          _dropData = DropData.FromFile(filepath);
          e.Effects = e.AllowedEffects;
          return;
        }
        else
        {
          e.Effects = DragEffects.None;
          return;
        }
      }
      if (e.Data.ContainsText)
      {
        if (!AllowedActions.AllowMakeObject) return;

        _dropData = DropData.FromText(e.Data.Text);
        e.Effects = e.AllowedEffects;
        return;
      }
      if (e.Data.ContainsImage)
      {
        if (!AllowedActions.AllowMakeObject) return;

        _dropData = DropData.FromImage(e.Data.Image);
        e.Effects = e.AllowedEffects;
        return;
      }
      e.Effects = DragEffects.None;
    }

    static readonly HashSet<char> _hex = new("0123456789ABCDEFabcdef");
    /// <summary>
    /// Accepts a plain GUID string first. Documentation image links are decrypted and scanned for a
    /// hex GUID. Other documentation links are first mapped through `ContentLinkFor`, and text
    /// still lying under the local documentation root is rejected. Whatever remains is scanned for
    /// an embedded hex GUID.
    /// </summary>
    static bool TryParseGuid(string text, out Guid id)
    {
      if (Guid.TryParse(text, out id))
      {
        return true;
      }

      // NOTE: 5 May 2025.
      // This code is a desperate attempt to make dragging
      // and dropping in documentation files work.
      // We take an encrypted URL from that page, which normally
      // points at an image, and we extract an embedded GUID
      // from it. This will act as though we dragged and dropped
      // a GH2 component.
      // It is better than nothing, but it doesn't look into
      // the 'tutorial/snippet' subfolder. This is because we
      // only get a reference to the image file here, and we don't
      // intend to open it, so the relative paths don't map properly.
      var docs = DocumentationServer.Running;
      var embeddedImagePath = docs?.EncryptedImagePath(text);
      if (embeddedImagePath is not null)
      {
        var extuuri = DocumentationPlatform.Database.DecryptUri(embeddedImagePath);
        return TryParseEmbeddedHexadecimalGuid(extuuri, out id);
      }

      // Other stuff.
      var deDotTxt = docs?.ContentLinkFor(text);
      if (deDotTxt is not null)
      {
        text = deDotTxt;
      }
      else if (docs?.Root is not null)
      {
        // If we're dealing with local documentation, but we failed
        // to map the search above... that's an internal path within the docs pages,
        // which we obviously don't want to open.
        if (text.StartsWith(docs.Root, StringComparison.OrdinalIgnoreCase))
        {
          id = Guid.Empty;
          return false;
        }
      }
      if (TryParseEmbeddedHexadecimalGuid(text, out id))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Decrypts the URI and keeps everything after the first "file=". Every ".png", ".jpg" and
    /// ".jpeg" in that remainder is removed, not only a trailing one. The rest goes to `FindFile`,
    /// and the method succeeds only if the result exists on disk.
    /// </summary>
    internal static bool TryResolveEncryptedUri(string uri, out string? file)
    {
      uri = DocumentationPlatform.Database.DecryptUri(uri);
      var idx = uri.IndexOf("file=");
      if(idx >= 0)
      {
        uri = uri.Substring(idx + "file=".Length);
        uri = uri.Replace(".png", string.Empty);
        uri = uri.Replace(".jpg", string.Empty);
        uri = uri.Replace(".jpeg", string.Empty);
        uri = Grasshopper2.Documentation.Docs.Database.FindFile(uri);
        if (System.IO.File.Exists(uri))
        {
          file = uri;
          return true;
        }
      }
      file = null;
      return false;
    }

    internal static void dpy(WireRepository.WireData w)
    {
      MessageBox.Show("This feature isn't ready yet.");
    }

    /// <summary>
    /// Looks for the first run of 32 hex digits, skipping hyphens, so both compact and hyphenated
    /// GUIDs are found. A run ends at any other character. Text shorter than 32 characters is never
    /// scanned and returns false. Thirty-two hex digits always parse as a GUID, so the first
    /// complete run is the result.
    /// </summary>
    static bool TryParseEmbeddedHexadecimalGuid(string text, out Guid id)
    {
      for (int i = 0; i <= text.Length - 32; ++i)
      {
        if (!_hex.Contains(text[i])) continue;
        var hex = new StringBuilder();
        hex.Append(text[i]);
        for (int j = i + 1; j < text.Length; ++j)
        {
          // Hyphens are skipped only after the first digit. A run therefore never starts on a
          // hyphen, because the outer loop requires a hex digit there.
          if (text[j] == '-') continue;
          if (!_hex.Contains(text[j])) break;
          hex.Append(text[j]);
          if (hex.Length == 32 && Guid.TryParse(hex.ToString(), out id)) return true;
        }
      }
      id = default;
      return false;
    }

    #region File paths
    /// <summary>
    /// `file` is set to the text even when the method returns false, so callers must check the
    /// result before using it.
    /// </summary>
    static bool TryParseFile(string text, out string file)
    {
      file = text;
      return System.IO.File.Exists(text);
    }
    static bool TryParseExampleFile(string text, out string? file)
    {
      try
      {
        // A really special case -- if the link was derived from metadata.
        var docs = DocumentationServer.Running;
        var embeddedImagePath = docs?.EncryptedImagePath(text);
        if (embeddedImagePath is not null)
        {
          return TryResolveEncryptedUri(embeddedImagePath, out file);
        }

        text = docs?.ContentLinkFor(text) ?? text;
        if (text.StartsWith("spec://", StringComparison.OrdinalIgnoreCase))
        {
          // The search for "?" starts at least 32 characters after the prefix. The query text
          // after it is treated as an encrypted URI.
          var q = text.IndexOf("?", "spec://".Length + 32);
          if(q > 0) return TryResolveEncryptedUri(text.Substring(q + 1), out file);
        }
      }
      catch { }
      file = null;
      return false;
    }
    #endregion
    /// <summary>
    /// The drop data is kept but flagged through `ElvisHasLeftTheBuilding`, and the tiles come
    /// back, so the drag can re-enter without being classified again.
    /// </summary>
    void DragLeaveHandler(object? sender, DragEventArgs e)
    {
      if (_dropData is not null) _dropData.ElvisHasLeftTheBuilding = true;

      Tiles?.Show();
      Invalidate();
    }
    void DragOverHandler(object? sender, DragEventArgs e)
    {
      try
      {
        DragOverUnsafe(e);
      }
      catch (Exception error)
      {
        Logger.Add(error, $"{nameof(Canvas)}.{nameof(DragOverHandler)}()");
        e.Effects = DragEffects.None;
      }
    }
    /// <summary>
    /// Runs on every drag move. It stores the pointer in control and content coordinates and clears
    /// any earlier wire-insertion target. It then looks for a new one only when exactly one object
    /// is being dropped, so a multi-object drop is never spliced into a wire.
    /// </summary>
    void DragOverUnsafe(DragEventArgs e)
    {
      if (_dropData is null)
      {
        e.Effects = DragEffects.None;
        return;
      }

      _dropData.ControlCoordinates = e.Location;
      _dropData.CanvasCoordinates = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      _dropData.InsertSource = null;
      _dropData.InsertTarget = null;

      if (!_dropData.Objects.IsNullOrEmpty())
      {
        if (_dropData.Objects.Length == 1)
        {
          if (_wires.CanInsertObject(_dropData.Objects[0], _dropData.CanvasCoordinates, out var src, out var dst))
          {
            _dropData.InsertSource = src;
            _dropData.InsertTarget = dst;
          }
        }
      }

      e.Effects = e.AllowedEffects;
      Invalidate();
    }
    /// <summary>
    /// Dispatches on the drop type recorded at drag-enter. Errors are logged, not rethrown. The
    /// `finally` block always clears the drop data, repaints and takes focus back, whatever the
    /// outcome.
    /// </summary>
    void DragDropHandler(object? sender, DragEventArgs e)
    {
      try
      {
        if (_dropData is null)
        {
          return;
        }
        switch (_dropData.Type)
        {
          case DropType.Text: DropText(); break;
          case DropType.Image: DropImage(); break;
          case DropType.Object: DropObject(); break;
          case DropType.GhzFile: DropGrasshopperFile(_dropData.Text!); break;
          case DropType.GhzTutorial: DropGhzTutorialFile(_dropData.Text!); break;
          case DropType.GhzDocumentation: DropGhzDocumentationFile(_dropData.Text!); break;
          case DropType.Snippet: DropSnippet(_dropData.Snippet!); break;

          case DropType.TxtFile:
          case DropType.GhData:
          case DropType.ModelFile:
            DropDependencyFile(_dropData.Text!);
            break;

          case DropType.ImageFile:
            break;
        }
      }
      catch (Exception error)
      {
        Logger.Add(error, $"{nameof(Canvas)}.{nameof(DragDropHandler)}()");
      }
      finally
      {
        _dropData = null;
        Invalidate();
        this.Focus();
      }
    }

    /// <summary>
    /// Every object is placed at the same canvas point with the same insertion wires. The solution
    /// is started once, after all objects are in. The hint describes only the first object.
    /// </summary>
    void DropObject()
    {
      if (!AllowedActions.AllowMakeObject) return;

      var data = _dropData;
      if (data is null) return;

      var objs = data.Objects;
      if (objs.IsNullOrEmpty()) return;

      foreach (var obj in objs)
      {
        Document!.Methods.DropObject(obj, data.CanvasCoordinates, data.InsertSource, data.InsertTarget);
      }

      Document!.Solution.Start(SolutionMode.Regular);
      ShowHint(objs[0]);
    }
    /// <summary>
    /// Opens through the parent editor only when it is an `Editor`. The open is queued with
    /// `AsyncInvoke` instead of running inside the drop callback, and uses the default options.
    /// </summary>
    void DropGrasshopperFile(string path)
    {
      if(AllowedActions.AllowDropFile && System.IO.File.Exists(path))
      {
        if(ParentWindow is Editor editor)
        {
          Application.Instance.AsyncInvoke(() =>
          {
            editor.Documents.TryOpenDocument(path, OpenDocumentOptions.Default);
          });
        }
      }
    }
    /// <summary>
    /// Opens synchronously with the Activate and Detach options, unlike a plain document drop.
    /// </summary>
    void DropGhzTutorialFile(string path)
    {
      if(AllowedActions.AllowDropFile && System.IO.File.Exists(path))
      {
        if(ParentWindow is Editor editor)
        {
          editor.Documents.TryOpenDocument(path, OpenDocumentOptions.Activate | OpenDocumentOptions.Detach);
        }
      }
    }
    void DropGhzDocumentationFile(string path)
    {
      if(AllowedActions.AllowDropFile && System.IO.File.Exists(path))
      {
        if(ParentWindow is Editor editor)
        {
          editor.Documents.TryOpenDocument(path, OpenDocumentOptions.Activate | OpenDocumentOptions.Detach);
        }
      }
    }

    /// <summary>
    /// The solution is restarted only when the document reports that the snippet was placed.
    /// </summary>
    void DropSnippet(Snippet snippet)
    {
      if (!AllowedActions.AllowMakeObject) return;
      if (snippet is null) return;
      if (Document!.Methods.DropSnippet(snippet, _dropData!.CanvasCoordinates))
      {
        Document!.Solution.Start();
      }
    }
    /// <summary>
    /// Adds a `Listen` object at the drop point. It is named by `PickSourceFilter`, and its first
    /// file dependency holds the path as converted by `AbsRelPaths.FromAbsolute` against the
    /// document's own file path.
    /// </summary>
    void DropDependencyFile(string path)
    {
      if (AllowedActions.AllowMakeObject && System.IO.File.Exists(path))
      {
        var name = DocumentDependencies.PickSourceFilter(path);

        var source = new Listen
        {
          UserName = name,
          DependencyIndex = Listen.Dependency.FileA,
          DependencyA = AbsRelPaths.FromAbsolute(path, Document!.File.Path),
        };
        Document!.Methods.AddDependency(_dropData!.CanvasCoordinates, source);
      }
    }
    /// <summary>
    /// Dropped text becomes a text input object named "txt" at the drop point, and the solution is
    /// then restarted.
    /// </summary>
    void DropText()
    {
      var data = _dropData;
      if (data is null) return;

      var source = new TextInputObject("txt", data.Text!);
      Document!.Methods.DropObject(source, data.CanvasCoordinates);
      Document!.Solution.Start(SolutionMode.Regular);
    }
    void DropImage()
    {
    }
    #endregion

    #region Value editor
    /// <summary>
    /// Only one value editor is open at a time: any previous one is closed before the new one is
    /// created. The Closed handler clears the field only if it still points at this popup, so a
    /// late Closed event from a replaced popup cannot drop the newer one.
    /// </summary>
    internal void ShowValueEditorPopup(AbstractParameter param, Control control)
    {
      this.CursorMode = CursorMode.Normal;
      if (param is null) throw new ArgumentNullException(nameof(param));
      if (control is null) throw new ArgumentNullException(nameof(control));

      _valueEditor?.Close();
      _valueEditor = null;
      var popup = new ValueEditorPopup(this,param, control);
      _valueEditor = popup;
      
      popup.Closed += (_,_) => 
      {
        if (ReferenceEquals(_valueEditor,popup)) _valueEditor = null;
      };
      
      // On Mac, you cannot just call .Show() due to how the message queue works.
      // Instead, we give it time to start up, and then do whatever else we're doing
      // after having made that call. For this reason, it is split in two here.
      Application.Instance.RunIteration();
      popup.Show();
    }
    #endregion

    #region Viewport dragging mode
    /// <summary>
    /// The document flag is written before the equality check, so it is updated even when the
    /// dragger already matches. Turning dragging off shuts the dragger down before releasing it.
    /// </summary>
    public bool ViewportDragging
    {
      get => _dragger is not null;
      set
      {
        if (_document is not null) _document.ViewportDragging = value;
        if (value == ViewportDragging) return;
        if (value)
        {
          _dragger = new(this);
        }
        else
        {
          _dragger?.Shutdown();
          _dragger = null;
        }
      }
    }
    #endregion

    #region Zooming (Graphical user interface *zoom*)
    public float ZuiVariableParameterThreshold { get; set; }
    public float ZuiVariableParameterState { get; private set; }
    public float ZuiWireDetailingThreshold { get; set; }
    public float ZuiWireDetailingState { get; private set; }
    /// <summary>
    /// Feeds each animation a target of 0 or 1, depending on whether the current zoom is below the
    /// matching threshold.
    /// </summary>
    void UpdateZuiAnimations()
    {
      var zoom = this.Projection.Zoom;

      if(zoom < this.ZuiVariableParameterThreshold) _zuisAnim += 0f;
      else _zuisAnim += 1;
      if (zoom < this.ZuiWireDetailingThreshold) _wireAnim += 0f;
      else _wireAnim += 1f;
    }

    /// <summary>
    /// Copies the current animated values into the public state properties that `CreateZuiFades`
    /// reads.
    /// </summary>
    void AdvanceZuiAnimations(ControlGraphics graphics)
    {
      ZuiWireDetailingState = Animate(_wireAnim);
      ZuiVariableParameterState = Animate(_zuisAnim);
    }

    /// <summary>
    /// The wire detailing state fills five of the six slots. The fourth slot is fixed at 1, and the
    /// last slot takes the variable parameter state.
    /// </summary>
    Fades CreateZuiFades()
    {
      return new(ZuiWireDetailingState, ZuiWireDetailingState, ZuiWireDetailingState, 1, ZuiWireDetailingState, ZuiVariableParameterState);
    }

    sealed partial class OpenPalette
    {
      readonly Family[] _fam;
      readonly Dictionary<int, Color> _dic;
      readonly int[] _idx = { 7, 4, 5, 8, 6, 9 };
      public OpenPalette(params Family[] families)
      {
        _fam = families;
        _dic = new();
      }
      /// <summary>
      /// The id is reduced to its hash code and passed to the integer overload, so equal ids always
      /// map to the same colour.
      /// </summary>
      public Color Colour(Guid id) => Colour(id.GetHashCode());
    }
    #endregion
  }
}
