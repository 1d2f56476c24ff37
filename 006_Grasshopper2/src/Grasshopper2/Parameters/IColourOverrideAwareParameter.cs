namespace Grasshopper2.Parameters
{
  /// <summary>
  /// Marks a parameter that handles a colour override itself, so it is offered the colour override
  /// options even when it cannot display.
  /// </summary>
  public interface IColourOverrideAwareParameter
  {
  }
}
