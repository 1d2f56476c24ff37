/*
 * Converts a Grasshopper 1 panel parameter into a Grasshopper 2 object, picking the target from
 * the panel's state. A panel with any sources becomes a data viewer, an empty one becomes a blank
 * value, a single line becomes a quoted value, and several lines become a text input.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Special;

namespace MigrationComponents.Core
{
    public sealed class DataPanelMigrator : IMigrateParameter
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("59E0B89A-E487-49f8-BAB8-B5BAB16BE14C");

        IDocumentObject? IMigrateParameter.Migrate(IGH_Param wrapper)
        {
            // With at least one source, the user text is never read. Only the path and index
            // drawing settings carry over, and columns, types and metas are switched off.
            if (wrapper.SourceCount > 0)
            {
                return new DataPanelObject
                {
                    ShowColumns = false,
                    ShowTypes = false,
                    ShowMetas = false,
                    ShowPaths = wrapper.UnderlyingObject.Properties.DrawPaths,
                    ShowIndices = wrapper.UnderlyingObject.Properties.DrawIndices
                };
            }

            string userText = wrapper.UnderlyingObject.UserText;
            if (string.IsNullOrEmpty(userText))
            {
                return new ValueObject();
            }

            string[] lines = userText.SplitLines();
            // For exactly one line, such as the text abc, the value holds the form returned by
            // Gh1ExpressionValue.Quote rather than the raw text.
            if (lines.Length == 1)
            {
                var value = new ValueObject();
                value.AssignTextAndValue(Gh1ExpressionValue.Quote(lines[0]));
                return value;
            }

            var text = new TextInputObject
            {
                Escaping = wrapper.UnderlyingObject.Properties.SpecialCodes == true
                    ? TextInputEscaping.SlashTabs | TextInputEscaping.SlashBreaks | TextInputEscaping.CodePoints
                    : TextInputEscaping.None,
                OneEntryPerLine = !wrapper.UnderlyingObject.Properties.Multiline,
                Contents = wrapper.UnderlyingObject.UserText
            };

            text.CustomValues.Set("DoNotMigratePersistent", true);

            return text;
        }
    }
}
