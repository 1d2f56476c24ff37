using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Canvas
{
    /// <summary>
    /// Borderless popup that hosts an editor control next to the owning parameter's inlet.
    /// </summary>
    /// <remarks>
    /// The popup follows the canvas projection: it registers for
    /// <see cref="Canvas.ProjectionChanged"/> while open and re-anchors against the
    /// parameter's current inlet on every projection change, so pan and zoom
    /// updates keep the popup next to the parameter.
    /// </remarks>
    internal sealed partial class ValueEditorPopup
    {
        private const int MinimumClientWidth = 32;
        private const int MinimumClientHeight = 20;
        private const int HorizontalGap = 4;
        private const float CardRadius = 6f;
        private const int CardInset = 4;

        private readonly Canvas _canvas;
        private readonly AbstractParameter _param;
        private readonly Control _content;
        private readonly Form _form;
        private bool _closed;

        public event EventHandler Closed;

        public ValueEditorPopup(Canvas canvas, AbstractParameter param, Control content)
        {
            _canvas = canvas;
            _param = param;
            _content = content;

            // The form starts with the editor as its content; Show clears this and hands the
            // editor to BorderlessPopup.Dress, so the form never keeps it as direct content.
            _form = new Form
            {
                Owner = canvas.ParentWindow,
                Content = _content,
                Resizable = false,
                ShowActivated = true,
                ShowInTaskbar = false,
                Maximizable = false,
                Minimizable = false,
                WindowState = WindowState.Normal,
                WindowStyle = WindowStyle.None,
                Topmost = true,
            };

            _form.LostFocus += LostFocusHandler;
            _form.KeyDown += KeyDownHandler;
            _form.Closed += ClosedHandler;

            // This subscription is removed only in ClosedHandler, so a popup that is never shown
            // and closed stays attached to the canvas.
            _canvas.ProjectionChanged += ProjectionChangedHandler;
        }

        public void Show()
        {
            // Size the popup to the editor's preferred size, floored at
            // minimums so a very small editor still offers a clickable target.
            var preferred = _content.GetPreferredSize();
            var clientSize = new Size(
                Math.Max(MinimumClientWidth, (int)Math.Ceiling(preferred.Width)),
                Math.Max(MinimumClientHeight, (int)Math.Ceiling(preferred.Height)));
            // The editor is detached from the form before Dress places it inside the card, so one
            // control is never set as the content in two places at once.
            _form.Content = null;
            BorderlessPopup.Dress(_form, _content, clientSize, CardRadius, CardInset);

            // The first placement, like later placements in UpdatePosition, uses
            // the full Size including the shadow bleed. Example: with a 100-wide window and a
            // ShadowMargin of 8, x is the inlet X minus 96.
            _form.Location = ComputeLocation(_form.Size);
            _form.Show();
            // Focus goes to the editor after the form is shown, so the form's LostFocus fires only
            // when the user leaves the popup.
            _content.Focus();
        }

        /// <summary>
        /// Closes the form; its Closed handler does the cleanup and raises <see cref="Closed"/>.
        /// </summary>
        public void Close()
        {
            if (!_closed)
                _form.Close();
        }

        private void UpdatePosition()

        {
            _form.Location = ComputeLocation(_form.Size);
        }

        private Point ComputeLocation(Size size)
        {
            // Right-align the popup against the inlet. The window's full size
            // includes ShadowMargin pixels of invisible bleed around the card,
            // so that is subtracted to make the card's right edge land
            // HorizontalGap pixels off the inlet.
            if (!(_param.Attributes is IParameterAttributes attributes))
                return global::Eto.Forms.Mouse.Position.ToPoint();

            var inletContent = attributes.Inlet;
            var inletScreen = _canvas.Map(inletContent, Flex.CoordinateSystem.Content, Flex.CoordinateSystem.Screen);
            var x = (int)Math.Round(inletScreen.X) - (size.Width - BorderlessPopup.ShadowMargin) - HorizontalGap;
            // The window is centred vertically on the inlet. Example: a 40-high window sits 20
            // pixels above the inlet's Y.
            var y = (int)Math.Round(inletScreen.Y) - size.Height / 2;
            return new Point(x, y);
        }

        private void ProjectionChangedHandler(object sender, ProjectionChangedEventArgs e)
        {
            UpdatePosition();
        }

        /// <summary>
        /// Tab, Enter and Escape dismiss the popup.
        /// </summary>
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            Keys key = e.Key;
            // Tab is marked handled so focus does not move on to another control before the popup
            // closes.
            if (key == Keys.Tab)
            {
                e.Handled = true;
                Close();
                return;
            }

            if (key == Keys.Enter || key == Keys.Escape)
            {
                e.Handled = true;
                Close();
                return;
            }
        }

        private void LostFocusHandler(object sender, EventArgs e)
        {
            Close();
        }

        private void ClosedHandler(object sender, EventArgs e)
        {
            // The guard keeps cleanup and the Closed event to a single run, even if this handler
            // is reached more than once.
            if (_closed) return;
            _closed = true;

            _form.LostFocus -= LostFocusHandler;
            _form.KeyDown -= KeyDownHandler;
            _form.Closed -= ClosedHandler;
            _canvas.ProjectionChanged -= ProjectionChangedHandler;
            // The popup owns the editor and disposes it here, so callers must not reuse the
            // control after Closed.
            _content.Dispose();

            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
