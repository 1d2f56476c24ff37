/// <summary>
/// Holds the native library name as a constant; the private constructor prevents any instance.
/// </summary>
class Import
{
  public const string lib = "IxroVelLib";

  private Import()
  {
  }
}
