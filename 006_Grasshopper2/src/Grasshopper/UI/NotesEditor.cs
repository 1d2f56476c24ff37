/*
 * Utility window that edits the notes of the document in the owner's canvas. Each text change
 * writes the text back and calls Modify. When the canvas switches documents, the box is refilled
 * with TextChanged detached, so loading neither writes back nor marks the document modified.
 * Closing unsubscribes from DocumentChanged.
 */
using System;

using GrasshopperIO;
using Grasshopper.Extensions;

using Ei = Eto.Forms;
using Eto.Drawing;

namespace Grasshopper.UI
{
  using Ei;

  public sealed class NotesEditor : Ei.Form
  {
    TextArea _text;

    public NotesEditor(Editor owner) : base()
    {
      this.Width = 200;
      this.Height = 200;
      this.ShowInTaskbar = false;
      this.Maximizable = false;
      this.Minimizable = false;
      this.WindowStyle = Eto.Forms.WindowStyle.Utility;
      this.Title = $@"Document Notes";

      this._text = new TextArea
      {
        AllowDrop = true,
        SpellCheck = true,
        AcceptsTab = false,
        AcceptsReturn = true,
        Text = owner.Canvas.Document.Notes,
        BackgroundColor = SystemColors.ControlBackground.MoveTo(SystemColors.ControlText, 0.1f, true).WithA(1.0f)
      };
      this._text.TextChanged += this.TextChangedHandler;

      this.Content = this._text;
      this.Owner = owner;
      this.Editor = owner;

      owner.Canvas.DocumentChanged += this.DocumentChangedHandler;
    }

    public Editor Editor { get; }

    protected override void OnClosed(EventArgs e)
    {
      this.Editor.Canvas.DocumentChanged -= this.DocumentChangedHandler;
      base.OnClosed(e);
    }
    
    void DocumentChangedHandler(object sender, EventArgs e)
    {
      this._text.TextChanged -= this.TextChangedHandler;
      this._text.Text = this.Editor.Canvas.Document.Notes ?? string.Empty;
      this._text.TextChanged += this.TextChangedHandler;
    }
    
    void TextChangedHandler(object sender, EventArgs e)
    {
      // Writes to whichever document the canvas holds now, not the one read at construction.
      this.Editor.Canvas.Document.Notes = this._text.Text;
      this.Editor.Canvas.Document.Modify();
    }
  }
}
