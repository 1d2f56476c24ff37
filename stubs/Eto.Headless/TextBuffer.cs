// Stand-in for a platform's rich text buffer (Eto.Forms.ITextBuffer) of a headless RichTextArea: inserting,
// deleting and clearing edit the area's Text; formatting is kept nowhere, as nothing is drawn.
using System;
using System.Reflection;

namespace Eto.Headless
{
  // Public: the proxy type that DispatchProxy makes derives from it.
  public class TextBuffer : DispatchProxy
  {
    Eto.Forms.RichTextArea area;

    internal static Eto.Forms.ITextBuffer For(Eto.Forms.RichTextArea area)
    {
      var buffer = Create<Eto.Forms.ITextBuffer, TextBuffer>();
      ((TextBuffer)(object)buffer).area = area;
      return buffer;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
      var text = area.Text ?? string.Empty;
      switch (method.Name)
      {
        case "Insert":
          area.Text = text.Insert((int)args[0], (string)args[1]);
          break;
        case "Delete":
          var range = (Eto.Forms.Range<int>)args[0];
          area.Text = text.Remove(range.Start, range.End - range.Start + 1);
          break;
        case "Clear":
          area.Text = string.Empty;
          break;
      }
      return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
  }
}
