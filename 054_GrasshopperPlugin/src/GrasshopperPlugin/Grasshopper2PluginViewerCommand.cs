/*
 * Opens the plugin grid view, filtered by which plugins and details to show. An interactive run
 * uses the full filter. A scripted run shows seven Yes/No toggles read from saved settings and
 * loops until Enter. It then saves the choices and builds the filter from them. Escape ends the
 * command without saving the choices or showing the view.
 */
using System.Runtime.InteropServices;


using Grasshopper2.Framework;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;

namespace GrasshopperPlugin;

/// <summary>
/// This command starts up the Grasshopper 2 plugin viewer control (the one we most often use to view our own plugins installed).
/// </summary>
[Guid("D510343D-E277-4704-BA1E-70EC347CCC29")]
public class Grasshopper2PluginViewerCommand : Grasshopper2AbstractCommand
{
  public override string EnglishName => "GH2Plugins";

  protected override Result Run(RhinoDoc doc, RunMode mode)
  {
    var filter = PluginStoreFilter.Full;
    if (mode == RunMode.Scripted)
    {
      // Every setting defaults to true, so the first scripted run starts with everything shown.
      var scoped = Settings.GetBool("scoped", true);
      var loaded = Settings.GetBool("loaded", true);
      var failed = Settings.GetBool("failed", true);
      var operators = Settings.GetBool("operators", true);
      var storables = Settings.GetBool("storables", true);
      var components = Settings.GetBool("components", true);
      var details = Settings.GetBool("assemblyDetails", true);

      bool keep_going = true;
      while (keep_going)
      {
        var go = new GetOption();
        go.SetCommandPrompt("Grasshopper 2 plugin view filters");
        go.AcceptNothing(true);
        go.AddOption("ScopedPlugins", scoped ? "Yes" : "No");
        go.AddOption("LoadedPlugins", loaded ? "Yes" : "No");
        go.AddOption("FailedPlugins", failed ? "Yes" : "No");
        go.AddOption("Operators", operators ? "Yes" : "No");
        go.AddOption("Components", components ? "Yes" : "No");
        go.AddOption("Storables", storables ? "Yes" : "No");
        go.AddOption("AssemblyDetails", details ? "Yes" : "No");

        var result = go.Get();
        switch (result)
        {
          case GetResult.Option:
            // OptionIndex counts from 1 in AddOption order, so 5 is Components and 6 is Storables,
            // even though the settings load them in the opposite order.
            switch (go.OptionIndex())
            {
              case 1:
                scoped = !scoped;
                break;
              case 2:
                loaded = !loaded;
                break;
              case 3:
                failed = !failed;
                break;
              case 4:
                operators = !operators;
                break;
              case 5:
                components = !components;
                break;
              case 6:
                storables = !storables;
                break;
              case 7:
                details = !details;
                break;
            }
            break;

          // Enter ends the loop and goes on to save the choices and build the filter.
          case GetResult.NoResult:
          case GetResult.Nothing:
            keep_going = false;
            break;

          case GetResult.Cancel:
            return Result.Cancel;

          case GetResult.ExitRhino:
            return Result.ExitRhino;
        }
      }

      // Reached only after Enter, so a cancelled run leaves the stored settings unchanged.
      Settings.SetBool("scoped", scoped);
      Settings.SetBool("loaded", loaded);
      Settings.SetBool("failed", failed);
      Settings.SetBool("operators", operators);
      Settings.SetBool("storables", storables);
      Settings.SetBool("components", components);
      Settings.SetBool("assemblyDetails", details);

      // Starts with no flags and adds each chosen one; for example, with only Loaded and Failed on
      // the result is LoadedPlugins | FailedPlugins, and with all off it stays None.
      filter = PluginStoreFilter.None;
      if (scoped)
      {
        filter |= PluginStoreFilter.ScopedPlugins;
      }

      if (loaded)
      {
        filter |= PluginStoreFilter.LoadedPlugins;
      }
      
      if (failed)
      {
        filter |= PluginStoreFilter.FailedPlugins;
      }
      
      if (operators)
      {
        filter |= PluginStoreFilter.Operators;
      }

      // The Components toggle maps to the PluginObjects flag.
      if (components)
      {
        filter |= PluginStoreFilter.PluginObjects;
      }

      if (storables)
      {
        filter |= PluginStoreFilter.PluginStorables;
      }

      if (details)
      {
        filter |= PluginStoreFilter.AssemblyDetails;
      }
    }

    PluginServerGridView.ShowInForm(null, true, filter);
    return Result.Success;
  }
}
