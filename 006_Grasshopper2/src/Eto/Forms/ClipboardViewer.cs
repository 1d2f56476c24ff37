/*
 * Shows a 600×400 window whose top label reports what the clipboard holds. The label is classified
 * once, when the window is constructed. The constructor builds the vertical layout and then calls
 * UpdateContent. UpdateContent checks for raw GH2DOC bytes, pastes them into a fresh document and
 * sets the label to None, Empty Document or Document.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Doc;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Toolbar;

namespace Eto.Forms
{
    /// <summary>
    /// Provides a GUI to inspect the clipboard's contents.
    /// </summary>
    public sealed class ClipboardViewer : Form
    {
        private readonly StackLayout _stack;
        private readonly Label _type;
        private readonly BarControl _actions;
        private readonly FlexControl _content;

        /// <summary>
        /// Initialises a new instance of the <see cref="ClipboardViewer"/> class.
        /// </summary>
        public ClipboardViewer()
        {
            this.Width = 600;
            this.Height = 400;

            _stack = new StackLayout
            {
                Spacing = 5,
                Orientation = Orientation.Vertical,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };

            _type = new Label();

            _content = new FlexControl();
            _actions = new BarControl(new Bar());

            _stack.Items.Add(new StackLayoutItem(_type, expand: false));
            // Only this middle item expands, so the label and the bar keep their natural height
            // and the flex control takes the remaining vertical space.
            _stack.Items.Add(new StackLayoutItem(_content, expand: true));
            _stack.Items.Add(new StackLayoutItem(_actions, expand: false));

            this.Content = _stack;
            // Nothing else in this class calls UpdateContent, so the label reflects the clipboard
            // as it was at construction time.
            UpdateContent();
        }

        private void UpdateContent()
        {
            byte[] data = Clipboard.Instance.GetData("GH2DOC");

            // Absent or zero-length data ends the check here, before a DocumentIO is created or a
            // paste is attempted.
            if (data == null || data.Length == 0)
            {
                WipeUI();
                return;
            }

            DocumentIO io = new DocumentIO(null, true, true, false, true);
            // The global clipboard setting picks which clipboard kind the paste reads from.
            bool success = io.Paste(Settings.GlobalClipboard.Value ? ClipboardKind.Document : ClipboardKind.Grasshopper2);

            Document doc = io.Document;

            // A failed paste and a missing document are both reported as no content, the same as
            // an empty clipboard.
            if (!success || doc is null)
            {
                WipeUI();
                return;
            }

            // A document that pasted successfully but holds no objects gets its own label,
            // distinct from no content at all.
            if (doc.Objects.Count == 0)
            {
                _type.Text = "Clipboard content: Empty Document";
                return;
            }

            _type.Text = "Clipboard content: Document";
        }

        private void WipeUI()
        {
            this._type.Text = "Clipboard content: None";
        }
    }
}
