/*
 * Writes the strings of every loaded toolbar file to its own CSV file, in a desktop folder named
 * after the command's localized name. Each CSV gets a header row and then one row per macro. The
 * columns come in the order the import command reads them: ID first, then name, script, tool tip,
 * button text, help text and menu text. A failure on one file is reported and the remaining files
 * are still written, and the command still returns Success.
 */
namespace Toolbars.Commands
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
  public class ExtractMacroStringsCommand : Rhino.Commands.Command
  {
    public override string EnglishName => Rhino.UI.LOC.COMMANDNAME("TestExtractToolbarMacroStrings");

    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      var folderName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), LocalName);
      try
      {
        // CreateDirectory does nothing if the folder already exists.
        System.IO.Directory.CreateDirectory(folderName);
      }
      catch (System.Exception ex)
      {
        Rhino.RhinoApp.WriteLine(ex.Message);
        Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString($"Unable to create folder {EnglishName} on desktop", 280));
        return Rhino.Commands.Result.Failure;
      }

      int index = 0;
      RuiFile file;
      // The index goes up after each call, and the loop ends at the first index for which File
      // returns null.
      while ((file = Rhino.UI.RuiEnvironment.FileCollection.File(index++)) != null)
      {
        // CsvFileWriter opens this path without appending, so a CSV from an earlier run is
        // replaced.
        var filename = System.IO.Path.Combine(folderName, file.FileAlias + ".csv");

        Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString($"Extracting strings for tool-bar file {file.FileAlias} to CSV {filename}", 281));

        try
        {
          using (CsvFileWriter writer = new CsvFileWriter(filename))
          {
            // Write header
            writer.WriteRow(new CsvRow
            {
              Rhino.UI.Localization.LocalizeString("Macro ID", 282),
              Rhino.UI.Localization.LocalizeString("Name", 283),
              Rhino.UI.Localization.LocalizeString("Macro", 289),
              Rhino.UI.Localization.LocalizeString("Tool-tip Text", 290),
              Rhino.UI.Localization.LocalizeString("Button Text", 291),
              Rhino.UI.Localization.LocalizeString("Help Text", 331),
              Rhino.UI.Localization.LocalizeString("Menu Text", 332)
            });

            // Write strings
            foreach (Macro macro in file.Macros)
            {
              // Null texts become empty strings. The ID column is what the import command uses to
              // find the macro again.
              writer.WriteRow(new CsvRow
              {
                macro.ID.ToString(),
                macro.TextString,
                macro.Script ?? System.String.Empty,
                macro.ToolTip.Text ?? System.String.Empty,
                macro.ButtonText.Text ?? System.String.Empty,
                macro.HelpText.Text ?? System.String.Empty,
                macro.MenuText.Text ?? System.String.Empty
              });
            }
          }
        }
        catch (System.Exception ex)
        {
          Rhino.RhinoApp.WriteLine(ex.Message);
          Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString($"Error writing file \"{filename}\"", 333));
        }
      }

      return Rhino.Commands.Result.Success;
    }
  }

}
