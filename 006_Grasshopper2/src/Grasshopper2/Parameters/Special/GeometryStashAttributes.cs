/*
 * Draws and handles input for a one-row stash object on the canvas: a name box, a mode icon box,
 * an editable name field and an action button, all inside a capsule with grips. Layout derives
 * every box from Pivot, the current width and the shape's font and grip sizes. Draw, the mouse and
 * key hooks and the tooltips all read the rectangles that Layout last stored. Name edits go
 * through an embedded CanvasTextField whose events write Owner.StashName and add one undo record
 * per edit session. The button sinks while pressed and calls Owner.Trigger when released over it,
 * and the plug side follows the owner's direction.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Undo;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.Parameters.Special
{
    public sealed class GeometryStashAttributes : ResizableAttributes<GeometryStashObject>, IParameterAttributes
    {
        // Minimum width of the name field.
        private const int MinBoxWidth = 40;

        // Left grip margin.
        const int SideMargin = 6;

        /// <summary>
        /// Box rectangles in content coordinates, rewritten on every Layout call and shared by
        /// drawing, hit testing and tooltips.
        /// </summary>
        private RectangleF BoxApex;
        private RectangleF BoxName;
        private RectangleF BoxMode;
        private RectangleF BoxField;
        private RectangleF BoxButton;

        /// <summary>
        /// Starts with SideMargin on every side until the first Layout replaces it with SideMargin
        /// on the left, the rounded right grip width on the right, and zero at top and bottom.
        /// </summary>
        private Padding _gripEdges = new Padding(SideMargin);
        protected override Padding ResizeEdges
        {
            get { return _gripEdges; } 
        }

        #region Constructor

        private readonly IIcon _iconBakeMode = AbstractIcon.FromName("StashBakeMode");
        private readonly IIcon _iconHarvestMode = AbstractIcon.FromName("StashHarvestMode");
        private readonly IIcon _iconUpdate = AbstractIcon.FromName("StashStore");

        /// <summary>
        /// Unit is both the row height and the side length of the square mode and button boxes.
        /// </summary>
        private static int Unit { get { return 20; } }
        /// <summary>
        /// Evaluates to 36 + 2 × 20 + 40 = 116.
        /// </summary>
        private static int MinWidth { get { return 36 + 2 * Unit + MinBoxWidth; } }

        private readonly CanvasTextField _nameField;
        /// <summary>
        /// Set when the field claims a mouse down or double click with Capture, so that later drags
        /// and the next mouse up go to the field.
        /// </summary>
        private bool _fieldCaptured;
        private bool _buttonHovered;
        private bool _buttonPressed;

        /// <summary>
        /// Value of the name field at the moment it gains focus, restored by the Escape handler.
        /// </summary>
        private string _editOriginal;
        /// <summary>
        /// True while an edit session's single undo record is still unclaimed. Reset on
        /// each focus gain.
        /// </summary>
        private bool _undoArmed;

        /// <summary>
        /// Minimum and maximum heights are both Unit, so only the width can be resized, from 116 up
        /// to 2000.
        /// </summary>
        public GeometryStashAttributes(GeometryStashObject owner) : base(owner, new SizeF(MinWidth, Unit), new SizeF(2000, Unit))
        {
            _nameField = new CanvasTextField(owner.StashName) { Placeholder = "name" };

            // Capture the name from before the edit as soon as the field gains focus.
            _nameField.GotFocus += () =>
            {
                // Focus gained by a plain click or double click arms undo here. A command-click
                // scrub arms it in OnMouseDown instead.
                _editOriginal = Owner.StashName;
                _undoArmed = true;
            };
            _nameField.TextChanged += (_, text) =>
            {
                // Exactly one undo record per edit session, taken before the first change.
                if (_undoArmed)
                {
                    // The record is added before StashName is assigned below. Typing "a" then "b"
                    // adds one record at "a" and makes two assignments.
                    Owner.AddUndoRecord(
                        new VerbNoun("Rename", "Stash"),
                        new PropertyAction(Owner, nameof(Owner.StashName), Effects.ExpireSolution, true));
                    _undoArmed = false;
                }
                Owner.StashName = text;
            };
            // Enter keeps the change, Escape restores the name from before the edit.
            _nameField.EnterPressed += () =>
            {
                _nameField.Defocus();
            };
            _nameField.EscapePressed += () =>
            {
                // Owner.StashName and the field text are both reset, so the owner and the field
                // agree. This assignment adds no undo record.
                _nameField.Defocus();
                Owner.StashName = _editOriginal;
                _nameField.SetText(_editOriginal);
            };

            // Every interaction goes through these Responder hooks. The returned Response tells
            // the canvas whether this object captured, handled, released or ignored the event.
            Responder.MouseDownHook += OnMouseDown;
            Responder.MouseDragHook += OnMouseDrag;
            Responder.MouseUpHook += OnMouseUp;
            Responder.MouseDoubleClickHook += OnMouseDoubleClick;
            Responder.KeyDownHook += OnKeyDown;
            Responder.TextInputHook += OnTextInput;
            Responder.MouseOverHook += OnMouseOver;
            Responder.MouseLeaveHook += OnMouseLeave;
        }

        #endregion

        IParameter IParameterAttributes.Owner
        {
            get { return Owner; }
        }

        public bool HasInlet
        {
            // HasInlet and HasOutlet never hold together. A direction other than Store or Retrieve
            // leaves neither plug.
            get { return Owner.Direction == StashDirection.Store; }
        }

        public bool HasOutlet
        {
            get { return Owner.Direction == StashDirection.Retrieve; }
        }

        /// <summary>
        /// Inlet position, shown only while in store mode.
        /// </summary>
        public PointF Inlet
        {
            // Half a Unit below the top is the vertical middle of the single row, 10 units down,
            // matching the plug drawn in Draw.
            get { return new PointF(Bounds.Left, Bounds.Top + Unit * 0.5f); }
        }

        /// <summary>
        /// Outlet position, shown only while in retrieve mode.
        /// </summary>
        public PointF Outlet
        {
            get { return new PointF(Bounds.Right, Bounds.Top + Unit * 0.5f); }
        }

        #region Layout

        public override void Layout(Shape shape)
        {
            // Apex layout
            PointF position = Pivot;
            // Takes its width from the Bounds of the previous layout, so a resized width carries
            // over while the height resets to one Unit.
            BoxApex = new RectangleF(position, new SizeF(Bounds.Width, Unit));

            // Choose name box width to fit the name; never less than the left grip or its own minimum.
            string name = Owner.DisplayName;
            float nameWidth = 0;
            if (!string.IsNullOrEmpty(name))
            {
                // Adds 8 to the measured text as padding. A name measuring 30 gives 38 before the
                // grip and 24 minimums are applied.
                nameWidth = shape.FontWord.MeasureString(name).Width + 8;
            }
            nameWidth = Math.Max(nameWidth, shape.Corners.LeftGripWidth);
            nameWidth = Math.Max(nameWidth, 24);
            BoxName = new RectangleF(position, new SizeF(nameWidth, BoxApex.Height));

            // The remaining strip has to clear the right grip radius.
            float rightRadius = shape.Corners.RightGripWidth;
            _gripEdges = new Padding(SideMargin, 0, (int)Math.Round(rightRadius), 0);
            // Shrinks the apex inward by the name width on the left and the grip radius on the
            // right. With width 200, name 38 and radius 10, the remainder is 152 wide.
            RectangleF remainder = BoxApex.AdjustSides(-BoxName.Width, 0, -rightRadius, 0);
            int minRemainderWidth = Unit + Unit + MinBoxWidth; // mode box, button, MinBoxWidth field
            // With width 116, name 38 and radius 10, the remainder is 68, below 80. The apex then
            // grows to 38 + 80 + 10 = 128 so the field keeps its 40 minimum.
            if (remainder.Width < minRemainderWidth)
            {
                BoxApex.Width = BoxName.Width + minRemainderWidth + rightRadius;
                remainder.Width = minRemainderWidth;
            }

            // Breakup remainder into fixed-size BoxMode, right-button, and middle-width BoxField
            BoxMode = new RectangleF(remainder.Location, new SizeF(Unit, remainder.Height));
            // The button extends below the row by the shape thickness so its slab has room for the
            // raised side drawn by DrawActionButton.
            BoxButton = new RectangleF(new PointF(remainder.Right - Unit, remainder.Top), new SizeF(Unit, remainder.Height + shape.Thickness));
            // The field takes whatever lies between the mode box and the button, which is at least
            // MinBoxWidth after the widening above.
            BoxField = RectangleF.FromSides(BoxMode.Right, remainder.Top, BoxButton.Left, remainder.Bottom);

            // Bounds adds the thickness beneath the apex. This becomes the width that the next
            // Layout reads.
            Bounds = BoxApex.AdjustSides(0, 0, 0, shape.Thickness);
        }

        #endregion

        #region Drawing

        public override void Draw(Context context, Skin skin)
        {
            Shade shade = skin.Shades[Owner];

            // Store mode shows an input plug, retrieve mode an output plug.
            Capsule capsule = Capsule.CreateFromOuter(skin.Shape, Bounds);
            if(HasInlet)
            {
                capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
            }
            if(HasOutlet)
            {
                capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);
            }
            capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);

            DrawName(context, shade, skin.Shape);

            // Reloading the field text from StashName on every frame makes changes made elsewhere
            // show up without an event.
            _nameField.SetText(Owner.StashName);
            _nameField.Bounds = BoxField;
            _nameField.Background = shade.Apex;

            // The edit region spans the mode box and the name field.
            RectangleF editRegion = RectangleF.Union(BoxMode, BoxField);
            editRegion.Height += skin.Shape.Thickness;
            // Fill, text, icon and frame are drawn in this order so the frame outlines both the
            // icon and the text.
            context.Graphics.FillEditRegion(editRegion);
            _nameField.Draw(context, shade.Text);
            DrawModeIcon(context, shade);
            context.Graphics.FrameEditRegion(editRegion, shade.Edge);

            DrawActionButton(context, skin, shade);

            // Grip dimples across the right grip, only when zoomed in far enough.
            if(context.Zoom >= 0.5f)
            {
                float width = skin.Shape.Corners.RightGripWidth;
                float gripY = Bounds.Top + Unit * 0.5f;
                // Dimples are centred horizontally in the right grip and vertically on the row,
                // matching Inlet and Outlet.
                context.Graphics.DrawBarDimples(new PointF(Bounds.Right - width * 0.5f, gripY), vertical: true);
            }

            capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);
        }

        /// <summary>
        /// The parameter's display name, centered in the name box.
        /// </summary>
        private void DrawName(Context context, Shade shade, Shape shape)
        {
            string name = Owner.DisplayName;
            if(string.IsNullOrEmpty(name))
            {
                return;
            }
            context.Graphics.DrawTextInFrame(shape.FontWord, shade.Text, name, BoxName, TextAlignment.Center);
        }

        /// <summary>
        /// The mode icon, drawn in the mode box.
        /// </summary>
        private void DrawModeIcon(Context context, Shade shade)
        {
            IconContext iconContext = new IconContext(context, BoxMode, shade.Apex);
            // When ModeIcon is null, the mode box stays empty but is still filled and framed as
            // part of the edit region.
            Owner.ModeIcon?.Draw(iconContext);
        }


        /// <summary>
        /// The action button, styled as a button.
        /// </summary>
        private void DrawActionButton(Context context, Skin skin, Shade shade)
        {
            RectangleF box = BoxButton;
            float thickness = skin.Shape.Thickness;
            // Pressed is checked after hovered, so its colour wins when both hold.
            if (ButtonHovered)
            {
                shade = new Shade(OpenColor.Blue3);
            }
            if (ButtonPressed)
            {
                shade = new Shade(OpenColor.Blue4);
                // Pressed button "sinks" downward
                box = box.AdjustSides(0, -thickness, 0, 0);
                thickness = 0;
            }

            SlabF slab = new SlabF(box, thickness, 0);
            context.Graphics.DrawShape(slab, shade);

            IconContext componentContext = new IconContext(context, slab.Apex, shade.Apex);
            _iconUpdate?.Draw(componentContext);
        }

        #endregion

        #region Appearance

        /// <summary>
        /// True while the pointer is over the action button, drawn highlighted.
        /// </summary>
        private bool ButtonHovered
        {
            get { return _buttonHovered; }
            set
            {
                // Invalidation happens only on a real change, so the repeated assignments from
                // mouse-over events don't trigger redraws.
                if (_buttonHovered != value)
                {
                    _buttonHovered = value;
                    InvalidateDisplay();
                }
            }
        }

        /// <summary>
        /// True while the action button is pressed, sunk until the mouse is released.
        /// </summary>
        private bool ButtonPressed
        {
            get { return _buttonPressed; }
            set
            {
                if (_buttonPressed != value)
                {
                    _buttonPressed = value;
                    InvalidateDisplay();
                }
            }
        }

        #endregion

        #region Interaction

        private Response OnMouseDown(ResponseMouseArgs e)
        {
            // The button is tested before any field logic and takes focus away from the field, so
            // pressing it ends an edit session.
            if (e.Buttons == MouseButtons.Primary && BoxButton.Contains(e.ContentLocation))
            {
                _nameField.Defocus();
                ButtonPressed = true;
                return Response.Capture;
            }
            if (!_nameField.HasFocus)
            {
                // An unfocused field only responds to a command-click on a scrub target.
                if(!Keyboard.Modifiers.HasCommand() || !BoxField.Contains(e.ContentLocation)) return Response.Ignored;
                // Update the field's hover state first so it knows its scrub target.
                _nameField.MouseOver(e);
                if (!_nameField.HasScrubTarget) return Response.Ignored;
                // A scrub starts an edit without the GotFocus path, so the original name and the
                // undo flag are set here.
                _editOriginal = Owner.StashName;
                _undoArmed = true;
            }
            if (BoxField.Contains(e.ContentLocation))
            {
                // The field owns clicks inside its box; capture only when the field claims a drag.
                Response claimed = _nameField.MouseDown(e);
                if (claimed == Response.Capture) _fieldCaptured = true;
                InvalidateDisplay();
                return claimed;
            }

            // Defocus when clicking outside the field.
            _nameField.Defocus();
            // Reached for clicks elsewhere on the object, and for clicks outside the field while
            // it has focus.
            _fieldCaptured = false;
            InvalidateDisplay();
            return Response.Release;
        }

        private Response OnMouseDoubleClick(ResponseMouseArgs e)
        {
            if (!BoxField.Contains(e.ContentLocation))
                return Response.Ignored;

            // Double-clicking an unfocused field deselects the parameter and starts an edit session.
            if (!_nameField.HasFocus)
            {
                // Deselecting keeps the canvas selection separate from text editing. FocusAtX
                // places the caret under the pointer.
                Owner.Selection = ObjectSelection.Unselected;
                _nameField.FocusAtX(e.ContentLocation.X);
                InvalidateDisplay();
                return Response.Capture;
            }
            Response focusResponse = _nameField.MouseDoubleClick(e);
            if (focusResponse == Response.Capture) _fieldCaptured = true;
            InvalidateDisplay();
            return focusResponse;
        }

        private Response OnMouseDrag(ResponseMouseArgs e)
        {
            // While the button is held, drags are consumed so the object doesn't move.
            if (ButtonPressed) return Response.Handled;
            if (!_fieldCaptured) return Response.Ignored;
            Response dragged = _nameField.MouseDrag(e);
            InvalidateDisplay();
            return dragged;
        }

        private Response OnMouseUp(ResponseMouseArgs e)
        {
            if (ButtonPressed)
            {
                ButtonPressed = false;
                // Releasing away from the button resets its look without triggering, which lets
                // the user cancel by dragging off.
                if (BoxButton.Contains(e.ContentLocation))
                    Owner.Trigger();
                return Response.Release;
            }
            // Without a field capture, the release is left to the canvas.
            if (!_fieldCaptured) return Response.Ignored;
            _fieldCaptured = false;
            Response released = _nameField.MouseUp(e);
            InvalidateDisplay();
            // Keep the canvas from treating a caret placement as a free drop.
            if (released == Response.Release && _nameField.HasFocus)
                return Response.Handled;
            return released;
        }

        private Response OnTextInput(TextInputEventArgs e)
        {
            if (!_nameField.HasFocus)
                return Response.Ignored;
            Response handled = _nameField.TextInput(e);
            InvalidateDisplay();
            return handled;
        }

        private void OnMouseOver(ResponseMouseArgs e)
        {
            // Hover is recomputed on every move. The setter redraws only when the state flips.
            ButtonHovered = BoxButton.Contains(e.ContentLocation);
            // The field's MouseOver and ClearYanker results decide whether a redraw is needed.
            // True invalidates.
            bool pristine = false;
            if (BoxField.Contains(e.ContentLocation))
            {
                pristine = _nameField.MouseOver(e);
            }
            else
            {
                // Clear the field's yanker once the pointer is outside the field.
                pristine = _nameField.ClearYanker();
            }
            if (pristine) InvalidateDisplay();
        }

        private void OnMouseLeave()
        {
            ButtonHovered = false;
            // Leaving clears the pressed state too, so a later release elsewhere doesn't call
            // Owner.Trigger.
            ButtonPressed = false;
            if (_nameField.ClearYanker()) InvalidateDisplay();
        }

        /// <summary>
        /// Forwards keys to the focused name field and releases once it loses focus.
        /// </summary>
        private Response OnKeyDown(KeyEventArgs e)
        {
            if (!_nameField.HasFocus)
                return Response.Ignored;
            Response handled = _nameField.KeyDown(e);
            InvalidateDisplay();
            // Enter and Escape defocus through the field's handlers, so focus is checked again
            // after forwarding, and loss of focus releases the keyboard.
            if (!_nameField.HasFocus)
                return Response.Release;
            return handled;
        }

        public override bool ShowTooltipAt(PointF point)
        {
            // Starts from the default tooltip pieces, then overrides the message or icon for the
            // three interactive boxes.
            DefaultTooltipContent(point, out IIcon icon, out string header, out string message, out object aside, out bool annotation, out bool clickable);

            if (BoxMode.Contains(point))
            {
                if (Owner.Direction == StashDirection.Store)
                {
                    // Mode values not listed keep the default message.
                    switch (Owner.OverwriteMode)
                    {
                        case StashOverwriteMode.Overwrite:
                            message = "This Geometry Stash is currently in `Replace` mode, meaning\nthat all stashed objects already in the Rhino document will be\nreplaced, even if they have been modified in the meantime.";
                            break;
                        case StashOverwriteMode.Sever:
                            message = "This Geometry Stash is currently in `Sever` mode, meaning\nthat all modified stashed objects already in the document\nwill be disassociated from the stash, but left as regular\nRhino objects.";
                            break;
                        case StashOverwriteMode.Skip:
                            message = "This Geometry Stash is currently in `Skip` mode, meaning\nthat all modified stashed objects already in the document\nwill be left intact rather than updated.";
                            break;
                    }
                }
                else if(Owner.Direction == StashDirection.Retrieve)
                {
                    switch (Owner.RetrieveFilter)
                    {
                        case StashRetrieveFilter.All:
                            message = "This Geometry Stash will retrieve all stashed objects in the\nRhino document, whether they have been modified or not";
                            break;
                        case StashRetrieveFilter.Modified:
                            message = "This Geometry Stash is currently retrieving only modified objects,\nmeaning objects which have been changed by the user since\nthey were baked.";
                            break;
                        case StashRetrieveFilter.Pristine:
                            message = "This Geometry Stash is currently retrieving only pristine objects,\nmeaning objects which have not been changed by the user since\nthey were baked.";
                            break;
                    }
                }
                // Uses Owner.ModeIcon rather than the default icon, so the tooltip shows the same
                // icon as the mode box.
                Frame.Show(Owner.ModeIcon, header, message, aside as LazyStrings[], false, false);
                return true;
            }
            if (BoxField.Contains(point))
            {
                Frame.Show(icon, header, "Edit the identifier under which shapes are either baked or harvested.\nWildcards are allowed when harvesting.", aside as LazyStrings[], false, false);
                return true;
            }
            if (BoxButton.Contains(point))
            {
                // Any direction other than Store gets the harvest text.
                if (Owner.Direction == StashDirection.Store) message = "Bake the shapes currently in this Stash to the Rhino document.";
                else message = "Harvest previously stashed shapes from the Rhino document.";
                Frame.Show(_iconUpdate, header, message, aside as LazyStrings[], false, false);
                return true;
            }
            // Points on the name box or the grips fall back to the base tooltip.
            return base.ShowTooltipAt(point);
        }

        #endregion

    }
}
