using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parameters.Standard;
using SurfaceComponents.Analysis;

namespace SurfaceComponents.Migration;

/// <summary>
/// Migrates the Grasshopper 1 Brep Closest Point onto the Grasshopper 2
/// <see cref="SurfaceClosestPoint"/>, evaluating the surface at the closest parameter when the Normal is in use.
/// </summary>
public sealed class Gh1BrepClosestPointMigrator : IMigrateComponent
{
    Guid IMigrateBase.Grasshopper1Id => new("{4beead95-8aa2-4613-8bb9-24758a0f5c4c}");
    
    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
        if (component.InputCount < 2)
            throw new MigrationException("Grasshopper 1 Brep Closest Point does not have a point and a surface.");
        
        if (component.OutputCount < 3)
            throw new MigrationException("Grasshopper 1 Brep Closest Point does not have a point, a normal and a distance.");
        
        var wrapper = new SurfaceClosestPoint();
        
        // The point, the closest point and the distance move straight across; the surface only
        // does so when the normal is not in use.
        component.TransferInputs(wrapper, (0, 1));
        component.TransferOutputs(wrapper, (0, 0), (2, 2));
        
        var surface = component.Input(1);
        
        // With the normal output unwired no evaluation is needed, so the surface moves straight
        // onto input 0 and no wrapper is built.
        if (component.Output(1).TargetCount == 0)
        {
            component.TransferInputs(wrapper, (1, 0));
            return wrapper;
        }
        
        // The normal comes from evaluating the surface at the closest parameter, so the surface
        // is shared through a relay that holds whatever the G1 input had.
        var relay = surface.SourceCount > 0
            ? (IParameter)new Relay()
            : new SurfaceParameter();
        relay.CustomValues.Set("MigrationRelay", true);
        
        var evaluate = new EvaluateSurface();
        
        surface.TransferWiring(relay);
        surface.TransferExpression(relay);
        // Modifiers are copied to both consumers rather than the relay, so each still applies them
        // to its own input.
        surface.TransferModifiers(wrapper.Parameters.Input(0));
        surface.TransferModifiers(evaluate.Parameters.Input(0));
        
        component.Output(1).Transfer(evaluate.Parameters.Output(1));
        
        var multi = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
        multi.Add("surface", relay);
        multi.Add("closest", wrapper);
        multi.Add("evaluate", evaluate);
        multi.Connect("surface", "closest[0]", 0);
        // The closest parameter, output 1, drives the evaluation point, and the surface reaches
        // the evaluator from the same relay.
        multi.Connect("closest[1]", "evaluate[1]", 40);
        multi.Connect("surface", "evaluate[0]", 0, false);
        return multi;
    }
}
