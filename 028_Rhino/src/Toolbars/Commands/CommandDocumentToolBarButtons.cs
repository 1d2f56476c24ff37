/*
 * Builds one HTML page per distinct left-click macro found on a chosen RUI file's toolbars, plus
 * PNG copies of the macros' toolbar icons. RunCommand asks for a loaded RUI file by alias and for
 * an output folder, then deletes old *.png and *.html files in the image/Command_Icons and HTML
 * subfolders. It saves icons while recording macro ID to path, then scans every toolbar button.
 * For each new left macro it collects the buttons that share it, stores the macro and its
 * groupings in instance fields, and has FileWriter.WriteNew call WriteNewHandler, which reads
 * those fields to emit the page. The fields are set just before each write and cleared just after,
 * so WriteNewHandler depends on running inside that call.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.XML;
using System.Xml;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  class CommandDocumentToolBarButtons : Command
  {
    /// <summary>
    /// Replaces each character that Path.GetInvalidFileNameChars reports with an underscore, e.g.
    /// "Save/As" becomes "Save_As" where '/' is invalid; two macros can still map to the same name,
    /// which callers resolve with a numeric suffix.
    /// </summary>
    static string MakeValidFileName(string s)
    {
      foreach (char invalidFileNameChar in System.IO.Path.GetInvalidFileNameChars())
        s = s.Replace(invalidFileNameChar, '_');

      return s;
    }

    public override string EnglishName => "DocumentToolBarButtons";

    /// <summary>
    /// Last chosen output folder, kept on the command instance so the next run opens the dialog
    /// there.
    /// </summary>
    string m_sDefaultFolder;
    /// <summary>
    /// Macro whose page is being written; set only around the FileWriter.WriteNew call.
    /// </summary>
    Macro m_macro;
    /// <summary>
    /// Macro ID to saved icon PNG path, used by WriteNewHandler to add the icon for a page's button
    /// groups.
    /// </summary>
    Dictionary<Guid, string> m_bitmap_dictionary; 
    /// <summary>
    /// Button groupings for the current page: m_lr is keyed "leftId;rightId" for buttons whose left
    /// macro is the page's macro, and m_rl holds buttons whose right macro is it.
    /// </summary>
    Dictionary<string, List<ToolBarItem>> m_lr, m_rl;

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Falls back to the user's documents folder on the first run or when the stored folder is
      // blank.
      if (string.IsNullOrWhiteSpace(m_sDefaultFolder))
        m_sDefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

      // Stays Cancel unless the folder dialog returns OK.
      Result rc = Result.Cancel;

      using (var dlg = new FolderBrowserDialog())
      {
        /* FILE */
        var getFile = new GetOption();
        getFile.SetCommandPrompt("File to process");
        // Each loaded RUI file becomes a command-line option named by its alias.
        foreach (var ruiFile in RuiEnvironment.FileCollection) { getFile.AddOption(ruiFile.FileAlias); }
        getFile.Get();
        if (getFile.CommandResult() != Result.Success)
          return getFile.CommandResult();

        CommandLineOption option_file = getFile.Option();
        if (null == option_file)
          return Result.Cancel;

        RhinoApp.WriteLine("Option: Name(" + option_file.EnglishName + ")");

        // Maps the picked option's name back to the file through its alias index; a null result
        // ends the command with Failure.
        var file = RuiEnvironment.FileCollection.FileFrom(RuiEnvironment.FileCollection.FileAliasIndex(option_file.EnglishName));
        if (file == null)
          return Result.Failure;


        /* SELECT OUTPUT FOLDER */
        dlg.Description = "Output Folder";
        dlg.SelectedPath = m_sDefaultFolder;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          Cursor.Current = Cursors.WaitCursor;
          m_sDefaultFolder = dlg.SelectedPath;
          rc = Result.Success;


          /* SAVE MACRO ICONS */
          var png_folder = dlg.SelectedPath + Path.DirectorySeparatorChar + "image" + Path.DirectorySeparatorChar + "Command_Icons";
          if (!Directory.Exists(png_folder))
            Directory.CreateDirectory(png_folder);

          // Deletes PNGs from an earlier run so the suffix numbering below starts fresh; files of
          // other types are kept.
          string[] chk_png_files = Directory.GetFiles(png_folder, "*.png");
          if (chk_png_files.Length > 0)
          {
            foreach (var s in chk_png_files)
              File.Delete(s);
          }

          png_folder += Path.DirectorySeparatorChar;
          var dictionary = new Dictionary<Guid, string>();
          foreach (var ruiMacro in file.Macros)
          {
            // Uses the toolbar-size image of the macro's bitmap; macros without one get no icon
            // entry, and their pages show no icon.
            var image = file.Bitmaps.CachedExtractedBitmap(RuiSettings.ToolBar, ruiMacro.BitmapId);
            if (image != null)
            {
              var fullname = png_folder + MakeValidFileName(ruiMacro.TextString);
              var fileName = fullname + ".png";
              // Picks the first free name: if "Line.png" exists it tries "Line1.png", then
              // "Line2.png", and so on.
              var sufix = 0;
              while (File.Exists(fileName))
              {
                fileName = fullname + (++sufix) + ".png";
              }
              image.Save(fileName, ImageFormat.Png);

              dictionary.Add(ruiMacro.ID, fileName);
            }
          }
          var htm_folder = dlg.SelectedPath + Path.DirectorySeparatorChar + "HTML";
          /* SETUP OUTPUT FOLDER */
          if (!Directory.Exists(htm_folder))
            Directory.CreateDirectory(htm_folder);

          if (!Directory.Exists(htm_folder))
            Directory.CreateDirectory(htm_folder);

          // Old pages are removed so each run writes a complete fresh set.
          string[] chk_htm_files = Directory.GetFiles(htm_folder, "*.html");
          if (chk_htm_files.Length > 0)
          {
            foreach (var s in chk_htm_files)
              File.Delete(s);
          }
          htm_folder += Path.DirectorySeparatorChar;


          /* CONFIGURE */
          m_bitmap_dictionary = dictionary;


          /* GENERATE CONTENT */
          var dictionary_of_commands = new Dictionary<Guid, ToolBarItem>();
          // dictionary_of_commands makes sure each left macro gets exactly one page, built from
          // the first button that uses it in toolbar order.
          for (var j = 0; j < file.ToolBars.Count; j++)
          {
            var tb = file.ToolBars.Item(j);
            for (var i = 0; i < tb.Count; i++)
            {
              var tbi = tb[i];

              var rui_macro_left = tbi.LeftMacro;

              // Buttons without a left macro, or whose left macro already has a page, are skipped.
              if (null == rui_macro_left || dictionary_of_commands.ContainsKey(rui_macro_left.ID))
                continue;
              dictionary_of_commands.Add(rui_macro_left.ID, tbi);

              // Fresh groupings for each page, handed to WriteNewHandler through m_lr and m_rl.
              var o_lr = new Dictionary<string, List<ToolBarItem>>();
              var o_rl = new Dictionary<string, List<ToolBarItem>>();

              var ltbi = new List<ToolBarItem>()
              {
                tbi
              };
              // Seeds m_lr with the current button under its left;right key, e.g. left L and right
              // R give "L;R"; buttons found later with the same pair join this list.
              o_lr.Add(rui_macro_left.ID.ToString() + ";" + tbi.RightMacroId.ToString(), ltbi);

              var fullname = htm_folder + MakeValidFileName(rui_macro_left.TextString);
              var fileName = fullname + ".html";
              var sufix = 0;
              while (File.Exists(fileName))
              {
                fileName = fullname + (++sufix) + ".html";
              }

              // Second pass over every toolbar collects the other buttons that use this macro on
              // either click.
              for (var k = 0; k < file.ToolBars.Count; k++)
              {
                var tb1 = file.ToolBars.Item(k);
                for (var l = 0; l < tb1.Count; l++)
                {
                  var tbi1 = tb1[l];

                  if (tbi1.ID == tb.ID && tb1.ID == tb.ID)
                    continue;

                  // Same left macro: buttons are grouped by their left;right pair, so different
                  // right-click macros form separate groups; because of the else, a button with
                  // this macro on both clicks lands only here.
                  if (rui_macro_left.ID == tbi1.LeftMacroId)
                  {
                    var key = rui_macro_left.ID.ToString() + ";" + tbi1.RightMacroId.ToString();
                    if (o_lr.ContainsKey(key))
                      o_lr[key].Add(tbi1);
                    else
                    {
                      var l1 = new List<ToolBarItem>()
                      {
                        tbi1
                      };
                      o_lr.Add(key, l1);
                    }
                  }
                  else if (rui_macro_left.ID == tbi1.RightMacroId)
                  {
                    var key = tbi1.RightMacroId.ToString() + ";" + rui_macro_left.ID.ToString();
                    if (o_rl.ContainsKey(key))
                      o_rl[key].Add(tbi1);
                    else
                    {
                      var l1 = new List<ToolBarItem>()
                      {
                        tbi1
                      };
                      o_rl.Add(key, l1);
                    }
                  }
                }
              }


              // WriteNewHandler reads these fields during the write; resetting them right after
              // keeps the next page from seeing this page's data.
              m_macro = rui_macro_left;
              m_lr = o_lr;
              m_rl = o_rl;
              FileWriter.WriteNew(fileName, System.Text.Encoding.UTF8, WriteNewHandler);
              m_macro = null;
              m_lr = null;
              m_rl = null;
            }
          }
        }
      }

      // Restores the normal cursor after the wait cursor set once the folder was chosen.
      Cursor.Current = Cursors.Default;


      /*  UNCONFIGURE */
      m_bitmap_dictionary = null;
      // Clears the shared state so the command instance holds no references between runs.
      m_macro = null;
      m_lr = null;
      m_rl = null;


      return rc;
    }

    /* GENERATE CONTENT */
    void WriteNewHandler(XmlWriter writer)
    {
      // Writes html and body, a paragraph with the macro text and a "Toolbars" heading, then one
      // block per grouping: first m_lr (j = 0), then m_rl (j = 1).
      writer.WriteStartElement("html");
      writer.WriteStartElement("body");
      writer.WriteElementString("p", m_macro.TextString);
      writer.WriteStartElement("p");
      writer.WriteAttributeString("class", "Option-Head"); ;
      writer.WriteString("Toolbars");
      writer.WriteEndElement();
      for (var j = 0; j < 2; j++)
      {
        var dict = (j < 1) ? m_lr : m_rl;
        if (dict != null)
        {
          foreach (var pair in dict)
          {
            writer.WriteStartElement("p");
            writer.WriteAttributeString("class", "Option-Title"); ;
            writer.WriteEndElement();
            // Collects the distinct parent toolbars of the group's buttons, in first-seen order,
            // for the link list.
            var toolbars = new List<ToolBar>();
            for (int i = 0; i < pair.Value.Count; i++)
              if (!toolbars.Contains(pair.Value[i].ParentItem))
                toolbars.Add(pair.Value[i].ParentItem);
            writer.WriteStartElement("p");
            writer.WriteAttributeString("class", "Option-Title"); ;
            for (var k = 0; k < toolbars.Count; k++)
            { 
              // Separators make a readable list: for toolbars A, B, C it writes A, ", " B, "and "
              // C; with two toolbars only "and " is used.
              if (k > 0)
              {
                writer.WriteStartElement("span");
                writer.WriteAttributeString("style", @"font-weight: normal;");
                writer.WriteString((k == (toolbars.Count - 1)) ? "and " : ", ");
                writer.WriteEndElement();
              }
              writer.WriteStartElement("a");
              // Links point to a sibling ToolbarMap folder, with pages named by toolbar text plus
              // "_Toolbar.htm".
              writer.WriteAttributeString("href", "../ToolbarMap/" + toolbars[k].TextString + "_Toolbar.htm");
              writer.WriteAttributeString("style", "font-weight: bold; position: relative;");
              writer.WriteString(toolbars[k].TextString);
              writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("p");
            writer.WriteAttributeString("class", "Option-Description"); ;
            // The icon is looked up by the first button's left macro ID; the relative src reaches
            // the image/Command_Icons folder RunCommand wrote, because pages sit in the sibling
            // HTML folder.
            if (m_bitmap_dictionary != null && m_bitmap_dictionary.ContainsKey(pair.Value[0].LeftMacroId))
            {
              writer.WriteStartElement("img");
              writer.WriteAttributeString("src", "../image/Command_Icons/" + Path.GetFileName(m_bitmap_dictionary[pair.Value[0].LeftMacroId]));
              writer.WriteAttributeString("alt", "");
              writer.WriteAttributeString("style", "border: none;");
              writer.WriteAttributeString("width", "24");
              writer.WriteAttributeString("height", "24");
              writer.WriteAttributeString("border", "0");
              writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // Lists the first button's left and then right macro, each after a mouse-button image;
            // a missing macro is skipped.
            for (var l = 0; l < 2; l++)
            { 
              var macro = (l < 1) ? pair.Value[0].LeftMacro : pair.Value[0].RightMacro;
              if (null != macro)
              {
                writer.WriteStartElement("p");
                writer.WriteAttributeString("class", "Option-Description-2");
                writer.WriteStartElement("img");
                writer.WriteAttributeString("src", (l < 1) ? @"../image/Keys_Mice/tooltipmouseleft.png" : @"../image/Keys_Mice/tooltipmouseright.png");
                writer.WriteAttributeString("alt", "");
                writer.WriteAttributeString("style", "border: none;");
                writer.WriteAttributeString("width", "13");
                writer.WriteAttributeString("height", "11");
                writer.WriteAttributeString("border", "0");
                writer.WriteEndElement();
                writer.WriteString(macro.TextString);
                writer.WriteEndElement();
              }
            }
          }
        }
      }
      // Closes body and then html.
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
  }
}
