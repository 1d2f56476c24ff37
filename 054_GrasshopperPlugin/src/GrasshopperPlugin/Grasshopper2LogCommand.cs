/*
 * Loads Grasshopper 2 log entries and shows them either as an html page or as lines in the command
 * history. Run interactively, it takes the current session's diagnostics at once. Run scripted, it
 * loops on a command-line prompt that takes a file path or an option until some entries are loaded
 * or the user cancels. The Output, Density and AutoDelete options change a setting and re-prompt,
 * so several can be set in one run. Once entries exist, the current logger state is logged and the
 * entries go to the chosen output.
 */
using System.Runtime.InteropServices;


using Grasshopper2;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace GrasshopperPlugin;

/// <summary>
/// Head block for log
/// </summary>
[Guid("F5B9D17C-B35B-41CA-8DC2-7D1F5AB6C3B3")]
public class Grasshopper2LogCommand : Grasshopper2AbstractCommand
{
  /// <inheritdoc />
  public override string EnglishName => "GH2Log";

  /// <inheritdoc />
  protected override Result Run(RhinoDoc doc, RunMode mode)
  {
    // Stays empty if no branch loads anything, and the check near the end then reports that no
    // entries were loaded.
    var loaded_entries = Array.Empty<Entry>();

    // Only the scripted Output option flips this, so interactive runs always render the log in the
    // browser window.
    var display_in_window = true;

    switch (mode)
    {
      case RunMode.Interactive:
        {
          // No prompt in this mode: the current session's diagnostics are used directly.
          loaded_entries = Logger.Diagnostics();
        }
        break;

      case RunMode.Scripted:
        {
          //When we use RhinoGet to get input from the user in an interactive way,
          //we will repeat the calls to RhinoGet until the user gives us some valid
          //input.
          var valid_entries = false;
          // Every continue inside the nested switches restarts this loop, which shows the prompt
          // again; setting valid_entries to true ends it.
          while (!valid_entries)
          {
            // A new GetString on each pass rebuilds the option list, so the Output, Density and
            // AutoDelete labels show the values changed on the previous pass.
            var gs = new GetString();
            gs.SetCommandPrompt("Location of log file to load.");
            gs.AcceptNothing(false);

            const string current = "Current";
            const string browse = "Browse";
            const string output_option = "Output";
            const string density_option = "Density";
            const string autodelete_option = "AutoDelete";

            gs.AddOption(current);
            gs.AddOption(browse);
            gs.AddOption(output_option, display_in_window ? "Window" : "CommandHistory");
            gs.AddOption(density_option, Grasshopper2RhinoPlugIn.LogDensity.ToString());
            gs.AddOption(autodelete_option, Grasshopper2RhinoPlugIn.AutoDeleteOldLogs ? "Yes" : "No");

            // GetLiteralString takes the typed text as entered, so a path containing spaces
            // arrives whole.
            switch (gs.GetLiteralString())
            {
              case GetResult.NoResult:
              case GetResult.Cancel:
              case GetResult.Nothing:
                {
                  return Result.Cancel;
                }

              case GetResult.String:
                {
                  var file_path = gs.StringResult();

                  // A missing file sends the user back to the prompt instead of ending the
                  // command.
                  if (!File.Exists(file_path))
                  {
                    RhinoApp.WriteLine("Not a valid file path: " + file_path);
                    continue;
                  }

                  loaded_entries = Logger.Diagnostics(file_path);

                  // An existing file that yields no entries also sends the user back to the
                  // prompt.
                  if (loaded_entries.IsNullOrEmpty())
                  {
                    RhinoApp.WriteLine("No log entries found in file: " + file_path);
                    continue;
                  }

                  valid_entries = true;
                }
                break;

              case GetResult.Option:
                {
                  var option = gs.Option().EnglishName;

                  switch (option)
                  {
                    // The continue restarts the while loop, whose condition is now false, so the
                    // loop ends with the current session's entries, even if there are none.
                    case current:
                      loaded_entries = Logger.Diagnostics();
                      valid_entries = true;
                      continue;

                    case browse:
                      {
                        const string file_filter = "Grasshopper log file (*.ghlog)|*.ghlog";
                        var open_dialog = new OpenFileDialog
                        {
                          MultiSelect = false,
                          Title = "Grasshopper log file to inspect",
                          Filter = file_filter,
                          InitialDirectory = Folders.DiagnosticsFolder,
                        };

                        // Closing the file dialog without a choice returns to the prompt, not out
                        // of the command.
                        if (!open_dialog.ShowOpenDialog())
                        {
                          continue;
                        }

                        loaded_entries = Logger.Diagnostics(open_dialog.FileName);

                        if (loaded_entries.IsNullOrEmpty())
                        {
                          RhinoApp.WriteLine("No log entries found in file: " + open_dialog.FileName);
                          continue;
                        }

                        // This break leaves only the option switch, and the lines after it mark
                        // the entries valid and end the loop.
                        break;
                      }

                    case output_option:
                      // The flipped choice is stored under ShowInWindow, and this run uses it
                      // through display_in_window.
                      display_in_window = !display_in_window;
                      Settings.SetBool("ShowInWindow", display_in_window);
                      continue;

                    case density_option:
                      {
                        var option_density = new GetOption();
                        option_density.SetCommandPrompt("Set the default logging density when Grasshopper starts.");

                        option_density.AddOption(nameof(Density.None));
                        option_density.AddOption(nameof(Density.Concise));
                        option_density.AddOption(nameof(Density.Middling));
                        option_density.AddOption(nameof(Density.Verbose));

                        // Anything other than picking a density, such as Enter or Escape, returns
                        // to the main prompt with the density unchanged.
                        var res = option_density.Get();
                        if (res != GetResult.Option)
                        {
                          continue;
                        }

                        switch (option_density.Option().EnglishName)
                        {
                          case nameof(Density.None):
                            Grasshopper2RhinoPlugIn.LogDensity = Density.None;
                            break;
                          case nameof(Density.Concise):
                            Grasshopper2RhinoPlugIn.LogDensity = Density.Concise;
                            break;
                          case nameof(Density.Middling):
                            Grasshopper2RhinoPlugIn.LogDensity = Density.Middling;
                            break;
                          case nameof(Density.Verbose):
                            Grasshopper2RhinoPlugIn.LogDensity = Density.Verbose;
                            break;
                        }

                        continue;
                      }

                    case autodelete_option:
                      // Flips the plugin-wide flag and re-prompts so the option label shows the
                      // new Yes or No.
                      Grasshopper2RhinoPlugIn.AutoDeleteOldLogs = !Grasshopper2RhinoPlugIn.AutoDeleteOldLogs;
                      continue;

                    default:
                      throw new IndexOutOfRangeException("Unknown option: " + gs.OptionIndex());
                  }

                  valid_entries = true;
                  continue;
                }
            }
          }

          // Leaves the RunMode switch once the prompt loop has ended with entries accepted.
          break;
        }

      default:
        {
          throw new ArgumentOutOfRangeException($"{nameof(mode)}: '{mode}'");
        }
    }

    // Reached with no entries when, for example, the current session has logged nothing; this
    // still counts as success.
    if (loaded_entries.IsNullOrEmpty())
    {
      RhinoApp.WriteLine("No entries were loaded.");
      return Result.Success;
    }

    // Called only when there is something to show, before the entries are rendered or printed.
    Logger.LogCurrentState();

    if (display_in_window)
    {
      // A null path means the html could not be written; the command still returns success.
      var output_path = Logger.ShowDiagnosticsInBrowser(loaded_entries);
      if (output_path == null)
      {
        RhinoApp.WriteLine("The log could not be saved as an html file.");
      }
      else
      {
        RhinoApp.WriteLine("Log saved to: " + output_path);
      }
    }
    else
    {
      foreach (var entry in loaded_entries)
      {
        // Each entry prints as [TimeStamp:Kind] Message.
        RhinoApp.WriteLine("[{0}:{1}] {2}", entry.TimeStamp, entry.Kind, entry.Message);
      }
    }

    return Result.Success;
  }
}
