/*
 * Turns a Grasshopper 1 Match Text into a Grasshopper 2 MatchText, throwing for any setup that
 * cannot be carried across: a wired case flag, both or neither pattern in use, or a typed wildcard
 * using # or [. The text and the one pattern in use are moved onto the two inputs. The pattern
 * kind and case sensitivity are then set on the pattern input.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using TextComponents;
using TextComponents.Analysis;

namespace TextComponents.Migration;

/// <summary>
/// Migrates the Grasshopper 1 Match Text onto the Grasshopper 2 Match Text.
/// </summary>
public sealed class Gh1MatchTextMigrator : IMigrateComponent
{
    
    Guid IMigrateBase.Grasshopper1Id => new("{3756c55f-95c3-442c-a027-6b3ab0455a94}");
    
    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
        if (component.InputCount < 4 || component.OutputCount < 1)
            throw new MigrationException("Grasshopper 1 Match Text does not have a text, two patterns, a case flag and a result.");
        
        var sensitive = component.Input(3);
        if (sensitive.SourceCount > 0)
            throw new MigrationException("The Case input of Grasshopper 1 Match Text is wired, but Grasshopper 2 sets case sensitivity on the pattern.");
        
        var wildcard = component.Input(1);
        var regex = component.Input(2);
        // A pattern counts as used when it is wired or holds a non-empty persistent value; with
        // both empty, false equals false and the check below throws.
        bool wildcardUsed = wildcard.SourceCount > 0 || !Gh1Persistent.IsEmpty(wildcard);
        bool regexUsed = regex.SourceCount > 0 || !Gh1Persistent.IsEmpty(regex);
        if (wildcardUsed == regexUsed)
            throw new MigrationException("Grasshopper 1 Match Text uses both or neither of its patterns, where Grasshopper 2 takes exactly one.");
        
        // Only a typed-in wildcard can be inspected, so a wired wildcard passes without this
        // check.
        if (wildcardUsed && wildcard.SourceCount == 0 && Gh1Persistent.TryRead(wildcard, out string pattern)
        && (pattern.Contains("#") || pattern.Contains("[")))
            throw new MigrationException("The wildcard of Grasshopper 1 Match Text uses # or [ ], which mean something else in Grasshopper 2.");
        
        var wrapper = new MatchText();
        
        // Match Text has a single string input, with the pattern kind on that input's own control.
        component.TransferInputs(wrapper, (0, 0), (wildcardUsed ? 1 : 2, 1));
        component.TransferOutputs(wrapper, (0, 0));
        
        if (wrapper.Parameters.Input(1) is TextPatternParameter patternInput)
        {
            patternInput.PatternKind = wildcardUsed ? TextPatternKind.Wildcard : TextPatternKind.Regex;
            // The case input is known to be unwired here, so its persistent value is read, with
            // true as the fallback.
            patternInput.CaseSensitive = Gh1Persistent.Read(sensitive, true);
        }
        
        return wrapper;
    }
}
