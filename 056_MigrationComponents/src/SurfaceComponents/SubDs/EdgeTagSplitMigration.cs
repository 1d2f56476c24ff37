/*
 * Splits one twig of edge ids by a single tag word: every non-null id goes to the Smooth or the
 * Crease output, and the other output gets an empty twig. The word is read through
 * SubDTagWords.FirstLetter, so only its trimmed, lower-cased first letter counts. A word it cannot
 * place raises an error and sets neither output.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Geometry;
using GrasshopperIO;

namespace SurfaceComponents.SubDs;

/// <summary>
/// Routes edge identifiers into the smooth or the crease list named by a tag word, which is how the Grasshopper 1
/// SubD component writes a wire of edge tags.
/// </summary>
[IoId("00000000-d499-4ffe-a478-8da971bcee15"), Author("ObleDor")]
public sealed class EdgeTagSplitMigration : MigrationAideComponent
{
    
    public EdgeTagSplitMigration() : base("Edge Tag Split", "Route edge ids to the smooth or crease list named by a Grasshopper 1 tag word.", "Surface", "SubD")
    {
        
    }
    
    public EdgeTagSplitMigration(GrasshopperIO.IReader reader) : base(reader)
    {
        
    }
    
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddText("Tag", "Tg", "Edge tag word, smooth or crease.");
        inputs.AddInteger("Ids", "Id", "Edge identifiers.", Grasshopper2.Parameters.Access.Twig);
    }
    
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInteger("Smooth", "Sm", "Ids of edges to smooth.", Grasshopper2.Parameters.Access.Twig);
        outputs.AddInteger("Crease", "Cr", "Ids of edges to crease.", Grasshopper2.Parameters.Access.Twig);
    }
    
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out string? tag);
        access.GetTwig(1, out Twig<int> ids);
        
        // Nulls are dropped here, so ids {3, null, 7} become the list [3, 7].
        var index = new List<int>();
        foreach (int id in ids.NonNullItems)
            index.Add(id);
        
        // Any word starting with s or c is accepted: " Crease" gives 'c', and "sharp" would also
        // land on Smooth.
        switch (SubDTagWords.FirstLetter(tag))
        {
            case 's':
                access.SetTwig(0, index.ToArray());
                access.SetTwig(1, Array.Empty<int>());
                break;
            
            case 'c':
                access.SetTwig(0, Array.Empty<int>());
                access.SetTwig(1, index.ToArray());
                break;
            
            // An empty or null tag gives '\0' and ends up here as well.
            default:
                access.AddError("Invalid Tag", "Edge tags must be 'smooth' or 'crease'.");
                return;
        }
    }
}
