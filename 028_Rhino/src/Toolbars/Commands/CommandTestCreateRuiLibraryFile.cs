/*
 * Asks for a source RUI file and a destination file, then converts the source into a library file
 * with a newly generated ID. When a prompt returns Nothing, the path remembered from the previous
 * run is used.
 */
#pragma warning disable 1591

using System;
using Rhino;
using Rhino.Commands;
using Rhino.UI.Internal.Tools;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class CommandTestCreateRuiLibraryFile : Command
  {
    public override string EnglishName => "TestRuiCreateLibraryFile";

    string m_sSourceFile;
    string m_sDestinationFile;

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string resulted_filename;
      var rc = RuiFile.GetRuiFileName(true, null, mode == RunMode.Interactive, m_sSourceFile, out resulted_filename);
      if (rc == Result.Success || rc == Result.Nothing)
      {
        // Result.Nothing counts as success but falls back to the stored source path, which is null
        // on the first run.
        if (rc == Result.Nothing)
          resulted_filename = m_sSourceFile;

        string resulted_filename2;
        rc = RuiFile.GetRuiFileName(false, null, mode == RunMode.Interactive, m_sDestinationFile, out resulted_filename2);
        if (rc == Result.Success || rc == Result.Nothing)
        {
          if (rc == Result.Nothing)
            resulted_filename2 = m_sDestinationFile;

          // The paths are stored only after both prompts succeed, so they become the defaults next
          // time.
          m_sSourceFile = resulted_filename;
          m_sDestinationFile = resulted_filename2;
          ConvertRuiFileToRuiLibraryFile.Convert(resulted_filename, resulted_filename2, Guid.NewGuid());
        }
      }
      return rc;
    }
  }
}
