// Stand-in for the host SDK: Rhino.Input.Custom.OptionInteger, an integer command-line option with optional limits.
namespace Rhino.Input.Custom
{
  public class OptionInteger
  {
    public OptionInteger(int initialValue)
    {
      CurrentValue = initialValue;
    }

    public OptionInteger(int initialValue, int lowerLimit, int upperLimit) : this(initialValue)
    {
      LowerLimit = lowerLimit;
      UpperLimit = upperLimit;
    }

    public OptionInteger(int initialValue, bool setLowerLimit, int limit) : this(initialValue)
    {
      if (setLowerLimit)
        LowerLimit = limit;
      else
        UpperLimit = limit;
    }

    public int CurrentValue { get; set; }
    internal int LowerLimit { get; } = int.MinValue;
    internal int UpperLimit { get; } = int.MaxValue;
  }
}
