/*
 * Combines an RUI file with per-language XML translation files stored next to it and writes the
 * result to a chosen destination. The source and destination prompts reuse the previous run's
 * paths when they return Nothing.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.UI.Internal.Tools;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class CommandTestRuiCombineWithXML : Command
  {
    public override string EnglishName => "TestRuiCombineWithXML";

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

          // Forces Success, since the second prompt may have returned Nothing.
          rc = Result.Success;
          m_sSourceFile = resulted_filename;
          m_sDestinationFile = resulted_filename2;
          var sDirName = System.IO.Path.GetDirectoryName(resulted_filename);
          // Root path without extension; translation files are looked for as root + "_" + number +
          // ".xml".
          var sRootName = System.IO.Path.Combine(sDirName, System.IO.Path.GetFileNameWithoutExtension(resulted_filename));
          var list = new List<KeyValuePair<string, int>>();
          // Each number is used only as a file name suffix and is passed to Combine along with its
          // file; e.g. Tools.rui with 1036 looks for Tools_1036.xml, and numbers with no matching
          // file are left out.
          var array = new[] { 1028, 2052, 1029, 1036, 1031, 1040, 1041, 1042, 1045, 1034, 1049, 2070 };
          foreach (var i in array)
          {
            var file = sRootName + "_" + i + ".xml";
            if (System.IO.File.Exists(file))
              list.Add(new KeyValuePair<string, int>(file, i));
          }
          CombineRuiAndTranslationFiles.Combine(resulted_filename, list, resulted_filename2);
        }
      }
      return rc;
    }
  }
}
