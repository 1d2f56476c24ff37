using System;
using System.Numerics;
using Grasshopper.Doc;
using Grasshopper.Interop;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Holds a Grasshopper data stack of complex numbers.
    /// </summary>
    [IoId("00000000-CEB1-4C8E-B640-B2207F8AD750")]
    public class ComplexParameter : Parameter<Complex>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexParameter"/> class.
        /// </summary>
        public ComplexParameter()
            : base(new Nomen("Complex", "Complex number. Complex values consist of a real-imaginary number pair.", "Params", "Numeric", 0, Rank.Obscure), Access.Tree)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexParameter"/> class.
        /// </summary>
        public ComplexParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexParameter"/> class.
        /// </summary>
        public ComplexParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// This overload calls the base class's version.
        /// </summary>
        public ComplexParameter(IReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Gets the icon for this document object.
        /// </summary>
        protected override IIcon IconInternal => StandardIcons.Parameters.Complex();
    }

    /// <summary>
    /// Class used to upgrade GH v1 ComplexParameter into a v2 object.
    /// </summary>
    public sealed class ComplexParameterUpgrader : IUpgradeGh1Parameter
    {
        /// <summary>
        /// Must match the Grasshopper 1 complex parameter id, or old files no longer map to this
        /// class. The parameter holds System.Numerics.Complex values and adds no picking or preview
        /// of its own.
        /// </summary>
        Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("476c0cf8-bc3c-4f1c-a61a-6e91e1f8b91e");

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            // Returns a parameter with default name, Tree access and Obscure rank.
            return new ComplexParameter();
        }
    }
}
