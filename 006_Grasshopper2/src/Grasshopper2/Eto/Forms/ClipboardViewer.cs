/*
 * Shows, in a 600 by 400 window, what kind of Grasshopper document data the clipboard holds. The
 * constructor stacks a label, a content area and an action bar vertically, then calls
 * UpdateContent once. UpdateContent only ever sets the label text.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Toolbar;

namespace Grasshopper2.Eto.Forms;

/// <summary>
/// Provides the Eto.Forms implementation of a Form which displays data in the clipboard.
/// </summary>
public sealed class ClipboardViewer : Form
{
  public ClipboardViewer()
  {
    Width = 600;
    Height = 400;

    _stack = new StackLayout
    {
      Spacing = 5,
      Orientation = Orientation.Vertical,
      VerticalContentAlignment = VerticalAlignment.Top,
      HorizontalContentAlignment = HorizontalAlignment.Stretch
    };
    _type = new Label();
    _content = new FlexControl();
    _actions = new BarControl(new Bar());

    _stack.Items.Add(new StackLayoutItem(_type));
    // The true flag lets the content area take the height left over by the label and the bar.
    _stack.Items.Add(new StackLayoutItem(_content, true));
    _stack.Items.Add(new StackLayoutItem(_actions));

    Content = _stack;

    UpdateContent();
  }

  private void UpdateContent()
  {
    void WipeUI()
    {
      _type.Text = "Clipboard content: None";
    }

    // These bytes are only checked for presence here; the paste below reads the clipboard itself.
    byte[] bytes = Clipboard.Instance.GetData("GH2DOC");

    if (bytes is null || bytes.Length < 1)
    {
      WipeUI();
      return;
    }

    DocumentIO doc = new DocumentIO(null, true, true, false, true);
    // The GlobalClipboard setting decides which clipboard the paste reads from. A failed paste
    // falls through to the "None" label.
    bool success = doc.Paste(Settings.GlobalClipboard.Value ? ClipboardKind.Global : ClipboardKind.Local);

    if (!success || doc.Document is null)
    {
      WipeUI();
      return;
    }

    Document document = doc.Document;

    if (document is null)
    {
      WipeUI();
      return;
    }

    if (document.Objects.Count == 0) _type.Text = "Clipboard content: Empty Document";
    else _type.Text = "Clipboard content: Document";
  }

  private readonly StackLayout _stack;
  private readonly Label _type;
  private readonly FlexControl _content;
  private readonly BarControl _actions;
}
