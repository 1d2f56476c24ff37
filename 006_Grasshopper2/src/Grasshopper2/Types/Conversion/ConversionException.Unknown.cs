namespace Grasshopper2.Types.Conversion
{
  public sealed partial class ConversionException
  {
    /// <summary>
    /// Stands for a type that was not given: From or To is this type when the constructor got null.
    /// </summary>
    public static class Unknown { }
  }
}
