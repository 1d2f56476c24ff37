/*
 * Runs an interactive console editor for one compiler project held in a static property. A main
 * menu loop reads one key at a time and dispatches to creating, opening, saving, editing, building
 * or generating source for that project. New and Open use Windows Forms file dialogs and replace
 * the shared project only when saving or reading succeeds, so the previous project survives a
 * cancel or an error. The author, plugin and command editors each loop: they redraw their fields,
 * read a single key and write changes straight into the shared project until Enter or Escape. The
 * editing, building and most printing helpers return at once while no project is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace RhinoScriptCompiler
{
  static class ProjectEditor
  {
    #region methods

    /// <summary>
    /// Loops until Q is pressed. Each pass prints the loaded project's summary, lists the actions,
    /// reads one key limited to the letters in options and dispatches on it. Actions clear the
    /// screen before and after, so the next pass redraws on a blank console.
    /// </summary>
    public static void EditProject()
    {
      for(;;)
      {
        if(null != Project) WriteProjectSummary();
        UI.WriteLine();

        UI.WriteMessage("Please choose one of the following actions:");
        // These letters are accepted with no project loaded; each one matches the character after
        // the ampersand in its menu line.
        var options = @"NOHLQ";
        UI.Write("  Start a &New project\n");
        UI.Write("  &Open an existing project\n");
        if(null != Project)
        {
          // S, A, P, C, B and G join the accepted set only while a project is loaded. The G case
          // below calls Project directly, without its own null check.
          options += @"SAPCBG";
          UI.Write("  &Save the current project\n");
          UI.Write("  Edit the &Author settings\n");
          UI.Write("  Edit the &Plugin settings\n");
          UI.Write("  Edit the &Command settings\n");
          UI.Write("  &Build the current project\n");
          UI.Write("  &Generate source for the current project\n");
        }

        UI.Write("  Confused?? Maybe we can &Help out...\n");
        UI.Write("  &Quit this application\n");

        Console.WriteLine();
        // A key with no case in the switch does nothing, and the loop simply redraws the menu.
        var key = UI.GetKeyConstrained(options);
        switch(key)
        {
          case ConsoleKey.A:
            UI.Clear();
            EditAuthor();
            UI.Clear();
            break;

          case ConsoleKey.B:
            UI.Clear();
            BuildCurrentProject();
            UI.Clear();
            break;

          case ConsoleKey.C:
            UI.Clear();
            EditCommands();
            UI.Clear();
            break;

          // These keys have no action and fall through to an unchanged redraw.
          case ConsoleKey.D:
          case ConsoleKey.E:
          case ConsoleKey.F:
          case ConsoleKey.I:
          case ConsoleKey.J:
          case ConsoleKey.K:
          case ConsoleKey.M:
          case ConsoleKey.R:
            break;

          case ConsoleKey.G:
            UI.Clear();
            Project.GenerateSource();
            UI.Clear();
            break;

          case ConsoleKey.H:
            UI.Clear();
            WriteHelpConsoleCommands();
            UI.GetKey("Press any key to continue...");
            UI.Clear();
            break;

          // L is not in the options string, and this case only prints a placeholder notice.
          case ConsoleKey.L:
            UI.Clear();
            UI.Write("The license agreement isn't available yet.\n");
            UI.GetKey("Press any key to continue...");
            UI.Clear();
            break;

          case ConsoleKey.N:
            UI.Clear();
            NewProject();
            UI.Clear();
            break;

          case ConsoleKey.O:
            UI.Clear();
            // A cancelled dialog or an unreadable file yields null, and then the current project
            // stays loaded.
            var proj = OpenProject("Open an RHC project");
            if(null != proj)
              Project = proj;
            UI.Clear();
            break;

          case ConsoleKey.P:
            UI.Clear();
            EditPlugin();
            UI.Clear();
            break;

          case ConsoleKey.Q:
            // Returning here is the only way out of the loop, and it ends the editor.
            return;

          // Escape only clears the screen and redraws the menu.
          case ConsoleKey.Escape:
            UI.Clear();
            break;

          case ConsoleKey.S:
            UI.Clear();
            // Saving may move the project to a new path chosen in the dialog; the success result
            // is ignored here.
            SaveProject("Save the current project", Project);
            UI.Clear();
            break;
        }
      }
    }

    #endregion

    #region members

    /// <summary>
    /// Shared state for the methods below. It is null until New or Open succeeds, and the editors
    /// and writers that read it check for null first.
    /// </summary>
    private static CompilerProject Project { get; set; } = null;

    #endregion

    #region functions

    /// <summary>
    /// Builds a project from a typed name and default values, and makes it current only if the user
    /// then saves it.
    /// </summary>
    private static void NewProject()
    {
      var projName = UI.GetString("Project name", @"");
      // An empty or whitespace-only name cancels without touching the current project.
      if(string.IsNullOrWhiteSpace(projName)) return;

      // Spaces become underscores and letters are lowered, so the name My Plugin gives
      // my_plugin.rhc in the current working directory. That file name is what the save dialog
      // suggests below.
      var fileName = (projName + ".rhc").Replace(" ", "_").ToLowerInvariant();
      var filePath = Path.Combine(Environment.CurrentDirectory, fileName);

      var proj = new CompilerProject(filePath);
      proj.PluginName = projName;
      proj.LoadDefaultValues();

      // If the save dialog is cancelled or writing fails, the new project is discarded and the
      // previous one stays current.
      if(SaveProject("new project", proj))
        Project = proj;
    }

    /// <summary>
    /// Asks for one existing .rhc file and parses it, returning null on cancel or on any read
    /// error. Callers decide whether the result replaces Project or only supplies values to copy.
    /// </summary>
    private static CompilerProject OpenProject(string prompt)
    {
      var openFileDialog = new OpenFileDialog()
      {
        AutoUpgradeEnabled = true,
        CheckFileExists = true,
        Filter = @"Compiler Projects (*.rhc)|*.rhc",
        Multiselect = false,
        Title = prompt
      };
      string filePath;
      if(DialogResult.OK == openFileDialog.ShowDialog())
        filePath = openFileDialog.FileName;
      else
        return null;

      try
      {
        var proj = CompilerProject.ReadFromFile(filePath);
        // The file is recorded as the most recent project only after it has been read
        // successfully.
        CompilerProject.SetMostRecentProject(filePath);
        return proj;
      }
      catch(Exception ex)
      {
        // Any exception from reading is shown as a warning with its message instead of being
        // propagated.
        UI.WriteWarning(@"That was not a valid *.rhc file:");
        UI.WriteWarning(@"  " + ex.Message, true);
        return null;
      }
    }

    /// <summary>
    /// Serves both the New and Save actions. It returns true only when a path was chosen and the
    /// project was written there.
    /// </summary>
    private static bool SaveProject(string prompt, CompilerProject proj)
    {
      // A null project returns false without showing a dialog.
      if(null == proj) return false;

      // The dialog suggests the project's current file name; CheckFileExists is off so that a new
      // file can be named.
      var dialog = new SaveFileDialog()
      {
        AutoUpgradeEnabled = true,
        CheckFileExists = false,
        Filter = @"Compiler Projects (*.rhc)|*.rhc",
        Title = prompt,
        FileName = Path.GetFileName(proj.ConfigFilePath)
      };
      string filePath;
      if(DialogResult.OK == dialog.ShowDialog())
        filePath = dialog.FileName;
      else
        return false;

      try
      {
        // The chosen path is stored on the project before writing, which also determines the file
        // name suggested by later saves.
        proj.ConfigFilePath = filePath;
        // A false result from WriteToFile gets an error message, while an exception is turned into
        // false silently by the catch below.
        if(!proj.WriteToFile(filePath))
        {
          UI.WriteError("File could not be saved, are you sure the location is accessible?", true);
          return false;
        }
        // The most recent project is updated only after a successful write.
        CompilerProject.SetMostRecentProject(filePath);
      }
      catch(Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Calls Compile on the loaded project and does nothing when none is loaded.
    /// </summary>
    private static void BuildCurrentProject()
    {
      if(null == Project) return;
      Project.Compile();
    }

    /// <summary>
    /// Redraws the author fields and reads one key per pass, then prompts for the field whose
    /// letter was pressed. Enter or Escape returns, and unlisted keys only redraw.
    /// </summary>
    private static void EditAuthor()
    {
      if(null == Project) return;

      for(;;)
      {
        UI.Clear();
        UI.WriteHeader("Author Data");
        UI.WriteLine();
        WriteAuthorData(true);
        UI.Write("&Load Author data from another project\n");
        UI.WriteLine();
        UI.WriteMessage("Enter the first letter of the field you want to edit or press Enter to continue.");
        UI.WriteLine();

        var key = UI.GetKey();
        switch(key)
        {
          case ConsoleKey.A:
            // The address is typed on one line with backslashes as breaks; A\B\C becomes three
            // lines joined by Environment.NewLine. WriteAuthorData splits it again, and
            // WriteProjectSummary turns it back into backslashes.
            var backslashed = UI.GetStringNewLine("Enter the author address.\n(Use back-slashes to indicate line breaks)", Project.AuthorAddress);
            var address = backslashed.Replace(@"\", Environment.NewLine);
            Project.AuthorAddress = address;
            break;

          case ConsoleKey.C:
            Project.AuthorCountry = UI.GetString("Enter the author country", Project.AuthorCountry);
            break;

          case ConsoleKey.E:
            Project.AuthorEmail = UI.GetString("Enter the author e-mail address", Project.AuthorEmail);
            break;

          case ConsoleKey.L:
            // The six author fields are copied together from another project file, which is read
            // but never made current. A cancelled or invalid file leaves them as they were.
            var otherProj = OpenProject("RHC project to copy Author details from");
            if(null != otherProj)
            {
              Project.AuthorName = otherProj.AuthorName;
              Project.AuthorAddress = otherProj.AuthorAddress;
              Project.AuthorEmail = otherProj.AuthorEmail;
              Project.AuthorCountry = otherProj.AuthorCountry;
              Project.AuthorPhone = otherProj.AuthorPhone;
              Project.AuthorWebsite = otherProj.AuthorWebsite;
            }
            break;

          case ConsoleKey.N:
            Project.AuthorName = UI.GetString("Enter the author name", Project.AuthorName);
            break;

          case ConsoleKey.P:
            Project.AuthorPhone = UI.GetString("Enter the author phone number", Project.AuthorPhone);
            break;

          case ConsoleKey.W:
            Project.AuthorWebsite = UI.GetString("Enter the author website", Project.AuthorWebsite);
            break;

          case ConsoleKey.Enter:
          case ConsoleKey.Escape:
            return;
        }
      }
    }

    /// <summary>
    /// Works like EditAuthor for the plugin fields: one key selects a field, its prompt offers the
    /// current value, and Enter or Escape returns.
    /// </summary>
    private static void EditPlugin()
    {
      if(null == Project) return;

      for(;;)
      {
        UI.Clear();
        UI.WriteHeader("Plugin Data");
        UI.WriteLine();
        WritePluginData();
        UI.WriteLine();
        UI.WriteMessage("Enter the first letter of the field you want to edit or press Enter to continue.");
        UI.WriteLine();

        var key = UI.GetKey();
        switch(key)
        {
          case ConsoleKey.D:
            Project.Description = UI.GetString("Description", Project.Description);
            break;

          case ConsoleKey.N:
            Project.PluginName = UI.GetString("The name of the plugin", Project.PluginName);
            break;

          case ConsoleKey.O:
            Project.OutputPath = UI.GetString("Output folder for the plug-in", Project.OutputPath);
            break;

          case ConsoleKey.V:
            Project.SemanticVersion = UI.GetString("Semantic version", Project.SemanticVersion);
            break;

          case ConsoleKey.M:
            Project.CopyrightMessage = UI.GetStringNewLine("The loading message of the plugin", Project.CopyrightMessage);
            break;

          case ConsoleKey.U:
            Project.URL = UI.GetStringNewLine("The update url for this plugin", Project.URL);
            break;

          case ConsoleKey.P:
            // Each of A, W and M maps to one Platform value; a key matching none of the checks
            // leaves Platform unchanged.
            var platform = UI.GetKeyConstrained(@"(A)ny, (W)indows, (M)ac  ", @"AWM");
            if(ConsoleKey.A==platform)
              Project.Platform = Platform.Any;
            if(ConsoleKey.W==platform)
              Project.Platform = Platform.Windows;
            if(ConsoleKey.M==platform)
              Project.Platform = Platform.Mac;
            break;

          case ConsoleKey.R:
            Project.MinimumRhinoVersion = UI.GetString("Minimum Rhino version", Project.MinimumRhinoVersion);
            break;

          case ConsoleKey.Enter:
          case ConsoleKey.Escape:
            return;
        }
      }
    }

    /// <summary>
    /// Shows the numbered command list and reads keys one at a time. Digits build a 1-based index,
    /// A adds commands, Enter opens the typed index or leaves when nothing is typed, and Escape
    /// leaves. A valid index opens EditCommand for that entry.
    /// </summary>
    private static void EditCommands()
    {
      if(null == Project) return;
      // add a new command when the list is empty.
      if(Project.CommandCount == 0)
      {
        // An empty project opens the file dialog straight away instead of an empty list.
        AddCommand();
        // just press escape if no scripts are added.
        if(Project.CommandCount == 0) return;
      }

      for(;;)
      {
        UI.Clear();
        UI.WriteHeader("Command Data");
        UI.WriteLine();
        WriteCommandsData(true);
        UI.Write("Enter the index of the command to edit, &A to add a new command or press Enter to return to the main prompt: ");
        // Digits typed for the index accumulate here as text.
        var command = string.Empty;

        for(;;)
        {
          // Keys are read without echo, and the while loop then drops any further keys already
          // queued, so each pass handles only the one key just read.
          var key = Console.ReadKey(true);
          while(Console.KeyAvailable) Console.ReadKey(true);
          // exit on esc
          if(ConsoleKey.Escape == key.Key)
          {
            return;
          }

          // handle backspace
          if(ConsoleKey.Backspace == key.Key)
          {
            if(command.Length > 0)
            {
              // Backspace removes the last typed digit and erases it on screen; with nothing typed
              // it is ignored.
              command = command.Substring(0, command.Length - 1);
              UI.BackSpace();
            }
            continue;
          }

          // handle numbers
          if(Char.IsDigit(key.KeyChar))
          {
            // The digit is echoed wrapped in asterisks, the marker this code also uses around set
            // values.
            UI.Write("*" + key.KeyChar + "*");
            command += key.KeyChar;
            continue;
          }

          // handle return
          if(ConsoleKey.Enter == key.Key)
          {
            // Enter with nothing typed leaves the editor; with digits it ends input so they are
            // parsed below.
            if(command.Length == 0) return;
            break;
          }

          // add command
          if(ConsoleKey.A == key.Key)
          {
            UI.Write("*A*\n");
            // After adding, the outer loop redraws the list, so the new commands appear with their
            // numbers.
            AddCommand();
            // Break leaves the key loop; if no digits were typed, the empty text fails to parse
            // below and the list is simply redrawn.
            break;
          }
        }

        // edit command
        if(int.TryParse(command, out var index))
        {
          // The typed number is 1-based to match the list. Zero or anything above CommandCount is
          // rejected, while 3 with five commands opens EditCommand(2). A digit run beyond int
          // range fails TryParse and just redraws.
          if(index == 0 || index > Project.CommandCount)
          {
            UI.WriteLine();
            UI.Write(@"!You have to enter an existing command index!");
            UI.GetKey();
          }
          else
          {
            UI.Clear();
            EditCommand(index - 1);
          }
        }
      }
    }

    /// <summary>
    /// Lets the user pick several script or definition files and appends one Normal command per
    /// file. Each path is passed through Utility.RelativePath with the project before it is stored,
    /// and cancelling adds nothing.
    /// </summary>
    private static void AddCommand()
    {
      if(null == Project) return;
      var openFileDialog = new OpenFileDialog()
      {
        Title = @"Select RhinoScript, Python, or Grasshopper definitions to add to this project",
        Filter = @"Script files (*.rvb, *.py, *.gh, *.ghx)|*.rvb;*.py;*.gh;*.ghx",
        CheckFileExists = true,
        CheckPathExists = true,
        Multiselect = true
      };
      if(DialogResult.OK == openFileDialog.ShowDialog())
        foreach(var filePath in openFileDialog.FileNames)
        {
          // Entries that are blank or not found on disk are skipped.
          if(!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
          {
            var relative = Utility.RelativePath(Project, filePath);
            Project.AddCommand(new CompilerCommand(CommandType.Normal, relative));
          }
        }
      else
        return;
    }

    /// <summary>
    /// Edits one command in place by its 0-based index; an out-of-range index or null entry returns
    /// at once. Each handled key either changes a field and redraws, deletes and returns, or
    /// returns on Enter or Escape.
    /// </summary>
    private static void EditCommand(int index)
    {
      if(null == Project)
        return;
      if(index < 0 || index >= Project.CommandCount)
        return;
      var command = Project.Command(index);
      if(null == command)
        return;

      for(;;)
      {
        UI.Clear();
        UI.WriteHeader("Command Data");
        WriteCommandData(command, true);
        UI.WriteLine();
        UI.WriteMessage("Enter the first letter of the field you want to edit, &D to delete the command from the plugin, or press Enter to continue.");
        UI.WriteLine();

        var key = UI.GetKey();
        switch(key)
        {
          case ConsoleKey.D:
            // After removal the index no longer refers to this command, so the method returns
            // instead of redrawing it.
            Project.RemoveCommand(index);
            return;

          case ConsoleKey.N:
            command.Name = UI.GetString("The name of the Command", command.Name);
            // Continue restarts the outer for loop rather than the switch, redrawing the fields
            // with the new value.
            continue;

          case ConsoleKey.F:
            var submitted = UI.GetStringNewLine("The script file to run", command.FileName);
            command.SetFileName(submitted, Project);
            continue;

          case ConsoleKey.T:
            // C is only a starting value; both branches below overwrite it with the constrained
            // key.
            var type = ConsoleKey.C;
            // Python commands are not offered L, so they cannot be made Library here, as the W
            // explanation also states.
            if(command.Language == ScriptLanguage.RhinoPython)
              type = UI.GetKeyConstrained("The command type (&Command, &Hidden, &Transparent, T&ransparentAndHidden, &What now??)", "CHTRW");
            else
              type = UI.GetKeyConstrained("The command type (&Command, &Library, &Hidden, &Transparent, T&ransparentAndHidden, &What now??)", "CLHTRW");
            switch(type)
            {
              case ConsoleKey.C:
                command.Type = CommandType.Normal;
                continue;

              case ConsoleKey.H:
                command.Type = CommandType.Hidden;
                continue;

              case ConsoleKey.L:
                command.Type = CommandType.Library;
                continue;

              case ConsoleKey.R:
                command.Type = CommandType.TransparentAndHidden;
                continue;

              case ConsoleKey.T:
                command.Type = CommandType.Transparent;
                continue;

              // W prints an explanation of the types and returns to the field list without
              // changing the type.
              case ConsoleKey.W:
                UI.WriteLine();
                UI.WriteLine();
                UI.Write("Scripts can be compiled in several different flavours. A regular _Command_ script will " +
                         "autocomplete in the Rhino command line, a _Hidden_ script works in the same way as a regular command but does not autocomplete and a _Library_ script does not become a command at all but instead is run once (and only once) before any of the actual commands in the plugin are invoked. Note that Python scripts cannot be library scripts.\n\n");
                UI.GetKey(@"Press any key to continue");
                continue;
            }
            // Reached when the chosen key has no case above, in which case the type stays as it
            // was.
            continue;

          case ConsoleKey.Enter:
          case ConsoleKey.Escape:
            return;
        }
      }
    }

    /// <summary>
    /// Prints each author field at position 12 after its label, with an ampersand before each label
    /// when hints are requested. Set values are wrapped in asterisks; unset ones use ! for the name
    /// and | for the other fields.
    /// </summary>
    private static void WriteAuthorData(bool includeHints)
    {
      if(null == Project) return;

      var prefix = string.Empty;
      if(includeHints) prefix = "&";

      UI.Write(prefix + "Name:");
      if(!Project.HasAuthorName)
        UI.Write("!unset!", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.AuthorName)}*", 12);
      UI.WriteLine();

      UI.Write(prefix + "E-mail:");
      if(!Project.HasAuthorEmail)
        UI.Write("|unset|", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.AuthorEmail)}*", 12);
      UI.WriteLine();

      UI.Write(prefix + "Phone:");
      if(!Project.HasAuthorPhone)
        UI.Write("|unset|", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.AuthorPhone)}*", 12);
      UI.WriteLine();

      UI.Write(prefix + "Website:");
      if(!Project.HasAuthorWebsite)
        UI.Write("|unset|", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.AuthorWebsite)}*", 12);
      UI.WriteLine();

      UI.Write(prefix + "Address:");
      if(!Project.HasAuthorAddress)
        UI.Write("|unset|", 12);
      else
      {
        // The stored address uses Environment.NewLine between lines. Each line prints at the same
        // offset on its own row, with no break after the last, so the shared WriteLine below ends
        // it.
        var addresses = Project.AuthorAddress.Split(new[] {Environment.NewLine}, StringSplitOptions.None);
        for(var i = 0; i < addresses.Length; i++)
        {
          UI.Write($"*{UI.EscapeMarkup(addresses[i])}*", 12);
          if(i < addresses.Length - 1)
            UI.WriteLine();
        }
      }
      UI.WriteLine();

      UI.Write(prefix + "Country:");
      if(!Project.HasAuthorCountry)
        UI.Write("|unset|", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.AuthorCountry)}*", 12);
      UI.WriteLine();
    }

    /// <summary>
    /// Prints the plugin fields in the same layout. Name and output folder show !unset! when
    /// missing, and message and URL show |unset|; version, description, platform and minimum Rhino
    /// version print without a missing-value check.
    /// </summary>
    private static void WritePluginData()
    {
      if(null == Project) return;

      UI.Write("&Name:");
      if(!Project.HasPluginName)
        UI.Write("!unset!", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.PluginName)}*", 12);
      UI.WriteLine();

      UI.Write("&Version:");
      UI.Write($"*{UI.EscapeMarkup(Project.SemanticVersion)}*", 12);
      UI.WriteLine();

      UI.Write("&Description:");
      UI.Write($"*{UI.EscapeMarkup(Project.Description)}*", 12);
      UI.WriteLine();

      UI.Write("&Output:");
      if(!Project.HasOutputPath)
        UI.Write("!unset!", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.OutputPath)}*", 12);
      UI.WriteLine();

      UI.Write("&Message:");
      if(!Project.HasCopyrightMessage)
        UI.Write("|unset|", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.CopyrightMessage)}*", 12);
      UI.WriteLine();

      UI.Write("&URL:");
      if(!Project.HasURL)
        UI.Write("|unset|", 12);
      else
        UI.Write($"*{UI.EscapeMarkup(Project.URL)}*", 12);
      UI.WriteLine();

      UI.Write("&Platform:");
      // The Platform value is formatted to text by interpolation before it is escaped and wrapped.
      UI.Write($"*{UI.EscapeMarkup($"{Project.Platform}")}*", 12);
      UI.WriteLine();

      UI.Write("Minimum&RhinoVersion:");
      UI.Write($"*{UI.EscapeMarkup(Project.MinimumRhinoVersion)}*", 12);
      UI.WriteLine();
    }

    /// <summary>
    /// Prints the command table: a header row, then one row per command, with column positions
    /// computed from the number of commands and the longest name.
    /// </summary>
    private static void WriteCommandsData(bool includeHints)
    {
      if(null == Project) return;

      // x0 is where names start: 2 plus the digit count of CommandCount, with five digits used for
      // 10000 or more. This leaves room for the row number and its dot, so 12 commands give x0 =
      // 4.
      var x0 = 2;
      var count = Project.CommandCount;
      if(count < 10) 
        x0 += 1;
      else if(count < 100)
        x0 += 2;
      else if(count < 1000)
        x0 += 3;
      else if(count < 10000)
        x0 += 4;
      else
        x0 += 5;

      // x1 becomes the length of the longest command name, and at least 1.
      var x1 = 1;
      for(var i = 0; i < Project.CommandCount; i++)
      {
        var cmd = Project.Command(i);
        x1 = Math.Max(x1, cmd.Name.Length);
      }

      // With x0 = 4 and a longest name of 8, Type starts at 15, Language at 25 and File at 36; the
      // Language column is sized for the word Grasshopper.
      var x2 = x0 + x1 + 3;
      var x3 = x2 + 10;
      var x4 = x3 + "Grasshopper".Length;

      UI.Write("|Name|", x0);
      UI.Write("|Type|", x2);
      UI.Write("|Language|", x3);
      UI.Write("|File|", x4);
      UI.WriteLine();
      
      var prefix = string.Empty;
      if(includeHints) prefix = "_";
      for(var i = 0; i < Project.CommandCount; i++)
      {
        var cmd = Project.Command(i);
        // The row number is shown 1-based, the form EditCommands expects, and is wrapped in
        // underscores when hints are on.
        UI.Write(prefix + (i + 1) + "." + prefix, 0);
        UI.Write(UI.EscapeMarkup(cmd.Name), x0);
        switch(cmd.Type)
        {
          case CommandType.Normal:
            UI.Write("*Command*", x2);
            break;
          case CommandType.Hidden:
            UI.Write("|Hidden|", x2);
            break;
          case CommandType.Library:
            UI.Write("?Library?", x2);
            break;
          case CommandType.Transparent:
            UI.Write("|Transparent|", x2);
            break;
          case CommandType.TransparentAndHidden:
            UI.Write("|TransparentAndHidden|", x2);
            break;
          default:
            UI.Write("!Unset!", x2);
            break;
        }

        switch(cmd.Language)
        {
          case ScriptLanguage.RhinoScript:
            UI.Write($"*VBScript*", x3);
            break;
          case ScriptLanguage.RhinoPython:
            UI.Write("?Python?", x3);
            break;
          case ScriptLanguage.Grasshopper:
            UI.Write("?Grasshopper?", x3);
            break;
          default:
            UI.Write("!Unknown!", x3);
            break;
        }

        // Only the file name without its folder is shown. It is marked with asterisks when
        // cmd.FullPath(Project) exists and with ! when it does not.
        if(string.IsNullOrEmpty(cmd.FileName))
          UI.Write("!Unset!", x4);
        else if(File.Exists(cmd.FullPath(Project)))
          UI.Write($"*{UI.EscapeMarkup(Path.GetFileName(cmd.FileName))}*", x4);
        else
          UI.Write($"!{UI.EscapeMarkup(Path.GetFileName(cmd.FileName))}!", x4);

        UI.WriteLine();
      }
      UI.WriteLine();
    }

    /// <summary>
    /// Prints the name, type and file of one command at position 10, with ampersand hints matching
    /// the keys EditCommand handles. The file is shown as stored, not reduced to its name.
    /// </summary>
    private static void WriteCommandData(CompilerCommand command, bool includeHints)
    {
      if(null == command) return;

      var prefix = string.Empty;
      if(includeHints) prefix = "&";

      UI.Write(prefix + "Name:");
      if(string.IsNullOrEmpty(command.Name))
        UI.Write("!Unset!", 10);
      else
        UI.Write($"*{UI.EscapeMarkup(command.Name)}*", 10);
      UI.WriteLine();

      UI.Write(prefix + "Type:");
      // A type outside the listed values prints nothing after the label.
      switch(command.Type)
      {
        case CommandType.Unset:
          UI.Write("!Unset!", 10);
          break;
        case CommandType.Normal:
          UI.Write("*Command*", 10);
          break;
        case CommandType.Library:
          UI.Write("?Library?", 10);
          break;
        case CommandType.Hidden:
          UI.Write("|Hidden|", 10);
          break;
        case CommandType.Transparent:
          UI.Write("|Transparent|", 10);
          break;
        case CommandType.TransparentAndHidden:
          UI.Write("|TransparentAndHidden|", 10);
          break;
      }
      UI.WriteLine();

      UI.Write(prefix + "File:");
      if(string.IsNullOrEmpty(command.FileName))
        UI.Write("!Unset!", 10);
      else
        UI.Write($"*{UI.EscapeMarkup(command.FileName)}*", 10);
      UI.WriteLine();
    }

    /// <summary>
    /// Prints a compact summary above the main menu, pairing two related values per line and using
    /// placeholders such as !no name! or |no phone| for missing ones.
    /// </summary>
    private static void WriteProjectSummary()
    {
      if(null == Project)
        return;



      UI.WriteHeader("Project Summary");
      ///////////////////////////////
      // author summary line
      var author = "!no name!";
      var phone = "|no phone|";
      if(Project.HasAuthorName)
        author = $"*{UI.EscapeMarkup(Project.AuthorName)}*";
      if(Project.HasAuthorPhone)
        phone = $"*{UI.EscapeMarkup(Project.AuthorPhone)}*";
      UI.Write("Author:");
      UI.Write($"{author}, {phone}", 12);
      UI.WriteLine();

      ///////////////////////////////
      // contact summary line
      var email = "|no email|";
      var website = "|no website|";
      if(Project.HasAuthorEmail)
        email = $"*{UI.EscapeMarkup(Project.AuthorEmail)}*";
      if(Project.HasAuthorWebsite)
        website = $"*{UI.EscapeMarkup(Project.AuthorWebsite)}*";
      UI.Write("Contact:");
      UI.Write($"{email}, {website}", 12);
      UI.WriteLine();

      ///////////////////////////////
      // address summary line
      var address = "|no address|";
      var country = "|no country|";
      if(Project.HasAuthorAddress)
      {
        // Line breaks are turned back into backslashes so the address fits on one summary line.
        address = Project.AuthorAddress.Replace(Environment.NewLine, "\\");
        address = $"*{UI.EscapeMarkup(address)}*";
      }

      if(Project.HasAuthorCountry)
        country = $"*{UI.EscapeMarkup(Project.AuthorCountry)}*";
      UI.Write("Address:");
      UI.Write($"{address}, {country}", 12);
      UI.WriteLine();

      UI.WriteLine();
      ///////////////////////////////
      // plugin summary line
      var pluginSummary = "!no name!";
      var guidSummary = "!no guid!";
      // The plugin id is shown only when the plugin has a name.
      if(Project.HasPluginName)
      {
        pluginSummary = $"*{UI.EscapeMarkup(Project.PluginName)}*";
        guidSummary = "|" + UI.EscapeMarkup(Project.PluginId.ToString()) + "|";
      }
      UI.Write("Plugin:");
      UI.Write($"{pluginSummary}, {guidSummary}", 12);
      UI.WriteLine();

      // The version is printed as it is, neither escaped nor wrapped.
      var versionSummary = Project.SemanticVersion;
      UI.Write("Version:");
      UI.Write(versionSummary, 12);
      UI.WriteLine();

      ///////////////////////////////
      // commands summary line
      var commands = "!no commands!";
      // Names are marked by type: asterisks for Normal, ? for Library, | for the hidden and
      // transparent types, and ! for anything else. They are then joined with commas.
      if(Project.CommandCount > 0)
      {
        var cmds = new List<string>();
        for(var i = 0; i < Project.CommandCount; i++)
        {
          switch(Project.Command(i).Type)
          {
            case CommandType.Normal:
              cmds.Add($"*{UI.EscapeMarkup(Project.Command(i).Name)}*");
              continue;

            case CommandType.Library:
              cmds.Add($"?{UI.EscapeMarkup(Project.Command(i).Name)}?");
              continue;

            case CommandType.Hidden:
            case CommandType.Transparent:
            case CommandType.TransparentAndHidden:
              cmds.Add($"|{UI.EscapeMarkup(Project.Command(i).Name)}|");
              continue;

            default:
              cmds.Add($"!{UI.EscapeMarkup(Project.Command(i).Name)}!");
              continue;
          }
        }
        commands = string.Join(", ", cmds);
      }
      UI.Write("Commands:");
      UI.Write(commands, 12);
      UI.WriteLine();

      var output = "!no output folder!";
      if(Project.HasOutputPath)
        output = $"*{UI.EscapeMarkup(Project.OutputPath)}*";
      UI.Write("Output:");
      UI.Write(output, 12);
      UI.WriteLine();

      var url = "|no url|";
      if(Project.HasURL)
        url = $"*{UI.EscapeMarkup(Project.URL)}*";
      UI.Write("URL:");
      UI.Write(url, 12);
      UI.WriteLine();

      var description = "|no description|";
      // The description has no Has check and counts as missing when null, empty or whitespace.
      if(!string.IsNullOrWhiteSpace(Project.Description))
        description = $"*{UI.EscapeMarkup(Project.Description)}*";
      UI.Write("Description:");
      UI.Write(description, 12);
      UI.WriteLine();

      var message = "|no startup message|";
      if(Project.HasCopyrightMessage)
        message = $"*{UI.EscapeMarkup(Project.CopyrightMessage)}*";
      UI.Write("Message:");
      UI.Write(message, 12);
      UI.WriteLine();

      UI.WriteLine();
      UI.WriteSeparator('=');
      UI.WriteLine();
    }

    /// <summary>
    /// Prints fixed help text for the main menu actions, each label followed by its text at
    /// position 17; it does not read Project.
    /// </summary>
    private static void WriteHelpConsoleCommands()
    {
      UI.WriteHeader("Console Command Help");
      UI.WriteLine();

      UI.Write("This application exposes several functions that allow you to " +
               "create, edit and compile Rhino plug-ins from Visual Basic and " +
               "Python scripts. The following functions are available:");
      UI.WriteLine();
      UI.WriteLine();

      UI.Write("_New Project:_");
      UI.Write("This allows you to create an empty default project. It can be " +
               "a lot of work to create a project from scratch, so if you " +
               "expect to compile some scripts more than once you should " +
               "consider creating an **.rhc project file.", 17);
      UI.WriteLine();
      UI.WriteLine();

      UI.Write("_Open Project:_");
      UI.Write("Once you've saved a project as an **.rhc file, you can load " +
               "it again and modify and/or recompile it quickly.", 17);
      UI.WriteLine();
      UI.WriteLine();

      UI.Write("_Save Project:_");
      UI.Write("When you create a new compiler project, you can choose to save " +
               "it to an **.rhc file so you can use it later without creating a " +
               "new project from scratch.", 17);
      UI.WriteLine();
      UI.WriteLine();

      UI.Write("_Edit Project:_");
      UI.Write("A Rhino Script Compiler project contains several categories " +
               "of settings. There are settings regarding the Author (i.e. you), " +
               "the Plugin and the commands available in that Plugin. If you " +
               "want to change your address, the copyright message, the plugin " +
               "name or if you want to add/remove a script file, use one of " +
               "these edit features.", 17);
      UI.WriteLine();
      UI.WriteLine();

      UI.Write("_Build Project:_");
      UI.Write("Once a project has been set up, it can be build (compiled) into " +
               "a Rhino Plugin (**.rhp). This is of course the raison d'etre for " +
               "this application to begin with.", 17);
      UI.WriteLine();
      UI.WriteLine();

      UI.Write("_Generate Source:_");
      UI.Write("Instead of building a finished Rhino Plugin, you can also " +
               "choose to export the source code so you can compile it yourself " +
               "using Visual Studio or some other IDE.", 17);
      UI.WriteLine();
      UI.WriteLine();
    }
    #endregion
  }
}
