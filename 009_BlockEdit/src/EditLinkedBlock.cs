/*
 * Opens a linked block's file for editing in a separate Rhino session, and has the editor record
 * the file's last write time before the launch (true) and after it (false). On Windows, a new
 * Rhino process is started with the current command line's switches. Otherwise, the file is opened
 * through ShellExecuteForm and the main document is suspended until that document closes, using a
 * platform method found by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BlockEdit.UI;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.UI;

namespace BlockEdit;

/// <summary>
/// Provides mechanisms for editing a linked block in a new instance of Rhino.
/// </summary>
internal class EditLinkedBlock
{
  private readonly Editor m_editor;
  public EditLinkedBlock(Editor editor)
  {
    m_editor = editor ?? throw new ArgumentNullException("editor");
  }

  public bool EditLinkedFile(string fileName)
  {
    // If the first call fails, nothing is launched.
    if (!m_editor.SetLastWriteTime(fileName, true))
      return false; // can't get at the file

    bool rc = HostUtils.RunningOnWindows ? EditInNewInstanceOfRhinoWindows(fileName) : MacRhinoEditLinkedBlock(fileName);
    // A successful launch is still reported as failure if the second timestamp call fails.
    if (rc && !m_editor.SetLastWriteTime(fileName, false))
      return false;
    return rc;
  }

  private bool MacRhinoEditLinkedBlock(string fileName)
  {
    var mainDoc = m_editor == null ? null : m_editor.Document;
    if (mainDoc == null)
      return false;

    var doc = ShellExecuteForm.OpenFile(fileName);
    // An already open document for the same path is preferred over the one returned by OpenFile.
    doc = RhinoDoc.FromFilePath(fileName) ?? doc;
    if (doc == null)
      return false;

    return SuspendUntilDocumentIsClosed(mainDoc, doc);
  }

    private static bool SuspendUntilDocumentIsClosed(RhinoDoc docToSuspend, RhinoDoc docToWaitFor)
    {
    var method = SuspendMethod;
    if (method == null)
      return false;

    var result = method.Invoke(null, new object[] {docToSuspend, docToWaitFor});
    // Any result that is not a bool is treated as false.
    return result is bool b && b;
    }

  static MethodInfo g_suspend_until_document_is_closed;
  /// <summary>
  /// Cached after the first lookup, but a null result is not cached, so a failed lookup is retried
  /// on each call.
  /// </summary>
  static MethodInfo SuspendMethod => g_suspend_until_document_is_closed ??= GetMacSuspendMethod();
  static MethodInfo GetMacSuspendMethod()
  {
    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
    foreach (var assembly in assemblies)
    {
      // The first assembly that defines the type decides the result, even if GetMethod then finds
      // nothing.
      var type = assembly.GetType("RhinoMac.Runtime.MacPlatformService");
      if (type != null)
        return type.GetMethod("SuspendUntilDocumentIsClosed",
          BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
    }

    return null;
  }

  /// <summary>
  /// Trigger a new instance of Windows Rhino to open the file
  /// </summary>
  /// <param name="fileName"></param>
  /// <returns>true if launched</returns>
  private static bool EditInNewInstanceOfRhinoWindows(string fileName)
  {
    // args[0] is the running executable, which is reused to start the new instance.
    var args = Environment.GetCommandLineArgs();
    if (args.Length < 1)
      return false;

    var psi = new ProcessStartInfo
    {
      FileName = args[0],
      UseShellExecute = true,
      Arguments = "/NoSplash",
      Verb = "open",
      WorkingDirectory = Path.GetDirectoryName(fileName) ?? Directory.GetCurrentDirectory()
    };
    for (int i = 1; i < args.Length; i++)
    {
      var arg = args[i];
      // Only switches are forwarded, and /nosplash is skipped because /NoSplash is already
      // present; for example, arguments "x /nosplash /a y" become "/NoSplash /a" before the file
      // name is added.
      if (arg.StartsWith("/", StringComparison.Ordinal) && !arg.Equals("/nosplash", StringComparison.OrdinalIgnoreCase))
        psi.Arguments += " " + arg;
    }

    // Any surrounding quotes are stripped, then the name is quoted again so paths containing
    // spaces remain one argument.
    psi.Arguments += " \"" + fileName.Trim('"') + "\"";

    var process = Process.Start(psi);
    if (process == null || process.HasExited)
    {
      Editor.DisplayMessage(Localization.LocalizeString("Error launching Rhino", 16));
      return false;
    }

    ShellExecuteForm.ShowForm(process);

    return true;
  }
}
