/*
 * Flips a surface's normal through its type assistant with no checks and outputs whatever the flip
 * returns. It is marked obsolete, and unlike the other flip component it has no guide input and no
 * flipped flag.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// Reverses the normal direction of a surface.
    /// </summary>
    [IoId("00000000-4C2B-4FA0-8127-9EEB86F6A0A3")]
    [Obsolete]
    [Author("JaneDoe")]
    public sealed class FlipSurface_Obsolete : Component
	{
		public FlipSurface_Obsolete() : base(new Nomen("Flip Surface", "Flip the normal direction of a surface.", "Surface", "Modifier", 1, rank: Rank.Normal))
		{
		}
		public FlipSurface_Obsolete(IReader reader) : base(reader)
		{
		}

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSurface("Surface", "Sf", "Surface to rebuild.",
                            Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface with flipped normal.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItemWithSurfaceAssistant(0, out var shape, out var assist);
            // With no early check, a null or unchanged flip result is written straight to the
            // output.
            access.SetItem(0, assist.FlipDirection(shape));
        }
    }
}
