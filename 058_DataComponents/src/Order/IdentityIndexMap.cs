/*
 * Outputs an integer index map of a given length. The map ascends from zero for a positive length
 * and descends for a negative one, so mapping a list with it reverses the list.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Order
{
  [Author("ObleDor")]
  [IoId("00000000-3fe5-45b0-8e70-37f7d3ae8fe1")]
  public sealed class IdentityIndexMap
    : Component
  {
    #region Constructors

    public IdentityIndexMap()
    : base(new Nomen("Identity Map", "Create an identity index mapping for a list of a given length.", "Data", "Order", 2))
    { }

    public IdentityIndexMap(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      // The slider keeps the length within -1000..1000, with a default of 10.
      inputs.AddInteger("Length", "Ln", "Length of map. Negative lengths yield an index map which reverses the order of a list.",
        new UiInteger(10, -1000, 1000), Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Identity Map", "Mp", "Indentity index map.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int length);

      // Create ascending or descending integers:
      if (length < 0)
        access.SetTwig(0, (-length - 1).ArrayTo(-1));
      else
        access.SetTwig(0, 0.ArrayTo(length));
    }
    #endregion
  }
}
