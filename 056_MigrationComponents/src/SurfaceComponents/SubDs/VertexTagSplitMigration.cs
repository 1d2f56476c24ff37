/*
 * Splits one twig of vertex ids by a single tag word: every non-null id goes to the Smooth or the
 * Corner output, and the other output gets an empty twig. The word is classified by
 * SubDTagWords.VertexKind, which gives words starting with corner the letter 'l' so they stay
 * apart from crease words. Every other word is classified by its first letter.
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
/// Routes vertex identifiers into the smooth or the corner list named by a tag word, which is how the Grasshopper 1
/// SubD component writes a wire of vertex tags.
/// </summary>
[IoId("00000000-96be-4016-98ee-1b932204b2e0"), Author("ObleDor")]
public sealed class VertexTagSplitMigration : MigrationAideComponent
{
    
    public VertexTagSplitMigration() : base("Vertex Tag Split", "Route vertex ids to the smooth or corner list named by a Grasshopper 1 tag word.", "Surface", "SubD")
    {
        
    }
    
    public VertexTagSplitMigration(GrasshopperIO.IReader reader) : base(reader)
    {
        
    }
    
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddText("Tag", "Tg", "Vertex tag word, smooth or corner.");
        inputs.AddInteger("Ids", "Id", "Vertex identifiers.", Grasshopper2.Parameters.Access.Twig);
    }
    
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInteger("Smooth", "Sm", "Ids of vertices to smooth.", Grasshopper2.Parameters.Access.Twig);
        outputs.AddInteger("Corner", "Cr", "Ids of vertices to sharpen.", Grasshopper2.Parameters.Access.Twig);
    }
    
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out string? tag);
        access.GetTwig(1, out Twig<int> ids);
        
        // Null ids are skipped, so the outputs hold only non-null ids.
        var index = new List<int>();
        foreach (int id in ids.NonNullItems)
            index.Add(id);
        
        // "Corner" gives 'l', "smooth" gives 's', "crease" gives 'c' and "dart" gives 'd'; any
        // other start, or an empty tag, falls to the default.
        switch (SubDTagWords.VertexKind(tag))
        {
            case 's':
                access.SetTwig(0, index.ToArray());
                access.SetTwig(1, Array.Empty<int>());
                break;
            
            case 'l':
                access.SetTwig(0, Array.Empty<int>());
                access.SetTwig(1, index.ToArray());
                break;
            
            // These words are recognised but refused, and, as in the default case, neither output
            // is set.
            case 'c':
            case 'd':
                access.AddError("Derived Tag", "Crease and dart vertices come from creasing edges; use SubD Edge Tags instead.");
                return;
            
            default:
                access.AddError("Invalid Tag", "Vertex tags must be 'smooth' or 'corner'.");
                return;
        }
    }
}
