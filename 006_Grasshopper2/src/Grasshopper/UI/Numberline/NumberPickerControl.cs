/*
 * Hosts a NumberPicker in an Eto Drawable. Mouse and key events go straight to the picker, and any
 * display change invalidates the control so OnPaint redraws it.
 */
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper.UI.Numberline
{
    public sealed class NumberPickerControl : Drawable
    {
        public NumberPicker Picker { get; }
        public NumberPickerControl()
        {
            // Picker limits run from -1,000,000 to 1,000,000, with 0 as the starting value.
            Picker = new NumberPicker(new UiNumber(6, 0, -1000000, 1000000));
            Picker.PickerDisplayChanged += (sender, e) => Invalidate();
            MouseDown += MouseDownHandler;
            MouseMove += MouseMoveHandler;
            MouseUp += MouseUpHandler;
            KeyDown += KeyDownHandler;
        }
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            Picker.RespondToKeyDown(e);
        }
        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            Picker.RespondToMouseDown(e);
        }
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            Picker.RespondToMouseMove(e);
        }
        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            Picker.RespondToMouseUp(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // The back colour is copied only when it differs, because setting it raises a display
            // change and so another Invalidate.
            if (Picker.BackColour != BackgroundColor)
                Picker.BackColour = BackgroundColor;
            Picker.Draw(Context.CreateFromGraphics(e.Graphics, BackgroundColor));
            base.OnPaint(e);
        }
    }
}
