/*
 * Collects Eto controls, tagging each with the category that was current when it was added, and
 * later builds them into a vertical stack of collapsing frames, one per run of consecutive
 * controls that share a category. The two lists of controls and categories are kept index-aligned
 * by adding, moving and removing. BeginCategory returns a disposable that sets the current
 * category and restores the previous one when disposed, so scopes nest with using blocks.
 * ShowAsForm hosts the built stack in a borderless popup placed beside a rectangle. The stack also
 * handles hotkeys by simulating clicks on matching toolbar elements.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Toolbar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Grasshopper.UI.InputPanel
{
    /// <summary>
    /// Composite user interface panel that can be used to build up a toolbar-style input panel.
    /// </summary>
    public sealed class InputPanel
    {
        /// <summary>
        /// Index-aligned with _categories: entry i in each list describes the same control.
        /// </summary>
        private readonly List<Control> _elements = new List<Control>();
        /// <summary>
        /// Add stores the empty string when no category is current.
        /// </summary>
        private readonly List<string> _categories = new List<string>();

        /// <summary>
        /// Nested scopes must be disposed in reverse order; otherwise an outer scope would restore
        /// the wrong category.
        /// </summary>
        private sealed class DisposableCategory : IDisposable
        {
            private readonly InputPanel _panel;
            private readonly string _previousCategory;

            public DisposableCategory(InputPanel panel, string category)
            {
                _panel = panel ?? throw new ArgumentNullException(nameof(panel));
                // The previous category is captured before being overwritten so that Dispose can
                // put it back.
                _previousCategory = panel.Category;
                panel.Category = category;
            }

            void IDisposable.Dispose()
            {
                _panel.Category = _previousCategory;
            }
        }

        public int Count => _elements.Count;

        public string Category { get; private set; }

        public IDisposable BeginCategory(string category)
        {
            return new DisposableCategory(this, category);
        }

        /// <summary>
        /// Adds a new Eto control to the collection of controls in this panel.
        /// </summary>
        public void Add(Control element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            _elements.Add(element);
            // The category is fixed when the control is added. Later changes to Category leave
            // existing controls where they are.
            _categories.Add(Category ?? string.Empty);
        }

        /// <summary>
        /// Adds a new label to the collection of controls in this panel.
        /// </summary>
        /// <param name="text">Label text.</param>
        /// <param name="italic">True if the text should be displayed in italic.</param>
        /// <param name="tooltip">The tool-tip, or null.</param>
        /// <returns>A new label control that will be included in this panel.</returns>
        public Label AddLabel(string text, bool italic = false, string tooltip = null)
        {
            var label = new Label
            {
                Text = text,
                ToolTip = tooltip,
                TextAlignment = TextAlignment.Center
            };

            if (italic)
                label.Font = new Font(label.Font.Family, label.Font.Size, FontStyle.Italic);

            Add(label);
            return label;
        }

        /// <summary>
        /// Adds a new checkbox to the collection of controls in this panel.
        /// </summary>
        /// <param name="text">Text displayed next to the checkbox.</param>
        /// <param name="checked">True if the checkbox should be checked immediately.</param>
        /// <param name="checkedChanged">A method that is run whenever the check state changes.</param>
        /// <param name="tooltip">The tool-tip, or null.</param>
        /// <returns>A new checkbox that will be included in this panel.</returns>
        public CheckBox AddCheck(string text, bool @checked, Action<bool> checkedChanged, string tooltip = null)
        {
            var check = new CheckBox
            {
                Text = text,
                Checked = @checked,
                ToolTip = tooltip
            };

            // The callback receives the new check state each time it changes.
            check.CheckedChanged += (sender, e) => checkedChanged(check.Checked.Value);

            Add(check);
            return check;
        }


        public TextBox AddText(string text, Action<string> textChanged, string tooltip = null)
        {
            var box = new TextBox
            {
                Text = text,
                ToolTip =tooltip,
                TextAlignment = TextAlignment.Center,
            };
            // Fires on every edit, not only when editing ends.
            box.TextChanged += (sender, e) => textChanged(box.Text);
            Add(box);
            return box;
        }


        public Bar AddBar(bool drawCategoryLabels, params BarElement[] elements)
        {
            var toolbar = new Bar(elements);

            if (drawCategoryLabels)
                toolbar.Style = toolbar.Style.WithCategories();
            else
                toolbar.Style = toolbar.Style.WithoutCategories();

            // The bar is wrapped in a BarControl so that FindBar and ToEtoControl can recognise it
            // among other controls.
            Add(new BarControl(toolbar));
            return toolbar;
        }

        internal Bar FindBar(string category)
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                // Categories match ignoring case here, while the move, rename and remove methods
                // compare case-sensitively. The first bar in the category is returned.
                if (_categories[i].Equals(category, StringComparison.OrdinalIgnoreCase) &&
                    _elements[i] is BarControl toolbar)
                    return toolbar.Bar;
            }
            return null;
        }

        public bool MoveCategoryBelow(string category, string above)
        {
            // Searches from the end, so each call moves only the last control in the category.
            for (int i=_categories.Count-1; i>=0; i--)
            {
                if (!string.Equals(_categories[i], category, StringComparison.Ordinal)) continue;

                var element = _elements[i];
                _categories.RemoveAt(i);
                _elements.RemoveAt(i);

                // Inserts after the last control of above, using indices read after the removal.
                // For example, [A,B,C] with C moved below A becomes [A,B], then [A,C,B], and
                // returns true.
                for (int j = _categories.Count - 1; j >= 0; j--)
                {
                    if (!string.Equals(_categories[j], above, StringComparison.Ordinal)) continue;

                    _categories.Insert(j + 1, category);
                    _elements.Insert(j + 1, element);
                    return true;
                }

                // When above is absent, the control goes back to its original index and the method
                // returns false.
                _categories.Insert(i, category);
                _elements.Insert(i, element);
                return false;
            }

            return false;
        }

        public bool RenameCategory(string oldName, string newName)
        {
            bool renamed = false;
            for (int i = 0; i < _categories.Count; i++)
            {
                if (!string.Equals(_categories[i], oldName, StringComparison.Ordinal)) continue;
                // Every matching entry is renamed, not just the first.
                _categories[i] = newName;
                renamed = true;
            }
            return renamed;
        }

        public bool RemoveCategory(string name)
        {
            bool removed = false;
            // Iterating backwards keeps RemoveAt from skipping the entry that slides into the
            // removed slot.
            for (int i = _categories.Count - 1; i >= 0; i--)
            {
                if (!string.Equals(_categories[i], name, StringComparison.Ordinal)) continue;
                _elements.RemoveAt(i);
                _categories.RemoveAt(i);
                removed = true;
            }
            return removed;
        }

        public Form ShowAsForm(Control owner, PointF point, RectangleF bounds)
        {
            // Both the point and the bounds are converted to screen coordinates before being
            // stored in the form's Tag.
            point = owner.PointToScreen(point);
            bounds = owner.RectangleToScreen(bounds);

            var parent = owner?.ParentWindow;
            var panel = ToEtoControl();

            // The Tag carries the point and the adjusted bounds through to PositionForm.
            var panelForm = new Form
            {
                ShowActivated = true,
                ShowInTaskbar = false,
                Content = panel,
                Resizable = false,
                Maximizable = false,
                Minimizable = false,
                Padding = new Padding(5),
                WindowState = WindowState.Normal,
                WindowStyle = WindowStyle.None,
                Owner = parent,
                AutoSize = true,
                Tag = (point, bounds.AdjustSides(2))
            };

            // The form is positioned on whichever of GotFocus or LoadComplete first sees a
            // measured size. PositionForm then unsubscribes from both.
            panelForm.GotFocus += PositionForm;
            panelForm.LoadComplete += PositionForm;
            // Losing focus closes the form, so it behaves like a popup.
            panelForm.LostFocus += (_, __) => panelForm.Close();
            panelForm.Show();

            return panelForm;
        }

        private static void PositionForm(object sender, EventArgs e)
        {
            var form = (Form)sender;

            // Without a measured size the method returns while still subscribed, so a later event
            // tries again.
            if (form.Width <= 0 || form.Height <= 0) return;
            form.GotFocus -= PositionForm;
            form.LoadComplete -= PositionForm;

            var (point, bounds) = ((PointF, RectangleF)) form.Tag;

            // The working area comes from the screen that contains the bounds, shrunk by
            // AdjustSides(-5).
            var workspace = Screen.FromRectangle(bounds).WorkingArea.ToRectangle();
            workspace = workspace.AdjustSides(-5);

            int w = form.Width;
            int h = form.Height;
            // The clicked point is the fallback. Candidates are tried right, below, left, then
            // above the bounds, each centred on the bounds along the other axis. For example, with
            // bounds right at 400, workspace right at 1000 and width 200, the space 600 exceeds
            // 200, so the form goes at x 400.
            var topLeft = point;

            // prioritize easy to use positioning options:
            if (workspace.Right  - bounds.Right  > w) topLeft = new PointF(bounds.Right, bounds.MiddleY - h/2);
            else if(workspace.Bottom - bounds.Bottom > h) topLeft = new PointF(bounds.MiddleX - w/2, bounds.Bottom);
            else if(bounds.Left - workspace.Left     > w) topLeft = new PointF(bounds.Left - w, bounds.MiddleY - h/2);
            else if(bounds.Top - workspace.Top       > h) topLeft = new PointF(bounds.MiddleX - w/2, bounds.Top - h);

            // if the new position is far away from the clicked point then just use the clicked point:
            var formBounds = new RectangleF(topLeft.X, topLeft.Y, w, h);
            // If the chosen rectangle lies more than 80 units from the clicked point, the form
            // goes at the point instead.
            if (formBounds.DistanceTo(point) > 80)
                topLeft = point;
            
            // clamp to workspace bounds:
            topLeft.X = topLeft.X.Clip(workspace.Left, workspace.Right - w);
            // Both axes are clipped so the form stays inside the shrunken working area.
            topLeft.Y = topLeft.Y.Clip(workspace.Top, workspace.Bottom - h);

            form.Location = topLeft.Round().ToPoint();
        }

        /// <summary>
        /// Creates a new Eto panel with all of the controls registered within this input panel.
        /// </summary>
        public Control ToEtoControl()
        {
            var stack = new StackLayout
            {
                Spacing = 2,
                Orientation = Orientation.Vertical,
                VerticalContentAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };

            // Copies go into queues, so building consumes neither list and ToEtoControl can be
            // called repeatedly.
            var contents = new Queue<Control>(_elements);
            var categories = new Queue<string>(_categories);
            // Gathers every bar element from all sections for hotkey matching.
            var controls = new List<BarElement>();

            for (; ;)
            {
                var section = ConsumeContent(contents, categories);
                if (section == null) break;

                stack.Items.Add(new StackLayoutItem(section, HorizontalAlignment.Stretch, false));

                foreach (var child in section.Children)
                {
                    if (child is BarControl panel)
                        controls.AddRange(panel.Bar.Elements);
                }
            }

            // Implement hotkeys:
            stack.KeyDown += (sender, e) =>
            {
                // A non-character key gives '\0', so only a KeyData match is possible for it.
                char keyChar = e.IsChar ? e.KeyChar : '\0';

                var keyData = e.KeyData;

                BarElement match = null;

                // first bullet check if our user is trying to type in
                // any focused text boxes and disable hotkeys if they are:
                foreach (var control in controls)
                {
                    // A focused text field among the bar elements turns off all hotkeys, so
                    // keystrokes reach the field.
                    if (control.HasFocus && control is TextField)
                        return;
                }

                // next attempt to find a matching control:
                foreach (var control in controls)
                {
                    // Elements are checked in section order and the first match wins. Each element
                    // is tested on its character before its key code.
                    if (keyChar != '\0' && control.KeyChar == keyChar)
                    {
                        match = control;
                        break;
                    }
                    else if(keyData != Keys.None && control.KeyCode == keyData)
                    {
                        match = control;
                        break;
                    }
                }

                // no matching control found? nothing to do:
                if (match == null) return;

                // simulate mouse down & up event at the control's center:
                var mouseEvent = new MouseEventArgs(MouseButtons.Primary, Keys.None, match.Bounds.Center);
                // A primary button down and up at the element's centre makes it respond as if
                // clicked.
                match.RespondToMouseDown(mouseEvent);
                match.RespondToMouseUp(mouseEvent);

                // The bar is asked to repaint if it has a callback, and the key is marked handled.
                match.Bar.InvalidateCallback?.Invoke();
                e.Handled = true;
            };
            stack.Width = 200;


            return stack;
        }

        private CollapsingFrame ConsumeContent(Queue<Control> elements, Queue<string> categories)
        {
            if (elements.Count == 0)
                return null;

            // Each section takes at least one control, plus the following controls whose category
            // matches ignoring case. For example, [A, a, B, A] gives three frames: A with two
            // controls, then B, then A.
            var bag = new List<Control> { elements.Dequeue() };
            var cat = categories.Dequeue();

            while (categories.Count > 0)
            {
                if (!string.Equals(categories.Peek(), cat, StringComparison.OrdinalIgnoreCase))
                    break;

                categories.Dequeue();
                bag.Add(elements.Dequeue());
            }

            // The frame is titled with the section's first category.
            return new CollapsingFrame(cat, false, bag.ToArray());
        }
    }
}
