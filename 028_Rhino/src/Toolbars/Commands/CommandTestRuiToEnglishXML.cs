/*
 * Writes the text of a chosen RUI file to an XML file for translation, at the destination path
 * with its extension changed to .xml. The source and destination prompts reuse the previous run's
 * paths when they return Nothing.
 */
#pragma warning disable 1591

using Rhino;
using Rhino.Commands;
using Rhino.UI.Internal.Tools;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class CommandTestRuiToEnglishXML : Command
  {
    public override string EnglishName => "TestRuiToEnglishXML";

    string m_sSourceFile;
    string m_sDestinationFile;

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string resulted_filename;
      var rc = RuiFile.GetRuiFileName(true, null, mode == RunMode.Interactive, m_sSourceFile, out resulted_filename);
      if (rc == Result.Success || rc == Result.Nothing)
      {
        if (rc == Result.Nothing)
          resulted_filename = m_sSourceFile;

        string resulted_filename2;
        rc = RuiFile.GetRuiFileName(false, null, mode == RunMode.Interactive, m_sDestinationFile, out resulted_filename2);
        if (rc == Result.Success || rc == Result.Nothing)
        {
          if (rc == Result.Nothing)
            resulted_filename2 = m_sDestinationFile;

          rc = Result.Success;
          m_sSourceFile = resulted_filename;
          m_sDestinationFile = resulted_filename2;
          // ChangeExtension turns a destination such as out.rui into out.xml.
          CreateTralsationFiles.Create(resulted_filename, System.IO.Path.ChangeExtension(resulted_filename2, ".xml"));
        }
      }
      return rc;
    }
  }
}
