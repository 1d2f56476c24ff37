/*
 * Shows an undo History as a pannable, zoomable tree of Lump boxes and lets the user browse it
 * and, in danger mode, restructure it. The History setter subscribes to the history's events and
 * builds the Root lump tree. Some history events only repaint; others mark the layout dirty, and
 * DrawHandler then rebuilds hierarchy and positions on the next paint before drawing grid, nodes,
 * selection window and drag overlay. Mouse handlers work in content coordinates to toggle
 * expansion, change selection and run a drag whose drop on an arrow moves the dragged nodes
 * through History.Move. Selection, deletion and structural menu items act only while DangerMode is
 * on, whereas undo or redo to a node is always offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Undo.Actions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Sparkles;
using Grasshopper.UI.Tooltip;


namespace Grasshopper.Undo
{
    /// <summary>
    /// Selection and expansion state live on each Lump; this control only holds the drag,
    /// danger-mode and dirty-layout state shared between its handlers.
    /// </summary>
    public sealed class HistoryBrowser : FlexControl
    {
        /// <summary>
        /// Source of the tree; it is swapped only through the History setter, so event
        /// subscriptions follow it.
        /// </summary>
        private History _history;

        /// <summary>
        /// Lumps being dragged, collected on a Promote-mode name click in danger mode and emptied
        /// on every mouse up.
        /// </summary>
        private List<Lump>      _dragLumps  = new List<Lump>();
        /// <summary>
        /// Content-space boxes drawn as dashed ghosts while dragging: the dragged lumps first, then
        /// every lump in each one's secondary hierarchy.
        /// </summary>
        private List<RectangleF> _dragBounds = new List<RectangleF>();
        /// <summary>
        /// Arrow under the cursor that will receive the drop: source lump, target lump
        /// (null-checked when the drop is applied), and the line drawn in red.
        /// </summary>
        private (Lump a, Lump b, LineF c)? _dragArrow;
        
        /// <summary>
        /// Content-space points of the drag start and the latest move; their difference offsets the
        /// ghost boxes.
        /// </summary>
        private PointF _dragDown;
        private PointF _dragMove;
        /// <summary>
        /// Drag overlay fade, fed 1 when a drag starts and 0 on mouse up.
        /// </summary>
        private Animated<float> _dragUx   = Animators.Finished(0.0f);

        private bool  _danger = false;
        /// <summary>
        /// Background tint toward yellow, fed 1 or 0 by the DangerMode setter and read by
        /// DrawHandler.
        /// </summary>
        private Animated<float> _dangerUx = Animators.Finished(0.0f, Duration.Normal);
        /// <summary>
        /// Set when the history reports a modification, so DrawHandler rebuilds the lump hierarchy
        /// and positions once before painting. It starts true so the first paint lays the tree out.
        /// </summary>
        private bool _dirty = true;


        /// <summary>
        /// Shared setup: pan, zoom between 0.1 and 4, and handler wiring. CenterRootHandler is
        /// added before DrawHandler, so on the first paint the view is centred before anything is
        /// drawn.
        /// </summary>
        private HistoryBrowser()
        {
            this.AllowPan = true;
            this.AllowZoom = true;

            this.MinimumZoom = 0.1f;
            this.MaximumZoom = 4.0f;

            this.ResizeBehaviour = ContentResizeBehaviour.RetainCentre;

            this.Draw             += this.CenterRootHandler;
            this.Draw             += this.DrawHandler;

            this.MouseDown         += this.MouseDownHandler;
            this.MouseMove         += this.MouseMoveHandler;
            this.MouseUp           += this.MouseUpHandler;

            this.MouseHover        += this.MouseHoverHandler;
            this.PopulateContextMenu += this.MenuHandler;
            this.WindowSelection   += this.WindowSelectHandler;
            
            this.KeyDown += this.KeyDownHandler;
        }
        
        /// <summary>
        /// Follows the canvas's document: whenever the document changes, the History setter
        /// re-binds to the new document's undo history.
        /// </summary>
        public HistoryBrowser(Canvas canvas) : this()
        {
            this.Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            this.History = canvas.Document.Undo;

            this.Canvas.DocumentChanged += (sender, e) =>
            {
                this.History = Canvas.Document.Undo;
            };
        }

        /// <summary>
        /// Binds to a fixed history with no canvas, so Canvas stays null.
        /// </summary>
        public HistoryBrowser(History history) : this()
        {
            this.History = history ?? throw new ArgumentNullException(nameof(history));
        }

        /// <summary>
        /// The single top-right button toggles danger mode; turning it off also clears every lump
        /// selection.
        /// </summary>
        protected override void CreateFloatingButtons()
        {
            FloatingButtons.Add(FloatingPosition.TopRight,
                                "Danger Mode",
                                "Toggle danger mode to edit the structure of the history tree directly.",
                                OpenColor.Orange7,
                                AbstractIcon.FromName("DangerSmall"),
                                delegate (FloatingButton _, MouseEventArgs __)
                                {
                                    this.DangerMode = !this.DangerMode;
                                    if (!this.DangerMode) this.Root.DeselectAll();

                                    return Response.Handled;
                                });
        }
        
        public Canvas     Canvas { get; }
        public History History
        {
            get
            {
                return _history;
            }

            private set
            {
                // Same instance: nothing to do, which also keeps the handlers from being
                // subscribed twice.
                if (ReferenceEquals(_history, value)) return;

                // Detach from the old history first so its events no longer reach this browser.
                if (_history != null)
                {
                    _history.Undone -= this.UndoneHandler;
                    _history.Redone -= this.RedoneHandler;
                    _history.Modified -= this.ModifiedHandler;
                    _history.NodeMoved -= this.NodeMovedHandler;
                    _history.NodeMerged -= this.NodeMergedHandler;
                    _history.NodeRemoved -= this.NodeDeletedHandler;

                    _history = null;
                }

                _history = value;

                if (_history != null)
                {
                    _history.Undone += this.UndoneHandler;
                    _history.Redone += this.RedoneHandler;
                    _history.Modified += this.ModifiedHandler;
                    _history.NodeMoved += this.NodeMovedHandler;
                    _history.NodeMerged += this.NodeMergedHandler;
                    _history.NodeRemoved += this.NodeDeletedHandler;

                    // The lump tree is rebuilt from scratch, so selection and expansion held by
                    // the old lumps are dropped.
                    this.Root = new Lump(null, _history.Root);
                }
                else
                {
                    this.Root = new Lump(null, new Node(_history));
                }
                // Positions are laid out at once rather than waiting for the dirty flag.
                this.Root.UpdatePositions();

                this.Invalidate();
            }
        }
        private Lump    Root { get; set; }

        /// <summary>
        /// Gates every selection, deletion and drag feature. The setter feeds the background
        /// animation and recolours the floating button, gray while on and orange while off.
        /// </summary>
        public bool DangerMode
        {
            get
            {
                return _danger;
            }
            set
            {
                if (_danger == value) return;
                
                _danger = value;

                if (value)
                {
                    _dangerUx += 1.0f;

                    this.FloatingButtons["Danger Mode"]?.ModifyColour(OpenColor.Gray7);
                }
                else
                {
                    _dangerUx += 0.0f;

                    this.FloatingButtons["Danger Mode"]?.ModifyColour(OpenColor.Orange7);
                }

                this.Invalidate();
            }
        }

        #region Action Context

        /// <summary>
        /// Undo and redo only repaint; the lump layout is left as it is.
        /// </summary>
        private void UndoneHandler(object sender, UndoEventArgs e)
        {
            this.Invalidate();
        }
        
        private void RedoneHandler(object sender, UndoEventArgs e)
        {
            this.Invalidate();
        }
        
        /// <summary>
        /// A modification only marks the layout dirty; the rebuild is deferred to DrawHandler, so
        /// several modifications before a paint cost one rebuild.
        /// </summary>
        private void ModifiedHandler(object sender, UndoEventArgs e)
        {
            _dirty = true;
            this.Invalidate();
        }
        
        /// <summary>
        /// Moves rebuild through a list filled by CompleteHierarchy and handed to UpdateHierarchy,
        /// while delete and merge call UpdateHierarchy directly; none of these three handlers sets
        /// the dirty flag or repaints.
        /// </summary>
        private void NodeMovedHandler(object sender, UndoNodeMovedEventArgs e)
        {
            var l = new List<Lump>();
            this.Root?.CompleteHierarchy(l);
            this.Root?.UpdateHierarchy(l);
        }

        private void NodeDeletedHandler(object sender, UndoNodeEventArgs e)
        {
            this.Root?.UpdateHierarchy();
        }
        
        private void NodeMergedHandler(object sender, UndoNodeEventArgs e)
        {
            this.Root?.UpdateHierarchy();
        }
        
        #endregion

        #region Event Handlers

        /// <summary>
        /// Modifiers and key are OR-ed into one Keys value so each case matches an exact
        /// combination; Control+Shift+A, for instance, matches no case. Selection commands return
        /// early outside danger mode, while Ctrl+Z and Ctrl+Y always go to the history.
        /// </summary>
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            switch (e.Modifiers | e.Key)
            {
                case Keys.Control | Keys.A:
                    this.SelectAll();
                    break;

                case Keys.Space:
                    this.NavigateToPivot();
                    break;

                case Keys.Control | Keys.D:
                    this.DeselectAll();
                    break;

                case Keys.End:
                    this.NavigateToEnd();
                    break;

                case Keys.Control | Keys.I:
                    this.InvertSelection();
                    break;

                case Keys.Control | Keys.M:
                    this.MergeSelection();
                    break;

                case Keys.Control | Keys.P:
                    this.PruneSelection();
                    break;

                case Keys.Home:
                    this.NavigateToRoot();
                    break;

                case Keys.Delete:
                case Keys.Backspace:
                    this.DeleteSelection();
                    break;

                case Keys.Control | Keys.Z:
                    this.History?.Undo();
                    break;

                case Keys.Control | Keys.Y:
                    this.History?.Redo();
                    break;
            }
        }

        /// <summary>
        /// Builds the context menu according to what lies under the cursor: empty space, the root
        /// node, or any other node.
        /// </summary>
        private void MenuHandler(object sender, PopulateContextMenuEventArgs e)
        {
            // Hit testing works in content coordinates, so the control-space mouse location is
            // mapped first.
            var point = this.Map(e.MouseEvent.Location, CoordinateSystem.Control, CoordinateSystem.Content);
            var lump = this.FindLump(point);


            // Outside danger mode an item is disabled and its tooltip explains why; in danger mode
            // its existing Enabled value is kept, so this must run after any other Enabled
            // assignment.
            void checkDanger(MenuItem item)
            {
                if (this.DangerMode) return;
                
                item.Enabled = false;
                item.ToolTip = "Feature not available unless 'Danger Mode' is enabled.";
            }


            if (lump is null)
            {
                // Empty space gets whole-selection commands, with shortcuts matching
                // KeyDownHandler.
                var selectAllItem = e.Menu.AddItem(Cmd.Create("Select All", "Select all nodes.", (a, b) => this.SelectAll()));
                var deselectAllItem = e.Menu.AddItem(Cmd.Create("Deselect All", "Deselect all nodes.", (a, b) => this.DeselectAll()));
                var invertSelectionItem = e.Menu.AddItem(Cmd.Create("Invert Selection", "Toggle the selected state of all nodes.", (a, b) => this.InvertSelection()));
                
                e.Menu.AddSeparator();
                
                var pruneSelectionItem = e.Menu.AddItem(Cmd.Create("Prune Selection", "Remove all dangling undo branches from all selected nodes.", (a, b) => this.PruneSelection()));
                var mergeSelectionItem = e.Menu.AddItem(Cmd.Create("Merge Selection", "Try and merge all selected nodes into as few combined nodes as possible.", (a, b) => this.MergeSelection()));

                selectAllItem.Shortcut       = Keys.Control | Keys.A;
                deselectAllItem.Shortcut     = Keys.Control | Keys.D;
                invertSelectionItem.Shortcut = Keys.Control | Keys.I;
                pruneSelectionItem.Shortcut  = Keys.Control | Keys.P;
                mergeSelectionItem.Shortcut  = Keys.Control | Keys.M;
                
                checkDanger(selectAllItem);
                checkDanger(deselectAllItem);
                checkDanger(invertSelectionItem);
                checkDanger(pruneSelectionItem);
                checkDanger(mergeSelectionItem);

                return;
            }


            // The root gets Prune All and Undo To Here; Undo To Here is not gated by danger mode.
            if (lump.Node.IsRoot)
            {
                checkDanger(e.Menu.AddItem(Cmd.Create("Prune All", "Remove all dangling undo branches in the entire history.", (arg1, arg2) => this.History?.Prune(lump.Node, true))));
                e.Menu.AddSeparator();
                e.Menu.AddItem(Cmd.Create("Undo To Here", "Undo all records up to this node.", (arg1, arg2) => this.History.Undo(lump.Node)));
                return;
            }


            var pruneItem = e.Menu.AddItem(Cmd.Create("Prune", "Remove all dangling undo branches attached to this node.", (arg1, arg2) => this.History?.Prune(lump.Node, false)));
            var mergeItem = e.Menu.AddItem(Cmd.Create("Merge", "Merge this node with its primary descendant node.", (arg1, arg2) => this.History?.Merge(lump.Node)));
            // Prune is enabled only with two or more children; Merge only when the node's record
            // can merge with its primary child's record, which TryMerge signals with a non-null
            // result.
            pruneItem.Enabled = lump.Node.ChildIds.Length > 1;
            mergeItem.Enabled = lump.Node.Record.TryMerge(lump.Node.PrimaryChild?.Record) != null;

            checkDanger(pruneItem);
            checkDanger(mergeItem);

            e.Menu.AddSeparator();
            // A node whose record is in the Undo state gets Undo To Here; any other state gets
            // Redo To Here.
            if (lump.Node.Record.State == UndoRecordState.Undo)
            {
                e.Menu.AddItem(Cmd.Create("Undo To Here", "Undo all records up to this node.", (arg1, arg2) => this.History.Undo(lump.Node)));
            }
            else
            {
                e.Menu.AddItem(Cmd.Create("Redo To Here", "Redo all records up to this node.", (arg1, arg2) => this.History.Redo(lump.Node)));
            }
        }

        /// <summary>
        /// Shows a tooltip frame for the node under the cursor; hover events already carry a
        /// content point, so no mapping is needed.
        /// </summary>
        private void MouseHoverHandler(object sender, MouseHoverEventArgs e)
        {
            var lump = this.Root.FindLumpAt(e.ContentPoint);
            if (lump is null) return;


            if (lump.Node.IsRoot)
            {
                Frame.Show(AbstractIcon.FromResource(typeof(RootAction)),
                           "Undo History Root",
                           "Every undo history contains a root element which cannot be undone or redone.");
                
                return;
            }


            // Undo and redo records get a 200 by 50 frame with the record's action icons drawn by
            // DrawRecord.
            if (lump.Node.Record.State == UndoRecordState.Undo)
            {
                Frame.Show(AbstractIcon.FromName("Undo"),
                           "Undo Record",
                           getText("An undo"),
                           drawIcons,
                           new Size(200, 50));
            }
            else
            {
                var description = getText("A redo");

                // Redo nodes off the root's primary path get an extra note that only this browser
                // can reach them.
                if (!this.Root.Node.IsPrimaryNode(lump.Node))
                {
                    description += Environment.NewLine;
                    description += "This node does not lie on the central finite curve and cannot be reached via regular Undo and Redo commands. It can only be accessed via this browser.";
                }


                Frame.Show(AbstractIcon.FromName("Redo"),
                           "Redo Record",
                           description,
                           drawIcons,
                           new Size(200, 50));
            }
            

            // Builds the sentence from the action count: 0 and 1 have fixed wording, and anything
            // larger spells the number out and repeats it in digits, so 7 gives the English
            // numeral followed by "(7)".
            string getText(string noun)
            {
                int c = lump.Node.Record.Count;


                switch (c)
                {
                    case 0:
                        return noun + " record containing no actions.";

                    case 1:
                        return noun + " record containing one action.";

                    default:
                        return $"{noun} record containing {c.ToEnglishNumeral()} ({c}) actions.";
                }
            }

            void drawIcons(Context c, Rectangle r)
            {
                DrawRecord(c, r, lump.Node.Record);
            }
        }

        /// <summary>
        /// Acts only in danger mode. Crossing windows collect lumps through FindLumpsInCrossingBox,
        /// others through FindLumpsInWindowBox, and the selection mode then includes, excludes,
        /// flips or replaces their selection.
        /// </summary>
        private void WindowSelectHandler(object sender, WindowSelectionEventArgs e)
        {
            if (!this.DangerMode) return;


            var lumps = new List<Lump>();
            if (e.Window.IsCrossing)
            {
                this.Root?.FindLumpsInCrossingBox(e.Window.Box, lumps);
            }
            else
            {
                this.Root?.FindLumpsInWindowBox(e.Window.Box, lumps);
            }
            
            switch (e.SelectionMode())
            {
                case SelectionMode.Include:
                    foreach (var lump in lumps) lump.Selected = true;
                    break;

                case SelectionMode.Exclude:
                    foreach (var lump in lumps) lump.Selected = false;
                    break;

                case SelectionMode.Inverse:
                    foreach (var lump in lumps) lump.Selected = !lump.Selected;
                    break;

                // Promote replaces the selection: everything is cleared before the found lumps are
                // selected.
                case SelectionMode.Promote:
                    this.Root?.DeselectAll();
                    foreach (var lump in lumps) lump.Selected = true;
                    break;
            }
            
            this.Invalidate();
        }
        
        /// <summary>
        /// Runs once, removing itself on the first paint, and places the content origin at
        /// horizontal centre and at 15% of the control height; a 401-pixel tall control gives
        /// 60.15, truncated to 60.
        /// </summary>
        private void CenterRootHandler(object sender, EventArgs e)
        {
            this.Draw -= this.CenterRootHandler;
            this.Projection = this.Projection.SetCentre(new PointF(0, (int) (this.Height * 0.15f)), this.VisibleFrame);
        }

        /// <summary>
        /// Only the primary button does anything; other buttons return after the hit test.
        /// </summary>
        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            var point = this.Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
            var lump = this.Root.FindLumpAt(point);

            if (e.Buttons == MouseButtons.Primary) this.MouseDownHandlerPrimary(point, lump);
        }
        private void MouseDownHandlerPrimary(PointF point, Lump lump)
        {
            // In danger mode a press on empty space starts a window selection, clearing the
            // selection first when the mode is Promote.
            if (this.DangerMode)
            {
                var mode = this.SelectionMode();

                if (lump is null)
                {
                    if (mode == SelectionMode.Promote) this.Root?.DeselectAll();

                    this.BeginWindowSelect();
                    this.Invalidate();
                    return;
                }
            }

            if (lump != null)
            {
                // Grip and icon toggle expansion in any mode and take precedence over the name.
                if (lump.GripBounds.Contains(point, 0.0f) || lump.IconBounds.Contains(point, 0.0f))
                {
                    lump.Expanded = !lump.Expanded;
                }
                else if (this.DangerMode && lump.NameBounds.Contains(point, 0.0f))
                {
                    // A name click in danger mode applies the selection mode to this lump alone.
                    switch (this.SelectionMode())
                    {
                        case SelectionMode.Include:
                            lump.Selected = true;
                            break;

                        case SelectionMode.Exclude:
                            lump.Selected = false;
                            break;

                        case SelectionMode.Inverse:
                            lump.Selected = !lump.Selected;
                            break;

                        case SelectionMode.Promote:
                            // Clicking an unselected lump makes it the only selection; clicking a
                            // selected one keeps the whole selection so it can be dragged
                            // together.
                            if (!lump.Selected)
                            {
                                this.Root?.DeselectAll();
                                lump.Selected = true;
                            }

                            if (this.DangerMode)
                            {
                                _dragDown = point;
                                _dragMove = point;
                                _dragLumps.Clear();
                                _dragBounds.Clear();

                                // The drag collects the selected lumps reported by the clicked
                                // one, then adds each one's secondary hierarchy bounds so the
                                // ghost shows those lumps moving too.
                                lump.SelectedLumps(_dragLumps, false, false);
                                foreach (var l in _dragLumps) _dragBounds.Add(l.Bounds);
                                
                                foreach (var l in _dragLumps)
                                {
                                    var secondaries = new List<Lump>();
                                    l.SecondaryHierarchy(secondaries);

                                    foreach (var sl in secondaries)
                                    {
                                        _dragBounds.Add(sl.Bounds);
                                    }
                                }

                                _dragUx += 1.0f;
                            }
                            break;
                    }
                }
            }

            this.Invalidate();
        }
        
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            var point = this.Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

            if (e.Buttons == MouseButtons.Primary) this.MouseMoveHandlerPrimary(point);
        }
        /// <summary>
        /// Tracks the cursor only while a drag is active; the arrow under the cursor becomes the
        /// candidate drop target, and leaving all arrows clears it.
        /// </summary>
        private void MouseMoveHandlerPrimary(PointF point)
        {
            if ((this.DangerMode) && (_dragLumps.Count > 0))
            {
                _dragMove = point;

                if (this.Root.FindArrowAt(point, out var arrow))
                {
                    this.MouseMoveHandlerArrow(arrow);
                }
                else
                {
                    _dragArrow = null;
                }

                this.Invalidate();
            }
        }
        /// <summary>
        /// Hovering the same arrow again returns early so its sparkle is not repeated on every
        /// move. Arrows that start or end at a dragged lump are refused and clear the target; any
        /// other arrow is stored and highlighted with a sparkle.
        /// </summary>
        private void MouseMoveHandlerArrow((Lump a, Lump b, LineF c) arrow)
        {
            if ((arrow.a == _dragArrow?.a) && (arrow.b == _dragArrow?.b)) return;
            
            foreach (var l in _dragLumps)
            {
                if (arrow.a == l || arrow.b == l)
                {
                    _dragArrow = null;
                    return;
                }
            }

            _dragArrow = arrow;
            this.AddSparkle(new EdgeSparkle(arrow.c.Start, arrow.c.End, true));
        }

        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            var point = this.Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

            if (e.Buttons == MouseButtons.Primary) this.MouseUpHandlerPrimary(point);
        }
        /// <summary>
        /// A drop moves all dragged nodes onto the target arrow's endpoints in one History.Move
        /// call; without a target arrow nothing moves. Drag state is reset and the overlay faded
        /// out in every case.
        /// </summary>
        private void MouseUpHandlerPrimary(PointF point)
        {
            if (this.DangerMode && _dragLumps.Count > 0 && _dragArrow.HasValue)
            {
                this.History?.Move(ArrayEx.Convert(_dragLumps.ToArray(), l => l.Node), (_dragArrow.Value.a.Node, _dragArrow.Value.b?.Node), true, true);
            }

            _dragLumps.Clear();
            _dragBounds.Clear();
            _dragArrow = null;
            _dragUx += 0.0f;
        }
        #endregion

        #region Commands

        public void SelectAll()
        {
            if (!this.DangerMode) return;

            this.Root?.SelectAll();
            this.Invalidate();
        }

        public void DeselectAll()
        {
            if (!this.DangerMode) return;

            this.Root?.DeselectAll();
            this.Invalidate();
        }

        public void InvertSelection()
        {
            if (!this.DangerMode) return;

            this.Root?.InvertSelection();
            this.Invalidate();
        }

        /// <summary>
        /// Removes the selected nodes deepest first: depths 1, 3 and 2 are removed in the order 3,
        /// 2, 1, so each node goes before any of its ancestors.
        /// </summary>
        public void DeleteSelection()
        {
            if (!this.DangerMode) return;

            var lumps = new List<Lump>();
            this.Root?.SelectedLumps(lumps, true, true);

            if (lumps.Count == 0) return;
            lumps.Sort((a, b) => -a.Node.Depth.CompareTo(b.Node.Depth));

            foreach (var lump in lumps)
            {
                this.History?.Remove(lump.Node);
            }
        }

        public void MergeSelection()
        {
            if (!this.DangerMode) return;
        }

        public void PruneSelection()
        {
            if (!this.DangerMode) return;
        }

        public void NavigateToRoot()
        {
            
        }

        public void NavigateToPivot()
        {
            
        }

        public void NavigateToEnd()
        {
            
        }

        #endregion

        /// <summary>
        /// Hit test in content coordinates; null when there is no root or nothing lies under the
        /// point.
        /// </summary>
        private Lump FindLump(PointF point)
        {
            return this.Root?.FindLumpAt(point);
        }
        /// <summary>
        /// Walks parent links from the node up to the top, then descends the lump tree one level
        /// per ancestor. Returns null if the top node is not the root lump's node or if any level
        /// has no matching child lump.
        /// </summary>
        private Lump FindLump(Node node)
        {
            if (node is null) return null;
            if (this.Root is null) return null;


            var root = this.Root;
            var f = new Stack<Node>();
            while (node != null)
            {
                f.Push(node);
                node = node.Parent;
            }
            
            if (!ReferenceEquals(root.Node, f.Pop())) return null;


            do
            {
                root = FindLump(f.Pop(), root);
                if (root is null) return null;
            } while (f.Count > 0);

            
            return root;
        }
        /// <summary>
        /// Matches by reference among the direct children only; null, missing or empty children
        /// give null.
        /// </summary>
        private Lump FindLump(Node node, Lump root)
        {
            if (node is null) return null;
            if (root is null) return null;
            if (root.Children is null) return null;
            if (root.Children.Length == 0) return null;

            for (int i = 0; i < root.Children.Length; ++i)
            {
                if (ReferenceEquals(root.Children[i].Node, node)) return root.Children[i];
            }
            
            return null;
        }
        
        /// <summary>
        /// Paint order: background tinted toward yellow by the danger animation, grid, selection
        /// window fill, arrows and lumps, selection window outline, then the drag overlay on top.
        /// </summary>
        private void DrawHandler(object sender, ControlDrawEventArgs e)
        {
            // Deferred rebuild requested by ModifiedHandler; the flag is cleared first.
            if (_dirty)
            {
                _dirty = false;

                this.Root?.UpdateHierarchy();
                this.Root?.UpdatePositions();
            }

            
            float danger = this.Animate(_dangerUx);
            var bg = SystemColors.Control.MoveTo(OpenColor.Yellow5, danger);

            e.Graphics.Control.Clear(bg);
            this.DrawGrid(e.Graphics.ContentContext);

            this.DrawWindowSelectionFill();
            this.DrawNodes(e.Graphics.ContentContext);
            this.DrawWindowSelectionEdge();

            this.DrawDrag(e.Graphics.ContentContext);
        }

        private void DrawGrid(Context context)
        {
            // Grid with 50-unit cells over the visible frame, anchored at the content origin.
            var g = OrthoGrid.Default;
            g.Setup(this.VisibleFrame, PointF.Empty, new SizeF(50, 50));
            g.Draw(context, GridElements.Lines);
        }
        /// <summary>
        /// Arrows are drawn before lumps so the boxes sit over the arrow ends; the drop-target
        /// arrow is drawn in red between the two.
        /// </summary>
        private void DrawNodes(Context context)
        {
            var f = this.VisibleFrame.AdjustSides(10);

            this.Root.Layout(context);
            this.Root.DrawArrows(context, f);
            if (_dragArrow.HasValue)
            {
                context.Graphics.DrawArrow(OpenColor.Red7, 3, _dragArrow.Value.c, 3);
            }

            this.Root.DrawLumps(context, f);
        }
        
        /// <summary>
        /// The overlay strength comes from the drag animation: dangling arrows, and a white wash
        /// reaching half opacity across the clip bounds.
        /// </summary>
        private void DrawDrag(Context context)
        {
            float dU = context.Animate(_dragUx);

            if (dU > 0.0f)
            {
                this.Root.DrawDanglingArrows(context, this.VisibleFrame.AdjustSides(10), dU);

                using (var b = new SolidBrush(new Color(1, 1, 1, 0).MoveTo(new Color(1, 1, 1, 0.5f), dU)))
                {
                    context.Graphics.FillRectangle(b, context.Graphics.ClipBounds);
                }
            }
            
            
            // Ghost boxes follow the cursor offset but stay hidden while the move is under one
            // unit on both axes; a press at (10, 10) with the cursor at (10.5, 10.4) shows none,
            // so a plain click draws no ghosts.
            if ((this.DangerMode) && (_dragBounds.Count > 0))
            {
                float dX = _dragMove.X - _dragDown.X;
                float dY = _dragMove.Y - _dragDown.Y;

                if (Math.Abs(dX) < 1.0f && Math.Abs(dY) < 1.0f) return;


                using (var pen = new Pen(SystemColors.ControlText, 1.0f))
                using (var fill = new SolidBrush(SystemColors.ControlBackground.WithA(0.2f)))
                {
                    pen.SetDash(2, 2);

                    foreach (var d in _dragBounds)
                    {
                        using (var path = d.Move(dX, dY).ToRoundedRectangle(2))
                        {
                            context.Graphics.FillPath(fill, path);
                            context.Graphics.DrawPath(pen, path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the frame and places action icons in 50 by 50 cells from top to bottom, starting a
        /// new column to the right when a cell would pass the frame bottom by more than one unit.
        /// Actions without an icon are skipped and use no cell. In the 200 by 50 tooltip frame
        /// every cell wraps at once, so icons run left to right, one per column.
        /// </summary>
        internal static void DrawRecord(Context context, RectangleF frame, Record record)
        {
            var bg = OpenColor.Gray2;
            
            context.Graphics.FillRectangle(bg, frame);

            var b = new RectangleF(frame.X, frame.Y, 50, 50);


            var ctx = new IconContext(context, frame, bg);
            for (int i = 0; i < record.Count; ++i)
            {
                var action = record[i];
                var icon   = action.Icon;
                if (icon is null) continue;

                ctx = ctx.Modify(b.AdjustSides(-1, -1));
                icon.Draw(ctx);

                b.Y += 50;
                if (b.Bottom > frame.Bottom + 1)
                {
                    b.X += 50;
                    b.Y = frame.Y;
                }

                // Stops once the next column starts past the frame's right edge; later icons are
                // not drawn.
                if (b.X > frame.Right)
                {
                    break;   
                }

            }
        }
    }
}
