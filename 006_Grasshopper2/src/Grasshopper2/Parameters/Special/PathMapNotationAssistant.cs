/*
 * Checks and formats single lines of path-map notation for the grid editor. Blank lines and lines
 * whose first non-blank character is '#' are accepted unchanged. Any other line is accepted only
 * when PathMap.TryParse succeeds, and otherwise reports that parse's error and span. Read and
 * Write always return false.
 */
using System;

using GrasshopperIO;

using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;

#pragma warning disable format

namespace Grasshopper2.Parameters.Special;

internal sealed class PathMapNotationAssistant : TypeAssistant<MappingLine>
{
        public PathMapNotationAssistant(bool preventAutoConstruction) : base("path map") { }
        public override MappingLine Copy(MappingLine instance) => instance;
        public override string DescribePrimary(Pear<MappingLine> pear) => pear?.Item?.Text ?? string.Empty;
        public override string Format(MappingLine instance) => instance?.Text ?? string.Empty;

        public override Result<MappingLine> Parse(string constructor, string text,
                                                  Pear<MappingLine> existing)
        {
            text = text ?? string.Empty;

            // Comment and blank lines skip parsing entirely, so the mapper notation can hold notes
            // without producing errors.
            if (string.IsNullOrWhiteSpace(text) || text.TrimStart().StartsWith("#"))
            {
                return Result<MappingLine>.Succeed(new MappingLine(text), text, 0, int.MaxValue);
            }

            Result<PathMap> result = PathMap.TryParse(text);

            // Success covers the whole line (0 to int.MaxValue). A failure passes on the Start and
            // After offsets from PathMap.TryParse, so the error is tied to the parser's span
            // rather than the whole line.
            return result.Success
                     ? Result<MappingLine>.Succeed(new MappingLine(text), text, 0, int.MaxValue)
                     : Result<MappingLine>.Fail(result.Error, text, result.Start, result.After);
        }

        public override bool Write(IWriter writer, Name location, MappingLine instance) => false;
        public override bool Read(IReader reader, Name location, out MappingLine instance)
        {
            instance = null; return false;
        }
}
