namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Represents a <see cref="Rhino.Geometry.MeshFace"/> parameter.
  /// </summary>
  [IoId("00000000-ea41-416c-9c23-d37a409a41b7")]
  public class MeshFacetParameter : Parameter<Rhino.Geometry.MeshFace>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MeshFacetParameter"/> class.
    /// </summary>
    public MeshFacetParameter()
      : base(new UI.Nomen("Mesh Facet", "Mesh Facet. A triangular or quadrangular facet connecting three or four mesh vertices.", "Params", "Geometric", 5, UI.Rank.Obscure),
             Grasshopper.Parameters.Access.Tree)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MeshFacetParameter"/> class.
    /// </summary>
    public MeshFacetParameter(UI.Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MeshFacetParameter"/> class.
    /// </summary>
    public MeshFacetParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// For de-serialization purposes only.
    /// </summary>
    public MeshFacetParameter(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override UI.Icon.IIcon IconInternal
    {
      // The icon is created on each get; callers that need one instance should cache it.
      get { return UI.Icon.StandardIcons.Parameters.MeshFacet(); }
    }
  }
}
