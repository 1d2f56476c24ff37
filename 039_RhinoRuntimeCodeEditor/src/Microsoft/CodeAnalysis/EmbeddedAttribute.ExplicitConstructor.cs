namespace Microsoft.CodeAnalysis
{
  /// <summary>
  /// A copy of the EmbeddedAttribute attribute.
  /// </summary>
  sealed internal class EmbeddedAttribute : System.Attribute
  {
    #region Constructors

    /// <summary>
    /// Marker attribute in the Microsoft.CodeAnalysis namespace that carries no data.
    /// </summary>
    public EmbeddedAttribute()
    {
    }

    #endregion
  }
}
