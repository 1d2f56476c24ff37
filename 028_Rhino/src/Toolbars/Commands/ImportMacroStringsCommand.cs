/*
 * Reads a CSV written by the extract command back into the macros of one toolbar file. The CSV's
 * name without extension selects the toolbar file by alias, and the header row is skipped. In each
 * later row, the GUID in column 0 finds a macro. Its tool tip, button, help and menu text are then
 * set from columns 3 to 6 for the current language. The name and script columns are not read.
 */
namespace Toolbars.Commands
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
  public class ImportMacroStringsCommand : Rhino.Commands.Command
  {
    public override string EnglishName => Rhino.UI.LOC.COMMANDNAME("TestImportToolbarMacroStrings");

    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog
      {
        Title = Rhino.UI.Localization.LocalizeString("Tool-bar String CSV File to Import", 334),
        Filter = "*.csv|*.csv"
      };

      if (fd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return Rhino.Commands.Result.Cancel;

      // For example, a file named default.csv gives the alias default, which is the name the
      // extract command writes.
      string fileAlias = System.IO.Path.GetFileNameWithoutExtension(fd.FileName);
      int rfIndex = Rhino.UI.RuiEnvironment.FileCollection.FileAliasIndex(fileAlias);
      if (rfIndex < 0)
      {
        Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString($"Can't find tool bar file \"{fileAlias}\"", 335));
        return Rhino.Commands.Result.Failure;
      }

      try
      {
        RuiFile file = Rhino.UI.RuiEnvironment.FileCollection.File(rfIndex);

        using (CsvFileReader reader = new CsvFileReader(fd.FileName))
        {
          // Read header
          CsvRow row = new CsvRow();
          // ReadRow also returns false for a blank first line, which is then reported as an empty
          // file.
          if (!reader.ReadRow(row))
          {
            Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("File is empty", 336));
            return Rhino.Commands.Result.Failure;
          }

          while (!reader.EndOfStream)
          {
            // Blank lines make ReadRow return false, and they are skipped.
            if (!reader.ReadRow(row))
              continue;
            try
            {
              // Rows with fewer than seven values, an unparsable GUID (the Guid constructor
              // throws) or an unknown ID are skipped without a message.
              if (row.Count < 7)
                continue;
              Macro macro = file.Macros.ItemFrom(new System.Guid(row[0]));
              if (macro == null)
                continue;
              TextFromColumn(macro.ToolTip, row, 3);
              TextFromColumn(macro.ButtonText, row, 4);
              TextFromColumn(macro.HelpText, row, 5);
              TextFromColumn(macro.MenuText, row, 6);
            }
            catch
            {
              // toss invalid strings
            }
          }
        }
      }
      catch (System.Exception ex)
      {
        Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString($"Error reading file \"{fd.FileName}\"", 337));
        Rhino.RhinoApp.WriteLine(ex.Message);
        return Rhino.Commands.Result.Failure;
      }

      Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString($"Successfully read file \"{fileAlias}\"", 338));
      return Rhino.Commands.Result.Success;
    }

    /// <summary>
    /// These positions match the extract command's column order.
    /// </summary>
    const int COLUMN_COUNT = 7;
    const int COLUMN_TOOL_TIP = 3;
    const int COLUMN_BUTTON_TEXT = 4;
    const int COLUMN_HELP_TEXT = 5;
    const int COLUMN_MENU_TEXT = 6;

    /// <summary>
    /// Sets only the entry for RuiSettings.LanguageIdentifier. A row too short for the column sets
    /// an empty string, and a null text or row does nothing.
    /// </summary>
    private void TextFromColumn(LocalizedText text, CsvRow row, int column)
    {
      if (text != null && row != null)
        text.SetLocaleText(Rhino.UI.Controls.RuiSettings.LanguageIdentifier, (row.Count > column) ? row[column] : System.String.Empty);
    }

  }

}
