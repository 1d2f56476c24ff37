/*
 * Static helpers that open URLs through the shell and reveal paths with the `open` command. They
 * also copy paths or text to the Eto clipboard and read it back.
 */
using System;
using System.Diagnostics;
using System.IO;

using Eto.Forms;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Components;

public static class Utilities
{
  public static void OpenUrl(string url)
  {
    Process.Start(new ProcessStartInfo(url) {
      UseShellExecute = true
    });
  }

  public static void OpenFileBrowser(Uri uri)
  {
    if (uri is null) return;
    // Null, relative and non-file URIs are ignored.
    if (uri.IsAbsoluteUri && uri.IsFile) OpenFileBrowser(uri.ToPath());
  }

  /// <summary>
  /// An existing file gets -R, so its folder is revealed rather than the file opened. An empty or
  /// null path passes no path argument.
  /// </summary>
  public static void OpenFileBrowser(string path)
  {
    var info = new ProcessStartInfo("open") {
      UseShellExecute = true
    };

    if (File.Exists(path))
      info.ArgumentList.Add("-R");

    if (!string.IsNullOrEmpty(path))
      info.ArgumentList.Add(path);

    Process.Start(info);
  }

  public static void OpenFileBrowser(ILibraryPath path)
  {
    OpenFileBrowser(path.Uri);
  }

  public static void OpenFileBrowser(ICode code)
  {
    // Code without a URI is skipped silently.
    if (code.HasUri())
      OpenFileBrowser(code.Uri);
  }

  public static void CopyLibraryPath(ILibraryPath path)
  {
    CopyPath(path.Uri);
  }

  public static void CopyCodePath(ICode code)
  {
    if (code.HasUri())
      CopyPath(code.Uri);
  }

  /// <summary>
  /// File URIs are copied as full local paths, other URIs as their string form, and null is
  /// ignored.
  /// </summary>
  public static void CopyPath(Uri uri)
  {
    if (uri is null) return;

    if (uri.IsAbsoluteUri && uri.IsFile)
      CopyText(Path.GetFullPath(uri.ToPath()));
    else CopyText(uri.ToString());
  }

  public static void CopyText(string text)
  {
    Clipboard.Instance.Text = text;
  }

  public static string GetCopiedText()
  {
    return Clipboard.Instance.Text;
  }
}
