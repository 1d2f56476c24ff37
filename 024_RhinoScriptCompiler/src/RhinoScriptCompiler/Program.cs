/*
 * Starts either an interactive console session or a batch compile. With no arguments it styles the
 * console, prints a banner and runs the project editor. Otherwise it compiles the first existing
 * .rhc file among the arguments, returning 0 on success and 1 on failure.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace RhinoScriptCompiler
{
  class Program
  {
    public static bool Interactive { get; set; }

    [STAThread]
    static int Main(string[] args)
    {
      if (args == null || args.Length == 0)
      {
        Interactive = true;

        Console.Title = "Rhino Script Compiler";
        Console.BackgroundColor = ConsoleColor.Black;
        Console.ForegroundColor = ConsoleColor.White;
        try
        {
          // Resizing throws when the size is larger than the screen allows or there is no console
          // window, so failures are ignored.
          Console.WindowHeight = 45;
          Console.WindowWidth = 100;
        }
        catch
        {}
        Console.CursorVisible = true;
        
        UI.WriteRMACopyright();
        UI.Write("Create and compile RhinoScriptCompiler projects (**.rhc files) into Rhino Plug-ins (**.rhp files).\n");
        UI.Write("RHC files contain information about the Author, the Plug-in and a collection of VBScript, Python, or Grasshopper definitions to be converted into Rhino commands.\n\n");

        ProjectEditor.EditProject();
      }
      else
      {
        Interactive = false;

        string input_file = null;

        foreach (var input in args)
        {
          if (File.Exists(input) && input.EndsWith(".rhc", StringComparison.OrdinalIgnoreCase) )
          {
            input_file = input;
            break;
          }
        }

        if (!string.IsNullOrWhiteSpace(input_file))
        {
          var project = CompilerProject.ReadFromFile(input_file);
          return project.Compile() ? 0 : 1;
        }
      }

      // Also reached when no argument names an existing .rhc file, so that case exits with 0.
      return 0;
    }
  }
}
