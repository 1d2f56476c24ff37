/*
 * Converts a Grasshopper 1 parameter, read through the wrapper's dynamic underlying object, into a
 * Grasshopper 2 object. A parameter with sources becomes a data panel. Otherwise the parameter's
 * user text decides the result: a blank value, a quoted single value or a text input.
 */
using System;
using Grasshopper.Extensions;
using Grasshopper.Doc;
using Grasshopper.Interop;
using Grasshopper.Persistence;

namespace Grasshopper.Parameters.Special
{
  public sealed class DataPanelUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id
    {
      get { return new Guid("59E0B89A-E487-49f8-BAB8-B5BAB16BE14C"); }
    }

    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
    {
      dynamic GH1 = wrapper.UnderlyingObject;
      // A wired parameter keeps only its path and index display settings; columns, types and metas
      // are switched off.
      if (wrapper.SourceCount > 0)
      {
        var data = new DataPanelObject
        {
          ShowPaths = (bool)GH1.Properties.DrawPaths,
          ShowIndices = (bool)GH1.Properties.DrawIndices,
          ShowColumns = false,
          ShowTypes = false,
          ShowMetas = false
        };
        return data;
      }

      string txt = GH1.Properties.UserText;
      // Null or empty text yields a blank ValueObject.
      if (string.IsNullOrEmpty(txt)) return new ValueObject();

      string[] lines = txt.SplitLines();
      // A single line such as abc is wrapped in quotes, giving "abc", before it is assigned.
      if (lines.Length == 1)
      {
        var value = new ValueObject();
        value.AssignTextAndValue('"' + lines[0] + '"');
        return value;
      }

      // Several lines keep the whole original text, and MultiEntry is the inverse of the Multiline
      // flag.
      var input = new TextInputObject
      {
        UnEscape = GH1.Properties.SpecialCodes,
        MultiEntry = !GH1.Properties.Multiline,
        Contents = GH1.Properties.UserText
      };
      input.CustomValues.Set("DoNotUpgradePersistent", true);
      return input;
    }
  }
}
