/*
 * Converts a Grasshopper 1 parameter with a fixed id into a Grasshopper 2 object, picking the kind
 * from the old parameter's state. With incoming sources it becomes a data panel keeping path and
 * index display; otherwise its user text decides between an empty value, a single quoted value or
 * a text input.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;

namespace Grasshopper2.Parameters.Special;

public sealed class DataPanelUpgrader : IUpgradeGh1Parameter
{
  Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("59E0B89A-E487-49f8-BAB8-B5BAB16BE14C");
  IDocumentObject? IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
  {
    if (wrapper.SourceCount > 0)
    {
      return new DataPanelObject()
      {
        ShowColumns = false,
        ShowPaths = wrapper.UnderlyingObject.Properties.DrawPaths,
        ShowTypes = false,
        ShowIndices = wrapper.UnderlyingObject.Properties.DrawIndices,
        ShowMetas = false,
      };
    }

    string userText = wrapper.UnderlyingObject.Properties.UserText;
    if (string.IsNullOrEmpty(userText)) return new ValueObject();
    string[] lines = userText.SplitLines();
    if (lines.Length == 1)
    {
      var result = new ValueObject();
      // The single line is wrapped in double quotes first, so abc is assigned as "abc".
      result.AssignTextAndValue($"\"{lines[0]}\"");
      return result;
    }

    // Escaping is enabled only when SpecialCodes is true; a multiline panel keeps its text as one
    // entry instead of one per line.
    var textInput = new TextInputObject()
    {
      Escaping = wrapper.UnderlyingObject.Properties.SpecialCodes == true
                  ? TextInputEscaping.SlashTabs | TextInputEscaping.SlashBreaks | TextInputEscaping.CodePoints : TextInputEscaping.None,
      OneEntryPerLine = !wrapper.UnderlyingObject.Properties.Multiline,
      Contents = wrapper.UnderlyingObject.Properties.UserText,
    };
    // It's possible that this was set to not upgrade one-line data panels,
    // so we'll mark it as not needing upgrade in the future
    textInput.CustomValues.Set("DoNotUpgradePersistent", true);
    return textInput;
  }
}
