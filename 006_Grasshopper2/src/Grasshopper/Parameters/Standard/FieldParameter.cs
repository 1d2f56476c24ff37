/*
 * Declares a parameter for scalar or vector fields, plus an upgrader that replaces the matching
 * Grasshopper 1 parameter. Its constructors forward to the generic base. Unlike most parameters
 * here, it declares that it can preview, so the preview pipeline will ask it for geometry.
 */
using System;
using Grasshopper.Preview;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Interop;
using Grasshopper.UI.Icon;
using Grasshopper.UI;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Specific instance of a Grasshopper Goo Parameter to handle
    /// data of type Field.
    /// </summary>
    [IoId("00000000-DC9E-4C92-9EB7-93E06DA50FEF")]
    public class FieldParameter : Parameter<Types.Fields.Field>
    {
        /// <summary>
        /// Default constructor: places the parameter under Params/Geometric at Obscure rank.
        /// </summary>
        public FieldParameter()
            : base(new Nomen("Field", "Scalar or vector field. A three-dimensional, volumetric entity with locally differing values.", "Params", "Geometric", 0, Rank.Obscure))
        { }

        /// <summary>
        /// Tree access is used when access is omitted.
        /// </summary>
        public FieldParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        { }

        public FieldParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        { }

        /// <summary>
        /// Loading constructor; persistence is handled entirely by the base.
        /// </summary>
        public FieldParameter(IReader reader)
            : base(reader)
        { }

        protected override IIcon IconInternal
        {
            get { return StandardIcons.Parameters.Field(); }
        }

    /// <summary>
    /// Returning true enables preview generation for field data through the base preview logic.
    /// </summary>
    public override bool PreviewCapable
    {
      get { return true; }
    }
  }

  /// <summary>
  /// Selected by the legacy identifier while a document is being upgraded.
  /// </summary>
  public sealed class FieldParameterUpgrader : IUpgradeGh1Parameter
  {
    Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("3175e3eb-1ae0-4d0b-9395-53fd3e8f8a28");
    /// <summary>
    /// Returns a default field parameter; nothing is read from the wrapper.
    /// </summary>
    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper) => new FieldParameter();
  }
}
