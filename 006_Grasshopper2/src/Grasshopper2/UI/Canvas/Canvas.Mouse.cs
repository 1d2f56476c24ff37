/*
 * Routes mouse input on the canvas (dwell, press, move, enter, leave and release) through chains
 * of small handlers, each of which can set e.Handled to stop the ones after it, so the order of
 * calls sets priority. Presses and moves are hit-tested against the document, and ResolvePick adds
 * wire hits when no object, or only a group, lies under the point. Attributes that implement
 * IResponsive expose a Responses object; a Capture reply makes it ActiveResponsive, which then
 * gets later presses and drags until it replies Release. A pending drag-drop lives in _dropData,
 * which the press, move, enter and leave handlers all read or change.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using MouseButtons = Eto.Forms.MouseButtons;

namespace Grasshopper2.UI.Canvas
{
    /// <summary>
    /// Encapsulates a Grasshopper document on the screen.
    /// </summary>
    public sealed partial class Canvas : FlexControl
    {
        #region MouseDwell

        /// <summary>
        /// Shows a tooltip for whatever lies under a dwelling mouse and returns true when it took
        /// care of the dwell. The hit test leaves out grips, includes wires and searches
        /// recursively.
        /// </summary>
        bool MouseDwellHandlerObjects(MouseDwellEventArgs e)
        {
            SelectionResult pick = ResolvePick(e.ContentPoint, false, true, true, true, true);

            switch (pick.Kind)
            {
                case Pick.Wire:
                    {
                        // A wire is described by its two end parameters. If either one can no
                        // longer be found, no tooltip is shown and false is returned.
                        WireEnds wire = pick.WireUnderPick;
                        IParameter source = Document.Objects.FindParameter(wire.Source);
                        IParameter target = Document.Objects.FindParameter(wire.Target);

                        if (source == null || target == null)
                            return false;

                        string desc = "A wire connecting " + DescribeObject(source) + " and " + DescribeObject(target) + ".";

                        // Only AbstractParameter offers VolatileDataDescription, so the source's
                        // data summary is added to the tooltip when the source is of that type and
                        // left out otherwise.
                        if (source is AbstractParameter p)
                            Tooltip.Frame.Show(StandardIcons.Parameters.Connection, "Wire", desc, p.VolatileDataDescription(), false, false);
                        else
                            Tooltip.Frame.Show(StandardIcons.Parameters.Connection, "Wire", desc, false, false);

                        return true;
                    }
                case Pick.ForegroundObject:
                case Pick.BackgroundObject:
                    {
                        // Objects show their own tooltip through their attributes. True is
                        // returned even when Find yields null, in which case the ?. skips the
                        // call.
                        Document.Objects.Find(pick.ObjectUnderPick)?.Attributes.ShowTooltipAt(e.ContentPoint);

                        return true;
                    }
            }

            // Inlets, outlets and empty space fall through here, so no tooltip is shown for them.
            return false;
        }

        /// <summary>
        /// Builds the phrase used in wire tooltips. Input and output parameters are named through
        /// their founding object, for example "the 'A' input of", then the article from
        /// Prose.DefaultArticle, then "Addition component". Any other parameter is called a
        /// parameter or an object.
        /// </summary>
        static string DescribeObject(IParameter p)
        {
            // The name comes from the founding object's Nomen, while the quoted part uses the
            // parameter's own DisplayName.
            string name     = p.FoundingObject.Nomen.Name;
            string nickname = p.DisplayName;

            switch (p.Kind)
            {
                case Parameters.Kind.Input:
                    return "the '" + nickname + "' input of " 
                         + Prose.DefaultArticle(name) + " " + name + " component";

                case Parameters.Kind.Output:
                    return "the '" + nickname + "' output of " 
                         + Prose.DefaultArticle(name) + " " + name + " component";
            }

            // Parameters that are neither inputs nor outputs are told apart by their attributes
            // type: floating attributes read as "parameter", and everything else reads as
            // "object".
            if (p.Attributes is FloatingParameterAttributes)
                return Prose.DefaultArticle(name) + " " + name + " parameter";

            return Prose.DefaultArticle(name) + " " + name + " object";
        }
        #endregion

        /// <summary>
        /// Checks the discs in _validationCircles, each paired with a parameter id, and the first
        /// disc that contains the point wins. If that parameter is gone, false is returned right
        /// away and the remaining discs are not checked.
        /// </summary>
        bool MouseDwellValidationDiscs(MouseDwellEventArgs e)
        {
            PointF pt = e.ContentPoint;

            foreach ((CircleF disc, Guid guid) in _validationCircles)
            {
                if (disc.Contains(pt))
                {
                    IParameter p = Document?.Objects.FindParameter(guid);

                    if (p == null)
                        return false;

                    IIcon icon = p.Icon;
                    string title = "Immutability Violation";
                    string author = "Altalix TelteRa & Associates";
                    // The default author text is replaced only when a plugin is found for the
                    // parameter's founding object and its Author holds some non-whitespace text.
                    Plugin pc = PluginServer.FindPluginForObject(p.FoundingObject);

                    if (pc != null && !string.IsNullOrWhiteSpace(pc.Author))
                        author = pc.Author;

                    string desc = "The data inside the '" + p.DisplayName + "' input parameter differs" +
                                  " before and after the component runs. This indicates that the" +
                                  " component modified the input values, which is a violation of" +
                                  " Grasshopper data immutability rules. Since data is shared amongst multiple" +
                                  " components and parameters, changes may only be made to copies of input values." + Environment.NewLine + Environment.NewLine +
                                  "Please inform " + author + " of this bug.";

                    // The tooltip uses the offending parameter's own icon.
                    Tooltip.Frame.Show(icon, title, desc, false, true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each step returns as soon as the event is handled, so moving a step changes who wins the
        /// press. Steps before the content mapping work on their own state or control coordinates.
        /// After it, a single pick is computed and shared by the responsive, wire and selection
        /// steps.
        /// </summary>
        void MouseDownHandler(object sender, MouseEventArgs e)
        {
            Document doc = Document;

            //Is the user clicking a control item?
            MouseDownTabsHandler(e);
            if (e.Handled) return;

            //Is there an on going drag or drop operation?
            MouseDownDragHandler(e);
            if (e.Handled) return;

            //Is a marker to be displayed?
            MouseDownObjectMarkerHandler(e);
            if (e.Handled) return;

            //Does the user click into a box value editor?
            MouseDownEditValueHandler(e);
            if (e.Handled)
                return;

            //Is there an on going drag or mouse over?
            MouseDownActiveHandler(e);
            if (e.Handled) return;

            MouseDownCloseHintHandler(e);
            if (e.Handled)
                return;

            //Does the user click onto a message symbol?
            MouseDownMessageSymbolHandler(e);
            if (e.Handled)
                return;

            //Does the user click onto a scroll bar
            MouseDownScrollBarHandler(e);
            if (e.Handled)
                return;

            //Begin navigation mode
            MouseDownBeginNavigationHandler(e);
            if (e.Handled)
                return;

            //Convert mouse over to content space
            MouseEventArgs evt = e.MapToContent(this);

            //Hit-test document
            SelectionResult pick = ResolvePick(evt.Location, true, true, true, true, false);

            //Does the mouse down start a relative responder
            MouseDownResponsivesHandler(e, pick);
            // A responsive that captures or handles the press stops wire drawing and selection.
            // The pick it saw includes grips and wires but is not recursive.
            if (e.Handled)
                return;

            //Does the mouse drag start a wire drawing?
            MouseDownWireInteractionHandler(e, pick);
            if (e.Handled)
                return;

            //Is the mouse over a tile?
            if (Tiles != null)
            {
                // Tiles get the original control-space arguments wrapped in ResponseMouseArgs, and
                // their verdict is read back from e.Handled.
                ResponseMouseArgs response = new ResponseMouseArgs(this, e);
                Tiles.RespondToMouseDown(response);
                if (e.Handled)
                    return;
            }

            //Is the user trying to select objects on the canvas
            MouseDownSelectionHandler(doc, e, pick);
            if (e.Handled)
                return;

            // A window selection starts only for a primary press that nothing above marked
            // handled. This happens when the selection handler's pick resolved to nothing or when
            // the document is missing or empty.
            if (e.Buttons == MouseButtons.Primary)
                BeginWindowSelect();
        }


        #region MouseDown

        /// <summary>
        /// A missing Tabs object counts as not handling the press.
        /// </summary>
        void MouseDownTabsHandler(MouseEventArgs e)
        {
            if (Tabs?.RespondToMouseDown(e.Location) ?? false)
                e.Handled = true;
        }

        /// <summary>
        /// Determines if the current mouse down is part of a drag-drop operation.
        /// </summary>
        void MouseDownDragHandler(MouseEventArgs e)
        {
            // A pending drop is completed by the next press, but only while
            // ElvisHasLeftTheBuilding is false. The enter and leave handlers keep that flag in
            // step with the pointer.
            if (_dropData != null && !_dropData.ElvisHasLeftTheBuilding)
            {
                if (_dropData.Type == DropType.Object)
                {
                    try
                    {
                        // Handled is set before the drop so that a throwing drop still consumes
                        // the press. The exception is logged and not rethrown, and in every case
                        // the finally block clears _dropData, redraws and takes focus.
                        e.Handled = true;
                        DropObject();
                    }
                    catch (Exception ex)
                    {
                        Logger.Add(ex, "Canvas.MouseDownDragHandler() → drop object.");
                    }
                    finally
                    {
                        _dropData = null;
                        Invalidate();
                        Focus();
                    }

                    return;
                }

                // Snippet drops follow the same pattern. Any other DropType leaves _dropData
                // untouched, and the press goes on to later handlers.
                if (_dropData.Type == DropType.Snippet)
                {
                    try
                    {
                        e.Handled = true;
                        DropSnippet(_dropData.Snippet);
                    }
                    catch (Exception ex)
                    {
                        Logger.Add(ex, "Canvas.MouseDownDragHandler() → drop snippet.");
                    }
                    finally
                    {
                        _dropData = null;
                        Invalidate();
                        Focus();
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// A primary press inside the visible hint's text bounds dismisses the hints and consumes
        /// the press. The unmapped control-space location is used for the test.
        /// </summary>
        void MouseDownCloseHintHandler(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                IHint hint = _visibleHint;

                if (hint == null)
                    return;

                if (hint.TextBounds.Contains(e.Location))
                {
                    e.Handled = true;
                    HideHints();

                    Invalidate();
                    return;
                }
            }
        }

        /// <summary>
        /// Fires only when the modifiers are exactly Control and Alt. A press on an object asks the
        /// editor tabs to draw a marker for the object type's IO id.
        /// </summary>
        void MouseDownObjectMarkerHandler(MouseEventArgs e)
        {
            if (e.Modifiers == (Keys.Alt | Keys.Control))
            {
                // The control location is mapped to content space before hit-testing, leaving out
                // grips and searching non-recursively.
                PointF pointF = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
                SelectionResult result = Document.Objects.ResolvePick(pointF, includeGrips: false, includeForeground: true, includeBackground: true, recursive: false);
                if (result.Kind == Pick.ForegroundObject || result.Kind == Pick.BackgroundObject)
                {
                    Guid objectId = result.ObjectUnderPick;
                    IDocumentObject documentObject = Document.Objects.Find(objectId);
                    // Groups, clusters and chains take the empty branch, so the press is not
                    // handled and goes on. Types without an IO id do the same.
                    if (documentObject is SpecialObjects.GroupObject ||
                        documentObject is Components.Standard.Cluster ||
                        documentObject is Components.Standard.Chain)
                    {
                        // OKAY.
                    }
                    else if (GrasshopperIO.IO.TryGetIoId(documentObject.GetType(), out Guid ioid))
                    {
                        Editor.Instance.Tabs.DrawMarker(ioid);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on primary presses while CursorMode is EditActive. MouseMoveCursorHandler
        /// updates that mode through UpdateEditCursorModeFromPick while Control alone is held.
        /// </summary>
        void MouseDownEditValueHandler(MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary)
                return;

            if (this.CursorMode != CursorMode.EditActive)
                return;

            MouseEventArgs evt = e.MapToContent(this);
            // The recursive pick with wires lets FindEditableParameter look at nested objects as
            // well as top-level ones.
            SelectionResult pick = ResolvePick(evt.Location, includeGrips: false, includeForeground: true, includeBackground: true, includeWires: true, recursive: true);

            AbstractParameter p = FindEditableParameter(pick);
            if (p == null)
                return;

            // Without a cached editor control for the parameter, the press is left for later
            // handlers. The popup is shown only once both lookups succeed.
            Control editor = TakeCachedValueControl(p);
            if (editor == null)
                return;

            e.Handled = true;
            ShowValueEditorPopup(p, editor);
        }

        /// <summary>
        /// Gives an already captured responsive the first say on a new press. Handled or Capture
        /// consumes the press. Release drops the capture but leaves the press unhandled so later
        /// handlers still see it. An unknown reply throws.
        /// </summary>
        void MouseDownActiveHandler(MouseEventArgs e)
        {
            if (!AllowedActions.AllowObjectResponse)
                return;

            Responses responder = ActiveResponsive;
            if (responder is null)
                return;

            MouseEventArgs evt = e.MapToContent(this);
            Response resp = responder.MouseDown(new ResponseMouseArgs(this, e));

            switch (resp)
            {
                case Response.Handled:
                case Response.Capture:
                    e.Handled = true;
                    return;

                case Response.Release:
                    ActiveResponsive = null;
                    return;

                case Response.Ignored:
                    return;

                default: throw new ArgumentOutOfRangeException($"Response unknown: {resp}");
            }
        }


        /// <summary>
        /// A primary press on a message symbol opens that symbol's menu and consumes the press.
        /// </summary>
        void MouseDownMessageSymbolHandler(MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary)
                return;


            MouseEventArgs   evt    = e.MapToContent(this);
            MessageSymbol    symbol = MessageSymbolAt(evt.Location);
            if (symbol is null)
                return;

            e.Handled = true;
            symbol.ShowMenu();
        }

        /// <summary>
        /// Only a primary press on the grip of a scroll bar that is not fading starts a drag, and
        /// the first such bar wins. A press on the rail outside the grip is not handled here.
        /// </summary>
        void MouseDownScrollBarHandler(MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary)
                return;

            MouseEventArgs evt = e.MapToContent(this);

            foreach (ScrollBar scroller in ScrollBars)
            {
                if (scroller.Fading)
                    continue;

                if (!scroller.Rail.Contains(evt.Location))
                    continue;

                if (!scroller.Grip.Contains(evt.Location))
                    continue;

                scroller.BeginDrag(evt.Location);
                e.Handled = true;

                return;
            }
        }

        /// <summary>
        /// Only a primary press on an inlet or outlet starts wire work. The boolean passed on tells
        /// the interaction whether the drag began at an outlet.
        /// </summary>
        void MouseDownWireInteractionHandler(MouseEventArgs e, SelectionResult pick)
        {
            if (e.Buttons != MouseButtons.Primary)
                return;

            Document doc = Document;
            if (doc == null)
                return;

            IParameter start = null;
            if (pick.Kind == Pick.Inlet)
                start = doc.Objects.FindParameter(pick.InletUnderPick);

            if (pick.Kind == Pick.Outlet)
                start = doc.Objects.FindParameter(pick.OutletUnderPick);

            if (start == null)
                return;

            // In Inverse selection mode the press rewires existing wires; otherwise it draws a new
            // one. Each choice needs its own permission.
            if (this.SelectionMode() == SelectionMode.Inverse)
            {
                if (AllowedActions.AllowModifyWire)
                    PushFocus(new RewireInteraction(this, doc, start, pick.Kind == Pick.Outlet));
            }
            else if (AllowedActions.AllowMakeWire)
            {
                PushFocus(new WireInteraction(this, doc, start, pick.Kind == Pick.Outlet));
            }

            // The press is consumed even when permissions blocked both interactions, so a press on
            // an inlet or outlet never falls through to selection.
            e.Handled = true;
        }

        /// <summary>
        /// Offers a press on an object to its IResponsive attributes. Capture makes that responder
        /// ActiveResponsive so later drags and presses reach it first; Handled consumes the press
        /// without capturing.
        /// </summary>
        void MouseDownResponsivesHandler(MouseEventArgs e, SelectionResult pick)
        {
            Document doc = Document;
            if (doc == null)
                return;

            if (doc.Objects.Count == 0)
                return;

            if (!AllowedActions.AllowObjectResponse)
                return;

            if (pick.Kind != Pick.BackgroundObject && pick.Kind != Pick.ForegroundObject)
                return;


            // Find can return null and the cast can fail; either way responder is null and the
            // press passes on.
            IResponsive responder = doc.Objects.Find(pick.ObjectUnderPick)?.Attributes as IResponsive;
            if (responder is null)
                return;

            Responses r = responder.Responder;
            Response  b = r.MouseDown(new ResponseMouseArgs(this, e));

            switch (b)
            {
                case Response.Capture:
                    e.Handled = true;
                    ActiveResponsive = r;
                    return;

                case Response.Handled:
                    e.Handled = true;
                    return;

                // Replying Release without a prior capture is logged as an error. Focus is cleared
                // and the press is still consumed.
                case Response.Release:
                    Logger.Add(Level.Error, $"Responsive attributes '{responder.GetType()}' returned 'Release' without being 'Capture' first.");
                    r.HasFocus = false;
                    e.Handled = true;
                    return;

                case Response.Ignored:
                    return;

                default: throw new ArgumentOutOfRangeException($"Response unknown: {b}");
            }
        }


        /// <summary>
        /// Determines if the current mouse down is part of an object selection.
        /// </summary>
        void MouseDownSelectionHandler(Document doc, MouseEventArgs e, SelectionResult pick)
        {
            //Determines if the current mouse down is part of an object selection.

            if (doc == null)
                return;

            if (doc.Objects.Count == 0)
                return;

            if (e.Buttons != MouseButtons.Primary)
                return;

            //Never select 'Grips'
            SelectionResult select = new SelectionResult(pick.Document, pick.Point);
            // The pick is copied into a fresh result before UnsetIfNotOnGroupBorder runs. The
            // adjusted copy replaces pick for everything below, including the Handled decision.
            select.Merge(pick);
            select.UnsetIfNotOnGroupBorder();
            pick = select;

            //Update selection
            SelectionMode m = this.SelectionMode();

            // Selection changes depend on permission and on the mode taken from current modifiers.
            // PickSelect records the counts that are read at the end.
            if (AllowedActions.AllowObjectSelect)
                doc.Objects.PickSelect(pick, m);

            if (AllowedActions.AllowDrag && (pick.Kind == Pick.BackgroundObject || pick.Kind == Pick.ForegroundObject))
            {
                if (m == SelectionMode.Promote || m == SelectionMode.Include)
                {
                    // Object dragging starts only in Promote or Include mode, and is pushed only
                    // when at least one object would move.
                    ObjectDragInteraction drag = new ObjectDragInteraction(this, doc, pick.Point.Value);
                    if (drag.Count > 0)
                        PushFocus(drag);
                }
            }

            // Any non-empty pick consumes the press, even when selecting or dragging was not
            // allowed. An empty pick stays unhandled so the caller can begin a window selection.
            e.Handled = pick.Kind != Pick.None;

            // The display is refreshed only when the press actually selected or deselected
            // something.
            if (pick.SelectedCount != 0 || pick.DeselectedCount != 0)
                doc.Display.UpdateDisplay();
        }

        #endregion

        /// <summary>
        /// Hit-tests objects first. Wires are considered only when nothing was hit or the hit is a
        /// group's background. For example, a point inside a group area with a wire 4 units away
        /// resolves to that wire, because the tolerance is 6 units around the point.
        /// </summary>
        public SelectionResult ResolvePick(PointF point, bool includeGrips, bool includeForeground, bool includeBackground, bool includeWires, bool recursive)
        {
            Document doc = Document;
            SelectionResult pick = doc.Objects.ResolvePick(point, includeGrips, includeForeground, includeBackground, recursive);

            bool considerWire = pick.Kind == Pick.None;

            if (pick.Kind == Pick.BackgroundObject && doc.Objects.Find(pick.ObjectUnderPick) is SpecialObjects.GroupObject)
                considerWire = true;

            if (includeWires && considerWire)
            {
                int wireIndex = _wires.WireAt(point, 6.0f, null);
                if (wireIndex >= 0)
                {
                    // A wire hit replaces the object pick with a fresh result that holds only the
                    // wire's end pair.
                    pick = new SelectionResult(doc, point);
                    pick.SetPickedWire(_wires[wireIndex].Pair);
                }
            }

            return pick;
        }

        /// <summary>
        /// Makes every mouse move redraw the canvas. MouseMoveProxyHandler switches it on while a
        /// drop proxy follows the pointer.
        /// </summary>
        public bool RedrawOnMouseMove { get; set; }

        /// <summary>
        /// The drop proxy goes first. The document pick then includes grips and searches
        /// recursively but leaves out wires. Group border and scroll bar updates always run on that
        /// pick; the hover, dwell, cursor and hint steps run only if navigation and active drags
        /// left the move unhandled.
        /// </summary>
        void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (RedrawOnMouseMove)
                Invalidate();

            //Are we handling a proxy from drag/drop?
            MouseMoveProxyHandler(e);
            if (e.Handled) return;

            //Convert mouse over to content space
            MouseEventArgs evt = e.MapToContent(this);

            SelectionResult pick = Document.Objects.ResolvePick(evt.Location, true, true, true, true);

            MouseMoveGroupDragBorderHandler(e, pick);
            UpdateScrollBars(pick);

            //Are we continuing a previous goal-post navigation
            MouseMoveContinueNavigationHandler(e);
            if (e.Handled)
                return;

            //Is there an on going drag or mouse over?
            MouseMoveActiveHandler(e);
            if (e.Handled) return;

            //Are we over a tile?
            if (Tiles != null)
                Tiles.RespondToMouseMove(e);

            // Tabs report whether their hover state changed, and only then is the canvas redrawn.
            if (Tabs?.RespondToMouseMove(e.Location) ?? false)
                Invalidate();

            MouseMoveAttributeOverHandler(e, pick);
            MouseMoveDwellHandler(e);
            MouseMoveCursorHandler(pick, e);
            MouseMoveHintNavigationHandler(pick, e);
        }

        /// <summary>
        /// Runs only when no button is down. OverResponsive is overwritten on every such move, so
        /// it becomes null once the pointer is off all responsive objects.
        /// </summary>
        void MouseMoveAttributeOverHandler(MouseEventArgs e, SelectionResult pick)
        {
            if (e.Buttons != MouseButtons.None)
                return;

            Responses mouseOver = null;

            /* Find an eligible responder */
            if (pick.Kind == Pick.BackgroundObject || pick.Kind == Pick.ForegroundObject)
            {
                IResponsive r = Document?.Objects.Find(pick.ObjectUnderPick)?.Attributes as IResponsive;
                if (r is not null)
                    mouseOver = r.Responder;
            }

            OverResponsive = mouseOver;

            if (mouseOver is not null)
            {
                e.MapToContent(this);
                mouseOver.MouseOver(new ResponseMouseArgs(this, e));
            }
        }

        /// <summary>
        /// While a drop is pending and no button is down, each move is turned into a synthetic
        /// drag-over so the drop preview follows the pointer. The move is consumed and every later
        /// move step is skipped.
        /// </summary>
        void MouseMoveProxyHandler(MouseEventArgs e)
        {
            if (_dropData != null && e.Buttons == MouseButtons.None)
            {
                DragEventArgs drg = new DragEventArgs(this, null, DragEffects.All, e.Location, Keys.None, MouseButtons.Primary, null);
                DragOverHandler(this, drg);

                e.Handled = true;
                RedrawOnMouseMove = true;
                Invalidate();
            }
        }

        /// <summary>
        /// A scroll bar drag wins over any captured responsive. ContinueDrag returns the drag
        /// delta, and each parallel nested scroller is moved to its recorded original offset plus
        /// that delta; for example, 40 plus 15 gives 55. X bars call SmartScrollX and Y bars call
        /// SmartScrollY.
        /// </summary>
        void MouseMoveActiveHandler(MouseEventArgs e)
        {
            MouseEventArgs evt = e.MapToContent(this);

            foreach (ScrollBar scroller in ScrollBars)
            {
                if (scroller.Dragging)
                {
                    bool redraw = scroller.ContinueDrag(evt.Location, out float delta);
                    foreach ((Guid guid, float orig) in scroller.ParallelScrollers)
                    {
                        if (Document.Objects.Find(guid) is not IDocumentObject obj)
                            continue;

                        if (obj.Attributes is not INestedScroller it)
                            continue;

                        if (scroller is ScrollX)
                            redraw |= it.SmartScrollX(orig + delta);
                        else if (scroller is ScrollY)
                            redraw |= it.SmartScrollY(orig + delta);
                    }

                    if (redraw)
                        Invalidate();

                    e.Handled = true;
                    return;
                }
            }

            // A captured responder gets the drag. Capture or Handled redraws and consumes the
            // move; Release ends the capture, redraws and consumes it.
            Responses responder = ActiveResponsive;
            if (responder == null)
                return;

            Response resp = responder.MouseDrag(new ResponseMouseArgs(this, e));

            switch (resp)
            {
                case Response.Capture:
                case Response.Handled:
                    Invalidate();
                    e.Handled = true;
                    return;

                case Response.Release:
                    ActiveResponsive = null;
                    Invalidate();
                    e.Handled = true;
                    return;

                case Response.Ignored:
                    return;

                default: throw new ArgumentOutOfRangeException($"Response unknown: {resp}");
            }
        }

        /// <summary>
        /// While hovering with no button down over a group, that group shows its dragging border
        /// and every other group hides its own. In any other case every group hides it, and a
        /// redraw happens only when some call reports a change.
        /// </summary>
        void MouseMoveGroupDragBorderHandler(MouseEventArgs e, SelectionResult pick)
        {
            if (e.Buttons == MouseButtons.None && pick.Kind == Pick.BackgroundObject)
            {
                SpecialObjects.GroupObject sel = pick.Document.Objects.FindGroup(pick.ObjectUnderPick);
                if (sel != null)
                {
                    foreach (SpecialObjects.GroupObject gro in pick.Document.Objects.Groups)
                    {
                        if (gro.Attributes is SpecialObjects.GroupAttributes attr)
                        {
                            if (gro == sel)
                            {
                                if (attr.ShowDraggingBorder())
                                    Invalidate();
                            }
                            else
                            {
                                if (attr.HideDraggingBorder())
                                    Invalidate();
                            }
                        }
                    }
                    return;
                }
            }

            foreach (SpecialObjects.GroupObject gro in pick.Document.Objects.Groups)
            {
                if (gro.Attributes is SpecialObjects.GroupAttributes attr)
                {
                    if (attr.HideDraggingBorder())
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// Control with Alt gives the question cursor mode, matching the marker press, and Control
        /// alone sets edit mode from the pick. Both return early. Otherwise the mode is reset to
        /// Normal, and every return inside the try reaches the finally, which assigns the chosen
        /// cursor or the default.
        /// </summary>
        void MouseMoveCursorHandler(SelectionResult pick, MouseEventArgs e)
        {
            Keys mod = Keyboard.Modifiers;

            if (mod == (Keys.Control | Keys.Alt))
            {
                this.CursorMode = CursorMode.Question;
                return;
            }
            else if (mod == (Keys.Control))
            {
                UpdateEditCursorModeFromPick(pick);
                return;
            }

            this.CursorMode = CursorMode.Normal;

            Cursor cursor = null;

            try
            {
                // Defer to foreground and background attributes to set cursor appearance.
                if (Document == null)
                    return;

                if (Document.Objects.Count == 0)
                    return;

                foreach (ScrollBar scroller in ScrollBars)
                {
                    // A visible scroll bar grip under the pointer forces the arrow cursor before
                    // object cursors are considered.
                    if (scroller.Fading || !scroller.Rail.Contains(pick.Point.Value))
                        continue;

                    if (!scroller.Grip.Contains(pick.Point.Value))
                        continue;

                    cursor = Cursors.Arrow;

                    return;
                }

                switch (pick.Kind)
                {
                    case Pick.ForegroundObject:
                    case Pick.BackgroundObject:
                        {
                            ICursorAwareAttributes aware = Document.Objects.Find(pick.ObjectUnderPick)?.Attributes as ICursorAwareAttributes;
                            if (aware == null)
                                return;

                            // Cursor-aware attributes pick the cursor from the pointer mapped to
                            // content space.
                            cursor = aware.CursorAt(Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content));

                            return;
                        }
                    case Pick.Inlet:
                        {
                            // Wire cursors over inlets and outlets appear only while no button is
                            // held.
                            if (e.Buttons != MouseButtons.None)
                                return;

                            cursor = CursorWireIn;

                            return;
                        }
                    case Pick.Outlet:
                        {
                            if (e.Buttons != MouseButtons.None)
                                return;

                            cursor = CursorWireOut;

                            return;
                        }
                    case Pick.Wire:
                    case Pick.None:
                    default:
                        break;
                }
            }
            finally
            {
                Cursor = cursor ?? Cursors.Default;
            }
        }

        /// <summary>
        /// While no button is down, every attribute implementing IMouseDwellAttributes gets both
        /// the control and the content point. One redraw follows if any of them reports a change.
        /// </summary>
        void MouseMoveDwellHandler(MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.None)
            {
                bool changed = false;

                PointF pc = e.Location;
                PointF pt = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

                foreach (IAttributes attr in Document.Objects.AllAttributes)
                {
                    if (attr is IMouseDwellAttributes dwell)
                        changed |= dwell.RespondToMouseDwell(pc, pt);
                }

                if (changed)
                    Invalidate();
            }
        }

        /// <summary>
        /// Query if the mouse just entered the control.
        /// </summary>
        void MouseEnterHandler(object sender, MouseEventArgs e)
        {
            // Re-entering with no button down re-arms a pending drop so that the next press
            // completes it.
            if (e.Buttons == MouseButtons.None)
            {
                if (_dropData != null)
                {
                    _dropData.ElvisHasLeftTheBuilding = false;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Query if the mouse just left the control.
        /// </summary>
        void MouseLeaveHandler(object sender, MouseEventArgs e)
        {
            // Marks a pending drop as outside so MouseDownDragHandler will not drop it. The cursor
            // mode, tab hover, tiles and the hovered responder are reset as well.
            if (_dropData != null)
            {
                _dropData.ElvisHasLeftTheBuilding = true;
                Invalidate();
            }

            this.CursorMode = CursorMode.Normal;

            Tabs?.RespondToMouseLeave();

            Tiles?.RespondToMouseMove(e);

            OverResponsive = null;
        }

        /// <summary>
        /// The object marker is cleared on every release. A captured responder is served first,
        /// then single clicks, and navigation ends last.
        /// </summary>
        void MouseUpHandler(object sender, MouseEventArgs e)
        {
            Editor.Instance.Tabs.ClearMarker();

            //Is there an on going drag?
            MouseUpActiveHandler(e);
            if (e.Handled) return;

            //Current document:
            Document doc = Document;

            if (LooksLikeSingleClick(e))
            {
                MouseSingleClickDocumentObjectHandler(doc, e);
                if (e.Handled) return;
            }

            //Terminate navigation mode
            MouseUpEndNavigationHandler(e);
            if (e.Handled) return;
        }

        /// <summary>
        /// Offers a single click first to the founding object's attributes, then, if the clicked
        /// object is a different nested object, to its own attributes. For example, a click on a
        /// component's input goes to the component first and reaches the parameter only if the
        /// component ignores it.
        /// </summary>
        void MouseSingleClickDocumentObjectHandler(Document doc, MouseEventArgs e)
        {
            if (doc == null)
                return;

            if (doc.Objects.Count == 0)
                return;

            if (!AllowedActions.AllowObjectResponse)
                return;

            MouseEventArgs evt = e.MapToContent(this);

            //Hit-test document        
            SelectionResult pick = doc.Objects.ResolvePick(evt.Location, false, true, true, true);
            IDocumentObject obj  = doc.Objects.Find(pick.ObjectUnderPick);
            if (obj is null)
                return;

            if (DeferToAttributes(obj.FoundingObject.Attributes))
                return;

            if (obj != obj.FoundingObject)
            {
                DeferToAttributes(obj.Attributes);
                return;
            }

            // Returns true when the attributes consumed the click, with a Capture also making them
            // ActiveResponsive. Attributes that are not responsive, or that ignore the click, give
            // false.
            bool DeferToAttributes(IAttributes a)
            {
                if (a is IResponsive responder)
                {
                    Responses responses = responder.Responder;
                    Response response = responses.MouseSingleClick(new ResponseMouseArgs(this, e));
                    switch (response)
                    {
                        case Response.Ignored:
                            return false;

                        case Response.Capture:
                            ActiveResponsive = responses;
                            e.Handled        = true;
                            return true;

                        case Response.Release:
                        case Response.Handled:
                            e.Handled = true;
                            return true;

                        default:
                            throw new ArgumentOutOfRangeException($"Response unknown: {response}");
                    }
                }

                return false;
            }
        }
    }
}
