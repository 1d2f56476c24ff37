/*
 * Shows a borderless, topmost window owned by the canvas's parent window, holding one centred text
 * box placed over a rectangle given in canvas content coordinates. Each text change is passed to
 * the apply callback, and its result turns the text red with an error tooltip or restores normal
 * colour. Enter closes, Escape runs the cancel callback and then closes, and losing focus closes.
 * Position and font size are recomputed whenever the canvas projection changes. When the form
 * closes, every handler is unhooked once and Closed is raised, so Show is needed to display the
 * editor and Close to end it.
 */
using System;
using Grasshopper2.UI.Flex;
using Grasshopper2.Parsing;
using Grasshopper2.Extensions;

using TextAlignment = Eto.Forms.TextAlignment;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Canvas
{
    /// <summary>
    /// A frameless floating text box, anchored to a canvas-space frame.
    /// </summary>
    internal sealed class InlineEditor
    {
        const float MinimumFontSize = 8f;
        /// <summary>
        /// Chosen once at construction from the system background, so it does not follow a theme
        /// change while the editor is open.
        /// </summary>
        readonly global::Eto.Drawing.Color ErrorForeground;

        readonly FlexControl _canvas;
        readonly global::Eto.Drawing.RectangleF _frame;
        readonly bool _scaleWithZoom;
        readonly bool _card;
        readonly Func<string, IResult> _apply;
        readonly Action _cancel;

        readonly global::Eto.Forms.Form _form;
        readonly global::Eto.Forms.TableLayout _content;
        readonly global::Eto.Forms.TextBox _textBox;
        readonly float _baseFontSize;
        readonly global::Eto.Drawing.FontFamily _baseFontFamily;

        bool _closed;

        const float CardRadius = 6f;
        const int CardInset = 4;

        public event EventHandler Closed;

        public InlineEditor(
            FlexControl canvas,
            global::Eto.Drawing.RectangleF frame,
            string initial,
            Func<string, IResult> apply,
            Action cancel,
            bool scaleWithZoom,
            bool card)
        {
            _canvas = canvas;
            this._frame = frame;
            this._scaleWithZoom = scaleWithZoom;
            this._card = card;
            this._apply = apply;
            this._cancel = cancel;

            _textBox = new global::Eto.Forms.TextBox
            {
                Text = initial ?? string.Empty,
                TextAlignment = TextAlignment.Center,
                TextColor = global::Eto.Drawing.SystemColors.ControlText,
            };
            // The base size is one point above the text box default, and UpdatePosition scales it
            // by zoom. For example, a default of 9 gives a base of 10, which becomes 20 at zoom 2.
            _baseFontSize = _textBox.Font.Size + 1f;
            _baseFontFamily = _textBox.Font.Family;
            _textBox.TextChanged += TextChangedHandler;
            _textBox.KeyDown += KeyDownHandler;

            _content = new global::Eto.Forms.TableLayout
            {
                Padding = 0,
                Spacing = global::Eto.Drawing.Size.Empty,
                Rows =
                {
                    null,
                    new global::Eto.Forms.TableRow(_textBox),
                    null,
                },
            };

            _form = new global::Eto.Forms.Form
            {
                Owner = canvas.ParentWindow,
                Content = card ? null : _content,
                Padding = 0,
                Resizable = false,
                ShowActivated = true,
                ShowInTaskbar = false,
                Maximizable = false,
                Minimizable = false,
                WindowState = global::Eto.Forms.WindowState.Normal,
                WindowStyle = global::Eto.Forms.WindowStyle.None,
                Topmost = true,
            };
            _form.LostFocus += LostFocusHandler;
            _form.Closed += FormClosedHandler;
            _canvas.ProjectionChanged += ProjectionChangedHandler;

            // A background luminance below 0.5 counts as dark and gets the light red; otherwise
            // the dark red is used, so error text stays readable.
            ErrorForeground = (global::Eto.Drawing.SystemColors.ControlBackground.GetLuminance() < 0.5f)
                            ? Grasshopper2.Eto.Drawing.OpenColor.Red1
                            : Grasshopper2.Eto.Drawing.OpenColor.Red8;
        }

        public void Show()
        {
            if (_card)
            {
                // In card mode the window size is fixed here, once, from the mapped frame, with a
                // minimum of 60 by 20 pixels. The layout is handed to BorderlessPopup.Dress
                // because the form was built with no content.
                global::Eto.Drawing.RectangleF screenFrame = _canvas.Map(_frame,
                    CoordinateSystem.Content, CoordinateSystem.Screen);
                global::Eto.Drawing.Size formSize = new global::Eto.Drawing.Size(
                    Math.Max(60, (int)Math.Round(screenFrame.Width)),
                    Math.Max(20, (int)Math.Round(screenFrame.Height)));
                BorderlessPopup.Dress(_form, _content, formSize, CardRadius, CardInset);
            }

            UpdatePosition();
            _form.Show();
            _textBox.Focus();
            _textBox.SelectAll();
        }

        public void Close()
        {
            if (!_closed)
                _form.Close();
        }

        void UpdatePosition()
        {
            global::Eto.Drawing.RectangleF screenFrame = _canvas.Map(_frame,
                CoordinateSystem.Content, CoordinateSystem.Screen);
            float zoom = _scaleWithZoom ? _canvas.Projection.Zoom : 1f;
            // Clamped from below. With zoom scaling on, a base of 10 at zoom 0.5 would give 5, so
            // 8 is used instead.
            float fontSize = Math.Max(MinimumFontSize, _baseFontSize * zoom);
            _textBox.Font = new global::Eto.Drawing.Font(_baseFontFamily,
                fontSize, global::Eto.Drawing.FontStyle.None);

            if (_card)
            {
                // Card mode keeps the size set in Show and only recentres the window. A frame
                // centred at (300,200) with a 100×30 client area lands at (250,185).
                global::Eto.Drawing.Size size = _form.ClientSize;

                _form.Location = new global::Eto.Drawing.Point(
                    (int)Math.Round(screenFrame.Center.X - 0.5f * size.Width),
                    (int)Math.Round(screenFrame.Center.Y - 0.5f * size.Height));
                return;
            }

            // Non-card mode covers the frame's top-left corner and size, but never smaller than
            // 60×20. A frame mapped to 40×10 at (100,50) becomes a 60×20 window at (100,50).
            int x = (int)Math.Round(screenFrame.X);
            int y = (int)Math.Round(screenFrame.Y);
            int w = Math.Max(60, (int)Math.Round(screenFrame.Width));
            int h = Math.Max(20, (int)Math.Round(screenFrame.Height));

            _form.Location = new global::Eto.Drawing.Point(x, y);
            _form.Size = new global::Eto.Drawing.Size(w, h);
        }

        void ProjectionChangedHandler(object sender, ProjectionChangedEventArgs e)
        {
            UpdatePosition();
        }

        void TextChangedHandler(object sender, EventArgs e)
        {
            // The value is applied on every keystroke, so the canvas reflects the text live. A
            // null result counts as success.
            IResult result = _apply(_textBox.Text);
            if (result == null || result.Success)
            {
                _textBox.TextColor = global::Eto.Drawing.SystemColors.ControlText;
                _textBox.ToolTip = null;
            }
            else
            {
                _textBox.TextColor = ErrorForeground;
                _textBox.ToolTip = result.Error;
            }
        }

        // Enter commits (apply already ran per keystroke) and closes; Escape cancels and closes.
        void KeyDownHandler(object sender, global::Eto.Forms.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case global::Eto.Forms.Keys.Enter:
                    // Enter does not call apply again because the last text change already applied
                    // it. Marking the key handled stops it from reaching the text box.
                    e.Handled = true;
                    Close();
                    break;
                case global::Eto.Forms.Keys.Escape:
                    e.Handled = true;
                    // Cancel runs before closing so the caller can undo the live edits while the
                    // editor is still open.
                    _cancel?.Invoke();
                    Close();
                    break;
            }
        }

        void LostFocusHandler(object sender, EventArgs e)
        {
            // Losing focus closes without cancelling, so the last applied text is kept.
            Close();
        }

        void FormClosedHandler(object sender, EventArgs e)
        {
            // Close also checks _closed, so once this cleanup has run, further Close calls do
            // nothing.
            if (_closed) return;
            _closed = true;
            // Detaching from the canvas event drops the canvas's reference to this editor, so
            // later projection changes no longer reposition a closed window.
            _canvas.ProjectionChanged -= ProjectionChangedHandler;
            _textBox.TextChanged -= TextChangedHandler;
            _textBox.KeyDown -= KeyDownHandler;
            _form.LostFocus -= LostFocusHandler;
            _form.Closed -= FormClosedHandler;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
