namespace GrasshopperPlugin
{
  using Grasshopper2.Doc;
  using Grasshopper2.Extensions;
  using Grasshopper2.Framework;
  using Grasshopper2.UI.Canvas;
  using Eto.Forms;
  using Rhino;
  using Rhino.Commands;
  using Rhino.Input;
  using System;

  /// <summary>
  /// The command that provides file compare operations through Grasshopper 2.
  /// </summary>
  [System.Runtime.InteropServices.Guid("76bceaea-e0b9-4b17-ae8e-4c8a5df82db3")]
  public class Grasshopper2FileDiffCommand : Grasshopper2AbstractCommand
  {
    /// <summary>
    /// Gets the command name as it should appear in the interface.
    /// </summary>
    public override string EnglishName
    {
      get { return "GH2FileDifference"; }
    }

    /// <summary>
    /// Actual implementation of the command.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="mode">The command run mode.</param>
    /// <returns>Result.X A command result.</returns>
    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      static DocumentIO OpenDocument(string descriptor, RunMode mode)
      {
        string path = string.Empty;
        if (mode == RunMode.Scripted)
        {
          RhinoGet.GetString(descriptor + " file to compare", false, ref path);
        }
        else
        {
          path = DocumentIO.ShowOpenDialog(null, descriptor + " File to Compare", null);
        }

        if (string.IsNullOrWhiteSpace(path))
          return null;

        DocumentIO io = new DocumentIO();
        if (!io.Open(path))
        {
          ShowError(descriptor + " file could not be read.", "File Read Failure", mode);
          return null;
        }

        return io;
      }

      // Without an open editor the scoped plugins are loaded first, so files using plugin objects
      // can be read.
      if (Grasshopper2.UI.Editor.Instance is null)
      {
        PluginServer.LoadAllScopedPlugins();
      }

      DocumentIO docIO1 = OpenDocument("First", mode);
      // A cancelled or unreadable first file ends the command quietly without asking for the
      // second.
      if (docIO1?.Document is null)
        return Result.Success;

      DocumentIO docIO2 = OpenDocument("Second", mode);
      if (docIO2?.Document is null)
        return Result.Success;

      // Comparing a file with itself is refused; the check is a plain ordinal path comparison.
      if (string.Equals(docIO1.Document.File.Path, docIO2.Document.File.Path))
      {
        ShowError("You must select two different files in order to compare them.", "Identical Files", mode);
        return Result.Success;
      }

      DiffCanvas.ShowFileCompareForm(docIO1, docIO2);

      return Result.Success;
    }

    private static void ShowError(string message, string title, RunMode mode)
    {
      // If the run mode is Scripted, we have no Eto message window, so the message will go to RhinoCommon WriteLine instead.
      if (mode == RunMode.Interactive)
      {
        MessageBox.Show(message, title, MessageBoxType.Error);
        return;
      }

      RhinoApp.WriteLine(title);
      RhinoApp.WriteLine("  " + message);
    }
  }
}
