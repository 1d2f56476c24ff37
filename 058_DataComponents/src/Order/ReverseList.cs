/*
 * Reverses the order of items in one list by passing the input twig through the Reverse extension
 * and sending the result to the single output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using System;

namespace DataComponents.Order
{
    [IoId("00000000-ef5a-4d61-b822-84bfbe046f5b")]
    [Author("ObleDor")]
    public sealed class ReverseList : Component
    {
        public ReverseList() 
          : base(new Nomen("Reverse", "Reverse the items in a list by inverting their order.", "Data", "Order", 3, Rank.Vital))
        { }

        public ReverseList(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to reverse.", Access.Twig, Requirement.MustExist).Set("Apricot", "Banana", "Lime");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Result", "Li", "Reversed list.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // The input uses twig access, so one Process call reads and reverses one complete
            // list.
            access.GetITwig(0, out ITwig list);
            access.SetTwig(0, list.Reverse());
        }
    }
}
