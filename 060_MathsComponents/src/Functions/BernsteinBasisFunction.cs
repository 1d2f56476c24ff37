/*
 * Builds a Bernstein basis function from a curve degree and a basis index, and outputs it as a
 * function value.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MathsComponents.Functions
{
    using AuthorAttribute = Grasshopper2.AuthorAttribute;

    [IoId("00000000-d1a2-49a2-8df4-c46830ea4c1c")]
    [Author("ObleDor")]
    public sealed class BernsteinBasisFunction : Component
    {
        public BernsteinBasisFunction() : base(new Nomen("Bernstein Basis", "Create a Bernstein basis function.", "Maths", "Function", 1)) { }
        /// <summary>
        /// Restores the component from saved data by handing the reader straight to the base class.
        /// </summary>
        public BernsteinBasisFunction(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Curve Degree", "Dg", "Degree of curve.", new UiInteger(3, 1, 11));
            inputs.AddInteger("Basis Index", "Ix", "Index of basis function.", new UiInteger(0, 0, 11));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddFunction("Result", "Fn", "Bernstein polynomial basis function.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out int n);
            access.GetItem(1, out int i);

            // Degree n and index i go to the library constructor in that order, as read, with no
            // checks here.
            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.BernsteinBasisFunction(n, i));
        }
    }
}
