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
/// Migrates the Grasshopper 1 Text Distance onto the Grasshopper 2 Text Distance.
/// </summary>
/// <remarks>
/// Grasshopper 1 only measures the Levenshtein distance, so the metric input is set to it.
/// </remarks>
public sealed class Gh1TextDistanceMigrator : IMigrateComponent
{
    private const int Levenshtein = 1;
    
    Guid IMigrateBase.Grasshopper1Id => new("{f7608c4d-836c-4adf-9d1f-3b04e6a2647d}");
    
    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
        if (component.InputCount < 3)
            throw new MigrationException("Grasshopper 1 Text Distance does not have two texts and a case flag.");
        
        if (component.OutputCount < 1)
            throw new MigrationException("Grasshopper 1 Text Distance does not have a distance output.");
        
        var wrapper = new TextDistance();
        component.TransferOutputs(wrapper, (0, 0));
        // Set before the inputs move so both the wired and unwired paths keep the Levenshtein
        // metric.
        IGH_Param.SetPersistent(wrapper.Parameters.Input(2), Levenshtein);
        
        var sensitive = component.Input(2);
        
        if (sensitive.SourceCount == 0)
        {
            // With nothing wired, the texts move straight across and case folding is set on
            // the text inputs themselves.
            component.TransferInputs(wrapper, (0, 0), (1, 1));
            
            // Only a persistent false turns on upper casing; an unset flag counts as sensitive and
            // leaves the inputs alone.
            if (!Gh1Persistent.Read(sensitive, true))
            {
                foreach (int index in new[] { 0, 1 })
                {
                    if (wrapper.Parameters.Input(index) is TextParameter text)
                        text.Casing = TextParameter.CasingBehaviour.Upper;
                }
            }
            
            return wrapper;
        }
        
        // A wired Sensitive flag has to drive a node that reads it at run time, which is what the
        // Case Fold migration aide is for.
        var fold = new CaseFoldMigration();
        // All three G1 inputs, including the wired flag, land on the fold node, which feeds both
        // texts into the distance node.
        component.TransferInputs(fold, (0, 0), (1, 1), (2, 2));
        
        var wrap = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
        wrap.Add("fold", fold);
        wrap.Add("distance", wrapper);
        wrap.Connect("fold[0]", "distance[0]", 0, true);
        // The last argument differs from the connection above; the first is true and this one
        // false.
        wrap.Connect("fold[1]", "distance[1]", 0, false);
        return wrap;
    }
}
