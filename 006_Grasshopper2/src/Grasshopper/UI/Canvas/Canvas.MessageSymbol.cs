/*
 * Marks one document object with a triangle for a single message level, tests whether a point
 * falls inside it, draws it in the skin colour for that level, and on request shows a tooltip or
 * context menu for that object's messages of the same level. ShowTooltip and ShowMenu collect the
 * matching messages from the object afresh on each call and return early when none match. The
 * static DrawMessageSymbol overloads chain from level to colour to a transparent bitmap to the
 * triangle itself, so the menu image uses the same shape drawing as the canvas.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

namespace Grasshopper.UI.Canvas
{
    internal sealed class MessageSymbol
    {
        public MessageSymbol(IDocumentObject obj, MessageLevel level, PointF location, float size)
        {
            // Change the anchor, to make it sit nicer on the stadium!
            Object = obj;
            Level = level;
            // The anchor is moved down by twice the size and the base width is fourteen times the
            // size; for example size 1 at (10, 10) gives an anchor of (10, 12) and a width of 14.
            Triangle = new TriangleF(location.Move(0, size * 2), size * 14, 1, 1);
        }

        public MessageLevel Level { get; }
        public IDocumentObject Object { get; }

        TriangleF Triangle { get; }

        public bool Contains(PointF point) => this.Triangle.Contains(point);

        public void Draw(Graphics graphics, Skin skin)
        {
            // Levels other than these three fall through and nothing is drawn.
            switch (this.Level)
            {
                case MessageLevel.Remark:
                    graphics.DrawShape(this.Triangle, skin.Messaging.Info);
                    break;
                case MessageLevel.Warning:
                    graphics.DrawShape(this.Triangle, skin.Messaging.Warning);
                    break;
                case MessageLevel.Error:
                    graphics.DrawShape(this.Triangle, skin.Messaging.Error);
                    break;
            }
        }

        internal static Bitmap DrawMessageSymbol(int size, MessageLevel level, MessagingSkin skin)
        {
            // Levels without a skin colour still get a symbol, drawn in a fixed fallback colour.
            return level switch
            {
                MessageLevel.Remark => DrawMessageSymbol(size, skin.Info),
                MessageLevel.Warning => DrawMessageSymbol(size, skin.Warning),
                MessageLevel.Error => DrawMessageSymbol(size, skin.Error),
                _ => DrawMessageSymbol(size, OpenColor.Grape6)
            };
        }
        internal static Bitmap DrawMessageSymbol(int size, Color colour)
        {
            var bmp = new Bitmap(size, size, PixelFormat.Format32bppRgba);
            using (var buffer = new Graphics(bmp))
            {
                // Clearing to transparent keeps everything outside the triangle see-through when
                // the bitmap becomes a menu image.
                buffer.Clear(Colors.Transparent);
                DrawMessageSymbol(buffer, new RectangleF(0.0f, 0.0f, size, size), colour);
            }

            return bmp;
        }

        internal static void DrawMessageSymbol(Graphics graphics, RectangleF box, Color colour)
        {
            // For a 24 pixel box the anchor is (12, 21.6), the triangle width is 21.6 and both
            // remaining arguments are 1.2.
            var ai = box.PointAt(0.5f, 0.9f);
            var tri = new TriangleF(ai, box.Width * 0.9f, box.Width / 20, box.Width / 20);
            graphics.DrawShape(tri, colour);
        }

        public void ShowTooltip()
        {
            var icon = StandardIcons.Message(Level, MessagingSkin.Default);
            var sb = new System.Text.StringBuilder();

            var msg = new List<Message>();
            foreach (var message in Object.IterateOverAllMessages())
            {
                if (message.Level == Level)
                    msg.Add(message);
            }

            if (msg.Count == 0) return;

            sb.AppendLine("Click here for more details and possible actions.");
            for (var i = 0; i < msg.Count; i++)
            {
                var ind = i + 1;
                // A repeat suffix is added only from a valence of 2 upwards, so valence 3 appends
                // " ×3" and valence 0 or 1 appends nothing.
                var val = msg[i].Valence < 2 ? string.Empty : $" ×{msg[i].Valence}";
                sb.AppendLine(ind + ": " + msg[i].Text + val);
            }

            // The count is written as lowercase English words, and the switch below adds the
            // singular or plural noun for the level.
            var title = "This object contains " + msg.Count.ToEnglishNumeral(" ").ToLowerInvariant();
            switch (Level)
            {
                case MessageLevel.Remark:
                    title += msg.Count == 1 ? " remark." : " remarks.";
                    break;
                case MessageLevel.Warning:
                    title += msg.Count == 1 ? " warning." : " warnings.";
                    break;
                case MessageLevel.Error:
                    title += msg.Count == 1 ? " error." : " errors.";
                    break;
            }

            // The two flags tell the frame whether these messages are warnings or errors.
            Frame.Show(icon, title, sb.ToString(), Level == MessageLevel.Warning, Level == MessageLevel.Error);
        }

        public void ShowMenu()
        {
            var msg = new List<Message>();
            foreach (var message in Object.IterateOverAllMessages())
            {
                if (message.Level == Level)
                    msg.Add(message);
            }

            if (msg.Count == 0) return;

            var bmp = DrawMessageSymbol(24, Level, MessagingSkin.Default);
            var menu = new ContextMenu();

            // Set after a message with actions, so the next message gets a separator that keeps it
            // apart from the previous message's action items.
            var blank = false;
            foreach (var message in msg)
            {
                // Blanks are always before the item that explains them!
                if (blank) { menu.AddSeparator(); blank = false; }

                var verbose = message.Info;
                if (string.IsNullOrWhiteSpace(verbose))
                    verbose = "No further details available for this " + message.Level.ToString().ToLowerInvariant() + ".";
                var msgitem = menu.AddItem(Cmd.Create(message.Text, verbose, null));
                // The symbol image is set only when the added item is a ButtonMenuItem.
                if (msgitem is ButtonMenuItem button) { button.Image = bmp; }

                foreach (var action in message.Actions)
                {
                    blank = true;
                    // Each handler captures its own action and message, and on click passes this
                    // symbol's object and that message to the action's delegate.
                    menu.AddItem(Cmd.Create("•  " + action.Name, action.Info, (_, _) =>
                    {
                        action.Delegate.Invoke(Object, message);
                    }));
                }
            }
            menu.Show();
        }
    }
}
