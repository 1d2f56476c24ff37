/*
 * Writes the names and descriptions of the Grasshopper 2 objects to a text file, one entry per
 * line, choosing which kinds to include. Run first asks for the destination file, then loops over
 * six toggles until Enter is pressed, and stores the choices in Settings. It then creates an
 * instance of each non-obsolete proxy, sorts it into pins, floating parameters, other parameters
 * or components, and sends the chosen strings through the local Proc helper into one list. That
 * list is written to the file in a single step at the end.
 */
namespace GrasshopperPlugin
{
  using Grasshopper2.Doc;
  using Grasshopper2.Extensions;
  using Grasshopper2.Framework;
  using Rhino;
  using Rhino.Commands;
  using Rhino.Input;
  using Rhino.Input.Custom;
  using System;
  using System.Collections.Generic;
  using System.IO;

  /// <summary>
  /// The Grasshopper2ExtractStringsCommand class.
  /// </summary>
  [System.Runtime.InteropServices.Guid("006a679e-4a1e-4b8e-bc54-6c6e8949de24")]
  [Rhino.Commands.CommandStyle(Style.Hidden)]
  public class Grasshopper2ExtractStringsCommand : Grasshopper2AbstractCommand
  {
    /// <summary>
    /// Gets the command name as it should appear in the interface.
    /// </summary>
    public override string EnglishName
    {
      get { return "GH2ExtractStrings"; }
    }

    /// <summary>
    /// Actual implementation of the command.
    /// </summary>
    /// <param name="doc">The current document.</param>
    /// <param name="mode">The command run mode.</param>
    /// <returns>Result.X A command result.</returns>
    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // The destination is chosen before any options are asked for, and cancelling this dialog
      // ends the command at once.
      var of = new Eto.Forms.SaveFileDialog
      {
        Title = "String destination",
      };
      if (of.Show() != Eto.Forms.DialogResult.Ok)
        return Result.Cancel;

      bool optInputs = this.Settings.GetBool("IncludeInputs", true);
      bool optOutputs = this.Settings.GetBool("IncludeOutputs", true);
      bool optComponents = this.Settings.GetBool("IncludeComponents", true);
      bool optParams = this.Settings.GetBool("IncludeParameters", true);
      bool optSpecials = this.Settings.GetBool("Includespecials", true);
      bool optPins = this.Settings.GetBool("IncludePins", true);

      bool go = false;
      // Each option click flips one toggle, and the prompt is rebuilt so its labels show the
      // current Yes/No values.
      while (!go)
      {
        GetOption opts = new GetOption();
        opts.SetCommandPrompt("String output options");
        opts.AddOption("Inputs", optInputs ? "Yes" : "No");
        opts.AddOption("Outputs", optOutputs ? "Yes" : "No");
        opts.AddOption("Components", optComponents ? "Yes" : "No");
        opts.AddOption("Parameters", optParams ? "Yes" : "No");
        opts.AddOption("Specials", optSpecials ? "Yes" : "No");
        opts.AddOption("Pins", optPins ? "Yes" : "No");
        opts.AcceptNothing(true);
        switch (opts.Get())
        {
          // Enter, or a prompt with no result, accepts the current toggles and moves on to
          // extraction.
          case GetResult.NoResult:
          case GetResult.Nothing:
            go = true;
            break;

          case GetResult.Cancel:
            return Result.Cancel;

          case GetResult.Option:
            // Option names are compared in lower case, so the matching does not depend on the
            // casing given to AddOption.
            switch (opts.Option().EnglishName.ToLowerInvariant())
            {
              case "inputs":
                optInputs = !optInputs;
                break;

              case "outputs":
                optOutputs = !optOutputs;
                break;

              case "components":
                optComponents = !optComponents;
                break;

              case "parameters":
                optParams = !optParams;
                break;

              case "specials":
                optSpecials = !optSpecials;
                break;

              case "pins":
                optPins = !optPins;
                break;
            }

            break;
        }
      }

      this.Settings.SetBool("IncludeInputs", optInputs);
      this.Settings.SetBool("IncludeOutputs", optOutputs);
      this.Settings.SetBool("IncludeComponents", optComponents);
      this.Settings.SetBool("IncludeParameters", optParams);
      this.Settings.SetBool("IncludeSpecials", optSpecials);
      this.Settings.SetBool("IncludePins", optPins);

      // Every entry is gathered here before anything is written, so the file is written only once,
      // after all proxies are visited.
      var textList = new List<string>(1000);
      foreach (ObjectProxy proxy in ObjectProxies.Proxies)
      {
        // Obsolete objects are skipped entirely, whatever the toggles say.
        if (proxy.Obsolete)
          continue;

        // Each proxy is instantiated so its runtime type decides which category it belongs to.
        var obj = proxy.Emit();
        if (obj is Grasshopper2.Parameters.IParameter p)
        {
          // Pins are tested before attributes, so a pin never counts as a parameter or a special,
          // even when Pins is off.
          if (p is Grasshopper2.Parameters.IPin)
          {
            if (optPins)
            {
              Proc("name: " + proxy.Nomen.Name);
              Proc("info: " + proxy.Nomen.Info);
            }

            continue;
          }

          // Parameters with floating attributes fall under Parameters; every other parameter falls
          // under Specials.
          if (p.Attributes is Grasshopper2.Doc.Attributes.FloatingParameterAttributes)
          {
            if (optParams)
            {
              Proc("name: " + proxy.Nomen.Name);
              Proc("info: " + proxy.Nomen.Info);
            }
          }
          else
          {
            if (optSpecials)
            {
              Proc("name: " + proxy.Nomen.Name);
              Proc("info: " + proxy.Nomen.Info);
            }
          }

          continue;
        }

        // A component contributes its own name and info lines, then indented inputs and outputs
        // numbered from 1, for example "  input 1: …", each only when its toggle is on.
        if (obj is Grasshopper2.Components.Component comp)
        {
          if (!optComponents)
            continue;

          Proc("name: " + proxy.Nomen.Name);
          Proc("info: " + proxy.Nomen.Info);

          if (optInputs)
          {
            for (int i = 0; i < comp.Parameters.InputCount; i++)
            {
              Proc($"  input {i + 1}: " + comp.Parameters.Input(i).Nomen.Info);
            }
          }

          if (optOutputs)
          {
            for (int o = 0; o < comp.Parameters.OutputCount; o++)
            {
              Proc($"  output {o + 1}: " + comp.Parameters.Output(o).Nomen.Info);
            }
          }
        }
      }

      // The whole list replaces any existing contents of the chosen file.
      File.WriteAllLines(of.FileName, textList);
      return Result.Success;

      // Each call adds one entry to textList; whitespace-only text becomes an empty string, and
      // line feeds are encoded through EncodeWhitespace before the entry is added.
      void Proc(string text)
      {
        if (string.IsNullOrWhiteSpace(text))
          text = string.Empty;

        text = text.EncodeWhitespace(WhitespaceType.LineFeed);
        textList.Add(text);
      }
    }
  }
}
