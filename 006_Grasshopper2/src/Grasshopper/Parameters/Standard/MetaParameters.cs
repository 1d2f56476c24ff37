using Grasshopper.Data.Meta;
using GrasshopperIO;
using Grasshopper.UI.Icon;
using Grasshopper.Parameters;
using Grasshopper.Doc;
using Grasshopper.Preview;

namespace Grasshopper.Parameters.Standard
{
  #region METANAME
  /// <summary>
  /// Represents a <see cref="MetaName"/> parameter.
  /// </summary>
  [IoId("00000000-2F1B-499F-A37D-391EB2F90375")]
  public class MetaNameParameter : Parameter<MetaName>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MetaNameParameter"/> class.
    /// </summary>
    public MetaNameParameter()
      : base(new UI.Nomen("Meta Name", "Meta name. A textual key identifying a specific meta value in a collection of meta data.", "Params", "Data", 3, UI.Rank.Obscure),
             Access.Tree)
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaNameParameter"/> class.
    /// </summary>
    public MetaNameParameter(UI.Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaNameParameter"/> class.
    /// </summary>
    public MetaNameParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// For de-serialization purposes only.
    /// </summary>
    public MetaNameParameter(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override IIcon IconInternal
    {
      // Meta names and meta data share the "Data" subcategory with the same sort index 3, so their
      // order there is settled elsewhere.
      get { return UI.Icon.StandardIcons.Parameters.MetaName(); }
    }
  }
  #endregion

  #region METADATA
  /// <summary>
  /// Represents a <see cref="MetaData"/> parameter.
  /// </summary>  
  [IoId("00000000-3E36-400C-80E9-D340748593D1")]
  public class MetaDataParameter : Parameter<MetaData>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MetaDataParameter"/> class.
    /// </summary>
    public MetaDataParameter()
      : base(new UI.Nomen("Meta Data", "Meta data. A collection of one or more named values storing additional information linked to regular data.", "Params", "Data", 3, UI.Rank.Obscure),
             Access.Tree)
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaDataParameter"/> class.
    /// </summary>
    public MetaDataParameter(UI.Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaDataParameter"/> class.
    /// </summary>
    public MetaDataParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// For de-serialization purposes only.
    /// </summary>
    public MetaDataParameter(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override IIcon IconInternal
    {
      // The icon is built on each get, as for the other standard parameters.
      get { return UI.Icon.StandardIcons.Parameters.MetaData(); }
    }
  }
  #endregion
}
