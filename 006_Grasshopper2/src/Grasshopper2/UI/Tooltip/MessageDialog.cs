/*
 * Shows a Message in a resizable modal dialog. It has a header with the message text, repeat
 * count, reporter name and optional icon; a read-only body with the details or a fallback
 * sentence; one button per action; and a Close button. Show queues the dialog on the UI thread and
 * returns at once. After the modal closes, it runs the delegate of the action button the user
 * picked, if any.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.UI.Tooltip
{
    internal sealed class MessageDialog : Dialog
    {
        private readonly Message _message;
        private readonly IDocumentObject? _object;
        private MessageAction? _chosen;

        public static void Show(IDocumentObject obj, Message? message, Image? icon)
        {
            if (message is null)
                return;

            // If there is no application instance, nothing is shown. Otherwise AsyncInvoke
            // schedules the work and Show returns before the dialog appears.
            Application.Instance?.AsyncInvoke(() =>
            {
                var form = new MessageDialog(obj, message, icon);
                form.ShowModal();

                // _chosen is set only by action buttons, so Close, Escape or closing the window
                // runs no action.
                form._chosen?.Delegate(obj, message);
            });
        }

        private MessageDialog(IDocumentObject? obj, Message message, Image? icon)
        {
            _object = obj;
            _message = message;

            Title = message.Level.ToString();
            MinimumSize = new Size(420, 220);
            Size = new Size(560, 340);
            Resizable = true;
            Padding = new Padding(16);

            var layout = new TableLayout { Spacing = new Size(8, 12) };
            layout.Rows.Add(new TableRow(CreateHeader(icon)));
            // ScaleHeight gives the body row all spare height when the dialog is resized.
            layout.Rows.Add(new TableRow(new TableCell(CreateBody(), true)) { ScaleHeight = true });

            var actions = CreateActions();
            if (actions is not null)
                layout.Rows.Add(new TableRow(actions));

            layout.Rows.Add(new TableRow(CreateFooter()));
            Content = layout;
        }

        private Control CreateHeader(Image? icon)
        {
            var text = _message.Text;
            if (_message.Valence > 1)
                text += $" (×{_message.Valence})";

            var label = new Label
            {
                Text = text,
                Wrap = WrapMode.Word,
                Font = StandardFonts.Sans(FontSize.Large, FontStyle.Bold),
            };

            var name = _object?.DisplayName;
            // A blank display name falls back to the object's Nomen.Name. With no object, both are
            // null and no "Reported by" line is added.
            if (string.IsNullOrWhiteSpace(name))
                name = _object?.Nomen.Name;

            var textLayout = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Spacing = 2,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items = { new StackLayoutItem(label, false) },
            };

            if (!string.IsNullOrWhiteSpace(name))
            {
                textLayout.Items.Add(new Label
                {
                    Text = $"Reported by '{name}'.",
                    TextColor = SystemColors.DisabledText,
                });
            }

            if (icon is null)
                return textLayout;

            var image = new ImageView { Image = icon, Size = new Size(32, 32) };

            return new TableLayout
            {
                Spacing = new Size(10, 0),
                Rows =
                {
                    new TableRow(
                        new TableCell(image, false),
                        new TableCell(textLayout, true))
                }
            };
        }

        private Control CreateBody()
        {
            var info = _message.Info;
            if (string.IsNullOrWhiteSpace(info))
                info = $"No further details are available for this {_message.Level.ToString().ToLowerInvariant()}.";

            return new TextArea
            {
                Text = info,
                Wrap = true,
                ReadOnly = true,
                Font = StandardFonts.Sans(FontSize.Normal, FontStyle.None),
            };
        }

        private Control? CreateActions()
        {
            if (_message.ActionCount == 0)
                return null;

            var panel = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Spacing = 4,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
            };

            foreach (var action in _message.Actions)
            {
                var button = new Button
                {
                    Text = action.Name,
                    ToolTip = action.Info,
                };

                // Picking an action only records it and closes. The delegate runs later in Show,
                // after ShowModal returns.
                button.Click += (sender, args) =>
                {
                    _chosen = action;
                    Close();
                };

                panel.Items.Add(new StackLayoutItem(button, false));
            }

            return panel;
        }

        private Control CreateFooter()
        {
            var close = new Button { Text = "Close" };
            close.Click += (sender, args) => Close();

            // Close is both the default and abort button, so Enter and Escape both dismiss the
            // dialog without choosing an action.
            DefaultButton = close;
            AbortButton = close;

            // The empty first cell takes the spare width, which pushes Close to the right edge.
            return new TableLayout
            {
                Rows =
                {
                    new TableRow(null, close)
                }
            };
        }
    }
}
