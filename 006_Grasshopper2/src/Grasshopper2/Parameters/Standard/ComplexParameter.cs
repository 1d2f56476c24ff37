using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using System.Numerics;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Standard parameter for complex values.
  /// </summary>
  [IoId("00000000-CEB1-4C8E-B640-B2207F8AD750")]
  [Author("ObleDor")]
  public class ComplexParameter : Parameter<Complex>
  {
    /// <summary>
    /// Initializes a new <see cref="ComplexParameter"/> with default settings.
    /// </summary>
    public ComplexParameter()
      : base(new Nomen(StandardNames.Complex, "Complex number. Complex values consist of a real-imaginary number pair.", StandardCategories.Params, StandardCategories.Numeric, 0, Rank.Obscure), Access.Tree)
    { }

    /// <summary>
    /// Initializes a new <see cref="ComplexParameter"/> with a specified name and access.
    /// </summary>
    /// <param name="nomen">Instance naming parameters.</param>
    /// <param name="access">Value collection type.</param>
    public ComplexParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    { }

    /// <summary>
    /// Initializes a new <see cref="ComplexParameter"/> with a specified name and access.
    /// </summary>
    public ComplexParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ComplexParameter"/> class with the information located in a specified reader.
    /// </summary>
    /// <param name="reader">Reader object containing construction information.</param>
    public ComplexParameter(IReader reader)
      : base(reader)
    { }

    #region framework
    /// <inheritdoc/>
    protected override IIcon IconInternal => StandardIcons.Parameters.Complex;
    #endregion
  }
}
