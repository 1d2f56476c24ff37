using System;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using System.IO;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Forms;
using GrasshopperIO;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// This is a component with a well-known ID so that various documents and definitions can count on
  /// it always being there.
  /// </summary>
  [IoId("00000000-1321-4599-906e-aa8b017a9e30")]
  [Author("ObleDor")]
  public sealed class WriteTextFile : Component
  {
    #region Constructors

    /// <inheritdoc />
    public WriteTextFile() : base(new Nomen("Text To File", "Write text to one or more files.", "Params", "Util", 5, Rank.Obscure)) { }

    /// <inheritdoc />
    public WriteTextFile(GrasshopperIO.IReader reader) : base(reader) { }

    #endregion


    #region Parameters

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to write.", requirement: Requirement.MustExist);
      var path = inputs.AddText("File Path", "Fl", "Absolute path of the file to write.", requirement: Requirement.MustExist);
      path.Flavour = TextFlavour.SaveFile;
      path.FileExtensions = new string[] { "Text Files|.txt", "Data Files|.dat", "CSV Files|.csv", "Xml Files|.xml", "JSON Files|.json", "Any Files|.*" };
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
    }

    #endregion


    #region Processing

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      // Get the incoming file path.
      access.GetItem(1, out string filePath);
      // Get text to write.
      access.GetItem(0, out string content);

      // Write the file to that path.
      SowFileContents(access, filePath, content);
    }

    // Write the text out, or remove the file when there is no text.
    private static bool SowFileContents(IDataAccess access, string filePath, string text)
    {
      try
      {
        // Null text deletes the file, while empty text writes a zero-length one; File.Delete
        // does not throw when the file is already missing.
        if (text is null)
        {
          File.Delete(filePath);
        }
        else
        {
          // WriteAllText overwrites any existing file completely and writes UTF-8 without a byte
          // order mark.
          File.WriteAllText(filePath, text);
        }
        return true;
      }

      // Show errors as-is without custom categories.
      catch (PathTooLongException e) { access.AddError("Invalid Path", e.Message); }
      catch (DirectoryNotFoundException e) { access.AddError("Missing Directory", e.Message); }
      catch (UnauthorizedAccessException e) { access.AddError("File Authorisation Error", e.Message); }
      catch (FileNotFoundException e) { access.AddError("Missing File", e.Message); }
      catch (NotSupportedException e) { access.AddError("File OS Error", e.Message); }
      catch (IOException e) { access.AddError("File IO Error", e.Message); }
      catch (System.Security.SecurityException e) { access.AddError("File Security Error", e.Message); }
      catch (Exception e) { access.AddError("File Read Error", e.Message); }

      return false;
    }
    #endregion

  }
}
