using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI
{
    /// <summary>
    /// Manages editing of canvas notes.
    /// </summary>
    public sealed class NotesEditor : Form
    {
        private TextArea _text;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotesEditor"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public NotesEditor(Editor owner)
        {
            Width = 200;
            Height = 200;
            ShowInTaskbar = false;
            Maximizable = false;
            Minimizable = false;
            WindowStyle = WindowStyle.Utility;
            Title = "Document Notes";

            _text = new TextArea
            {
                AllowDrop = true,
                SpellCheck = true,
                AcceptsTab = false,
                AcceptsReturn = true,
                Text = owner.Canvas.Document.Notes,
                BackgroundColor = SystemColors.ControlBackground.MoveTo(SystemColors.ControlText, 0.1f, true).WithA(1f)
            };

            // Every edit writes the text straight into the document and marks it modified.
            _text.TextChanged += TextChangedHandler;

            Content = _text;
            Owner = owner;
            Editor = owner;

            // When the document changes the text is reloaded. The window unsubscribes from the
            // canvas event when it closes.
            owner.Canvas.DocumentChanged += DocumentChangedHandler;
        }

        /// <summary>
        /// Gets the editor instance.
        /// </summary>
        public Editor Editor { get; }

        protected override void OnClosed(EventArgs e)
        {
            Editor.Canvas.DocumentChanged -= DocumentChangedHandler;
            base.OnClosed(e);
        }

        private void DocumentChangedHandler(object sender, EventArgs e)
        {
            // Detaching the handler while reloading keeps the new document from being marked
            // modified by the reload itself.
            _text.TextChanged -= TextChangedHandler;
            _text.Text = Editor.Canvas.Document.Notes ?? string.Empty;
            _text.TextChanged += TextChangedHandler;
        }

        private void TextChangedHandler(object sender, EventArgs e)
        {
            Editor.Canvas.Document.Notes = _text.Text;
            Editor.Canvas.Document.Modify();
        }
    }
}
