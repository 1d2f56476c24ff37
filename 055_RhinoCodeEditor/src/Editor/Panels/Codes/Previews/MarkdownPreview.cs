/*
 * Lets only "about" scheme loads proceed inside the preview; any other URI is opened through
 * RCE.OpenUrl and its navigation cancelled.
 */
using Eto.Forms;
using RhinoCodeEditor.Controls;
using System;

namespace RhinoCodeEditor.Editor.Panels.Codes.Previews;

internal sealed class MarkdownPreview : Controls.MarkdownPreview
{
  protected override void OnDocumentLoading(WebViewLoadingEventArgs e)
  {
    var uri = e.Uri;

    if (uri != null)
    {
      if (uri.Scheme == "about")
      {
        base.OnDocumentLoading(e);
      }
      else
      {
        RCE.OpenUrl(uri.AbsoluteUri);
        e.Cancel = true;
      }
    }
  }
}
